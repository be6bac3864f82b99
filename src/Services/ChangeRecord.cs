namespace Lorvavo.Services;

/// <summary>
/// Jedna privremena promena na sistemu (power plan, Windows Game Mode, prioritet procesa) sa
/// onim što je potrebno da se vrati. Čuva se u pending-changes.json, pa su sva polja javna sa get/set.
/// Koriste se samo polja koja odgovaraju vrsti promene (Kind).
/// </summary>
public sealed class ChangeRecord
{
    /// <summary>New for every record; undo and the session list match records by it.</summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public ChangeKind Kind { get; set; }
    /// <summary>Human-readable text shown in the change list and the log.</summary>
    public string Description { get; set; } = "";

    // Power plan
    public Guid? OriginalPowerPlan { get; set; }
    public Guid? NewPowerPlan { get; set; }

    // Windows Game Mode (HKCU\Software\Microsoft\GameBar AutoGameModeEnabled)
    /// <summary>False when the value was absent before the change, so undo deletes it again.</summary>
    public bool GameModeValueExisted { get; set; }
    public int? OriginalGameModeValue { get; set; }
    public int? NewGameModeValue { get; set; }

    // Prioritet procesa: PID + vreme starta, jer se PID reciklira.
    public int Pid { get; set; }
    public DateTime? ProcessStart { get; set; }
    public string? ProcessName { get; set; }
    /// <summary>A ProcessPriorityClass name, read back with Enum.TryParse.</summary>
    public string? OriginalPriority { get; set; }
}
