/*
 * Lists the folders that hold leftover temporary files, measures what could go in them, and
 * deletes it. The caller gets the list from DefaultLocations, can pass it to Scan to fill in sizes
 * and notes, and then passes it to Clean. Scan and Clean each walk the disk again from scratch, so
 * the amounts deleted can differ from what Scan reported. Both apply the same gates before a
 * folder is touched: CanClean, the admin check and existence. Both use EnumerateOldFiles, which
 * skips reparse points and graphics-cache folders.
 */
namespace Lorvavo.Services;

public sealed class TempLocation
{
    public string Name { get; init; } = "";
    public string Path { get; init; } = "";
    public bool NeedsAdmin { get; init; }
    public bool MustBeNamedTemp { get; init; }

    /// <summary>
    /// Scan resets and fills these three; Clean neither reads nor updates them.
    /// </summary>
    public long Bytes { get; set; }
    public int Files { get; set; }
    public string Note { get; set; } = "";

    public string SizeText => Models.AppGroup.FormatBytes(Bytes);
    public string FilesText => Loc.T("{0} fajlova", Files);
}

/// <summary>
/// FreedBytes adds up each file's size read just before its delete; Skipped counts files whose
/// delete threw.
/// </summary>
public sealed record CleanResult(int Deleted, long FreedBytes, int Skipped);

/// <summary>
/// Stuff Windows leaves behind for no good reason. Only folders whose entire purpose is to
/// hold such leftovers are touched, and only files nobody has looked at for a week, so a
/// program still running is never affected.
/// </summary>
public static class TempCleaner
{
    /// <summary>
    /// A file must be older than this by both its last write and its last access time; empty
    /// subfolders are judged by last write time only.
    /// </summary>
    public static readonly TimeSpan MinAge = TimeSpan.FromDays(7);

    public static List<TempLocation> DefaultLocations()
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        return new List<TempLocation>
        {
            new()
            {
                // %TEMP% comes from the environment, so it is only cleaned if its last path
                // segment looks like a temp folder; a trailing backslash is harmless because
                // IsNamedTemp drops empty segments.
                Name = Loc.T("Privremeni fajlovi korisnika (%TEMP%)"),
                Path = Path.GetTempPath(),
                MustBeNamedTemp = true
            },
            new()
            {
                Name = Loc.T("Izveštaji o padovima aplikacija"),
                Path = Path.Combine(local, "CrashDumps")
            },
            new()
            {
                Name = Loc.T("Windows izveštaji o greškama (arhiva)"),
                Path = Path.Combine(local, @"Microsoft\Windows\WER\ReportArchive")
            },
            new()
            {
                Name = Loc.T("Windows izveštaji o greškama (red čekanja)"),
                Path = Path.Combine(local, @"Microsoft\Windows\WER\ReportQueue")
            },
            new()
            {
                Name = Loc.T("Windows privremeni fajlovi (C:\\Windows\\Temp)"),
                Path = Path.Combine(windows, "Temp"),
                NeedsAdmin = true
            }
        };
    }

    /// <summary>A safe folder is a real path that is not a drive, not a user folder and not Windows.</summary>
    internal static bool IsSafeRoot(string? path)
    {
        // Relative paths are rejected outright, so the result never depends on the current
        // directory.
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path)) return false;
        string full;
        // The trailing backslash is trimmed so the path compares equal to the blocked entries,
        // which are trimmed the same way.
        try { full = Path.GetFullPath(path).TrimEnd('\\'); }
        catch { return false; }

        // Rejects drive roots: "C:\" trims to "C:", length 2; a UNC share root equals its own
        // GetPathRoot.
        if (full.Length <= 3 || Path.GetPathRoot(full)?.TrimEnd('\\') == full) return false;

        static string Norm(Environment.SpecialFolder f) => Environment.GetFolderPath(f).TrimEnd('\\');
        // The last entry is "<drive>\Users" on the same drive as the path being checked.
        var blocked = new[]
        {
            Norm(Environment.SpecialFolder.UserProfile),
            Norm(Environment.SpecialFolder.Windows),
            Norm(Environment.SpecialFolder.System),
            Norm(Environment.SpecialFolder.ProgramFiles),
            Norm(Environment.SpecialFolder.ProgramFilesX86),
            Norm(Environment.SpecialFolder.LocalApplicationData),
            Norm(Environment.SpecialFolder.ApplicationData),
            Norm(Environment.SpecialFolder.Desktop),
            Norm(Environment.SpecialFolder.MyDocuments),
            Norm(Environment.SpecialFolder.CommonApplicationData),
            Path.Combine(Path.GetPathRoot(full) ?? @"C:\", "Users").TrimEnd('\\')
        };
        foreach (var b in blocked)
        {
            if (b.Length == 0) continue;
            // Rejects a blocked folder and any ancestor of it, so "C:\Users\x\AppData" fails
            // because it contains LocalApplicationData. Descendants such as
            // "...\AppData\Local\Temp" still pass.
            if (full.Equals(b, StringComparison.OrdinalIgnoreCase) ||
                b.StartsWith(full + @"\", StringComparison.OrdinalIgnoreCase))
                return false;
        }
        return true;
    }

    /// <summary>The user's %TEMP%: only ever an entry named like a temp folder.</summary>
    internal static bool IsNamedTemp(string? path)
    {
        // Returns false for a null or empty path.
        if (string.IsNullOrEmpty(path)) return false;
        // Only the last segment, the folder itself, is matched, so "C:\Users\x\AppData\Local\Temp"
        // passes on its "Temp" segment while "C:\Users\tempuser\Documents" does not.
        return path.Split('\\', StringSplitOptions.RemoveEmptyEntries).TakeLast(1)
                   .Any(s => s.StartsWith("temp", StringComparison.OrdinalIgnoreCase) ||
                             s.StartsWith("tmp", StringComparison.OrdinalIgnoreCase) ||
                             s.EndsWith("temp", StringComparison.OrdinalIgnoreCase) ||
                             s.EndsWith("tmp", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The named-temp test applies only to locations flagged MustBeNamedTemp.
    /// </summary>
    private static bool CanClean(TempLocation l) => IsSafeRoot(l.Path) &&
        (!l.MustBeNamedTemp || IsNamedTemp(l.Path));

    public static void Scan(List<TempLocation> locations, CancellationToken ct = default)
    {
        foreach (var l in locations)
        {
            // Clears the previous results so a location skipped now does not show old counts.
            l.Bytes = 0; l.Files = 0; l.Note = "";
            // The safety check comes first, so its note wins over the admin and existence notes.
            if (!CanClean(l)) { l.Note = Loc.T("nije privremeni folder — preskočeno radi bezbednosti"); continue; }
            if (l.NeedsAdmin && !AppServices.IsElevated) { l.Note = Loc.T("zahteva admin prava — preskočeno"); continue; }
            if (!Directory.Exists(l.Path)) { l.Note = Loc.T("ne postoji"); continue; }

            // Cancellation throws out of Scan and leaves the current and later locations partly
            // counted.
            foreach (var f in EnumerateOldFiles(l.Path, ct))
            {
                l.Files++;
                l.Bytes += f.Length;
            }
        }
    }

    public static CleanResult Clean(IEnumerable<TempLocation> locations, CancellationToken ct = default)
    {
        int deleted = 0, skipped = 0;
        long freed = 0;

        foreach (var l in locations)
        {
            if (!CanClean(l)) continue;
            if (l.NeedsAdmin && !AppServices.IsElevated) continue;
            if (!Directory.Exists(l.Path)) continue;

            // The walk is collected before anything is deleted, so cancellation is only checked
            // during the walk, not during deletion.
            foreach (var file in EnumerateOldFiles(l.Path, ct).ToList())
            {
                try
                {
                    // The size is read before Delete because the file is gone afterwards.
                    var size = file.Length;
                    // FileInfo.Delete throws on read-only files on Windows, so the flag is cleared
                    // first.
                    if (file.IsReadOnly) file.IsReadOnly = false;
                    file.Delete();
                    deleted++;
                    freed += size;
                }
                catch { skipped++; }   // open in another program — leave it be
            }

            // Only subfolders are pruned; the location's root folder itself is kept.
            RemoveEmptyDirs(l.Path);
        }

        return new CleanResult(deleted, freed, skipped);
    }

    private static IEnumerable<FileInfo> EnumerateOldFiles(string root, CancellationToken ct)
    {
        // The cutoff is computed once per walk, in local time.
        var cutoff = DateTime.Now - MinAge;
        // The walk is depth-first with an explicit stack. A folder that cannot be listed is
        // silently skipped.
        var stack = new Stack<DirectoryInfo>();
        stack.Push(new DirectoryInfo(root));

        while (stack.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            var dir = stack.Pop();
            FileSystemInfo[] entries;
            try { entries = dir.GetFileSystemInfos(); }
            catch { continue; }

            foreach (var e in entries)
            {
                // never follow a junction or symlink out of the folder being cleaned
                if ((e.Attributes & FileAttributes.ReparsePoint) != 0) continue;

                if (e is DirectoryInfo sub)
                {
                    // An excluded folder is not entered, so none of its files are ever yielded.
                    if (!IsExcludedDir(sub.Name)) stack.Push(sub);
                    continue;
                }
                // For example, a file written ten days ago but opened yesterday is kept.
                if (e is FileInfo f && f.LastWriteTime < cutoff && f.LastAccessTime < cutoff)
                    yield return f;
            }
        }
    }

    /// <summary>Shader and graphics driver cache folders, which are left alone.</summary>
    private static bool IsExcludedDir(string name) =>
        name.Contains("shader", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("D3DSCache", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("NVIDIA", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("AMD", StringComparison.OrdinalIgnoreCase);

    private static void RemoveEmptyDirs(string root)
    {
        try
        {
            foreach (var dir in Directory.GetDirectories(root))
            {
                var di = new DirectoryInfo(dir);
                if ((di.Attributes & FileAttributes.ReparsePoint) != 0 || IsExcludedDir(di.Name)) continue;
                // Children are pruned first, before the check on their parent.
                RemoveEmptyDirs(dir);
                try
                {
                    // A folder is removed only when it is empty and its last write is older than
                    // MinAge. Directory.Delete here is not recursive.
                    if (!Directory.EnumerateFileSystemEntries(dir).Any() &&
                        di.LastWriteTime < DateTime.Now - MinAge)
                        Directory.Delete(dir);
                }
                catch { }
            }
        }
        catch { }
    }
}
