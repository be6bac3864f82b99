using System.Net;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class NetTestTests
{
    [Fact]
    public void SummarizeTakesJitterBetweenSuccessiveReplies()
    {
        // Worked numbers: 4 sent and 3 replies (20, 30, 25) give avg 25 and loss 1/4 = 25%. Jitter
        // averages successive gaps: (|30-20| + |25-30|) / 2 = 7.5.
        var r = NetTest.Summarize("h", 4, [20, 30, 25]);
        Assert.Equal(3, r.Received);
        Assert.Equal(25, r.AvgMs);
        Assert.Equal(20, r.MinMs);
        Assert.Equal(30, r.MaxMs);
        Assert.Equal(7.5, r.JitterMs);
        Assert.Equal(25, r.LossPct);

        // A single reply has no pair, so jitter is 0. With no replies at all, the average is null
        // and the grade is the worst, 3.
        Assert.Equal(0, NetTest.Summarize("h", 1, [20]).JitterMs);
        var none = NetTest.Summarize("h", 5, []);
        Assert.True(none.NoReply);
        Assert.Null(none.AvgMs);
        Assert.Equal(3, none.Grade);
    }

    /// <summary>
    /// Each metric on its own can lower the grade. Loss 1% or avg 70 or jitter 12 gives 2, and loss
    /// 5% or avg 120 or jitter 30 gives 3.
    /// </summary>
    [Theory]
    [InlineData(100, 100, 10, 1, 0)]
    [InlineData(100, 100, 35, 1, 1)]
    [InlineData(100, 100, 10, 6, 1)]
    [InlineData(100, 99, 10, 1, 2)]
    [InlineData(100, 100, 70, 1, 2)]
    [InlineData(100, 100, 10, 12, 2)]
    [InlineData(100, 95, 10, 1, 3)]
    [InlineData(100, 100, 120, 1, 3)]
    [InlineData(100, 100, 10, 30, 3)]
    public void GradeThresholds(int sent, int received, double avg, double jitter, int grade)
    {
        var r = new NetTestResult("h", sent, received, avg, avg, avg, jitter, DateTime.Now);
        Assert.Equal(grade, r.Grade);
    }

    /// <summary>
    /// Verdicts are checked in this order: no reply, loss, jitter, high ping, and only then the
    /// good and excellent texts.
    /// </summary>
    [Theory]
    [InlineData(0, 10, 1, "Nema odgovora")]
    [InlineData(99, 10, 1, "Gubiš pakete")]
    [InlineData(100, 10, 12, "Veza štuca")]
    [InlineData(100, 70, 1, "Visok ping")]
    [InlineData(100, 50, 1, "Dobra veza")]
    [InlineData(100, 10, 1, "Odlična veza")]
    public void VerdictNamesTheWorstProblem(int received, double avg, double jitter, string start)
    {
        // The average is null when nothing came back, as Summarize produces.
        var r = new NetTestResult("h", 100, received, received == 0 ? null : avg, avg, avg, jitter, DateTime.Now);
        Assert.StartsWith(start, r.Verdict);
    }

    [Fact]
    public async Task RunAsyncPingsAndReportsProgress()
    {
        // Hosts is static and shared with other tests, so it is copied here and restored in
        // finally.
        var saved = NetTest.Hosts.ToArray();
        try
        {
            // Never the public addresses: both targets point at this machine.
            NetTest.Hosts[0] = IPAddress.Loopback;
            NetTest.Hosts[1] = IPAddress.Loopback;
            var seen = new List<int>();
            // Progress is a whole percent of count: 1/3 → 33, 2/3 → 66, 3/3 → 100. SyncProgress
            // records each value at once, whereas Progress<T> posts its callbacks and values could
            // land after the await.
            var r = await NetTest.RunAsync(count: 3, intervalMs: 10, progress: new SyncProgress(seen));
            Assert.Equal("127.0.0.1", r.Host);
            Assert.Equal(3, r.Sent);
            Assert.Equal(3, r.Received);
            Assert.Equal([33, 66, 100], seen);
        }
        finally { saved.CopyTo(NetTest.Hosts, 0); }
    }

    private sealed class SyncProgress(List<int> seen) : IProgress<int>
    {
        public void Report(int value) => seen.Add(value);
    }
}
