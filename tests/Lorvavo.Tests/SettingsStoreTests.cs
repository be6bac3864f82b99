/*
 * Round-trips SettingsStore data through a real settings.json in a per-test temporary folder,
 * which Dispose deletes with its contents. Each test builds a new store on that path, so Load sees
 * only what an earlier Save or the test itself wrote. The cases are a reload of saved values,
 * missing or partial input that must keep defaults, and unparsable JSON that must be set aside.
 */
using Lorvavo.Services;

namespace Lorvavo.Tests;

public sealed class SettingsStoreTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lorvavo-settings-").FullName;
    private string FilePath => Path.Combine(_dir, "settings.json");

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void SavedSettingsLoadBack()
    {
        var store = new SettingsStore(FilePath);
        store.Data.Theme = "light";
        store.Data.Overlay.Hotkey = false;
        store.Data.LastUpdateCheck = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
        store.Save();

        var again = new SettingsStore(FilePath);
        again.Load();
        Assert.Equal("light", again.Data.Theme);
        Assert.False(again.Data.Overlay.Hotkey);
        Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc), again.Data.LastUpdateCheck);
        // Save must not leave a .tmp file beside the settings file.
        Assert.False(File.Exists(FilePath + ".tmp"));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("null")]
    [InlineData("{\"Theme\":\"light\"}")]
    public void MissingFileOrPropertiesKeepDefaults(string? json)
    {
        // The null case writes no file at all; the literal null and a one-property object must
        // leave every other setting at its default and produce no .broken copy.
        if (json != null) File.WriteAllText(FilePath, json);
        var store = new SettingsStore(FilePath);
        store.Load();
        Assert.True(store.Data.AutoCheckUpdates);
        Assert.True(store.Data.GmCloseList);
        Assert.Equal("sr", store.Data.Language);
        Assert.False(File.Exists(FilePath + ".broken"));
    }

    [Fact]
    public void BrokenFileIsKeptAsBrokenAndDefaultsUsed()
    {
        File.WriteAllText(FilePath, "{\"Theme\": \"light\",");
        var store = new SettingsStore(FilePath);
        store.Load();
        Assert.Equal("dark", store.Data.Theme);
        Assert.Equal("{\"Theme\": \"light\",", File.ReadAllText(FilePath + ".broken"));
    }
}
