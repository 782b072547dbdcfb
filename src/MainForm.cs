/*
 * Lists each *.json file in the airports folder that parses as a JSON object, and edits the
 * selected one in a property grid. Selecting a file re-reads it from disk and wraps the object in
 * a JsonPropertyBag. Each grid value change writes the whole object back, indented, to that same
 * file. The language menu switches Loc, and Loc's static Changed event relabels the window and
 * rebuilds the grid rows; the form detaches that handler when it is disposed.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ChartManager;

/// <summary>主窗口：左侧列出 Airports 中的航站文件，右侧 PropertyGrid 编辑所选航站，每次修改立即写回文件。</summary>
internal sealed class MainForm : Form
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
    /// <summary>
    /// Indexed by each AppLanguage value cast to int, so the entries must line up with the enum's
    /// numeric values.
    /// </summary>
    private static readonly string[] LanguageNames = ["Auto", "English", "中文", "日本語"];

    private readonly string airportsPath;
    private readonly ListBox files = new() { Dock = DockStyle.Left, Width = 220, IntegralHeight = false };
    private readonly PropertyGrid grid = new() { Dock = DockStyle.Fill };
    private readonly ToolStripMenuItem languageMenu = new();
    private string? currentFile;
    private JsonObject? current;

    public MainForm(string airportsPath)
    {
        this.airportsPath = airportsPath;
        Size = new Size(900, 640);
        // Each loop pass captures its own language for the click handler, and the Tag lets
        // ApplyLanguage tick the active item.
        foreach (AppLanguage language in Enum.GetValues(typeof(AppLanguage)))
            languageMenu.DropDownItems.Add(new ToolStripMenuItem(LanguageNames[(int)language], null, (_, _) => Loc.Set(language)) { Tag = language });
        var menu = new MenuStrip();
        menu.Items.Add(languageMenu);

        // As in ValueDomains.ScanWorkspace, only files that hold a JSON object are listed.
        if (Directory.Exists(airportsPath))
            files.Items.AddRange(Directory.EnumerateFiles(airportsPath, "*.json")
                .Where(file => ReadAirport(file) != null)
                .Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToArray<object>());
        files.SelectedIndexChanged += (_, _) => ShowAirport();
        grid.PropertyValueChanged += (_, _) => SaveAirport();

        // Docking lays out the last-added control first, so the menu takes the full top edge, the
        // list takes the left side below it, and the grid, added first, fills the rest.
        Controls.Add(grid);
        Controls.Add(files);
        Controls.Add(menu);
        MainMenuStrip = menu;
        // Called once before subscribing, so the first texts are set without waiting for a
        // language change.
        ApplyLanguage();
        Loc.Changed += ApplyLanguage;
    }

    protected override void Dispose(bool disposing)
    {
        // Loc is static, so a handler left attached would keep the form alive and relabel it after
        // disposal.
        if (disposing)
            Loc.Changed -= ApplyLanguage;
        base.Dispose(disposing);
    }

    private static JsonObject? ReadAirport(string file)
    {
        // A read or parse failure, or JSON that is not an object (an array, say), gives null; such
        // a file is left out of the list and clears the grid.
        try { return JsonNode.Parse(File.ReadAllText(file)) as JsonObject; }
        catch { return null; }
    }

    private void ShowAirport()
    {
        // With no selection, or a file that has since broken, current ends up null, the grid
        // empties and SaveAirport writes nothing.
        currentFile = files.SelectedItem is string name ? Path.Combine(airportsPath, name) : null;
        current = currentFile == null ? null : ReadAirport(currentFile);
        // SaveAirport serializes current, so edits reach the file only because the bag's rows
        // write into this same object.
        grid.SelectedObject = current == null ? null : new JsonPropertyBag(current);
    }

    private void SaveAirport()
    {
        if (currentFile != null && current != null)
            File.WriteAllText(currentFile, current.ToJsonString(Indented));
    }

    private void ApplyLanguage()
    {
        Text = Loc.F("app.title", airportsPath);
        Font = Loc.UiFont();
        languageMenu.Text = Loc.T("menu.language");
        foreach (ToolStripMenuItem item in languageMenu.DropDownItems)
            item.Checked = Equals(item.Tag, Loc.Language);
        // Names and categories are read when the grid builds its rows, so the rows are built again.
        grid.Refresh();
    }
}
