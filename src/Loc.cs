/*
 * Holds a table of key → language code → text, filled at Initialize from the embedded strings.json
 * and then from lang/strings.json beside the executable. Per key and language, the later file
 * wins, and empty texts are skipped. Until Initialize runs, Code is "en" and the table is empty,
 * so T returns keys unchanged. Set changes the language, recomputes Code and raises Changed, which
 * open controls such as CheckedDropDown use to refresh. Any read or parse failure is swallowed and
 * leaves the table without those entries.
 */
using System.Reflection;
using System.Text.Json.Nodes;

namespace ChartManager;

/// <summary>界面本地化：字符串表内嵌在 strings.json 资源中，外部可用
/// lang/strings.json 覆盖。未指定语言时按系统语言自动匹配（zh/ja，其余一律英文）。</summary>
internal static class Loc
{
    /// <summary>
    /// Keys and language codes both match without regard to case.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Table = new(StringComparer.OrdinalIgnoreCase);

    public static event Action? Changed;

    public static AppLanguage Language { get; private set; } = AppLanguage.Auto;
    public static string Code { get; private set; } = "en";

    public static void Initialize(AppLanguage language)
    {
        LoadTable();
        // No event is raised at startup, so nothing is notified.
        Apply(language, notify: false);
    }

    /// <summary>界面选择语言后立即切换，并通知已经打开的界面刷新。</summary>
    public static void Set(AppLanguage language)
    {
        // Choosing the same setting again does nothing, so Auto → Auto does not pick up a changed
        // system language.
        if (language == Language) return;
        Apply(language, notify: true);
    }

    /// <summary>取译文：当前语言 → en → 键名兜底。</summary>
    public static string T(string key)
    {
        if (Table.TryGetValue(key, out var row))
        {
            // Empty texts count as missing. With Code "ja" and a row holding only en, the English
            // text is returned; an unknown key returns the key itself.
            if (row.TryGetValue(Code, out var direct) && !string.IsNullOrEmpty(direct)) return direct;
            if (row.TryGetValue("en", out var english) && !string.IsNullOrEmpty(english)) return english;
        }
        return key;
    }

    /// <summary>占位串译文：译文里用 {0}/{1}，调用方传入相应参数。</summary>
    public static string F(string key, params object?[] args)
    {
        // If the translation names more arguments than were passed, for example {2} with two
        // arguments, the unformatted text is returned instead of throwing.
        try { return string.Format(T(key), args); }
        catch (FormatException) { return T(key); }
    }

    /// <summary>
    /// Only checks that the key exists; its row may still lack the current language.
    /// </summary>
    public static bool Has(string key) => Table.ContainsKey(key);

    /// <summary>当前语言的界面字体：不带 CJK 字形的系统字体会逐字符回退选字，让中英混排的
    /// 文字出现基线偏移，因此按语言挑选已安装的字体。</summary>
    public static Font UiFont(float size = 9f, FontStyle style = FontStyle.Regular)
    {
        // Candidates are tried in order, and the first one installed and constructible is used.
        string[] families = Code switch
        {
            "zh" => new[] { "Microsoft YaHei UI", "Microsoft YaHei", "Segoe UI" },
            "ja" => new[] { "Yu Gothic UI", "Meiryo UI", "MS UI Gothic", "Segoe UI" },
            _ => new[] { "Segoe UI", "Tahoma" },
        };
        foreach (var family in families)
        {
            if (!FontExists(family)) continue;
            try { return new Font(family, size, style); }
            catch (ArgumentException) { }
        }
        // When no candidate succeeds, the system message box font family is used, falling back to
        // a generic sans serif.
        return new Font(SystemFonts.MessageBoxFont?.FontFamily ?? FontFamily.GenericSansSerif, size, style);
    }

    private static void Apply(AppLanguage language, bool notify)
    {
        Language = language;
        Code = language switch
        {
            AppLanguage.English => "en",
            AppLanguage.Chinese => "zh",
            AppLanguage.Japanese => "ja",
            _ => DetectSystemCode(),
        };
        if (notify) Changed?.Invoke();
    }

    private static string DetectSystemCode()
    {
        try
        {
            // Regional variants reduce to their language, so zh-TW and zh-CN both give "zh".
            var name = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
            return name switch
            {
                "zh" => "zh",
                "ja" => "ja",
                _ => "en",
            };
        }
        catch (Exception)
        {
            return "en";
        }
    }

    private static void LoadTable()
    {
        // Cleared first, so a second Initialize rebuilds the table rather than keeping stale
        // entries.
        Table.Clear();
        Merge(ReadEmbedded());
        Merge(ReadOverride());
    }

    private static string? ReadEmbedded()
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Uses the first manifest resource whose name ends with strings.json, ignoring case.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(item => item.EndsWith("strings.json", StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
                return null;
            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                return null;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string? ReadOverride()
    {
        try
        {
            // Resolved against AppContext.BaseDirectory, so it is independent of the working
            // directory.
            var path = Path.Combine(AppContext.BaseDirectory, "lang", "strings.json");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void Merge(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return;
        JsonObject? root;
        try { root = JsonNode.Parse(json) as JsonObject; }
        catch (Exception) { return; }
        if (root == null) return;
        foreach (var entry in root)
        {
            // Top-level entries that are not objects of language → text are skipped.
            if (entry.Value is not JsonObject languages) continue;
            if (!Table.TryGetValue(entry.Key, out var row))
            {
                row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Table[entry.Key] = row;
            }
            foreach (var language in languages)
            {
                // For a JSON string this is the raw text without quotes; numbers and booleans
                // become their JSON text.
                var text = language.Value?.ToString();
                if (!string.IsNullOrEmpty(text))
                    row[language.Key] = text;
            }
        }
    }

    private static bool FontExists(string family)
    {
        try
        {
            // Every call enumerates the installed fonts again, and UiFont may call it once per
            // candidate family.
            using var fonts = new System.Drawing.Text.InstalledFontCollection();
            return fonts.Families.Any(item => string.Equals(item.Name, family, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception)
        {
            return false;
        }
    }
}
