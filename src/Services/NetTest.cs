using System.Net;
using System.Net.NetworkInformation;

namespace Lorvavo.Services;

/// <summary>
/// Ishod mrežnog merenja: poslati i primljeni paketi, prosečan, najmanji i
/// najveći ping, jitter i vreme merenja. Ocena i presuda se računaju iz toga.
/// </summary>
public sealed record NetTestResult(
    string Host,
    int Sent,
    int Received,
    double? AvgMs,
    double? MinMs,
    double? MaxMs,
    double? JitterMs,
    DateTime Time)
{
    /// <summary>
    /// Loss is a percentage of packets sent; with Sent 0 it is 0 rather than a division by zero.
    /// Example: 40 sent, 38 received gives 5%.
    /// </summary>
    public double LossPct => Sent == 0 ? 0 : (Sent - Received) * 100.0 / Sent;

    /// <summary>Nijedan paket nije dobio odgovor.</summary>
    public bool NoReply => Received == 0;

    /// <summary>
    /// 0 odlično, 1 dobro, 2 loše, 3 problem. Gleda se gubitak paketa,
    /// prosečan ping i jitter.
    /// </summary>
    public int Grade
    {
        get
        {
            // Checks run from worst to best, so the first threshold hit decides. A null AvgMs or
            // JitterMs compares false, so only NoReply can grade a result with no replies.
            if (NoReply || LossPct >= 5 || AvgMs >= 120 || JitterMs >= 30) return 3;
            if (LossPct >= 1 || AvgMs >= 70 || JitterMs >= 12) return 2;
            if (AvgMs >= 35 || JitterMs >= 6) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Names the single most serious problem, in the order no reply, loss, jitter, ping. Grade 2
    /// reached only through AvgMs between 35 and 70 or jitter between 6 and 12 still reads as a
    /// good connection.
    /// </summary>
    public string Verdict
    {
        get
        {
            if (NoReply) return Loc.T("Nema odgovora — proveri internet (ili tvoja mreža blokira ping)");
            if (LossPct >= 1) return Loc.T("Gubiš pakete — u igri to izgleda kao teleportovanje i „rubber banding”");
            if (JitterMs >= 12) return Loc.T("Veza štuca — ping skače gore-dole (visok jitter)");
            if (AvgMs >= 70) return Loc.T("Visok ping do interneta — problem je verovatno u mreži ili kod provajdera");
            return Grade == 0 ? Loc.T("Odlična veza za igranje") : Loc.T("Dobra veza za igranje");
        }
    }
}

/// <summary>
/// Merenje mreže pingovanjem javnih DNS servera. Ciljevi se probaju redom;
/// vraća se prvi ishod u kom je bar jedan paket dobio odgovor.
/// </summary>
public static class NetTest
{
    /// <summary>
    /// Dva javna cilja, u datom redu.
    /// </summary>
    public static readonly IPAddress[] Hosts = [IPAddress.Parse("1.1.1.1"), IPAddress.Parse("8.8.8.8")];

    /// <summary>
    /// Meri ciljeve redom. Staje kod prvog cilja koji je odgovorio bar na jedan
    /// paket; ako nijedan nije, vraća ishod poslednjeg.
    /// </summary>
    public static async Task<NetTestResult> RunAsync(
        int count = 40, int intervalMs = 250, IProgress<int>? progress = null, CancellationToken ct = default)
    {
        NetTestResult? last = null;
        foreach (var host in Hosts)
        {
            last = await RunHostAsync(host, count, intervalMs, progress, ct);
            if (!last.NoReply)
                return last;
        }
        // Hosts is never empty, so the loop runs at least once and last is set.
        return last!;
    }

    private static async Task<NetTestResult> RunHostAsync(
        IPAddress host, int count, int intervalMs, IProgress<int>? progress, CancellationToken ct)
    {
        var times = new List<double>(count);

        using var ping = new Ping();
        var buf = new byte[32];

        for (var i = 0; i < count; i++)
        {
            ct.ThrowIfCancellationRequested();

            // Measured from before the send, so the interval covers the ping's own wait and
            // packets start about intervalMs apart.
            var started = Environment.TickCount64;
            try
            {
                // Any status other than Success, such as a timeout, adds no time and so counts as
                // lost.
                var reply = await ping.SendPingAsync(host, TimeSpan.FromMilliseconds(1000), buf, null, ct);
                if (reply.Status == IPStatus.Success)
                    times.Add(reply.RoundtripTime);
            }
            catch (PingException) { /* neuspeo paket se broji kao izgubljen */ }

            // Integer percent of packets done; reaches exactly 100 on the last packet.
            progress?.Report(100 * (i + 1) / count);

            var sleep = intervalMs - (int)(Environment.TickCount64 - started);
            // No delay after the last packet, so the result returns as soon as it is measured.
            if (sleep > 0 && i < count - 1)
                await Task.Delay(sleep, ct);
        }

        // Sent is always count, whether each packet got a reply, failed or threw PingException.
        return Summarize(host.ToString(), count, times);
    }

    public static NetTestResult Summarize(string host, int sent, IReadOnlyList<double> times)
    {
        if (times.Count == 0)
            return new NetTestResult(host, sent, 0, null, null, null, null, DateTime.Now);

        // Jitter je prosek apsolutnih razlika između susednih, u redu paketa.
        var jitter = 0.0;
        // Differences are taken between successive replies only, so a lost packet between two
        // replies does not break the chain. Example: 20, 30, 25 gives (10 + 5) / 2 = 7.5 ms.
        for (var i = 1; i < times.Count; i++)
            jitter += Math.Abs(times[i] - times[i - 1]);
        // A single reply has no neighbour, so its jitter is 0.
        jitter = times.Count > 1 ? jitter / (times.Count - 1) : 0;

        return new NetTestResult(host, sent, times.Count,
            times.Average(), times.Min(), times.Max(), jitter, DateTime.Now);
    }
}
