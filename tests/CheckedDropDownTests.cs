/*
 * Checks that CheckedDropDown puts domain values before extra ones, raises ValuesChanged,
 * round-trips its joined text, and shows "(none)" for null text.
 */
namespace ChartManager.Tests;

public class CheckedDropDownTests
{
    [Fact]
    public void KeepsChosenValuesAndRoundTripsTheText()
    {
        Loc.Initialize(AppLanguage.English);
        using var box = new CheckedDropDown();
        int changes = 0;
        box.ValuesChanged += () => changes++;

        box.SetDomain(["A", "B"], ["c"]);
        Assert.Equal(["A", "B", "c"], box.Domain);
        Assert.Equal(["c"], box.Values);
        Assert.True(changes > 0);

        // Entries are trimmed and blanks are dropped; "b" takes the domain's spelling "B", and the
        // result follows domain order.
        box.LoadFromText(" b , ,A");
        Assert.Equal("A,B", box.JoinedValues);
        box.LoadFromText(box.JoinedValues);
        Assert.Equal(["A", "B"], box.Values);

        box.LoadFromText(null);
        Assert.Equal("(none)", box.Controls.OfType<TextBox>().Single().Text);
    }
}
