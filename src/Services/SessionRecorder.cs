/*
 * Collects session samples under a lock, tags each with the busiest other processes, and hands a
 * copy to the analyzer when finished. The constructor's sampler call sets the CPU baseline.
 */
namespace Lorvavo.Services;

public sealed class SessionRecorder
{
    public GameSession Session { get; }
    public DateTime Started { get; } = DateTime.Now;
    private readonly object _lock = new();
    private readonly List<SessionSample> _samples = new();
    private readonly ProcessCpuSampler _cpu = new();
    public int Count { get { lock (_lock) return _samples.Count; } }

    public SessionRecorder(GameSession s)
    {
        Session = s;
        _cpu.Sample(1.0, 5);
    }

    public void Add(SessionSample s)
    {
        // Six are requested so that five can remain after the game's own process is dropped.
        s.Top = _cpu.Sample(1.0, 6).Where(p => p.Pid != Session.Pid && p.Name != "Idle").Take(5).ToList();
        lock (_lock) { s.T = _samples.Count; _samples.Add(s); }
    }

    public SessionReport? Finish(FrameSnapshot final)
    {
        List<SessionSample> data;
        lock (_lock) data = _samples.ToList();
        // With fewer than 60 samples, no report is made.
        if (data.Count < 60) return null;
        var hz = Display.Active().FirstOrDefault(d => d.Primary)?.Hz;
        return SessionAnalyzer.Analyze(Session.Name, Session.ExeName, Started, data, final, hz);
    }
}
