/*
 * Builds a temporary workspace with two valid airport files and one broken file. It then checks
 * that MainForm lists only the valid files, by name, offers the country codes scanned from all
 * files, and writes a grid edit back to disk.
 */
using System.Reflection;
using System.Text.Json.Nodes;

namespace ChartManager.Tests;

public class MainFormTests
{
    [Fact]
    public void ListsAirportsSavesGridEditsAndOffersScannedCodes()
    {
        // The folder is named from a new GUID, and its parent is deleted in the finally block.
        var airports = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Airports")).FullName;
        try
        {
            File.WriteAllText(Path.Combine(airports, "ZBAA.json"), """{"name":"Capital","country_code":"CN"}""");
            File.WriteAllText(Path.Combine(airports, "RJTT.json"), """{"name":"Haneda","country_code":"JP"}""");
            File.WriteAllText(Path.Combine(airports, "BAD.json"), "{ broken");
            Loc.Initialize(AppLanguage.English);
            ValueDomains.ScanWorkspace(airports);
            using var form = new MainForm(airports);
            var files = form.Controls.OfType<ListBox>().Single();
            var grid = form.Controls.OfType<PropertyGrid>().Single();
            // BAD.json fails to parse and is left out; the names are sorted, so RJTT comes before
            // ZBAA.
            Assert.Equal(["RJTT.json", "ZBAA.json"], files.Items.Cast<string>());

            // Setting the index raises SelectedIndexChanged, which loads ZBAA.json into the grid.
            files.SelectedIndex = 1;
            var rows = ((JsonPropertyBag)grid.SelectedObject).GetProperties();
            Assert.Equal(["CN", "JP"], rows["country_code"].Converter.GetStandardValues().Cast<string>());
            rows["name"].SetValue(grid.SelectedObject, "Capital Intl");
            // OnPropertyValueChanged is protected, so reflection is used to raise
            // PropertyValueChanged as a real edit would, which runs SaveAirport.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(grid, [new PropertyValueChangedEventArgs(null, "Capital")]);
            Assert.Equal("Capital Intl", JsonNode.Parse(File.ReadAllText(Path.Combine(airports, "ZBAA.json")))!["name"]!.ToString());
        }
        finally { Directory.Delete(Path.GetDirectoryName(airports)!, true); }
    }
}
