/*
 * Shows a read-only text of the checked values next to an arrow button, and either one toggles a
 * drop-down holding a checked list plus a row for typing a custom value. SetDomain is the one
 * place the list is rebuilt; SetValues, LoadFromText and AddCustomValue all go through it, and by
 * default it keeps the current checks. UpdateDisplay rewrites the text and raises ValuesChanged.
 * It runs after each check change, when the popup closes, after a rebuild and when the language
 * changes. The popup is built on first show, reused after that, and disposed with the control.
 */
namespace ChartManager;

/// <summary>多选下拉：只读显示框加弹出的勾选列表，弹出层里还可加入自定义值。</summary>
internal sealed class CheckedDropDown : UserControl
{
    private ToolStripDropDown? popup;
    private ToolStripControlHost? popupItem;
    /// <summary>
    /// Held true while SetDomain refills the list, so UpdateDisplay returns at once and only the
    /// single call after the refill refreshes the text and raises ValuesChanged.
    /// </summary>
    private bool suppressUpdate;

    public event Action? ValuesChanged;

    private readonly TextBox display = new TextBox();
    private readonly Button arrow = new Button();
    private readonly CheckedListBox list = new CheckedListBox();
    private readonly TextBox customBox = new TextBox();
    private readonly Button customButton = new Button();
    private readonly Panel popupHost = new Panel();

    public IReadOnlyList<string> Domain { get; private set; } = Array.Empty<string>();

    public CheckedDropDown()
    {
        BorderStyle = BorderStyle.FixedSingle;
        Height = 24;
        BackColor = SystemColors.Window;

        display.ReadOnly = true;
        display.BorderStyle = BorderStyle.None;
        display.Dock = DockStyle.Fill;
        display.BackColor = SystemColors.Window;
        display.Cursor = Cursors.Default;
        display.Click += (_, _) => Toggle();

        arrow.Text = "▼";
        arrow.Dock = DockStyle.Right;
        arrow.Width = 22;
        arrow.FlatStyle = FlatStyle.Flat;
        arrow.FlatAppearance.BorderSize = 0;
        arrow.TabStop = false;
        arrow.Click += (_, _) => Toggle();

        list.CheckOnClick = true;
        list.Dock = DockStyle.Fill;
        list.IntegralHeight = false;
        list.ItemCheck += (_, _) =>
        {
            // ItemCheck is raised before the item's state changes, so reading Values here would
            // give the old set; BeginInvoke defers UpdateDisplay until the change is applied, and
            // it needs a handle, so checks made before one exists refresh nothing.
            if (IsHandleCreated)
                BeginInvoke(new Action(UpdateDisplay));
        };

        customBox.Dock = DockStyle.Fill;
        customButton.Dock = DockStyle.Right;
        customButton.Width = 64;
        customButton.Click += (_, _) => AddCustomValue();

        // Each Fill control is added before its edge-docked sibling, so the sibling claims its
        // edge and the Fill control takes the space left; the same holds for the list and this
        // row, and for display and arrow.
        var customRow = new Panel { Dock = DockStyle.Bottom, Height = 28, Padding = new Padding(2) };
        customRow.Controls.Add(customBox);
        customRow.Controls.Add(customButton);
        popupHost.Controls.Add(list);
        popupHost.Controls.Add(customRow);

        Controls.Add(display);
        Controls.Add(arrow);
        // Loc.Changed is static, so this subscription must be removed in Dispose, or the event
        // would keep the control alive.
        Loc.Changed += UpdateDisplay;
    }

    /// <summary>
    /// Checked items in list order; a null item becomes an empty string.
    /// </summary>
    public string[] Values => list.CheckedItems.Cast<object>().Select(item => item?.ToString() ?? "").ToArray();

    public string JoinedValues => string.Join(",", Values);

    public void SetDomain(IEnumerable<string> domain, IEnumerable<string>? selected = null)
    {
        // With no selection passed in, the current checks are kept across the rebuild, and blank
        // entries are dropped.
        var chosen = (selected ?? Values).Where(item => !string.IsNullOrWhiteSpace(item)).ToArray();
        Domain = ValueDomains.Merge(domain ?? Array.Empty<string>(), chosen).ToArray();
        suppressUpdate = true;
        list.BeginUpdate();
        list.Items.Clear();
        foreach (var value in Domain)
            list.Items.Add(value, chosen.Contains(value, StringComparer.OrdinalIgnoreCase));
        list.EndUpdate();
        suppressUpdate = false;
        UpdateDisplay();
    }

    /// <summary>
    /// Keeps the current Domain and replaces only which items are checked.
    /// </summary>
    public void SetValues(IEnumerable<string> values) => SetDomain(Domain, values);

    public void LoadFromText(string? text) =>
        SetValues((text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Loc.Changed -= UpdateDisplay;
            popup?.Dispose();
        }
        base.Dispose(disposing);
    }

    private void Toggle()
    {
        if (popup is { Visible: true })
        {
            popup.Close();
            return;
        }
        ShowPopup();
    }

    private void ShowPopup()
    {
        // Texts are set on each show, so a language change takes effect the next time the popup
        // opens.
        customButton.Text = Loc.T("button.add");
        customBox.PlaceholderText = Loc.T("multi.custom");
        popupHost.Size = new Size(Math.Max(Width, 240), ComputeHeight());
        if (popup == null)
        {
            popupItem = new ToolStripControlHost(popupHost)
            {
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                AutoSize = false,
            };
            popup = new ToolStripDropDown
            {
                AutoClose = true,
                DropShadowEnabled = true,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
            };
            popup.Items.Add(popupItem);
            // Attached once, because the popup is created once.
            popup.Closed += (_, _) => UpdateDisplay();
        }
        if (popupItem != null)
            popupItem.Size = popupHost.Size;
        popup.Show(this, 0, Height);
    }

    private int ComputeHeight()
    {
        // Zero items count as one row. 5 items give 5*18+8 = 98, plus 28 for the custom row, so
        // 126; 20 items give 368, capped at 300, so 328.
        int listHeight = Math.Max(list.Items.Count, 1) * 18 + 8;
        return Math.Min(300, listHeight) + 28;
    }

    private void AddCustomValue()
    {
        var text = customBox.Text.Trim();
        if (string.IsNullOrEmpty(text)) return;
        var selected = Values.ToList();
        // A value already selected in another case is not added twice, but it is still passed to
        // Merge.
        if (!selected.Contains(text, StringComparer.OrdinalIgnoreCase))
            selected.Add(text);
        customBox.Clear();
        SetDomain(ValueDomains.Merge(Domain, new[] { text }), selected);
        // Only the height is recomputed; the width stays as it was when the popup opened.
        popupHost.Size = new Size(popupHost.Width, ComputeHeight());
        if (popupItem != null)
            popupItem.Size = popupHost.Size;
    }

    private void UpdateDisplay()
    {
        if (suppressUpdate) return;
        var values = Values;
        display.Text = values.Length == 0 ? Loc.T("multi.none") : string.Join(", ", values);
        ValuesChanged?.Invoke();
    }
}
