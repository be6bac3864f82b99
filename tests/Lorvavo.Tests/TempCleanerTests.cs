/*
 * Builds throwaway folders under a per-test temp root and checks TempCleaner's scan and clean
 * passes. MakeFile sets both write and access times, since a file counts as stale only when
 * neither is recent. Scan fills each TempLocation's file count, byte total and note, and Clean
 * must remove exactly what Scan counted and report it in a CleanResult.
 */
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class TempCleanerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("lorvavo-clean-").FullName;
    /// <summary>
    /// Ten days back, past the week-long cutoff the tests rely on.
    /// </summary>
    private static readonly DateTime Old = DateTime.Now.AddDays(-10);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private string MakeFile(string rel, int size, DateTime write, DateTime access)
    {
        var path = Path.Combine(_root, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
        File.SetLastWriteTime(path, write);
        File.SetLastAccessTime(path, access);
        return path;
    }

    [Fact]
    public void Scan_and_Clean_remove_only_files_untouched_for_a_week()
    {
        var dir = Path.Combine(_root, "cache");
        var old1 = MakeFile("cache/old.log", 100, Old, Old);
        var old2 = MakeFile("cache/sub/old.bin", 50, Old, Old);
        var fresh = MakeFile("cache/new.log", 7, DateTime.Now, DateTime.Now);
        var read = MakeFile("cache/read.log", 9, Old, DateTime.Now);
        // Old, but under ShaderCache, so it is expected to survive.
        var shader = MakeFile("cache/ShaderCache/old.bin", 11, Old, Old);
        // A link out of the folder is never followed.
        var outside = MakeFile("outside/old.dat", 13, Old, Old);
        Directory.CreateSymbolicLink(Path.Combine(dir, "link"), Path.GetDirectoryName(outside)!);
        var emptyOld = Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName;
        Directory.SetLastWriteTime(emptyOld, Old);

        var loc = new List<TempLocation> { new() { Name = "test", Path = dir } };
        TempCleaner.Scan(loc);
        // Only old.log and sub/old.bin count: 100 + 50 = 150 bytes, with an empty note.
        Assert.Equal((2, 150L, ""), (loc[0].Files, loc[0].Bytes, loc[0].Note));

        var res = TempCleaner.Clean(loc);
        // The old empty subfolder goes too, and the third CleanResult value stays 0.
        Assert.Equal(new CleanResult(2, 150, 0), res);
        Assert.False(File.Exists(old1) || File.Exists(old2) || Directory.Exists(emptyOld));
        Assert.True(File.Exists(fresh) && File.Exists(read) && File.Exists(shader) && File.Exists(outside));
    }

    [Fact]
    public void A_location_that_is_not_a_safe_full_path_is_skipped()
    {
        var old = MakeFile("old.log", 100, Old, Old);
        // A relative path to the same root must be refused even though its file is old.
        var rel = Path.GetRelativePath(Environment.CurrentDirectory, _root);
        var loc = new List<TempLocation> { new() { Name = "rel", Path = rel } };

        TempCleaner.Scan(loc);
        Assert.Equal((0, "nije privremeni folder — preskočeno radi bezbednosti"), (loc[0].Files, loc[0].Note));
        Assert.Equal(new CleanResult(0, 0, 0), TempCleaner.Clean(loc));
        Assert.True(File.Exists(old));
    }

    [Fact]
    public void Only_a_folder_itself_named_like_temp_counts_as_the_users_temp()
    {
        Assert.True(TempCleaner.IsNamedTemp(@"C:\Users\bob\AppData\Local\Temp\"));
        // A temp-like name higher up the path does not make the folder itself a temp folder.
        Assert.False(TempCleaner.IsNamedTemp(@"C:\Users\tempuser\Documents"));
    }
}
