using System.Runtime.InteropServices;
using System.Text;

namespace Lorvavo.Services;

/// <summary>
/// Wi-Fi network info from the native Wlan API (wlanapi.dll), read through plain P/Invoke
/// with raw pointer arithmetic. Windows-only.
/// </summary>
internal static class Wlan
{
    [DllImport("wlanapi.dll")]
    private static extern int WlanOpenHandle(int version, nint reserved, out int negotiated, out nint client);

    [DllImport("wlanapi.dll")]
    private static extern int WlanCloseHandle(nint client, nint reserved);

    [DllImport("wlanapi.dll")]
    private static extern int WlanEnumInterfaces(nint client, nint reserved, out nint list);

    [DllImport("wlanapi.dll")]
    private static extern int WlanQueryInterface(nint client, ref Guid iface, int opcode, nint reserved,
        out int size, out nint data, out int type);

    [DllImport("wlanapi.dll")]
    private static extern void WlanFreeMemory(nint mem);

    // Layouts (x64):
    // WLAN_INTERFACE_INFO list item = Guid (16) + WCHAR description[256] + state (4) = 532 bytes.
    // WLAN_CONNECTION_ATTRIBUTES = state/mode (8) + WCHAR profile name[256] (512), then the
    //   association attributes: SSID length at 520, SSID bytes at 524, signal quality at 576.
    private const int IfaceItemSize = 532;
    /// <summary>
    /// The description is 256 WCHARs, so the state DWORD sits at 16 + 512 = 528, the last 4 bytes
    /// of each 532-byte item.
    /// </summary>
    private const int IfaceStateOffset = 528;
    private const int IfaceConnectedState = 1;       // wlan_interface_state_connected

    private const int AttrSsidLengthOffset = 520;
    private const int AttrSsidOffset = 524;
    private const int AttrSignalQualityOffset = 576;

    private const int OpcodeCurrentConnection = 7;   // wlan_intf_opcode_current_connection
    private const int ErrorSuccess = 0;

    /// <summary>The current Wi-Fi connection (signal quality 0-100 + SSID), or nulls if not on Wi-Fi.</summary>
    public static (int? Signal, string? Ssid) Current()
    {
        var client = nint.Zero;
        var list = nint.Zero;
        try
        {
            if (WlanOpenHandle(2, nint.Zero, out _, out client) != ErrorSuccess)
                return (null, null);
            if (WlanEnumInterfaces(client, nint.Zero, out list) != ErrorSuccess)
                return (null, null);

            var count = Marshal.ReadInt32(list, 0); // DWORD NumberOfItems at offset 0, followed by DWORD Index
            for (var i = 0; i < count; i++)
            {
                // Items start after the two DWORD header fields. For example, item i = 2 begins at
                // 8 + 2 * 532 = 1072.
                var item = list + 8 + i * IfaceItemSize;

                if (Marshal.ReadInt32(item, IfaceStateOffset) != IfaceConnectedState)
                    continue;

                var guid = Marshal.PtrToStructure<Guid>(item);
                if (WlanQueryInterface(client, ref guid, OpcodeCurrentConnection, nint.Zero,
                        out _, out var data, out _) != ErrorSuccess)
                    continue;

                // The per-interface buffer is freed whether the reads return a result or throw.
                try
                {
                    // The length is clamped to the 32-byte SSID field so a bad length never copies
                    // past it.
                    var ssidLen = Math.Clamp(Marshal.ReadInt32(data, AttrSsidLengthOffset), 0, 32);
                    var ssidBytes = new byte[ssidLen];
                    Marshal.Copy(data + AttrSsidOffset, ssidBytes, 0, ssidLen);
                    var signal = Marshal.ReadInt32(data, AttrSignalQualityOffset);
                    // A quality outside 0-100 becomes null, but the SSID is still returned.
                    return (signal is >= 0 and <= 100 ? signal : null,
                        Encoding.UTF8.GetString(ssidBytes));
                }
                finally { WlanFreeMemory(data); }
            }
            return (null, null);
        }
        catch
        {
            return (null, null);
        }
        finally
        {
            // This runs on every return path; the zero checks cover a failed open or enumerate.
            if (list != nint.Zero) WlanFreeMemory(list);
            if (client != nint.Zero) WlanCloseHandle(client, nint.Zero);
        }
    }
}
