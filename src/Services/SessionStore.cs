using System.IO;
using System.Text.Json;
namespace Lorvavo.Services;

// Persistent store of session reports (a "sessions" folder in the app's data directory). Kept
// small on purpose: one JSON file per session, capped at the most recent 30.

public static class SessionStore
{
    static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    internal static string Dir { get; set; } = Path.Combine(AppServices.DataDir, "sessions");

    public static void Save(SessionReport r)
    {
        try
        {
            Directory.CreateDirectory(Dir);
            // The timestamp leads the file name, so ordering by name is also ordering by start
            // time. The first six Id characters keep two sessions started in the same second
            // apart. Id must be at least six characters, or the range throws and the save is only
            // logged.
            string name = $"{r.Start:yyyyMMdd-HHmmss}-{r.Id[..6]}.json";
            File.WriteAllText(Path.Combine(Dir, name), JsonSerializer.Serialize(r, Json));

            // Keep the newest 30; older ones are of no use to anyone.
            foreach (var f in new DirectoryInfo(Dir).GetFiles("*.json").OrderByDescending(f => f.Name).Skip(30))
                f.Delete();
        }
        catch (Exception e) { AppServices.Log.Warn(Loc.T("Izveštaj igre"), Loc.T("Čuvanje nije uspelo: ") + e.Message); }
    }

    public static List<SessionReport> Load()
    {
        var list = new List<SessionReport>();
        try
        {
            if (!Directory.Exists(Dir)) return list;
            foreach (var f in new DirectoryInfo(Dir).GetFiles("*.json").OrderByDescending(f => f.Name))
            {
                // A damaged file is skipped on its own, so one bad report does not hide the
                // others.
                try { if (JsonSerializer.Deserialize<SessionReport>(File.ReadAllText(f.FullName)) is { } r) list.Add(r); }
                catch { /* skip a damaged file */ }
            }
        }
        catch { }
        return list;
    }

    public static void Delete(SessionReport r)
    {
        try
        {
            // The match is on the Id prefix alone, so every file whose name ends in that prefix is
            // removed.
            foreach (var f in new DirectoryInfo(Dir).GetFiles("*-" + r.Id[..6] + ".json"))
                f.Delete();
        }
        catch { }
    }
}
