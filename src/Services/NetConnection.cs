using System.Net;
using System.Net.NetworkInformation;

namespace Lorvavo.Services;

/// <summary>
/// Šta je trenutno aktivna veza i koliko je brza: ime i opis adaptera, vrsta
/// veze, brzina, Wi-Fi signal i SSID, da li je VPN aktivan i preneti bajtovi.
///
/// VPN se prepoznaje heuristično, po vrsti adaptera (PPP) ili po rečima u
/// njegovom imenu i opisu.
/// </summary>
public sealed record ConnectionInfo(
    string Name,
    string Description,
    bool IsWifi,
    bool IsEthernet,
    long SpeedBps,
    int? WifiSignal,
    string? WifiSsid,
    bool VpnActive,
    string? VpnName,
    long BytesReceived,
    long BytesSent);

public static class NetConnection
{
    // Reči koje se pojavljuju u opisu ili imenu VPN adaptera.
    private static readonly string[] VpnWords =
        ["vpn", "wireguard", "openvpn", "tap-windows", "wintun", "nordlynx", "proton", "zerotier", "tailscale", "hamachi", "radmin"];

    public static ConnectionInfo? Get()
    {
        NetworkInterface[] all;
        try { all = NetworkInterface.GetAllNetworkInterfaces(); }
        catch { return null; }

        // Loopback i tunel nisu veze ka svetu, ne brojimo ih.
        var up = all.Where(n => n.OperationalStatus == OperationalStatus.Up
                                && n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
                    .ToList();

        // The VPN is looked up separately and only reported; traffic and speed always come from
        // the physical adapter.
        var vpn = up.FirstOrDefault(IsVpn);

        // Fizička mreža sa default gateway-em koja nije VPN, Ethernet ima prednost.
        var phy = up.Where(n => !IsVpn(n) && HasGateway(n))
                    .OrderByDescending(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    .FirstOrDefault();

        // With no such adapter there is nothing to describe, even when a VPN is up.
        if (phy == null) return null;

        var wifi = phy.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;
        // Signal and SSID are looked up only for Wi-Fi; otherwise both stay null.
        var (signal, ssid) = wifi ? Wlan.Current() : (null, null);

        long rx = 0, tx = 0;
        try
        {
            var ip = phy.GetIPStatistics();
            rx = ip.BytesReceived;
            tx = ip.BytesSent;
        }
        catch { }

        return new ConnectionInfo(
            phy.Name,
            phy.Description,
            wifi,
            phy.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet,
            phy.Speed,
            signal,
            ssid,
            vpn != null,
            vpn?.Description,
            rx,
            tx);
    }

    private static bool HasGateway(NetworkInterface n)
    {
        try
        {
            return n.GetIPProperties().GatewayAddresses
                .Any(g => !g.Address.Equals(IPAddress.Any) && !g.Address.Equals(IPAddress.IPv6Any));
        }
        catch { return false; }
    }

    private static bool IsVpn(NetworkInterface n)
    {
        if (n.NetworkInterfaceType == NetworkInterfaceType.Ppp) return true;
        // Matches substrings, in lower case, in both the description and the name.
        var text = (n.Description + " " + n.Name).ToLowerInvariant();
        return VpnWords.Any(text.Contains);
    }

    /// <summary>Brzina u kb/s (ili Mb/s), iz bajtova po sekundi.</summary>
    public static string FormatRate(double bytesPerSec)
    {
        var bps = bytesPerSec * 8;
        return bps >= 1_000_000 ? $"{bps / 1_000_000:0.0} Mb/s"
             : bps >= 1_000 ? $"{bps / 1_000:0} kb/s"
             : !(bytesPerSec > 0) ? "0" : "<1 kb/s";
    }

    /// <summary>
    /// Takes bits per second, as NetworkInterface.Speed reports; 0 or an unknown value gives N/A.
    /// Example: 1_000_000_000 shows "1 Gb/s".
    /// </summary>
    public static string FormatSpeed(long bps)
        => bps <= 0 ? "N/A" : bps >= 1_000_000_000 ? $"{bps / 1_000_000_000.0:0.#} Gb/s" : $"{bps / 1_000_000.0:0} Mb/s";
}
