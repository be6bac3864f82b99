using System.Runtime.InteropServices;
using System.Text;

namespace Lorvavo.Services;

/// <summary>Jedna pločica RAM-a iz SMBIOS tabele (struktura tipa 17, Memory Device).</summary>
public sealed record MemoryModule(int SizeMb, int ConfiguredMts, int RatedMts, string Type, string PartNumber);

/// <summary>
/// SMBIOS tabela firmvera preko GetSystemFirmwareTable('RSMB') — bez WMI-ja.
/// </summary>
public static class Smbios
{
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, byte[]? buffer, uint size);

    /// <summary>'RSMB' as the big-endian DWORD the API expects.</summary>
    private const uint RSMB = 0x52534D42;

    /// <summary>Ugrađene pločice RAM-a; prazna lista kad Windows/BIOS ne daju tabelu.</summary>
    public static List<MemoryModule> MemoryModules()
    {
        try
        {
            // The first call with no buffer returns the size needed.
            uint size = GetSystemFirmwareTable(RSMB, 0, null, 0);
            if (size == 0) return new();
            var raw = new byte[size];
            if (GetSystemFirmwareTable(RSMB, 0, raw, size) != size) return new();
            return ParseMemoryModules(raw);
        }
        catch { return new(); }
    }

    /// <summary>
    /// Parses the RawSMBIOSData buffer that 'RSMB' returns: 4 version bytes, the table length as a
    /// DWORD at 4, the structures from 8. Each structure is a formatted part (type, length, handle)
    /// followed by its strings, each null-terminated, the set ending in an extra null. Empty slots
    /// (size 0) and modules of unknown size (0xFFFF) are left out; a truncated table ends the walk.
    /// </summary>
    internal static List<MemoryModule> ParseMemoryModules(byte[] raw)
    {
        var list = new List<MemoryModule>();
        if (raw.Length < 8) return list;
        int end = (int)Math.Min((uint)raw.Length, 8u + BitConverter.ToUInt32(raw, 4));
        int p = 8;
        while (p + 4 <= end)
        {
            byte type = raw[p];
            int len = raw[p + 1];
            if (len < 4 || p + len > end) break;

            // Strings start after the formatted part and end at a double null.
            var strings = new List<string>();
            int s = p + len;
            if (s + 1 < end && raw[s] == 0 && raw[s + 1] == 0) s += 2;   // no strings
            else
            {
                while (s < end && raw[s] != 0)
                {
                    int z = Array.IndexOf(raw, (byte)0, s, end - s);
                    if (z < 0) { s = end; break; }
                    strings.Add(Encoding.ASCII.GetString(raw, s, z - s));
                    s = z + 1;
                }
                s++;
            }

            if (type == 17 && len >= 0x15)
            {
                var m = MemoryDevice(raw, p, len, strings);
                if (m != null) list.Add(m);
            }
            if (type == 127) break;   // End-of-Table
            p = s;
        }
        return list;
    }

    /// <summary>Type 17 fields by offset (SMBIOS 3.x); a field past the structure's length is unknown (0).</summary>
    private static MemoryModule? MemoryDevice(byte[] raw, int p, int len, List<string> strings)
    {
        int Word(int o) => o + 2 <= len ? BitConverter.ToUInt16(raw, p + o) : 0;
        long DWord(int o) => o + 4 <= len ? BitConverter.ToUInt32(raw, p + o) : 0;
        string Str(int o) => o < len && raw[p + o] > 0 && raw[p + o] <= strings.Count ? strings[raw[p + o] - 1].Trim() : "";

        // 0x0C Size: 0 = empty slot, 0xFFFF = unknown, 0x7FFF = see Extended Size (0x1C, MB);
        // bit 15 set means the value is in KB.
        int size = Word(0x0C);
        if (size == 0 || size == 0xFFFF) return null;
        long mb = size == 0x7FFF ? DWord(0x1C) & 0x7FFFFFFF
                : (size & 0x8000) != 0 ? (size & 0x7FFF) / 1024
                : size;
        if (mb <= 0) return null;

        // 0x15 Speed and 0x20 Configured Memory Speed in MT/s; 0xFFFF points to the extended DWORDs
        // at 0x54 and 0x58.
        int rated = Word(0x15);
        if (rated == 0xFFFF) rated = (int)DWord(0x54);
        int configured = Word(0x20);
        if (configured == 0xFFFF) configured = (int)DWord(0x58);

        return new MemoryModule((int)mb, configured, rated, TypeName(raw[p + 0x12]), Str(0x1A));
    }

    /// <summary>0x12 Memory Type codes from the SMBIOS specification.</summary>
    private static string TypeName(byte code) => code switch
    {
        0x12 => "DDR",
        0x13 => "DDR2",
        0x14 => "DDR2 FB-DIMM",
        0x18 => "DDR3",
        0x1A => "DDR4",
        0x1B => "LPDDR",
        0x1C => "LPDDR2",
        0x1D => "LPDDR3",
        0x1E => "LPDDR4",
        0x20 => "HBM",
        0x21 => "HBM2",
        0x22 => "DDR5",
        0x23 => "LPDDR5",
        0x24 => "HBM3",
        _ => "RAM"
    };
}
