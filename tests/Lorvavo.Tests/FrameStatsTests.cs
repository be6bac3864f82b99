using Lorvavo.Services;

namespace Lorvavo.Tests;

public class FrameStatsTests
{
    [Fact]
    public void AverageAndLowsComeFromTheFrames()
    {
        var s = new FrameStats();
        for (int i = 0; i < 99; i++) s.Add(10);
        var few = s.Snapshot();
        Assert.Equal(100, few.AvgFps!.Value, 3);
        // 1% low and the 99th percentile need 100 frames.
        Assert.Null(few.Low1);
        Assert.Null(few.P99Fps);

        s.Add(20);
        var snap = s.Snapshot();
        Assert.Equal(100, snap.Frames);
        Assert.Equal(1000.0 * 100 / (99 * 10 + 20), snap.AvgFps!.Value, 3);
        // The slowest 1% is the one 20 ms frame.
        Assert.Equal(50, snap.Low1!.Value, 1);
        Assert.Null(snap.Low01);
    }

    [Fact]
    public void FramesOutsideTheRangeAreIgnored()
    {
        var s = new FrameStats();
        s.Add(0); s.Add(-3); s.Add(5001);
        Assert.Equal(0, s.Snapshot().Frames);
    }

    [Fact]
    public void StutterNeedsWarmUpRatioAndMinimumDelta()
    {
        var s = new FrameStats();
        for (int i = 0; i < 20; i++) s.Add(2);
        s.Add(50); // still in the warm-up
        Assert.Equal(0, s.Snapshot().Stutters);

        var t = new FrameStats();
        for (int i = 0; i < 40; i++) t.Add(2);
        t.Add(5.5); // over twice the average but less than 4 ms longer
        Assert.Equal(0, t.Snapshot().Stutters);
        t.Add(30);
        Assert.Equal(1, t.Snapshot().Stutters);
        Assert.Equal(1, t.Snapshot().RecentStutters);
    }

    [Fact]
    public void TakeSecondCountsSinceTheLastCallAndResets()
    {
        var s = new FrameStats();
        s.Add(10); s.Add(30);
        var (frames, fps, maxMs, stutters) = s.TakeSecond();
        Assert.Equal(2, frames);
        Assert.Equal(50, fps!.Value, 3);
        Assert.Equal(30, maxMs);
        Assert.Equal(0, stutters);

        var empty = s.TakeSecond();
        Assert.Equal(0, empty.Frames);
        Assert.Null(empty.Fps);
    }
}
