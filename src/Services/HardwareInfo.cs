using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Identifikacija hardvera koju ima smisla prikazati pored svake brojke u overlay-u.
/// Avg FPS bez CPU/GPU modela ne govori ništa — isti broj znači nešto sasvim drugo na X3D čipu
/// i na mobilnom dual-core-u.
/// </summary>
public static class HardwareInfo
{
    public static string CpuName => WindowsGameModeService.CpuName();

    /// <summary>
    /// Naziv grafičke iz registry-ja (DriverDesc); kad ih ima više, uzima se ona sa najviše VRAM-a.
    /// Čita se jednom (Lazy).
    /// </summary>
    public static string? GpuName => Gpu.Value;
    /// <summary>
    /// Lazy means the registry is read once on first access, and the result, null included, is kept
    /// for the process lifetime.
    /// </summary>
    private static readonly Lazy<string?> Gpu = new(ReadGpuName);

    private static string? ReadGpuName()
    {
        string? best = null;
        ulong bestVram = 0;
        try
        {
            using var root = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            if (root == null) return null;
            foreach (var name in root.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsDigit)))
            {
                try
                {
                    using var k = root.OpenSubKey(name);
                    var desc = k?.GetValue("DriverDesc") as string;
                    // Entries without a description are skipped even when they report VRAM.
                    if (string.IsNullOrWhiteSpace(desc)) continue; // ključevi bez opisa se preskaču
                    var v = k?.GetValue("HardwareInformation.qwMemorySize");
                    ulong vram = v is long l ? (ulong)l
                               : v is byte[] bytes && bytes.Length >= 8 ? BitConverter.ToUInt64(bytes, 0)
                               : v is byte[] small && small.Length >= 4 ? BitConverter.ToUInt32(small, 0)
                               : v is int i ? (uint)i : 0;
                    // Ako ih ima više, uzima se onaj sa najviše VRAM-a.
                    if (best == null || vram > bestVram) { best = desc.Trim(); bestVram = vram; }
                }
                catch { /* oštećen ključ — preskoči */ }
            }
        }
        catch { /* nema pristupa */ }
        return best;
    }
}
