using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace Lorvavo.Services;

/// <summary>
/// Evidencija svake promene koja se radi na sistemu (power plan, Game Mode,
/// prioritet procesa). Sve se upisuje u JSON fajl odmah
/// po izvršenju — ako se program zatvori naglo (kolaps, struja, bilo šta),
/// pri sledećem pokretanju se lista učita i nudi vraćanje. Ovo je deo opšteg
/// obećanja „bez trajnih promena bez tvoje dozvole".
/// </summary>
public sealed class ChangeTracker
{
    private readonly string _path;
    private readonly List<ChangeRecord> _records = new();
    /// <summary>
    /// Guards _records only. Disk writes and the Changed event run outside the lock, so handlers
    /// never run while it is held.
    /// </summary>
    private readonly object _lock = new();

    public event Action? Changed;

    public bool LoadedFromPreviousSession { get; private set; }

    public ChangeTracker(string path) => _path = path;

    /// <summary>
    /// Returns a copy, so callers can iterate it while Undo removes entries.
    /// </summary>
    public IReadOnlyList<ChangeRecord> Records { get { lock (_lock) return _records.ToList(); } }

    public bool HasPending { get { lock (_lock) return _records.Count > 0; } }

    /// <summary>
    /// Matches by Id rather than by reference, so a copy of a record still counts as the same
    /// record.
    /// </summary>
    public bool Contains(ChangeRecord r) { lock (_lock) return _records.Any(x => x.Id == r.Id); }

    public void Load()
    {
        try
        {
            if (!File.Exists(_path)) return;
            // A file holding JSON null gives an empty list instead of failing.
            var loaded = JsonSerializer.Deserialize<List<ChangeRecord>>(File.ReadAllText(_path)) ?? new();
            // Promena prioriteta ne živi preko ponovnog pokretanja: proces je
            // u međuvremenu mogao biti zatvoren i otvoren ponovo pod istim PID-om.
            loaded.RemoveAll(r => r.Kind == ChangeKind.ProcessPriority);
            lock (_lock) _records.AddRange(loaded);
            // True only if something is still pending after priority records are dropped.
            LoadedFromPreviousSession = _records.Count > 0;
            // Rewrites the file so dropped priority records do not come back on the next start. If
            // nothing is left, Save deletes the file.
            Save();
        }
        catch (Exception ex) { AppServices.Log.Error("Promene", Loc.T("Fajl sa privremenim promenama nije moguće pročitati: ") + ex.Message); }
    }

    /// <summary>Upisuje se odmah na disk — bez ovoga crash ostavlja promene nepoznate.</summary>
    private void Save()
    {
        try
        {
            List<ChangeRecord> snapshot;
            // Takes a snapshot under the lock so the file write happens outside it.
            lock (_lock) snapshot = _records.ToList();
            // With no pending changes, the file is removed so the next start finds nothing to
            // offer.
            if (snapshot.Count == 0) { if (File.Exists(_path)) File.Delete(_path); return; }
            // Writing to a temp file and then moving it over the real one means a crash during the
            // write leaves the previous list whole, not half-written JSON.
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(snapshot, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, _path, overwrite: true);
        }
        catch (Exception ex) { AppServices.Log.Error("Promene", Loc.T("Čuvanje liste promena nije uspelo: ") + ex.Message); }
    }

    /// <summary>Upisuje promenu (ili ažurira istu tu ako već postoji — npr. ponovni izbor drugog plana).</summary>
    public ChangeRecord Add(ChangeRecord r)
    {
        // Non-priority kinds keep at most one record each. Only the New* fields and Description
        // are updated, so the original value from the first change is kept and undo returns to the
        // state before any of them.
        lock (_lock)
        {
            // Ista promena odavde ne pamti se dvaput — ažurira se postojeći zapis
            // (promena prioriteta vezuje se za konkretan proces, ne samo za vrstu).
            ChangeRecord? existing = r.Kind == ChangeKind.ProcessPriority
                ? _records.FirstOrDefault(x => x.Kind == r.Kind && x.Pid == r.Pid
                                               && x.ProcessStart == r.ProcessStart)
                : _records.FirstOrDefault(x => x.Kind == r.Kind);
            if (existing is not null)
            {
                // A null new value does not erase one that is already known.
                existing.NewPowerPlan = r.NewPowerPlan ?? existing.NewPowerPlan;
                existing.NewGameModeValue = r.NewGameModeValue ?? existing.NewGameModeValue;
                existing.Description = r.Description;
                // The caller gets the stored instance, so its Id is the one Undo later removes.
                r = existing;
            }
            else _records.Add(r);
        }
        Save();
        Changed?.Invoke();
        return r;
    }

    /// <summary>Vraća jednu promenu. Ako je u međuvremenu promenjena i ručno, ne dira da vrati preko.</summary>
    public (bool Ok, string Message) Undo(ChangeRecord r)
    {
        (bool Ok, string Message) result;
        try
        {
            switch (r.Kind)
            {
                case ChangeKind.PowerPlan:
                {
                    var active = AppServices.Power.GetActive();
                    // Fails without an original plan, so the record stays pending.
                    if (r.OriginalPowerPlan is null) { result = (false, Loc.T("Originalni plan nije poznat.")); break; }
                    // If the active plan is neither the one set here nor the original, someone
                    // changed it by hand. This counts as success so the record is dropped.
                    if (r.NewPowerPlan is not null && active is not null && active != r.NewPowerPlan && active != r.OriginalPowerPlan)
                    {
                        result = (true, Loc.T("Power plan je u međuvremenu ručno promenjen — Lorvavo ga ne dira."));
                        break;
                    }
                    // Ako je plan obrisan u međuvremenu, ne diži grešku —
                    // trenutni plan ostaje, a poruka objašnjava zašto nije vraćen.
                    if (AppServices.Power.GetPlans().All(p => p.Id != r.OriginalPowerPlan))
                    {
                        result = (true, Loc.T("Prethodni power plan više ne postoji — trenutni plan ostaje."));
                        break;
                    }
                    var (ok, msg) = AppServices.Power.SetActive(r.OriginalPowerPlan.Value);
                    result = (ok, ok ? Loc.T("Power plan vraćen na „{0}”", AppServices.Power.NameOf(r.OriginalPowerPlan)) : msg);
                    break;
                }
                case ChangeKind.WindowsGameMode:
                {
                    // Vraća se samo ako je stanje i dalje ono koje je postavljeno;
                    // ako je već promenjeno, ne dira (kao kod power plan-a — ručna promena se poštuje).
                    var (enabled, _) = AppServices.WinGameMode.GetStatus();
                    // With no recorded new value, restores unconditionally. nv != 0 means enabled.
                    result = r.NewGameModeValue is not { } nv || enabled == (nv != 0)
                        ? AppServices.WinGameMode.Restore(r.GameModeValueExisted, r.OriginalGameModeValue)
                        : (true, Loc.T("Windows Game Mode je u međuvremenu ručno promenjen — Lorvavo ga ne dira."));
                    break;
                }
                case ChangeKind.ProcessPriority:
                    result = RestorePriority(r);
                    break;
                default:
                    result = (false, Loc.T("Nepoznata vrsta promene"));
                    break;
            }
        }
        catch (Exception ex) { result = (false, ex.Message); }

        // Only a successful undo removes the record. A failed one stays pending, both in memory
        // and on disk.
        if (result.Ok)
        {
            lock (_lock) _records.RemoveAll(x => x.Id == r.Id);
            Save();
            AppServices.Log.Success(Loc.T("Vraćanje"), Loc.T("{0}  (promena bila: {1})", result.Message, r.Description));
        }
        else AppServices.Log.Error(Loc.T("Vraćanje"), Loc.T("NIJE vraćeno: {0}  (promena: {1})", result.Message, r.Description));
        Changed?.Invoke();
        return result;
    }

    /// <summary>„Ništa se nije promenilo” — vraća sve redom unazad.</summary>
    public List<(ChangeRecord Record, bool Ok, string Message)> UndoAll()
    {
        var results = new List<(ChangeRecord, bool, string)>();
        // Newest first, so changes unwind in the reverse of the order they were made. Records is a
        // copy, so Undo's removals do not disturb the loop.
        foreach (var r in Records.AsEnumerable().Reverse().ToList())
        {
            var (ok, msg) = Undo(r);
            results.Add((r, ok, msg));
        }
        return results;
    }

    private static (bool Ok, string Message) RestorePriority(ChangeRecord r)
    {
        try
        {
            using var p = Process.GetProcessById(r.Pid);
            // PID se posle reciklira — vreme starta je jedini
            // pouzdan znak da je još uvek ISTI proces.
            if (r.ProcessStart is { } ts && Math.Abs((p.StartTime - ts).TotalSeconds) >= 1)
                return (true, Loc.T("Proces više ne radi — nema šta da se vrati."));
            // An unparsable stored priority falls back to Normal.
            var prio = Enum.TryParse<ProcessPriorityClass>(r.OriginalPriority, out var pc)
                ? pc : ProcessPriorityClass.Normal;
            p.PriorityClass = prio;
            return (true, Loc.T("Prioritet procesa {0} vraćen na {1}", r.ProcessName, prio));
        }
        catch (ArgumentException) { return (true, Loc.T("Proces više ne radi — nema šta da se vrati.")); }
        catch (InvalidOperationException) { return (true, Loc.T("Proces više ne radi — nema šta da se vrati.")); }
    }
}
