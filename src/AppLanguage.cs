/*
 * Declares the language choices, with Auto as the default zero value.
 */
namespace ChartManager;

internal enum AppLanguage
{
    Auto, English, Chinese, Japanese
}
