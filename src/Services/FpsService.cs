/*
 * Measures a game's frame rate by running the PresentMon executable that is embedded in the
 * assembly, and keeps a history of the results. EnsureTool writes that executable into the data
 * folder and checks it against a fixed SHA-256 value. MeasureAsync then starts it elevated against
 * one process id and has it write a temporary CSV. It waits with a deadline, passes the CSV to
 * Parse and deletes the file afterwards. Parse keeps only the busiest swap chain and computes the
 * average, 1 % low and 0.1 % low FPS. History is stored as JSON with at most the last 200 results,
 * and FpsResult adds display strings.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Lorvavo.Services;

/// <summary>
/// FPS test preko ugrađenog PresentMon 2.6.0 (samostalan x64 izvršni
/// fajl). Izvlačenje iz resursa, SHA-256 provera, merenje, parsiranje i
/// arhiva rezultata.
/// </summary>
public static class FpsService
{
    /// <summary>Očekivani SHA-256 ugrađenog izvršnog fajla.</summary>
    private const string PresentMonSha256 =
        "B2A706BC6AD475749E3B7E3409263AA1E6906D45BDCF993F6DBC0F660188F1AF";

    /// <summary>
    /// Both EnsureTool and MeasureAsync use this path, so the extracted tool sits in a "tools"
    /// subfolder of AppServices.DataDir.
    /// </summary>
    public static string ToolPath
        => Path.Combine(AppServices.DataDir, "tools", "PresentMon-2.6.0-x64.exe");

    /// <summary>Ekstraktuje izvršni fajl iz resursa i proverava SHA-256.</summary>
    public static string EnsureTool()
    {
        var path = ToolPath;
        // An existing copy is reused only if its hash matches. Otherwise File.Create below
        // truncates it and writes the embedded copy over it.
        if (File.Exists(path) && Hash(path) == PresentMonSha256) return path;

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var asm = Assembly.GetExecutingAssembly();
        // If the resource is missing, the exception is thrown before the destination stream is
        // created, so no empty executable is left behind.
        using (var src = asm.GetManifestResourceStream("PresentMon.exe")
                         ?? throw new FileNotFoundException("PresentMon.exe"))
        using (var dst = File.Create(path))
            src.CopyTo(dst);
        // The license resource is optional. When it is missing, the license file is still created,
        // but it stays empty.
        using (var src = asm.GetManifestResourceStream("PresentMon-LICENSE.txt"))
        using (var dst = File.Create(Path.Combine(Path.GetDirectoryName(path)!, "PresentMon-LICENSE.txt")))
            if (src != null) src.CopyTo(dst);

        // The hash is checked again after extraction. On a mismatch the file is deleted, so
        // ToolPath never keeps a copy that failed the check.
        if (Hash(path) != PresentMonSha256)
        {
            File.Delete(path);
            throw new InvalidDataException(Loc.T("Ugrađeni PresentMon nije ispravan (SHA-256)."));
        }
        return path;
    }

    /// <summary>
    /// Convert.ToHexString returns uppercase hex, which is why the result can be compared with the
    /// uppercase constant using plain string equality.
    /// </summary>
    private static string Hash(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
    }

    /// <summary>
    /// Meri frejmove procesa igre (identifikovan pid-om). PresentMon zahteva
    /// administratora, pa se pokreće uz UAC dozvolu.
    /// </summary>
    public static async Task<FpsResult> MeasureAsync(int pid, string game, string label,
        int seconds, int delay, Action? started = null)
    {
        var exe = EnsureTool();
        // The "N" format gives 32 hex digits with no hyphens, so each run gets its own CSV name.
        var csv = Path.Combine(Path.GetTempPath(), $"lorvavo_fps_{Guid.NewGuid():N}.csv");
        // These options limit capture to the given process for delay plus seconds, then end
        // PresentMon on its own. They use a fixed session name, stop any running session with that
        // name first, and turn off input, display and GPU tracking.
        var args = $"--process_id {pid} --output_file \"{csv}\" --delay {delay} --timed {seconds} " +
                   "--terminate_after_timed --no_console_stats --v1_metrics --stop_existing_session " +
                   "--session_name LorvavoFps --no_track_input --no_track_display --no_track_gpu";
        Process? p;
        try
        {
            // Verb "runas" works only with UseShellExecute set to true, and it is what triggers
            // the UAC elevation prompt.
            p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden });
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        { throw new OperationCanceledException(Loc.T("Merenje je otkazano (admin dozvola nije data).")); }
        // Process.Start can return null without throwing, so that case is checked separately.
        if (p == null) throw new InvalidOperationException(Loc.T("PresentMon nije pokrenut."));
        // The callback runs only after the process has actually started, meaning the elevation
        // prompt was accepted.
        started?.Invoke();
        // The wait runs on the thread pool with a deadline of delay plus seconds plus 20 s. For
        // example, delay 5 and seconds 60 give an 85000 ms deadline. If the deadline passes, the
        // process is killed and TimeoutException is thrown.
        using (p)
            if (!await Task.Run(() => p.WaitForExit((delay + seconds + 20) * 1000)))
            {
                try { p.Kill(); } catch { }
                throw new TimeoutException(Loc.T("PresentMon nije završio na vreme."));
            }
        try
        {
            // If PresentMon produced no CSV, it captured no frames.
            if (!File.Exists(csv))
                throw new InvalidDataException(Loc.T("Nema izmerenih frejmova. Da li je igra bila otvorena i aktivna tokom merenja?"));
            // Parse leaves Time at its construction value; only Game, Label and Seconds are filled
            // in here.
            var result = Parse(csv);
            result.Game = game;
            result.Label = label;
            result.Seconds = seconds;
            return result;
        }
        finally { try { File.Delete(csv); } catch { } }
    }

    /// <summary>Parsiranje PresentMon CSV-a.</summary>
    public static FpsResult Parse(string csvPath)
    {
        var rows = File.ReadAllLines(csvPath);
        // Nema izmerenih frejmova (igra nije radila / nema frejmova) -
        // bolja poruka nego krš na rows[0] kad igra nije radila.
        if (rows.Length < 2)
            throw new InvalidDataException(Loc.T("Nema izmerenih frejmova. Da li je igra bila otvorena i aktivna tokom merenja?"));
        // Columns are found by name, ignoring case and surrounding spaces. If SwapChainAddress is
        // absent, every frame is grouped under the empty key.
        var header = rows[0].Split(',');
        var frameTimeIndex = Array.FindIndex(header, h => h.Trim().Equals("MsBetweenPresents", StringComparison.OrdinalIgnoreCase));
        var swapChainIndex = Array.FindIndex(header, h => h.Trim().Equals("SwapChainAddress", StringComparison.OrdinalIgnoreCase));
        if (frameTimeIndex < 0) throw new InvalidDataException(Loc.T("Neočekivan format PresentMon izveštaja."));

        var times = new Dictionary<string, List<double>>();
        foreach (var line in rows.Skip(1))
        {
            var cols = line.Split(',');
            // Rows that are too short or cannot be parsed are skipped. InvariantCulture makes the
            // dot the decimal separator whatever the system locale is.
            if (cols.Length <= frameTimeIndex || !double.TryParse(cols[frameTimeIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ms)) continue;
            // Frame times of zero or less, or above 5000 ms, are discarded. FrameStats uses the
            // same upper bound.
            if (ms <= 0 || ms > 5000) continue;
            var swapChain = swapChainIndex >= 0 && swapChainIndex < cols.Length ? cols[swapChainIndex] : "";
            if (!times.TryGetValue(swapChain, out var list)) times[swapChain] = list = [];
            list.Add(ms);
        }
        // Najaktivnija swap chain je glavno okruženje koje igra koristi
        // trenutno; overlay i UI layeri imaju male zasebne chain adrese.
        var busiest = times.Values.OrderByDescending(l => l.Count).FirstOrDefault();
        // This pattern also rejects a null list, which happens when no row passed the filters.
        if (busiest is not { Count: >= 10 })
            throw new InvalidDataException(Loc.T("Premalo frejmova za pouzdan rezultat. Igraj aktivno tokom merenja (ne u meniju na pauzi)."));

        // The times are sorted slowest first, so Take(count) picks the worst frames and slowest[0]
        // is the longest frame.
        var slowest = busiest.OrderByDescending(x => x).ToList();
        double LowFps(double share)
        {
            // At least one frame is always averaged. For example, with 2500 frames the 1 % low
            // uses the 25 slowest and the 0.1 % low uses 2; if the 25 average 25 ms, the result is
            // 40 FPS.
            var count = Math.Max(1, (int)(slowest.Count * share));
            return 1000.0 / slowest.Take(count).Average();
        }
        // AvgFps is total frames over total time, not a mean of per-frame FPS. For example, frames
        // of 10, 20 and 30 ms give 3 × 1000 / 60 = 50 FPS.
        return new FpsResult
        {
            Frames = busiest.Count,
            AvgFps = busiest.Count * 1000.0 / busiest.Sum(),
            Low1 = LowFps(0.01),
            Low01 = LowFps(0.001),
            MaxFrameMs = slowest[0]
        };
    }

    /// <summary>
    /// This is a static readonly field, so the path is fixed the first time the type is used.
    /// </summary>
    private static readonly string HistoryFile = Path.Combine(AppServices.DataDir, "fps-history.json");

    /// <summary>
    /// A missing file, unreadable file, malformed JSON or a null result all give an empty list
    /// rather than an exception.
    /// </summary>
    public static List<FpsResult> LoadHistory()
    {
        try
        {
            if (File.Exists(HistoryFile))
                return JsonSerializer.Deserialize<List<FpsResult>>(File.ReadAllText(HistoryFile)) ?? [];
        }
        catch { }
        return [];
    }

    public static void SaveHistory(List<FpsResult> history)
    {
        // Atomska zamena: upis u privremeni fajl pa premeštanje, da prekinut
        // upis ne ostavi polu-JSON.
        try
        {
            var tmp = HistoryFile + ".tmp";
            // Only the newest 200 entries are written, so older results drop off the front.
            File.WriteAllText(tmp, JsonSerializer.Serialize(history.TakeLast(200).ToList(), new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, HistoryFile, overwrite: true);
        }
        catch (Exception ex) { AppServices.Log.Error(Loc.T("FPS test"), ex.Message); }
    }
}

/// <summary>Rezultat jednog FPS testa za PRE/POSLE poređenje.</summary>
public sealed class FpsResult
{
    public int Seconds { get; set; }
    public int Frames { get; set; }
    public double AvgFps { get; set; }
    public double Low1 { get; set; }
    public double Low01 { get; set; }
    public double MaxFrameMs { get; set; }
    /// <summary>
    /// The default is the creation time. A deserialized entry takes the value stored in the JSON
    /// instead.
    /// </summary>
    public DateTime Time { get; set; } = DateTime.Now;
    public string Game { get; set; } = "";
    public string Label { get; set; } = "";

    /// <summary>Tekstovi za prikaz.</summary>
    public string TimeText => Time.ToString("dd.MM. HH:mm");
    /// <summary>
    /// Only the exact strings "Pre" and "Posle" get their own caption; any other label is shown as
    /// TEST.
    /// </summary>
    public string LabelText => Label switch
    {
        "Pre" => Loc.T("PRE"),
        "Posle" => Loc.T("POSLE"),
        _ => Loc.T("TEST")
    };
    /// <summary>
    /// These formats round to whole FPS.
    /// </summary>
    public string AvgText => $"{AvgFps:0}";
    public string Low1Text => $"{Low1:0}";
    public string Low01Text => $"{Low01:0}";
    public string FramesText => $"{Frames}";
    public string MaxText => $"{MaxFrameMs:0.0} ms";
}
