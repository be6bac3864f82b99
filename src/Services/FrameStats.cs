/*
 * Builds live frame-time statistics from frame durations passed to Add. Each frame updates a 0.05
 * ms histogram, a one-second window of recent frames and a ring buffer of the last 240 frames for
 * the graph. It also updates per-second counters and stutter detection based on a moving average.
 * Snapshot reads all of this state at once, while TakeSecond returns the per-second counters and
 * resets them. Every member takes the same lock, so Add and the readers can run on different
 * threads. All time windows are measured on _clock, the running sum of accepted frame times, not
 * on wall-clock time.
 */
using System.Collections.Generic;

namespace Lorvavo.Services;

/// <summary>
/// Statistika frejmova u stvarnom vremenu: trenutni i prosečni FPS,
/// 1 % i 0,1 % low, frame time i stuttering.
/// </summary>
public sealed class FrameStats
{
    public void Add(double frameMs)
    {
        if (frameMs <= 0 || frameMs > UpperBoundMs) return;
        lock (_lock)
        {
            _frames++;
            _totalMs += frameMs;
            _clock += frameMs;
            // Frames of 200 ms or more share the last bin. For example, a 250 ms frame gives index
            // 5000, which is capped to bin 4000.
            var bin = Math.Min(Bins, (int)(frameMs / BinMs));
            _count[bin]++;
            _sum[bin] += frameMs;
            // Entries more than 1000 ms of frame time older than the newest one are dropped, so
            // the queue always holds about the last second.
            _recent.Enqueue((_clock, frameMs));
            while (_recent.Count > 0 && _recent.Peek().T < _clock - 1000.0) _recent.Dequeue();

            _graph[_graphPos] = frameMs;
            _graphPos = (_graphPos + 1) % _graph.Length;
            _graphCount = Math.Min(_graphCount + 1, _graph.Length);

            _secFrames++;
            _secMs += frameMs;
            if (frameMs > _secMax) _secMax = frameMs;
            // Stuttering: frejm koji je bar 4 ms duži i 2x iznad klizećeg proseka.
            if (_ema > 0 && _frames > EmaWarmup && frameMs > _ema * StutterRatio && frameMs - _ema > StutterMinDelta)
            {
                // A stutter is counted only after 30 warm-up frames. For example, with an average
                // of 10 ms a 21 ms frame counts (above 20 ms and 11 ms over). With an average of 2
                // ms a 5 ms frame does not count, because it is only 3 ms over.
                _stutters++; _secStutters++;
                _stutterTimes.Enqueue(_clock);
            }
            while (_stutterTimes.Count > 0 && _stutterTimes.Peek() < _clock - 10000) _stutterTimes.Dequeue();
            // The first frame sets the average directly. Spikes above twice the average move it
            // slowly: with an average of 10 ms, a 30 ms frame moves it only to 10.4 ms. Ordinary
            // frames move it faster.
            var weight = _ema == 0 ? 1.0 : (frameMs > _ema * StutterRatio ? EmaSpikeWeight : EmaSmoothWeight);
            _ema += (frameMs - _ema) * weight;
        }
    }

    /// <summary>Frejmovi, FPS, najduži frejm i stuteri od poslednjeg poziva; brojači se resetuju.</summary>
    public (int Frames, double? Fps, double MaxMs, int Stutters) TakeSecond()
    {
        lock (_lock)
        {
            // Per-second FPS is frames over their summed time; 60 frames totalling 1000 ms give
            // 60. It is null if no frame arrived since the last call.
            var r = (_secFrames, _secMs > 0 ? _secFrames * 1000.0 / _secMs : (double?)null, _secMax, _secStutters);
            _secFrames = _secStutters = 0; _secMs = _secMax = 0;
            return r;
        }
    }

    public FrameSnapshot Snapshot()
    {
        lock (_lock)
        {
            // Before any frame has been added, the snapshot is all nulls with an empty graph,
            // which also avoids dividing by zero below.
            if (_frames == 0) return new FrameSnapshot();
            double sum1s = 0;
            foreach (var f in _recent) sum1s += f.Ms;
            var graph = new double[_graphCount];
            // This copies the ring buffer from oldest to newest. Adding the buffer length keeps
            // the modulo operand from going negative.
            for (int i = 0; i < _graphCount; i++) graph[i] = _graph[(_graphPos - _graphCount + i + _graph.Length) % _graph.Length];

            // Frame time prosek iz frejmova u prethodne pola sekunde.
            double recentSum = 0; int recentCount = 0;
            // The walk goes from newest to oldest and stops at the first frame older than 500 ms.
            // The newest frame is always included, even when it is longer than 500 ms.
            foreach (var f in _recent.Reverse())
            {
                if (f.T < _clock - 500 && recentCount > 0) break;
                recentSum += f.Ms; recentCount++;
            }
            // The 1 % low and P99 values need at least 100 frames, and the 0.1 % low needs 1000;
            // below that they stay null.
            return new FrameSnapshot
            {
                Frames = _frames,
                CurrentFps = _recent.Count > 0 && sum1s > 0 ? _recent.Count * 1000.0 / sum1s : null,
                AvgFps = _frames * 1000.0 / _totalMs,
                Low1 = _frames >= PercentileMinFrames ? 1000.0 / SlowestAverage(0.01) : null,
                Low01 = _frames >= 1000 ? 1000.0 / SlowestAverage(0.001) : null,
                P99Fps = _frames >= PercentileMinFrames ? 1000.0 / Percentile(0.99) : null,
                FrameTimeMs = recentCount > 0 ? recentSum / recentCount : null,
                AvgFrameTimeMs = _totalMs / _frames,
                Stutters = _stutters,
                RecentStutters = _stutterTimes.Count,
                Graph = graph
            };
        }
    }

    /// <summary>
    /// Works down from the slowest bin, counting each frame at its bin's mean, until the requested
    /// share is covered. For example, 1000 frames and a 1 % share need the 10 slowest.
    /// </summary>
    private double SlowestAverage(double share)
    {
        var need = Math.Max(1, (long)(_frames * share));
        long got = 0; double msSum = 0;
        for (int b = Bins; b >= 0 && got < need; b--)
        {
            if (_count[b] == 0) continue;
            var take = Math.Min(_count[b], need - got);
            msSum += _sum[b] / _count[b] * take; got += take;
        }
        return msSum / got;
    }

    /// <summary>
    /// Accumulates counts from the fastest bin upward and returns the mean of the bin where the
    /// target rank is reached. With 100 frames and p = 0.99 the target is 99. If an empty bin is
    /// reached, as with a target of zero, the bin's centre is returned.
    /// </summary>
    private double Percentile(double p)
    {
        var target = (long)Math.Ceiling(_frames * p);
        long acc = 0;
        for (int b = 0; b <= Bins; b++)
        {
            acc += _count[b];
            if (acc >= target) return _count[b] > 0 ? _sum[b] / _count[b] : (b + 0.5) * BinMs;
        }
        // This is reached only if the counts never reach the target. In that case it falls back to
        // the overall average frame time.
        return _totalMs / _frames;
    }

    private const double UpperBoundMs = 5000;
    private const int EmaWarmup = 30;
    private const double EmaSpikeWeight = 0.02;
    private const double EmaSmoothWeight = 0.08;
    private const double StutterRatio = 2.0;
    private const double StutterMinDelta = 4.0;
    private const int PercentileMinFrames = 100;


    // Kompaktni histogram umesto cele serije frejmova. 0,05 ms-ski koševi
    // od 0 do 200 ms; 1 % i 0,1 % low se dobijaju sabiranjem koševa počev
    // od najsporijih.
    private const double BinMs = 0.05;
    /// <summary>
    /// There are 4000 bins of 0.05 ms, which covers 0 to 200 ms. The arrays have one extra slot
    /// that collects every longer frame.
    /// </summary>
    private const int Bins = 4000;

    private readonly long[] _count = new long[Bins + 1];
    private readonly double[] _sum = new double[Bins + 1];
    /// <summary>
    /// Every field below is read and written only while holding this lock.
    /// </summary>
    private readonly object _lock = new();
    private long _frames;
    private double _totalMs;
    private readonly Queue<(double T, double Ms)> _recent = new();
    /// <summary>
    /// Holds the last 240 frame times for the graph, with _graphPos pointing to the next slot to
    /// overwrite.
    /// </summary>
    private readonly double[] _graph = new double[240];
    private int _graphPos, _graphCount;
    private double _ema;
    private long _stutters;
    private readonly Queue<double> _stutterTimes = new();
    private double _clock;
    private int _secFrames, _secStutters;
    private double _secMs, _secMax;
}

/// <summary>Trenutno očitavanje statistike frejmova.</summary>
public sealed class FrameSnapshot
{
    public long Frames { get; init; }
    public double? CurrentFps { get; init; }
    public double? AvgFps { get; init; }
    public double? Low1 { get; init; }
    public double? Low01 { get; init; }
    public double? P99Fps { get; init; }
    public double? FrameTimeMs { get; init; }
    public double? AvgFrameTimeMs { get; init; }
    public long Stutters { get; init; }
    public int RecentStutters { get; init; }
    public double[] Graph { get; init; } = [];
}
