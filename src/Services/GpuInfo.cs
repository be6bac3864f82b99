using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Jedna grafička iz registry-ja (klasa Display adaptera): naziv, VRAM, datum drajvera, proizvođač
/// i da li je integrisana.
/// </summary>
public sealed class GpuInfo
{
    private const string ClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

    /// <summary>DriverDesc — isti naziv koji EnumDisplayDevices daje kao adapter ekrana.</summary>
    public string Name { get; init; } = "";
    public bool Integrated { get; init; }
    public ulong MemoryBytes { get; init; }
    public DateTime? DriverDate { get; init; }
    /// <summary>"AMD", "NVIDIA", "Intel", ili ProviderName drajvera za ostale.</summary>
    public string Vendor { get; init; } = "";

    /// <summary>
    /// Sve grafičke iz registry-ja, redom ključeva (0000, 0001…). Nikad ne baca: bez pristupa
    /// vraća praznu listu, a oštećen ključ se preskače.
    /// </summary>
    public static List<GpuInfo> List()
    {
        var list = new List<GpuInfo>();
        try
        {
            using var root = Registry.LocalMachine.OpenSubKey(ClassKey);
            if (root == null) return list;
            // Only four-digit numeric subkeys (0000, 0001…) are adapter entries.
            foreach (var sub in root.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsDigit)))
            {
                try
                {
                    using var k = root.OpenSubKey(sub);
                    var desc = k?.GetValue("DriverDesc") as string;
                    if (k == null || string.IsNullOrWhiteSpace(desc)) continue; // ključevi bez opisa se preskaču
                    // Virtual adapters (remote desktop, streaming, USB docks) are not PCI devices.
                    if (!((k.GetValue("MatchingDeviceId") as string)?.StartsWith(@"pci\", StringComparison.OrdinalIgnoreCase) ?? false)) continue;
                    string name = desc.Trim();
                    ulong mem = ReadSize(k.GetValue("HardwareInformation.qwMemorySize"));
                    if (mem == 0) mem = ReadSize(k.GetValue("HardwareInformation.MemorySize"));
                    string vendor = VendorOf(name, k.GetValue("ProviderName") as string);
                    list.Add(new GpuInfo
                    {
                        Name = name,
                        MemoryBytes = mem,
                        DriverDate = ReadDate(k),
                        Vendor = vendor,
                        Integrated = IsIntegrated(name, vendor)
                    });
                }
                catch { /* oštećen ključ — preskoči */ }
            }
        }
        catch { /* nema pristupa */ }
        return list;
    }

    /// <summary>
    /// The size can be stored as QWORD, binary or DWORD, as HardwareInfo and GpuMonitor read it. A
    /// DWORD above 2 GB comes back as a negative int, so it goes through uint.
    /// </summary>
    private static ulong ReadSize(object? v) =>
        v is long l ? (ulong)l
        : v is byte[] bytes && bytes.Length >= 8 ? BitConverter.ToUInt64(bytes, 0)
        : v is byte[] small && small.Length >= 4 ? BitConverter.ToUInt32(small, 0)
        : v is int i ? (uint)i : 0;

    /// <summary>
    /// DriverDateData (FILETIME, 8 bajtova) je tačniji; DriverDate je tekst "M-d-yyyy".
    /// </summary>
    private static DateTime? ReadDate(RegistryKey k)
    {
        if (k.GetValue("DriverDateData") is byte[] ft && ft.Length >= 8)
        {
            long t = BitConverter.ToInt64(ft, 0);
            if (t > 0) return DateTime.FromFileTimeUtc(t).Date;
        }
        if (k.GetValue("DriverDate") is string s &&
            DateTime.TryParseExact(s.Trim(), new[] { "M-d-yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d))
            return d.Date;
        return null;
    }

    /// <summary>Proizvođač po nazivu, a ako naziv ništa ne kaže — po ProviderName drajvera.</summary>
    private static string VendorOf(string name, string? provider)
    {
        foreach (var s in new[] { name, provider ?? "" })
        {
            if (Regex.IsMatch(s, @"NVIDIA|GeForce|Quadro", RegexOptions.IgnoreCase)) return "NVIDIA";
            if (Regex.IsMatch(s, @"\bAMD\b|Radeon|Advanced Micro Devices|\bATI\b", RegexOptions.IgnoreCase)) return "AMD";
            if (s.Contains("Intel", StringComparison.OrdinalIgnoreCase)) return "Intel";
        }
        return provider?.Trim() ?? "";
    }

    /// <summary>
    /// Integrisana grafika po nazivu, jer SystemCheck poredi adapter ekrana sa ovom listom: Intel
    /// osim Arc A/B kartica; AMD čiji naziv završava na "Graphics" (Radeon Graphics, Vega 8
    /// Graphics) ili je mobilni iGPU (680M, 780M…). NVIDIA i ostali se vode kao zasebna kartica.
    /// </summary>
    private static bool IsIntegrated(string name, string vendor) => vendor switch
    {
        "Intel" => !Regex.IsMatch(name, @"Arc(\(TM\))?\s+[AB]\d", RegexOptions.IgnoreCase),
        "AMD" => name.EndsWith("Graphics", StringComparison.OrdinalIgnoreCase) || Regex.IsMatch(name, @"\b\d{3}M\b"),
        _ => false
    };
}
