/*
 * Closes groups of application processes in two tiers, with force-killing as a separate call.
 * CloseGracefullyAsync keeps only the processes still alive, posts WM_CLOSE to their top-level
 * windows, and polls for up to 12 seconds. It then sets a status on each group's CloseOutcome.
 * ForceCloseAsync takes those outcomes and, on a worker thread via KillConfirmed, kills only
 * processes whose recorded start time still matches. IsAlive and IsSameProcess guard against a
 * reused PID by comparing start times within one second, and both methods change the outcome
 * objects in place.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Lorvavo.Models;
using Lorvavo.Native;

namespace Lorvavo.Services;

/// <summary>
/// Tiered application close: WM_CLOSE → wait → re-check → finish.
/// Force closing is a separate explicit step.
/// </summary>
public sealed class AppCloser
{
    /// <summary>True if the saved PID is still alive and was not replaced by a different process.</summary>
    public static bool IsAlive(ProcInfo p)
    {
        // GetProcessById throws ArgumentException when no process has the PID; that case and
        // InvalidOperationException both count as not alive.
        try
        {
            using var proc = Process.GetProcessById(p.Pid);
            // HasExited can throw Win32Exception on a process this account may not query, so such
            // a process falls through as alive.
            try { if (proc.HasExited) return false; }
            catch (Win32Exception) { /* ACCESS_DENIED while still running → treat as alive */ }
            // A reused PID belongs to a process with a different start time, so a gap of one
            // second or more returns false; for example, 0.7 s apart counts as the same process.
            if (p.StartTime is { } saved)
            {
                try { return Math.Abs((proc.StartTime - saved).TotalSeconds) < 1.0; }
                catch { return true; }
            }
            // With no saved start time, the PID existing is enough to count as alive.
            return true;
        }
        catch (ArgumentException) { return false; }
        catch (InvalidOperationException) { return false; }
    }

    /// <summary>
    /// Stricter than IsAlive: an unknown saved start time or an unreadable current one yields
    /// false, so a kill is never confirmed without a matching start time.
    /// </summary>
    internal static bool IsSameProcess(ProcInfo p, Process proc)
    {
        if (p.StartTime is not { } saved) return false;
        try { return Math.Abs((proc.StartTime - saved).TotalSeconds) < 1.0; }
        catch { return false; }
    }

    /// <summary>
    /// Returns one outcome per input app, in input order. Apps are settled in the first pass as
    /// Cancelled, AlreadyClosed, NoWindow or Failed, or else after the shared wait.
    /// </summary>
    public async Task<List<CloseOutcome>> CloseGracefullyAsync(
        IReadOnlyList<AppGroup> apps, IProgress<string>? progress = null, CancellationToken ct = default)
    {
        var outcomes = new List<CloseOutcome>();
        // Pairs each outcome with its alive snapshot taken before posting, so the wait checks only
        // those processes and not ones started later.
        var waiting = new List<(CloseOutcome Out, List<ProcInfo> Procs)>();

        foreach (var app in apps)
        {
            var outcome = new CloseOutcome { App = app };
            outcomes.Add(outcome);

            // Once cancellation is seen, this app and every later one are marked Cancelled without
            // any message being posted.
            if (ct.IsCancellationRequested)
            {
                outcome.Status = CloseStatus.Cancelled;
                outcome.Detail = Loc.T("Otkazano pre slanja zahteva — aplikacija nije dirana.");
                continue;
            }

            var alive = app.Processes.Where(IsAlive).ToList();
            if (alive.Count == 0)
            {
                outcome.Status = CloseStatus.AlreadyClosed;
                outcome.Detail = Loc.T("Aplikacija je već bila zatvorena.");
                continue;
            }

            var pids = alive.Select(p => p.Pid).ToHashSet();
            // Only top-level windows owned by one of the alive PIDs receive WM_CLOSE.
            var windows = WindowEnumerator.GetTopLevelWindows().Where(w => pids.Contains(w.Pid)).ToList();
            if (windows.Count == 0)
            {
                outcome.Status = CloseStatus.NoWindow;
                outcome.Detail = Loc.T("Aplikacija nema otvoren prozor (radi u pozadini/tray-u), pa normalan zahtev za zatvaranje nije moguć.");
                outcome.RemainingProcesses = alive.Count;
                AppServices.Log.Warn("Zatvaranje", Loc.T("{0}: nema prozor — normalno zatvaranje nije moguće.", app.DisplayName));
                continue;
            }

            int posted = 0;
            // Holds the error of the most recent failed post; it is reported only when no post
            // succeeded.
            int lastError = 0;
            foreach (var w in windows)
            {
                if (NativeMethods.PostMessage(w.Handle, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero))
                    posted++;
                else lastError = Marshal.GetLastWin32Error();
            }

            // Failed only when every post failed; one success out of three windows still counts as
            // sent.
            if (posted == 0)
            {
                outcome.Status = CloseStatus.Failed;
                outcome.Detail = Loc.T("Windows je odbio zahtev za zatvaranje (kod {0}). Aplikacija verovatno radi sa većim privilegijama.", lastError);
                outcome.RemainingProcesses = alive.Count;
                AppServices.Log.Error("Zatvaranje", Loc.T("{0}: WM_CLOSE odbijen (kod {1}).", app.DisplayName, lastError));
                continue;
            }

            AppServices.Log.Info("Zatvaranje", Loc.T("{0}: poslat normalan zahtev za zatvaranje ({1} prozor(a)).", app.DisplayName, posted));
            progress?.Report(Loc.T("Poslat zahtev za zatvaranje: {0}", app.DisplayName));
            waiting.Add((outcome, alive));

            // A cancel during this pause ends only the pause; the next loop iteration then marks
            // the remaining apps Cancelled.
            try { await Task.Delay(300, ct); } catch (OperationCanceledException) { /* keep going */ }
        }

        if (waiting.Count > 0)
        {
            progress?.Report(Loc.T("Čekam da se aplikacije zatvore (do 12 s)…"));
            var sw = Stopwatch.StartNew();
            // Polls every 400 ms until nothing in waiting is alive, 12 s pass or cancellation is
            // requested; the IsAlive checks run on the thread pool.
            while (sw.Elapsed < TimeSpan.FromSeconds(12) && !ct.IsCancellationRequested)
            {
                var anyAlive = await Task.Run(() => waiting.Any(w => w.Procs.Any(IsAlive)));
                if (!anyAlive) break;
                try { await Task.Delay(400, ct); } catch (OperationCanceledException) { break; }
            }

            // Windows are enumerated once after the wait and shared by every app's classification.
            var windowsAfter = WindowEnumerator.GetTopLevelWindows();
            foreach (var (outcome, procs) in waiting)
            {
                var alive = procs.Where(IsAlive).ToList();
                outcome.RemainingProcesses = alive.Count;

                if (alive.Count == 0)
                {
                    outcome.Status = CloseStatus.Closed;
                    outcome.Detail = Loc.T("Zatvorena normalno.");
                    AppServices.Log.Success("Zatvaranje", Loc.T("{0}: zatvorena normalno.", outcome.App.DisplayName));
                    continue;
                }

                // Process still alive — decide whether it is just a background parent.
                var aliveSet = alive.Select(p => p.Pid).ToHashSet();
                // Processes alive without any window become Partial (background only); a window
                // still open means NotClosed, with a detail that says whether the wait was
                // cancelled.
                var hasWindow = windowsAfter.Any(w => aliveSet.Contains(w.Pid));
                if (!hasWindow)
                {
                    outcome.Status = CloseStatus.Partial;
                    outcome.Detail = Loc.T("Prozori su zatvoreni, ali {0} pozadinskih procesa i dalje radi (aplikacija nastavlja u pozadini).", alive.Count);
                }
                else
                {
                    outcome.Status = CloseStatus.NotClosed;
                    outcome.Detail = ct.IsCancellationRequested
                        ? Loc.T("Čekanje je otkazano; zahtev je već poslat, aplikacija je i dalje otvorena.")
                        : Loc.T("Aplikacija je i dalje otvorena — verovatno čeka da sačuvaš rad ili je odbila zahtev.");
                }
                AppServices.Log.Warn("Zatvaranje", outcome.App.DisplayName + ": " + outcome.Detail);
            }
        }

        return outcomes;
    }

    /// <summary>
    /// Forsirano zatvaranje, tek posle izričite potvrde korisnika. Gasi se samo proces koji
    /// IsSameProcess potvrdi (isti PID i isto vreme pokretanja); proces koji se u međuvremenu
    /// promenio ostaje netaknut. Svaki ishod se menja na mestu: ForceClosed ili Failed, Detail,
    /// RemainingProcesses. Aplikacija koja nema CanForce se ne dira.
    /// </summary>
    public async Task ForceCloseAsync(IReadOnlyList<CloseOutcome> targets, CancellationToken ct = default)
    {
        foreach (var outcome in targets)
        {
            // A cancel stops before the next app; outcomes not reached keep their status.
            if (ct.IsCancellationRequested) break;
            var app = outcome.App;
            // The status is left unchanged and only a note is appended; Trim drops the leading
            // space when Detail was empty.
            if (!app.CanForce)
            {
                outcome.Detail = (outcome.Detail + Loc.T(" Forsirano zatvaranje nije dozvoljeno za ovu aplikaciju.")).Trim();
                AppServices.Log?.Warn("Forsirano", Loc.T("{0}: odbijeno — nije jasno prepoznata korisnička aplikacija.", app.DisplayName));
                continue;
            }

            // Kill and the wait for exit block, so they run off the UI thread.
            var (remaining, changed, error) = await Task.Run(() => KillConfirmed(app.Processes));
            outcome.RemainingProcesses = remaining;
            if (remaining == 0)
            {
                outcome.Status = CloseStatus.ForceClosed;
                outcome.Detail = Loc.T("Forsirano zatvorena (na tvoj zahtev).");
                AppServices.Log?.Success("Forsirano", Loc.T("{0}: forsirano zatvorena.", app.DisplayName));
            }
            else
            {
                outcome.Status = CloseStatus.Failed;
                // A changed process takes precedence over the kill error; with neither, no
                // parenthetical is added. For example, remaining 2 and changed 1 gives the
                // changed-process reason.
                var why = changed > 0 ? Loc.T("proces se promenio u međuvremenu — nije diran") : error;
                outcome.Detail = Loc.T("Forsirano zatvaranje nije uspelo za {0} procesa{1}.", remaining, why != null ? " (" + why + ")" : "");
                AppServices.Log?.Error("Forsirano", app.DisplayName + ": " + outcome.Detail);
            }
        }
    }

    /// <summary>
    /// Gasi procese grupe koje IsSameProcess potvrdi i čeka do 3 s da nestanu. Vraća koliko ih
    /// i dalje radi, koliko od njih nije dirano jer se proces promenio, i poslednju grešku.
    /// </summary>
    private static (int Remaining, int Changed, string? Error) KillConfirmed(List<ProcInfo> procs)
    {
        // remaining counts processes still running after this pass; changed is the subset of those
        // skipped because identity could not be confirmed.
        int remaining = 0, changed = 0;
        string? error = null;
        foreach (var p in procs)
        {
            Process proc;
            // A missing PID means the process is already gone and does not count as remaining.
            try { proc = Process.GetProcessById(p.Pid); }
            catch (ArgumentException) { continue; }   // već ugašen
            using (proc)
            {
                // Win32Exception falls through to the identity check; InvalidOperationException
                // means the process can't be inspected and it is skipped.
                try { if (proc.HasExited) continue; }
                catch (Win32Exception) { /* ACCESS_DENIED while still running → treat as alive */ }
                catch (InvalidOperationException) { continue; }
                // A start time that differs or can't be read leaves the process untouched but
                // counted in both remaining and changed.
                if (!IsSameProcess(p, proc)) { remaining++; changed++; continue; }
                try { proc.Kill(); }
                catch (InvalidOperationException) { continue; }   // izašao u međuvremenu
                catch (Exception ex) { remaining++; error = ex.Message; continue; }
                // Waits up to 3 s per killed process, so four processes that never exit can take
                // about 12 s in total.
                if (!proc.WaitForExit(3000)) remaining++;
            }
        }
        return (remaining, changed, error);
    }
}
