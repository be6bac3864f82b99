using System.Diagnostics;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class ChangeTrackerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lorvavo-changes-").FullName;
    private string FilePath => Path.Combine(_dir, "pending-changes.json");

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Add_merges_same_kind_keeps_original_and_Load_restores_all_but_priority()
    {
        var planA = Guid.NewGuid(); var planB = Guid.NewGuid(); var planC = Guid.NewGuid();
        var t = new ChangeTracker(FilePath);
        var first = t.Add(new ChangeRecord { Kind = ChangeKind.PowerPlan, OriginalPowerPlan = planA, NewPowerPlan = planB, Description = "A → B" });
        // A second switch updates the same record: the original plan stays, so undo returns to A.
        var second = t.Add(new ChangeRecord { Kind = ChangeKind.PowerPlan, OriginalPowerPlan = planB, NewPowerPlan = planC, Description = "B → C" });
        var start = DateTime.Now.AddMinutes(-5);
        t.Add(new ChangeRecord { Kind = ChangeKind.ProcessPriority, Pid = 4242, ProcessStart = start, ProcessName = "game.exe", OriginalPriority = "Normal" });
        t.Add(new ChangeRecord { Kind = ChangeKind.ProcessPriority, Pid = 4242, ProcessStart = start, ProcessName = "game.exe", OriginalPriority = "Normal" });
        t.Add(new ChangeRecord { Kind = ChangeKind.WindowsGameMode, GameModeValueExisted = true, OriginalGameModeValue = 0, NewGameModeValue = 1, Description = "GM" });

        Assert.Same(first, second);
        Assert.Equal(3, t.Records.Count);
        Assert.True(t.Contains(new ChangeRecord { Id = first.Id }));
        Assert.Equal((planA, planC, "B → C"), (first.OriginalPowerPlan!.Value, first.NewPowerPlan!.Value, first.Description));

        // Next start: priority records are dropped (the PID may belong to another process by then).
        var next = new ChangeTracker(FilePath);
        next.Load();
        Assert.True(next.LoadedFromPreviousSession);
        Assert.Equal(new[] { ChangeKind.PowerPlan, ChangeKind.WindowsGameMode }, next.Records.Select(r => r.Kind));
        var plan = next.Records[0];
        Assert.Equal((first.Id, planA, planC, "B → C"), (plan.Id, plan.OriginalPowerPlan!.Value, plan.NewPowerPlan!.Value, plan.Description));
        var gm = next.Records[1];
        Assert.Equal((true, 0, 1), (gm.GameModeValueExisted, gm.OriginalGameModeValue!.Value, gm.NewGameModeValue!.Value));
        // Load rewrote the file without them.
        Assert.DoesNotContain("\"Pid\": 4242", File.ReadAllText(FilePath));
    }

    /// <summary>
    /// A priority record whose process is gone, or whose PID now belongs to another process (here
    /// our own, started at another time), counts as undone: the record goes and the priority of
    /// whatever runs under that PID is left alone.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Undo_of_priority_for_a_process_that_is_gone_drops_the_record(bool pidReused)
    {
        int pid;
        if (pidReused) pid = Environment.ProcessId;
        else
        {
            using var gone = Process.Start(new ProcessStartInfo("true"))!;
            gone.WaitForExit();
            pid = gone.Id;
        }
        var ownPriority = Process.GetCurrentProcess().PriorityClass;
        var t = new ChangeTracker(FilePath);
        var r = t.Add(new ChangeRecord { Kind = ChangeKind.ProcessPriority, Pid = pid, ProcessStart = DateTime.Now.AddHours(-1),
                                         ProcessName = "game.exe", OriginalPriority = "Idle", Description = "Prioritet game.exe: Normal → High" });
        Assert.True(File.Exists(FilePath));

        // Undo removes and saves before its last step, the log line, which needs the Logger that
        // only the program's start creates (it asks WPF for the UI dispatcher).
        var ex = Record.Exception(() => t.Undo(r));
        Assert.True(ex is null or NullReferenceException, ex?.ToString());

        Assert.False(t.HasPending);
        Assert.False(File.Exists(FilePath));
        Assert.Equal(ownPriority, Process.GetCurrentProcess().PriorityClass);
    }
}
