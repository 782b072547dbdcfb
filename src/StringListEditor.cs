/*
 * Edits a list-valued grid row in a small modal dialog with a CheckedDropDown, seeded with the
 * field's value domain and the row's comma-separated text.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace ChartManager;

/// <summary>列表字段的编辑器：在小对话框里用 <see cref="CheckedDropDown"/> 勾选或加入自定义值。</summary>
internal sealed class StringListEditor : UITypeEditor
{
    // Modal, not DropDown: under Mono the grid's drop-down area closes and disposes a hosted
    // CheckedDropDown as soon as its own popup is used.
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context) => UITypeEditorEditStyle.Modal;

    public override object? EditValue(ITypeDescriptorContext? context, IServiceProvider provider, object? value)
    {
        // Without the editor service there is nothing to show the dialog, so the value comes back
        // unchanged.
        if (provider.GetService(typeof(IWindowsFormsEditorService)) is not IWindowsFormsEditorService service) return value;
        var values = new CheckedDropDown { Dock = DockStyle.Top };
        // A missing context or descriptor falls back to an empty field name.
        values.SetDomain(ValueDomains.ForAirportField(context?.PropertyDescriptor?.Name ?? ""));
        values.LoadFromText(value?.ToString());
        var ok = new Button { Text = Loc.T("button.ok"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        // JsonPropertyBagTests expects OK to give "JET A-1,Mogas" and Cancel to keep "JET A-1".
        using var dialog = new Form
        {
            Text = context?.PropertyDescriptor?.DisplayName,
            Font = Loc.UiFont(),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            ClientSize = new Size(300, 64),
            AcceptButton = ok,
        };
        dialog.Controls.Add(values);
        dialog.Controls.Add(ok);
        // JoinedValues is read in the return expression, before the using declaration disposes the
        // dialog and the list inside it.
        return service.ShowDialog(dialog) == DialogResult.OK ? values.JoinedValues : value;
    }
}
