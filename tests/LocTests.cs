/*
 * Tests the static Loc string table. Setting a language raises Changed only when the language
 * actually changes, and JsonPropertyBag rows then take the new labels. A lang/strings.json
 * override beside the test binaries replaces single entries per language; texts that are missing
 * or empty fall back.
 */
using System.Text.Json.Nodes;

// Loc and ValueDomains are static, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChartManager.Tests;

public class LocTests
{
    [Fact]
    public void SwitchingTheLanguageRelabelsTextsAndRows()
    {
        Loc.Initialize(AppLanguage.Chinese);
        Assert.Equal("标识", Loc.T("cat.identity"));
        int changes = 0;
        Action count = () => changes++;
        Loc.Changed += count;
        try
        {
            Loc.Set(AppLanguage.English);
            // Setting the language that is already active must not raise Changed again, so the
            // count stays at 1.
            Loc.Set(AppLanguage.English);
        }
        finally { Loc.Changed -= count; }
        Assert.Equal(1, changes);
        Assert.Equal("Identity", Loc.T("cat.identity"));
        var name = new JsonPropertyBag(new JsonObject { ["name"] = "A" }).GetProperties()["name"];
        Assert.Equal("Name", name.DisplayName);
        Assert.Equal("name - Name of the airport.", name.Description);
    }

    [Fact]
    public void OverrideFileReplacesTextsAndMissingOnesFallBack()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "lang");
        Directory.CreateDirectory(folder);
        // Each key maps language codes to texts; "ja" for test.english is present but empty.
        File.WriteAllText(Path.Combine(folder, "strings.json"),
            """{"cat.identity":{"en":"Who"},"test.english":{"en":"Only English","ja":""},"test.format":{"en":"{1}"}}""");
        try
        {
            Loc.Initialize(AppLanguage.Japanese);
            // The override has no Japanese text for cat.identity, so the built-in Japanese text
            // stays.
            Assert.Equal("識別", Loc.T("cat.identity"));
            Assert.Equal("Only English", Loc.T("test.english"));
            // An unknown key comes back as the key itself.
            Assert.Equal("no.such.key", Loc.T("no.such.key"));
            // A pattern that cannot be filled with the given arguments comes back as is, without
            // throwing.
            Assert.Equal("{1}", Loc.F("test.format", "x"));
            Loc.Set(AppLanguage.English);
            Assert.Equal("Who", Loc.T("cat.identity"));
            Assert.Equal("Position", Loc.T("cat.position"));
        }
        finally
        {
            // The override file and the language are reset so that later tests see the built-in
            // strings.
            Directory.Delete(folder, true);
            Loc.Initialize(AppLanguage.English);
        }
    }
}
