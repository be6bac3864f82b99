using System.Net.NetworkInformation;

namespace Lorvavo.Services;

/// <summary>
/// Stalno praćenje kašnjenja. Jednom u sekundi pinguje prvi cilj iz NetTest.Hosts
/// i pamti ishod zadnjih 10 pingova.
/// </summary>
public sealed class PingMonitor : IDisposable
{
    private readonly System.Threading.Timer _timer;
    private readonly Ping _ping = new();
    private readonly Queue<bool> _recent = new();
    /// <summary>
    /// 1 while a ping is in flight; changed only through Interlocked so overlapping timer callbacks
    /// cannot both send.
    /// </summary>
    private int _busy;

    /// <summary>Zadnje izmereno, null kad su svi skorašnji pingovi izgubljeni.</summary>
    public double? LastMs { get; private set; }

    /// <summary>Koliko od zadnjih 10 pingova je izgubljeno.</summary>
    public int RecentLost { get; private set; }

    public bool Running { get; private set; }

    /// <summary>Da li je zadnji ping izgubljen.</summary>
    public bool LastLost { get; private set; }

    public PingMonitor()
    {
        // Created stopped; Start arms it.
        _timer = new System.Threading.Timer(_ => Tick(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Start()
    {
        if (Running) return;
        Running = true;
        // First tick right away, then every second.
        _timer.Change(0, 1000);
    }

    public void Stop()
    {
        if (!Running) return;
        Running = false;
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        LastMs = null;
        RecentLost = 0;
        // The same lock as Tick, so clearing cannot interleave with an enqueue.
        lock (_recent) _recent.Clear();
    }

    /// <summary>
    /// async void, so exceptions cannot reach the timer; ping failures are caught inside.
    /// </summary>
    private async void Tick()
    {
        // Ako se prethodni ping još čeka, preskoči — inače se pingovi nagomilaju kad
        // je mreža spora.
        if (Interlocked.Exchange(ref _busy, 1) == 1) return;
        try
        {
            var ok = false;
            try
            {
                // The 900 ms timeout is below the 1 s period, so a ping usually ends before the
                // next tick.
                var reply = await _ping.SendPingAsync(NetTest.Hosts[0], 900);
                if (reply.Status == IPStatus.Success)
                {
                    // A reply that lands after Stop leaves the cleared value alone.
                    if (Running) LastMs = reply.RoundtripTime;
                    ok = true;
                }
            }
            catch { /* nema mreže, nije greška koju korisnik mora da vidi */ }

            // Without this a ping that finishes after Stop would refill the history that Stop
            // cleared.
            if (!Running) return; // ugasio se dok je ping bio u letu

            LastLost = !ok;
            lock (_recent)
            {
                _recent.Enqueue(ok);
                while (_recent.Count > 10) _recent.Dequeue();
                RecentLost = _recent.Count(x => !x);
                // Keeps the last good value through isolated losses and clears it only when the
                // whole window is lost.
                if (RecentLost == _recent.Count) LastMs = null;
            }
        }
        finally
        {
            // Cleared on every path, including the early return after Stop, or later ticks would
            // be skipped for good.
            Interlocked.Exchange(ref _busy, 0);
        }
    }

    public void Dispose()
    {
        Stop();
        _timer.Dispose();
        _ping.Dispose();
    }
}
