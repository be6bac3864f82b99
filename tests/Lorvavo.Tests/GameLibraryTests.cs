using System.Diagnostics;
using System.Text.Json;
using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public sealed class GameLibraryTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lorvavo-games-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Write(string relative, string text)
    {
        var path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    private static string Acf(string id, string name, string dir) =>
        $"\"AppState\"\n{{\n\t\"appid\"\t\t\"{id}\"\n\t\"name\"\t\t\"{name}\"\n\t\"installdir\"\t\t\"{dir}\"\n}}\n";

    [Fact]
    public void ScanSteam_ReadsEveryLibraryAndNotesABrokenManifest()
    {
        var root = Path.Combine(_dir, "Steam");
        var lib2 = Path.Combine(_dir, "SteamLibrary");
        Write("Steam/steamapps/libraryfolders.vdf",
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{root}\"\n\t\t\"label\"\t\t\"\"\n\t\t\"apps\" {{ \"10\" \"1\" }}\n\t}}\n" +
            $"\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{lib2}\"\n\t}}\n}}\n");
        Write("Steam/steamapps/appmanifest_10.acf", Acf("10", "Counter-Strike", "Half-Life"));
        Write("Steam/steamapps/appmanifest_228980.acf", Acf("228980", "Steamworks Common Redistributables", "Steamworks Shared"));
        Write("SteamLibrary/steamapps/appmanifest_20.acf", Acf("20", "Team \\\"Fortress\\\"", "Team Fortress Classic"));
        Write("SteamLibrary/steamapps/appmanifest_30.acf", "\"AppState\"\n{\n\t\"appid\" \"30\n");

        var notes = new List<string>();
        var games = GameLibrary.ScanSteam(root, notes).OrderBy(g => g.Id).ToList();

        Assert.Equal(["steam-10", "steam-20"], games.Select(g => g.Id));
        var tf = games[1];
        Assert.Equal("Team \"Fortress\"", tf.Name);
        Assert.Equal(("Steam", "20", "steam://rungameid/20"), (tf.Source, tf.SteamAppId, tf.LaunchUri));
        Assert.Equal(Path.Combine(lib2, "steamapps", "common", "Team Fortress Classic"), tf.InstallDir);
        var note = Assert.Single(notes);
        Assert.StartsWith("Steam: greška pri čitanju — appmanifest_30.acf", note);
    }

    [Fact]
    public void ParseLibraryFolders_ReadsTheOldFormatWithEscapedPaths()
    {
        var text = "\"LibraryFolders\"\n{\n\t\"TimeNextStatsReport\"\t\t\"1700000000\"\n\t\"ContentStatsID\"\t\t\"-42\"\n\t\"1\"\t\t\"D:\\\\Games\\\\Steam\"\n}\n";
        Assert.Equal([@"D:\Games\Steam"], GameLibrary.ParseLibraryFolders(text));
    }

    [Fact]
    public void ScanEpic_ReadsManifestsAndNotesABrokenOne()
    {
        var install = Path.Combine(_dir, "Epic Games", "Fortnite");
        Write("Manifests/A1.item", $$"""
            { "DisplayName": "Fortnite", "InstallLocation": {{JsonSerializer.Serialize(install)}}, "AppName": "Fortnite",
              "CatalogItemId": "4fe75bbc5a674f4f9b356b5c90567da5",
              "LaunchExecutable": "FortniteGame/Binaries/Win64/FortniteLauncher.exe" }
            """);
        Write("Manifests/B2.item", "{ \"DisplayName\": \"Broken\", ");

        var notes = new List<string>();
        var g = Assert.Single(GameLibrary.ScanEpic(Path.Combine(_dir, "Manifests"), notes));

        Assert.Equal(("epic-Fortnite", "Fortnite", "Epic", install), (g.Id, g.Name, g.Source, g.InstallDir));
        Assert.Equal(Path.Combine(install, "FortniteGame", "Binaries", "Win64", "FortniteLauncher.exe"), g.ExePath);
        Assert.Equal("com.epicgames.launcher://apps/Fortnite?action=launch&silent=true", g.LaunchUri);
        Assert.StartsWith("Epic: greška pri čitanju — B2.item", Assert.Single(notes));
    }

    [Theory]
    [InlineData("/games/Foo", "/games/Foo/")]
    [InlineData("/games/Foo//", "/games/Foo/")]
    [InlineData(null, null)]
    public void NormalizeDir_GivesTheFullPathWithOneTrailingSeparator(string? dir, string? expected)
    {
        Assert.Equal(expected?.Replace('/', Path.DirectorySeparatorChar), GameLibrary.NormalizeDir(dir));
    }

    [Fact]
    public void FindRunning_PrefersTheExeThenTheWindowedProcessInsideTheGameFolder()
    {
        var sibling = new ProcInfo { Pid = 1, Path = "/games/Foo2/foo.exe", WorkingSet = 900, Windows = [new(1, 1, "x")] };
        var helper = new ProcInfo { Pid = 2, Path = "/games/Foo/crash.exe", WorkingSet = 800 };
        var game = new ProcInfo { Pid = 3, Path = "/games/Foo/bin/game.exe", WorkingSet = 500, Windows = [new(3, 3, "Foo")] };
        var launcher = new ProcInfo { Pid = 4, Path = "/games/Foo/launcher.exe", WorkingSet = 100 };
        var all = new List<ProcInfo> { sibling, helper, game, launcher };

        Assert.Same(game, GameLibrary.FindRunning(new GameEntry { InstallDir = "/games/Foo" }, all));
        Assert.Same(launcher, GameLibrary.FindRunning(new GameEntry { ExePath = "/GAMES/Foo/LAUNCHER.exe", InstallDir = "/games/Foo" }, all));
        Assert.Null(GameLibrary.FindRunning(new GameEntry { InstallDir = "/games/Foo" }, [sibling]));
    }

    [Fact]
    public void FriendlyName_UsesTheProductNameElseTheFileName()
    {
        Assert.Equal("Some Game", GameDetector.FriendlyName(Path.Combine(_dir, "Some Game.exe")));
        var dll = typeof(FactAttribute).Assembly.Location;
        var product = FileVersionInfo.GetVersionInfo(dll).ProductName!.Trim();
        Assert.NotEqual(Path.GetFileNameWithoutExtension(dll), product);
        Assert.Equal(product, GameDetector.FriendlyName(dll));
    }

    [Theory]
    [InlineData(@"D:\SteamLibrary\steamapps\common\Hades\x64\Hades.exe", true)]
    [InlineData(@"C:\Program Files\Epic Games\Launcher\Portal\Binaries\Win64\EpicGamesLauncher.exe", false)]
    [InlineData(@"D:\SteamLibrary\steamapps\common\Overwolf\Overwolf.exe", false)]
    [InlineData(@"C:\Program Files (x86)\Steam\steam.exe", false)]
    public void InLauncherLibrary_TakesGamesAndLeavesLaunchersOut(string exe, bool expected)
    {
        Assert.Equal(expected, GameDetector.InLauncherLibrary(exe));
    }
}
