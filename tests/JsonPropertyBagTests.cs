/*
 * Tests how JsonPropertyBag maps JSON fields to grid rows: drop-down converters for fields with a
 * value domain, a modal list editor for arrays, and the conversion of typed text back into JSON.
 * The nested Grid class implements both the descriptor context and the editor service, so
 * EditValue can be called directly.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows.Forms.Design;

namespace ChartManager.Tests;

public class JsonPropertyBagTests
{
    /// <summary>
    /// Each call builds a fresh bag over the given object, so edits made through a row land in that
    /// same JsonObject.
    /// </summary>
    private static PropertyDescriptor Row(JsonObject json, string key) => new JsonPropertyBag(json).GetProperties()[key];

    [Fact]
    public void DomainFieldsGetDropdownsAndOthersThePlainConverter()
    {
        var json = new JsonObject { ["airport_type"] = "Private", ["time_zone"] = "+8:00=UTC", ["name"] = "A" };
        var airportType = Row(json, "airport_type").Converter;
        // airport_type offers AirportTypes and rejects other text; time_zone offers TimeZones but
        // also accepts typed text outside the list.
        Assert.Equal(ValueDomains.AirportTypes, airportType.GetStandardValues().Cast<string>());
        Assert.True(airportType.GetStandardValuesExclusive());
        var timeZone = Row(json, "time_zone").Converter;
        Assert.Equal(ValueDomains.TimeZones, timeZone.GetStandardValues().Cast<string>());
        Assert.False(timeZone.GetStandardValuesExclusive());
        Assert.IsNotType<DomainConverter>(Row(json, "name").Converter);
    }

    /// <summary>
    /// OK returns the list with Mogas added by Grid.ShowDialog, while Cancel keeps the original
    /// text.
    /// </summary>
    [Theory]
    [InlineData(DialogResult.OK, "JET A-1,Mogas")]
    [InlineData(DialogResult.Cancel, "JET A-1")]
    public void ListFieldsAreEditedInTheModalDialog(DialogResult answer, string expected)
    {
        var row = Row(new JsonObject { ["fuel_types"] = new JsonArray("JET A-1") }, "fuel_types");
        var editor = Assert.IsType<StringListEditor>(row.GetEditor(typeof(UITypeEditor)));
        // The same object serves as the context and as the service provider.
        var grid = new Grid(row, answer);
        Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(grid));
        Assert.Equal(expected, editor.EditValue(grid, grid, row.GetValue(null)));
    }

    [Fact]
    public void RowsFollowTheKeysAndSetValueRetypesTheText()
    {
        Loc.Initialize(AppLanguage.English);
        var json = JsonNode.Parse("""{"name":"A","customs":true,"fuel_types":[1,"x"],"notes":null,"extra":"e"}""")!.AsObject();
        var rows = new JsonPropertyBag(json).GetProperties();
        // The rows follow the key order of the JSON text, not a fixed field order.
        Assert.Equal(["name", "customs", "fuel_types", "notes", "extra"], rows.Cast<PropertyDescriptor>().Select(row => row.Name));
        Assert.Equal(["Identity", "Services", "Services", "Other", "Other"], rows.Cast<PropertyDescriptor>().Select(row => row.Category));
        Assert.Equal(typeof(bool), rows["customs"].PropertyType);
        Assert.Equal(true, rows["customs"].GetValue(null));
        Assert.Equal(typeof(string), rows["name"].PropertyType);
        // Array elements of mixed kinds are joined with commas, so 1 and "x" give "1,x".
        Assert.Equal("1,x", rows["fuel_types"].GetValue(null));

        // The grid shows numbers as JSON text, so a comma-decimal culture must read "2.5" back unchanged.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new("de-DE");
        try
        {
            // Text that reads as a JSON literal keeps its type: true stays a boolean, and 5 and
            // 2.5 stay numbers even though de-DE uses a comma as its decimal separator. Anything
            // else, such as B, is stored as a JSON string.
            foreach (var (text, stored) in new[] { ("true", "true"), ("5", "5"), ("2.5", "2.5"), ("B", "\"B\"") })
            {
                rows["name"].SetValue(null, text);
                Assert.Equal(stored, json["name"]!.ToJsonString());
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // List text is split on commas, trimmed and stripped of blanks, so " JET , ,Mogas "
        // becomes ["JET","Mogas"].
        rows["fuel_types"].SetValue(null, " JET , ,Mogas ");
        Assert.Equal("""["JET","Mogas"]""", json["fuel_types"]!.ToJsonString());
        // Whitespace-only text keeps the key but stores JSON null rather than removing it.
        rows["notes"].SetValue(null, "  ");
        Assert.True(json.ContainsKey("notes"));
        Assert.Null(json["notes"]);
    }

    /// <summary>The grid as the editor sees it: it checks Mogas in the dialog's list and answers as told.</summary>
    private sealed class Grid(PropertyDescriptor row, DialogResult answer) : ITypeDescriptorContext, IWindowsFormsEditorService
    {
        public IContainer? Container => null;
        public object? Instance => null;
        public PropertyDescriptor PropertyDescriptor => row;
        public bool OnComponentChanging() => true;
        public void OnComponentChanged() { }
        /// <summary>
        /// The object returns itself only for the editor service; every other service request gets
        /// null.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        public void CloseDropDown() { }
        public void DropDownControl(Control control) { }

        public DialogResult ShowDialog(Form dialog)
        {
            // The method ticks Mogas alongside the values already checked, as a user would, and
            // then answers OK or Cancel as the test requires.
            var list = dialog.Controls.OfType<CheckedDropDown>().Single();
            list.SetValues(list.Values.Append("Mogas"));
            return answer;
        }
    }
}
