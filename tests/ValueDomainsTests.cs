/*
 * Tests ValueDomains. ScanWorkspace gathers six value lists from files that hold JSON objects and
 * empties the lists when the folder is missing. FromCharts and Merge combine values
 * case-insensitively. Runways holds 144 designators, four per heading from 01 to 36.
 */
using System.Text.Json.Nodes;

namespace ChartManager.Tests;

public class ValueDomainsTests
{
    [Fact]
    public void ScanWorkspaceCollectsTheSixListsFromAirportObjects()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "a.json"), """{"country_code":"US","country_name":"United States","state_province_code":"CA","state_province_name":"California","icao_code":"K2","parsed_cycle":2401}""");
            // A blank icao_code is ignored, and b.json has no names, so only the values from
            // a.json appear in those lists.
            File.WriteAllText(Path.Combine(folder, "b.json"), """{"country_code":"CN","icao_code":" "}""");
            File.WriteAllText(Path.Combine(folder, "bad.json"), "{ broken");
            // A top-level array is not an airport object, so ZZ never appears.
            File.WriteAllText(Path.Combine(folder, "list.json"), """[{"country_code":"ZZ"}]""");

            ValueDomains.ScanWorkspace(folder);
            Assert.Equal(["CN", "US"], ValueDomains.CountryCodes);
            Assert.Equal(["United States"], ValueDomains.CountryNames);
            Assert.Equal(["CA"], ValueDomains.StateCodes);
            Assert.Equal(["California"], ValueDomains.StateNames);
            Assert.Equal(["K2"], ValueDomains.IcaoRegionCodes);
            // The numeric cycle 2401 is stored as the text "2401".
            Assert.Equal(["2401"], ValueDomains.Cycles);

            // Scanning a missing folder resets every list to empty rather than keeping the earlier
            // values.
            ValueDomains.ScanWorkspace(Path.Combine(folder, "missing"));
            Assert.Empty(ValueDomains.CountryCodes);
            Assert.Empty(ValueDomains.Cycles);
        }
        finally { Directory.Delete(folder, true); }
    }

    [Fact]
    public void FromChartsMergeAndRunwaysKeepTheirOrder()
    {
        var charts = JsonNode.Parse("""[{"fuel":["b","A"," "]},{"fuel":"a"},{"fuel":null},5]""")!.AsArray();
        // Both arrays and single strings count, while blank, null and non-object entries are
        // skipped. "a" duplicates "A", so the first spelling met, "A", is kept, and the result is
        // ordered case-insensitively.
        Assert.Equal(["A", "b"], ValueDomains.FromCharts(charts, "fuel"));
        Assert.Empty(ValueDomains.FromCharts(null, "fuel"));
        // Merge keeps the first list's spelling and order, appends new values from the second list
        // and drops blanks; "A" duplicates "a".
        Assert.Equal(["a", "B", "c"], ValueDomains.Merge(["a", "B"], ["A", "c", " "]));
        Assert.Equal(144, ValueDomains.Runways.Length);
        Assert.Equal(["01", "01L", "01C", "01R", "02"], ValueDomains.Runways.Take(5));
        Assert.Equal("36R", ValueDomains.Runways.Last());
    }
}
