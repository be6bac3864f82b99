using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Windows Game Mode (HKCU\Software\Microsoft\GameBar, AutoGameModeEnabled) i podaci o hardveru
/// koje Sistem stranica prikazuje uz njega. Bez vrednosti u registru Windows (od verzije 1703)
/// drži Game Mode uključenim.
/// </summary>
public sealed class WindowsGameModeService
{
    private const string GameBarKey = @"Software\Microsoft\GameBar";
    private const string GameModeValue = "AutoGameModeEnabled";

    /// <summary>
    /// Enabled: Game Mode is on. Explicit: the value is present in the registry, so the state was
    /// chosen (by the user or a program); false means the Windows default, which is on.
    /// </summary>
    public (bool Enabled, bool Explicit) GetStatus()
    {
        return ReadValue() is int i ? (i != 0, true) : (true, false);
    }

    private static int? ReadValue()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(GameBarKey);
            return key?.GetValue(GameModeValue) is int v ? v : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Writes the value, reads it back and records the change through AppServices.Changes so it
    /// can be undone. The record keeps whether the value existed before and what it was.
    /// </summary>
    public (bool Ok, string Message, ChangeRecord? Change) SetEnabled(bool enabled)
    {
        var original = ReadValue();
        try
        {
            using (var key = Registry.CurrentUser.CreateSubKey(GameBarKey, writable: true))
                key.SetValue(GameModeValue, enabled ? 1 : 0, RegistryValueKind.DWord);
            if (GetStatus().Enabled != enabled) return (false, Loc.T("Promena nije potvrđena."), null);
        }
        catch (Exception ex)
        {
            AppServices.Log.Error("Windows Game Mode", ex.Message);
            return (false, ex.Message, null);
        }

        var msg = Loc.T(enabled ? "Windows Game Mode uključen" : "Windows Game Mode isključen");
        var change = AppServices.Changes.Add(new ChangeRecord
        {
            Kind = ChangeKind.WindowsGameMode,
            GameModeValueExisted = original is not null,
            OriginalGameModeValue = original,
            NewGameModeValue = enabled ? 1 : 0,
            Description = Loc.T("Windows Game Mode: ") + Loc.T(enabled ? "uključen" : "isključen")
        });
        AppServices.Log.Success("Windows Game Mode", msg);
        return (true, msg, change);
    }

    /// <summary>Puts back the value as it was: the old number, or no value at all.</summary>
    public (bool Ok, string Message) Restore(bool existed, int? value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(GameBarKey, writable: true);
            if (existed && value is int v) key.SetValue(GameModeValue, v, RegistryValueKind.DWord);
            else key.DeleteValue(GameModeValue, throwOnMissingValue: false);
            return (true, Loc.T("Windows Game Mode vraćen na prethodno stanje"));
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>Procesor kako ga Windows imenuje (ProcessorNameString).</summary>
    public static string CpuName()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
            // The string often comes padded with spaces, so it is trimmed.
            if (key?.GetValue("ProcessorNameString") is string s && s.Trim().Length > 0) return s.Trim();
        }
        catch { }
        return Loc.T("nepoznat");
    }

    /// <summary>Every display adapter's DriverDesc, joined; the same name is listed once.</summary>
    public static string GpuNames()
    {
        var names = GpuInfo.List().Select(g => g.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        return names.Count > 0 ? string.Join(", ", names) : Loc.T("nepoznat");
    }

    /// <summary>Hardware-accelerated GPU scheduling: HwSchMode 2 = on, 1 = off, absent = driver default.</summary>
    public static string HagsStatus()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\GraphicsDrivers");
            return key?.GetValue("HwSchMode") switch
            {
                2 => Loc.T("Uključeno"),
                1 => Loc.T("Isključeno"),
                _ => Loc.T("Podrazumevano (zavisi od drajvera)")
            };
        }
        catch { return Loc.T("Nije moguće pročitati"); }
    }
}
