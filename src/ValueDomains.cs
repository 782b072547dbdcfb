/*
 * Holds the value lists offered for chart and airport fields. Fixed lists are set at startup,
 * while the country, state, region and cycle lists start empty and are filled only by
 * ScanWorkspace, which reads the top-level JSON files in the Airports folder. ForAirportField maps
 * a field key to one of these lists, reading the scanned properties at call time, so lookups made
 * before a scan get empty lists. FromCharts and Merge build value lists from loaded chart data and
 * combine them, removing duplicates without regard to case.
 */
using System.Text.Json.Nodes;

namespace ChartManager;

internal static class ValueDomains
{
    public static readonly string[] Categories = ["APT", "DEP", "ARR", "APP", "REF"];
    public static readonly string[] Providers = ["STD", "CAO", "VFR"];
    public static readonly string[] TypeCodes =
    [
        "01","02","03","04","05","06","08","11","15","23","25",
        "1A","1B","1C","1D","1E","1F","1J","1K","1L","1M","1P",
        "6J","6K","6L","6M","6P","6Q",
        "AA","AF","AP","AQ","B","G","G2","GG","GP","J","J2","JG",
        "N","P","P1","R","RP","RS","S","VF"
    ];

    public static readonly string[] AirportTypes =
    [
        "Public/civil",
        "Military/non-civil",
        "Private",
        "Jointly operated public/military"
    ];

    public static readonly string[] DatumCodes = ["WGE", "NAR", "U"];

    public static readonly string[] TimeZones =
    [
        "-12:45=UTC","-12:00=UTC","-11:00=UTC","-10:30=UTC","-10:00=UTC","-9:30=UTC",
        "-9:00=UTC","-8:00=UTC","-7:00=UTC","-6:30=UTC","-6:00=UTC","-5:45=UTC","-5:30=UTC",
        "-5:00=UTC","-4:30=UTC","-4:00=UTC","-3:30=UTC","-3:00=UTC","-2:00=UTC","-1:00=UTC",
        "0:00=UTC","+1:00=UTC","+2:00=UTC","+3:00=UTC","+3:30=UTC","+4:00=UTC","+5:00=UTC",
        "+6:00=UTC","+7:00=UTC","+8:00=UTC","+9:00=UTC","+9:30=UTC","+10:00=UTC","+11:00=UTC"
    ];

    public static readonly string[] FuelTypes =
    [
        "JET","JET A","JET A-1","Jet A+","JET B","JET 4","JET 5","Mogas","73 octane",
        "80-87 octane","100 low lead (LL) octane","100-130 octane","115-145 octane","Unspecified"
    ];

    public static readonly string[] Oxygen = ["High Pressure", "High Pressure Bottle", "Low Pressure", "Low Pressure Bottle", "Unspecified"];
    public static readonly string[] Repairs = ["Minor Airframe", "Major Airframe", "Minor Engine", "Major Engine"];

    /// <summary>
    /// Replaced, not appended to, on each ScanWorkspace call; these stay empty until the first
    /// scan.
    /// </summary>
    public static IReadOnlyList<string> CountryCodes { get; private set; } = Array.Empty<string>();
    public static IReadOnlyList<string> CountryNames { get; private set; } = Array.Empty<string>();
    public static IReadOnlyList<string> StateCodes { get; private set; } = Array.Empty<string>();
    public static IReadOnlyList<string> StateNames { get; private set; } = Array.Empty<string>();
    public static IReadOnlyList<string> IcaoRegionCodes { get; private set; } = Array.Empty<string>();
    public static IReadOnlyList<string> Cycles { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Built once during static initialization and does not depend on any other field.
    /// </summary>
    public static readonly string[] Runways = BuildRunways();

    /// <summary>
    /// Keys not listed here, including any misspelled key, yield an empty list rather than an
    /// error.
    /// </summary>
    public static IReadOnlyList<string> ForAirportField(string key) => key switch
    {
        "airport_type" => AirportTypes,
        "datum_code" => DatumCodes,
        "time_zone" => TimeZones,
        "fuel_types" => FuelTypes,
        "oxygen" => Oxygen,
        "repairs" => Repairs,
        "country_code" => CountryCodes,
        "country_name" => CountryNames,
        "state_province_code" => StateCodes,
        "state_province_name" => StateNames,
        "icao_code" => IcaoRegionCodes,
        "parsed_cycle" => Cycles,
        _ => Array.Empty<string>()
    };

    public static bool IsMultiValueAirportField(string key) => key is "fuel_types" or "oxygen" or "repairs";
    public static bool IsExclusiveAirportField(string key) => key is "airport_type" or "datum_code";

    /// <summary>
    /// Collects the distinct non-blank values of one key across all airport objects. Array values
    /// add each item, and scalar values add their text. Entries that are not objects are skipped.
    /// Duplicates are compared without regard to case, so the first spelling wins: "Jet A" then
    /// "JET A" keeps only "Jet A". The result is then sorted.
    /// </summary>
    public static List<string> FromCharts(JsonArray? charts, string key)
    {
        List<string> result = [];
        if (charts is null) return result;
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        void Add(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value) && seen.Add(value)) result.Add(value);
        }
        foreach (var airport in charts.OfType<JsonObject>())
        {
            var node = airport[key];
            if (node is JsonArray values)
                foreach (var item in values) Add(item?.ToString());
            else Add(node?.ToString());
        }
        result.Sort(StringComparer.OrdinalIgnoreCase);
        return result;
    }

    /// <summary>
    /// Runs lazily. It yields the values of first in their order, then any new values from second,
    /// and skips blanks and case-insensitive repeats.
    /// </summary>
    public static IEnumerable<string> Merge(IEnumerable<string> first, IEnumerable<string> second)
    {
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (string v in first.Concat(second))
            if (!string.IsNullOrWhiteSpace(v) && seen.Add(v)) yield return v;
    }

    /// <summary>
    /// Scans the Airports folder and collects country, state, ICAO region and cycle values
    /// from the airport files. The scan is bounded by a file count and a time limit.
    /// </summary>
    public static void ScanWorkspace(string? airportsPath, int maxFiles = 2500, int maxMilliseconds = 4000)
    {
        // Sorted sets both remove repeats without regard to case and give the published lists
        // their sorted order.
        SortedSet<string> countryCodes = new(StringComparer.OrdinalIgnoreCase);
        SortedSet<string> countryNames = new(StringComparer.OrdinalIgnoreCase);
        SortedSet<string> stateCodes = new(StringComparer.OrdinalIgnoreCase);
        SortedSet<string> stateNames = new(StringComparer.OrdinalIgnoreCase);
        SortedSet<string> icaoRegionCodes = new(StringComparer.OrdinalIgnoreCase);
        SortedSet<string> cycles = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            // A null or missing path returns here. The finally block still runs and resets every
            // scanned list to empty.
            if (!Directory.Exists(airportsPath)) return;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            int count = 0;
            foreach (string file in Directory.EnumerateFiles(airportsPath, "*.json", SearchOption.TopDirectoryOnly))
            {
                // The check runs before each file is read, so at most maxFiles files are parsed. A
                // single slow file can still push the total time past maxMilliseconds.
                if (count++ >= maxFiles || sw.ElapsedMilliseconds > maxMilliseconds) break;
                JsonObject? airport;
                // Unreadable or malformed files are skipped. A file whose root is not an object
                // parses to null and is skipped on the next line.
                try { airport = JsonNode.Parse(File.ReadAllText(file)) as JsonObject; }
                catch { continue; }
                if (airport is null) continue;
                Collect(airport, "country_code", countryCodes); Collect(airport, "country_name", countryNames);
                Collect(airport, "state_province_code", stateCodes); Collect(airport, "state_province_name", stateNames);
                Collect(airport, "icao_code", icaoRegionCodes); Collect(airport, "parsed_cycle", cycles);
            }
        }
        catch { }
        finally
        {
            // Publishes whatever was gathered, even after an early return or a swallowed
            // exception, so a partial scan still replaces the earlier lists.
            CountryCodes = [.. countryCodes]; CountryNames = [.. countryNames]; StateCodes = [.. stateCodes];
            StateNames = [.. stateNames]; IcaoRegionCodes = [.. icaoRegionCodes]; Cycles = [.. cycles];
        }
    }

    private static void Collect(JsonObject airport, string key, SortedSet<string> target)
    {
        string? v = airport[key]?.ToString();
        if (!string.IsNullOrWhiteSpace(v)) target.Add(v);
    }

    /// <summary>
    /// Produces 144 entries for numbers 1 to 36, each zero-padded, with L, C and R variants. For 7
    /// it adds "07", "07L", "07C" and "07R".
    /// </summary>
    private static string[] BuildRunways()
    {
        List<string> values = [];
        for (int number = 1; number <= 36; number++)
        {
            string n = number.ToString("00");
            values.Add(n); values.Add(n + "L"); values.Add(n + "C"); values.Add(n + "R");
        }
        return values.ToArray();
    }
}
