namespace ChartManager;

/// <summary>net48 缺少的三个成员：TrimEntries、Split(char, StringSplitOptions) 与 TextBox.PlaceholderText。</summary>
internal static class FrameworkExtensions
{
    // Mono's TextBox draws no placeholder, so the hint is shown as the box's tooltip.
    private static readonly ToolTip Hint = new();

    extension(StringSplitOptions)
    {
        public static StringSplitOptions TrimEntries => (StringSplitOptions)2;
    }

    extension(string text)
    {
        public string[] Split(char separator, StringSplitOptions options)
        {
            var parts = text.Split(separator).AsEnumerable();
            if ((options & StringSplitOptions.TrimEntries) != 0) parts = parts.Select(part => part.Trim());
            if ((options & StringSplitOptions.RemoveEmptyEntries) != 0) parts = parts.Where(part => part.Length > 0);
            return parts.ToArray();
        }
    }

    extension(TextBox box)
    {
        public string PlaceholderText { set => Hint.SetToolTip(box, value); }
    }
}
