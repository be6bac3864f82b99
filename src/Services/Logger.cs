/*
 * Keeps log entries in memory for display and appends each one as a line to a per-day file. Write
 * appends under a lock, then inserts into Entries on the application's dispatcher thread when one
 * exists. Entries are kept newest first and capped at 3000. LogEntry supplies the formatted time,
 * localized level text and brush for each row.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Lorvavo.Services;

public sealed class LogEntry
{
    public DateTime Time { get; init; }
    public LogLevel Level { get; init; }
    public string Area { get; init; } = "";
    public string Message { get; init; } = "";

    public string TimeText => Time.ToString("dd.MM. HH:mm:ss");
    public string LevelText => Level switch
    {
        LogLevel.Success => Loc.T("USPEH"),
        LogLevel.Warning => Loc.T("UPOZORENJE"),
        LogLevel.Error => Loc.T("GREŠKA"),
        _ => "INFO"
    };

    public Brush LevelBrush => Level switch
    {
        LogLevel.Success => Models.UiBrushes.Success,
        LogLevel.Warning => Models.UiBrushes.Warning,
        LogLevel.Error => Models.UiBrushes.Danger,
        _ => Models.UiBrushes.Dim
    };
}

/// <summary>
/// Dnevnik u memoriji (za prikaz) i u dnevnim fajlovima.
/// </summary>
public sealed class Logger
{
    private readonly object _lock = new();
    private const int MaxEntries = 3000;

    public string LogDirectory { get; }

    public ObservableCollection<LogEntry> Entries { get; } = new();

    /// <summary>
    /// Evaluated on every write, so messages after midnight go into the next day's file.
    /// </summary>
    public string CurrentFile => Path.Combine(LogDirectory, $"lorvavo-{DateTime.Now:yyyy-MM-dd}.log");

    public Logger(string dir)
    {
        LogDirectory = dir;
        Directory.CreateDirectory(dir);

        // Dnevnici stariji od 60 dana se brišu
        try
        {
            // Age is judged by last write time, so an old file written to recently is kept.
            foreach (var f in new DirectoryInfo(dir).GetFiles("lorvavo-*.log").Where(f => f.LastWriteTime < DateTime.Now.AddDays(-60)))
                f.Delete();
        }
        catch { }
    }

    public void Write(LogLevel level, string area, string message)
    {
        var entry = new LogEntry { Time = DateTime.Now, Level = level, Area = area, Message = message };
        // Serializes file appends from several threads; updating the collection happens outside
        // the lock.
        lock (_lock)
        {
            // A failed append is dropped, so logging never throws to the caller.
            try { File.AppendAllText(CurrentFile, $"{entry.Time:yyyy-MM-dd HH:mm:ss} [{entry.LevelText}] [{area}] {message}{Environment.NewLine}"); }
            catch { }
        }

        var disp = Application.Current?.Dispatcher;
        // With no application, or when already on the dispatcher thread, the entry is added
        // directly. Otherwise it is queued, so Entries is only changed from that thread.
        if (disp is null || disp.CheckAccess())
            Add(entry);
        else
            disp.BeginInvoke(() => Add(entry));
    }

    private void Add(LogEntry e)
    {
        // Past 3000 entries, the oldest are removed from the end.
        Entries.Insert(0, e);
        while (Entries.Count > MaxEntries) Entries.RemoveAt(Entries.Count - 1);
    }

    public void Info(string area, string msg) => Write(LogLevel.Info, area, msg);
    public void Success(string area, string msg) => Write(LogLevel.Success, area, msg);
    public void Warn(string area, string msg) => Write(LogLevel.Warning, area, msg);
    public void Error(string area, string msg) => Write(LogLevel.Error, area, msg);
}
