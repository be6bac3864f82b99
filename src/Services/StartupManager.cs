using System.Diagnostics;
using Lorvavo.Models;
using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>One program that Windows starts automatically.</summary>
public sealed class StartupEntry : ObservableObject
{
    public string Name { get; init; } = "";
    public string Command { get; init; } = "";
    public string ExePath { get; init; }          // null when it cannot be resolved
    public string Location { get; init; } = "";   // where it was found, human readable
    public string Publisher { get; init; } = "";
    public bool NeedsAdmin { get; init; }
    public bool FileExists { get; init; }

    // Where the on/off state is kept in the registry.
    internal RegistryKey ApprovedHive { get; init; } = Registry.CurrentUser;
    internal string ApprovedPath { get; init; } = "";
    internal string ApprovedValue { get; init; } = "";

    private bool _enabled;
    public bool Enabled
    {
        get => _enabled;
        set => Set(ref _enabled, value);
    }

    /// <summary>
    /// Shows the first character upper-cased, or "?" when the name is empty, so an entry never
    /// renders a blank initial.
    /// </summary>
    public string Initial => Name.Length > 0 ? Name[..1].ToUpperInvariant() : "?";

    public string SubText
    {
        get
        {
            var parts = new List<string?> { Location };
            if (Publisher.Length > 0) parts.Add(Publisher);
            if (!FileExists) parts.Add(Loc.T("fajl više ne postoji"));
            // The admin warning appears only when the process is not elevated, matching the rule
            // CanToggle uses.
            if (NeedsAdmin && !AppServices.IsElevated) parts.Add(Loc.T("promena zahteva admin prava"));
            return string.Join("  •  ", parts);
        }
    }

    /// <summary>
    /// Entries found for all users can be switched only from an elevated process. Per-user entries
    /// can always be switched.
    /// </summary>
    public bool CanToggle => !NeedsAdmin || AppServices.IsElevated;
}

/// <summary>
/// Reads everything Windows starts by itself and lets the common ones be turned off.
/// Turning an item off only records "disabled by the user" — it never deletes the
/// command, and re-enabling restores it exactly, because Windows keeps both the command
/// and the toggle.
/// </summary>
public static class StartupManager
{
    private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Run32 = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";
    private const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

    public static List<StartupEntry> GetEntries()
    {
        var list = new List<StartupEntry>();

        // Each source is paired with the StartupApproved subkey that holds its toggle. The 64-bit
        // and 32-bit machine Run keys use different subkeys, Run and Run32.
        ReadRunKey(list, Registry.CurrentUser, Run, Approved + @"Run",
            Loc.T("Registar (trenutni korisnik)"), false);
        ReadRunKey(list, Registry.LocalMachine, Run, Approved + @"Run",
            Loc.T("Registar (svi korisnici)"), true);
        ReadRunKey(list, Registry.LocalMachine, Run32, Approved + @"Run32",
            Loc.T("Registar (svi korisnici, 32-bit)"), true);

        ReadFolder(list, Environment.GetFolderPath(Environment.SpecialFolder.Startup),
            Registry.CurrentUser, Loc.T("Startup folder (trenutni korisnik)"), false);
        ReadFolder(list, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
            Registry.LocalMachine, Loc.T("Startup folder (svi korisnici)"), true);

        // Entries come from five separate sources, so they are sorted by name at the end.
        // Duplicate names from different sources are all kept.
        return list.OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    private static void ReadRunKey(List<StartupEntry> list, RegistryKey hive, string path,
        string approvedPath, string location, bool admin)
    {
        try
        {
            // A missing key means that source has no entries. It is not treated as an error.
            using var key = hive.OpenSubKey(path);
            if (key == null) return;
            foreach (var name in key.GetValueNames())
            {
                // The unnamed default value is skipped because it has no name to look up in
                // StartupApproved.
                if (string.IsNullOrWhiteSpace(name)) continue;
                // Only string values are treated as commands. Values of any other registry kind
                // are ignored.
                if (key.GetValue(name) is not string cmd) continue;
                var exe = StartupScanner.ExtractExe(cmd);
                list.Add(Make(name, cmd, exe, location, hive, approvedPath, name, admin));
            }
        }
        catch { }
    }

    private static void ReadFolder(List<StartupEntry> list, string folder, RegistryKey hive,
        string location, bool admin)
    {
        try
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder))
            {
                var fileName = Path.GetFileName(file);
                // desktop.ini is a shell helper file in the folder, not something that starts with
                // Windows.
                if (fileName.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                // A shortcut is shown by the file it points to. Any other file is its own target.
                var target = file.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)
                    ? ResolveShortcut(file)
                    : file;
                // For folder items the toggle is keyed by the full file name, extension included,
                // under StartupFolder.
                list.Add(Make(Path.GetFileNameWithoutExtension(file), file, target, location,
                    hive, Approved + "StartupFolder", fileName, admin));
            }
        }
        catch { }
    }

    private static StartupEntry Make(string name, string cmd, string? exe, string location,
        RegistryKey hive, string approvedPath, string approvedValue, bool admin)
    {
        var publisher = "";
        // A null or unresolvable path leaves exists false, so publisher lookup is skipped.
        var exists = exe != null && File.Exists(exe);
        if (exists)
        {
            try { publisher = FileVersionInfo.GetVersionInfo(exe!).CompanyName?.Trim() ?? ""; }
            catch { }
        }

        return new StartupEntry
        {
            Name = name, Command = cmd, ExePath = exe, Location = location,
            Publisher = publisher, NeedsAdmin = admin, FileExists = exists,
            ApprovedHive = hive, ApprovedPath = approvedPath, ApprovedValue = approvedValue,
            Enabled = IsEnabled(hive, approvedPath, approvedValue)
        };
    }

    /// <summary>
    /// Windows records the state in StartupApproved. The first byte is all that matters:
    /// an even value (or nothing at all) means the item runs, an odd value means it is switched off.
    /// </summary>
    private static bool IsEnabled(RegistryKey hive, string approvedPath, string value)
    {
        try
        {
            using var key = hive.OpenSubKey(approvedPath);
            // A missing value, a non-binary value or an empty array all count as enabled. This
            // matches an item that has never been toggled.
            if (key?.GetValue(value) is not byte[] data || data.Length == 0) return true;
            return (data[0] & 0x01) == 0;
        }
        catch { return true; }
    }

    /// <returns>true when the change succeeded.</returns>
    public static (bool Ok, string Message) SetEnabled(StartupEntry e, bool enabled)
    {
        if (!e.CanToggle)
            return (false, Loc.T("Ova stavka važi za sve korisnike i menja se samo sa admin pravima."));

        try
        {
            // The value is always written as 12 bytes: one state byte, three zero bytes, then an
            // 8-byte FILETIME at offset 4. For example, 0x03 at byte 0 and the time at bytes 4 to
            // 11.
            var data = new byte[12];
            if (enabled)
            {
                // An even first byte means enabled. No timestamp is written, so bytes 1 to 11 stay
                // zero.
                data[0] = 0x02;
            }
            else
            {
                data[0] = 0x03;
                // The remaining bytes hold the time at which the item was switched off.
                BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(data, 4);
            }

            // CreateSubKey opens the approved key, or creates it if the item has never been
            // toggled before.
            using var key = e.ApprovedHive.CreateSubKey(e.ApprovedPath, writable: true)!;
            key.SetValue(e.ApprovedValue, data, RegistryValueKind.Binary);

            // Trust, but verify — a lost toggle would mean a program that still runs.
            var confirmed = IsEnabled(e.ApprovedHive, e.ApprovedPath, e.ApprovedValue);
            // The state is read back from the registry. Only a confirmed change updates the entry,
            // so the UI never shows a state that was not stored.
            if (confirmed != enabled)
                return (false, Loc.T("Promena nije potvrđena."));

            e.Enabled = enabled;
            AppServices.Log.Success(Loc.T("Pokretanje sa Windowsom"),
                Loc.T("{0}: {1} (vraća se istim prekidačem)", e.Name,
                    enabled ? Loc.T("uključeno") : Loc.T("isključeno")));
            return (true, "");
        }
        catch (Exception ex)
        {
            AppServices.Log.Error(Loc.T("Pokretanje sa Windowsom"), e.Name + ": " + ex.Message);
            return (false, ex.Message);
        }
    }

    // A .lnk in the Startup folder is resolved through the shell, using late binding.
    private static string? ResolveShortcut(string lnk)
    {
        try
        {
            // Late binding through the ProgID avoids a compile-time COM reference. If the ProgID
            // is not registered, the target simply stays unresolved.
            var t = Type.GetTypeFromProgID("WScript.Shell");
            if (t == null) return null;
            dynamic shell = Activator.CreateInstance(t)!;
            dynamic shortcut = shell.CreateShortcut(lnk);
            string target = shortcut.TargetPath;
            // A shortcut with no file target, such as a URL shortcut, counts as unresolved, so it
            // is reported as a file that no longer exists.
            return string.IsNullOrWhiteSpace(target) ? null : target;
        }
        catch { return null; }
    }
}
