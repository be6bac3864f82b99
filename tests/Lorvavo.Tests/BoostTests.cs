using System.Diagnostics;
using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class BoostTests
{
    static Process StartSleep() => Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false })!;

    static CloseOutcome OutcomeFor(Process p, DateTime start, bool canForce, CloseStatus status = CloseStatus.NotClosed) => new()
    {
        App = new AppGroup
        {
            Key = "sleep", DisplayName = "sleep", CanForce = canForce,
            Processes = { new ProcInfo { Pid = p.Id, Name = "sleep", StartTime = start } }
        },
        Status = status,
        Detail = "x",
    };

    [Fact]
    public async Task ForceClose_KillsOnlyConfirmedForceableProcesses()
    {
        using var confirmed = StartSleep();
        using var reused = StartSleep();
        using var refused = StartSleep();
        try
        {
            var ok = OutcomeFor(confirmed, confirmed.StartTime, canForce: true);
            // A recorded start time a minute off means the pid now belongs to another process.
            var changed = OutcomeFor(reused, reused.StartTime.AddMinutes(-1), canForce: true);
            var notAllowed = OutcomeFor(refused, refused.StartTime, canForce: false, CloseStatus.Partial);

            await new AppCloser().ForceCloseAsync(new[] { ok, changed, notAllowed });

            Assert.True(confirmed.WaitForExit(5000));
            Assert.Equal(CloseStatus.ForceClosed, ok.Status);
            Assert.Equal(0, ok.RemainingProcesses);

            Assert.False(reused.HasExited);
            Assert.Equal(CloseStatus.Failed, changed.Status);
            Assert.Equal(1, changed.RemainingProcesses);
            Assert.Contains("nije diran", changed.Detail);

            Assert.False(refused.HasExited);
            Assert.Equal(CloseStatus.Partial, notAllowed.Status);
            Assert.StartsWith("x ", notAllowed.Detail);
        }
        finally
        {
            foreach (var p in new[] { confirmed, reused, refused })
                if (!p.HasExited) p.Kill();
        }
    }

    [Fact]
    public async Task CloseGracefully_AppAlreadyGone_IsAlreadyClosed()
    {
        using var p = Process.Start(new ProcessStartInfo("sleep", "0.2") { UseShellExecute = false })!;
        var start = p.StartTime;
        p.WaitForExit();
        var app = new AppGroup { Key = "true", DisplayName = "true", Processes = { new ProcInfo { Pid = p.Id, StartTime = start } } };

        var outcomes = await new AppCloser().CloseGracefullyAsync(new[] { app });

        var o = Assert.Single(outcomes);
        Assert.Equal(CloseStatus.AlreadyClosed, o.Status);
        Assert.True(o.IsSuccess);
    }

    [Theory]
    [InlineData(0UL, 0UL, 25UL, 100UL, 75.0)]   // 25 of 100 ticks idle
    [InlineData(10UL, 50UL, 10UL, 50UL, 0.0)]   // no time passed
    public void CpuBetween_IsBusyShareOfTheInterval(ulong idleA, ulong totalA, ulong idleB, ulong totalB, double expected)
        => Assert.Equal(expected, SystemMonitor.CpuBetween((idleA, totalA), (idleB, totalB)), 6);

    [Fact]
    public void BoostResult_CountsClosedAndProblems()
    {
        var r = new BoostResult { Before = new MeasureSnapshot(10, 1, 2, 3, DateTime.Now) };
        foreach (var s in Enum.GetValues<CloseStatus>())
            r.Outcomes.Add(new CloseOutcome { App = new AppGroup(), Status = s });

        // Closed + ForceClosed were closed by this run; AlreadyClosed is a success but not counted.
        Assert.Equal(2, r.Closed);
        Assert.Equal(Enum.GetValues<CloseStatus>().Length - 3, r.Problems);
    }
}
