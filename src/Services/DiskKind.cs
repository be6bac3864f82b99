using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Lorvavo.Services;

/// <summary>
/// Da li je disk mehanički (HDD): Windows za svaki volumen zna da li disk ima „seek penalty”.
/// </summary>
public static class DiskKind
{
    [StructLayout(LayoutKind.Sequential)]
    private struct STORAGE_PROPERTY_QUERY
    {
        public int PropertyId;
        public int QueryType;
        public byte AdditionalParameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct DEVICE_SEEK_PENALTY_DESCRIPTOR
    {
        public uint Version;
        public uint Size;
        public byte IncursSeekPenalty;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share, nint security,
        uint disposition, uint flags, nint template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code, ref STORAGE_PROPERTY_QUERY input, int inputSize,
        out DEVICE_SEEK_PENALTY_DESCRIPTOR output, int outputSize, out int returned, nint overlapped);

    private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
    private const int StorageDeviceSeekPenaltyProperty = 7;
    private const int PropertyStandardQuery = 0;
    private const uint FILE_SHARE_READ = 1, FILE_SHARE_WRITE = 2, OPEN_EXISTING = 3;

    /// <summary>
    /// true = HDD, false = SSD, null = nepoznato (nije slovo diska, nema pristupa, drajver ne
    /// odgovara). Volumen se otvara bez prava čitanja, pa ne treba admin.
    /// </summary>
    public static bool? IsSpinning(string root)
    {
        try
        {
            // "C:\" → \\.\C:
            if (root.Length < 2 || root[1] != ':' || !char.IsLetter(root[0])) return null;
            using var h = CreateFile($@"\\.\{root[0]}:", 0, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
            if (h.IsInvalid) return null;

            var q = new STORAGE_PROPERTY_QUERY { PropertyId = StorageDeviceSeekPenaltyProperty, QueryType = PropertyStandardQuery };
            if (!DeviceIoControl(h, IOCTL_STORAGE_QUERY_PROPERTY, ref q, Marshal.SizeOf<STORAGE_PROPERTY_QUERY>(),
                    out var d, Marshal.SizeOf<DEVICE_SEEK_PENALTY_DESCRIPTOR>(), out int got, 0))
                return null;
            // The answer is valid only when the driver wrote as far as IncursSeekPenalty (offset 8).
            if (got < 9) return null;
            return d.IncursSeekPenalty != 0;
        }
        catch { return null; }
    }
}
