/*
 * Turns a list of per-second samples plus a final frame snapshot into a SessionReport. Analyze
 * fills in totals, averages, peaks and downsampled chart lines. Causes then assigns each
 * stuttering second to one cause: a busy process, a hardware limit or the game. Overall reads that
 * cause list and StuttersPerMin to set smoothness and the headline, then runs Bottleneck and
 * Hardware, which append findings. Demo feeds a fixed synthetic session through the same path, and
 * Friendly maps executable names to display names.
 */
using System.IO;
namespace Lorvavo.Services;

// ── Post-session analysis ────────────────────────────────────────────────────
// Turns the raw 1-second series recorded while Lorvavo is open into a readable report: how
// smooth the game was, what most likely caused the stutters, and what to change.

public static class SessionAnalyzer
{
    public static SessionReport Analyze(string game, string exe, DateTime start, List<SessionSample> s,
        FrameSnapshot final, int? refreshHz)
    {
        // DurationSec equals the sample count, which treats each sample as one second.
        var r = new SessionReport { Game = game, Exe = exe, Start = start, DurationSec = s.Count };

        // Seconds with counted frames form the active period, used for the stutter rate, the
        // averages and the bottleneck check; when there are none, the averages fall back to every
        // sample.
        var withFrames = s.Where(x => x.Frames > 0).ToList();
        r.HasFrames = withFrames.Count > 0;
        r.Frames = final.Frames;
        r.AvgFps = final.AvgFps;
        r.Low1 = final.Low1;
        r.Low01 = final.Low01;
        r.Stutters = final.Stutters;

        // The divisor never drops below one minute, so a short session does not inflate the rate:
        // 3 stutters over 30 active seconds give 3.0, not 6.0; 30 stutters over 600 seconds give
        // 30 / 10 = 3.0.
        double minutes = Math.Max(1, (r.HasFrames ? withFrames.Count : s.Count) / 60.0);
        r.StuttersPerMin = Math.Round(r.Stutters / minutes, 1);
        r.AvgGpu = Avg(withFrames.Count > 0 ? withFrames : s, x => x.Gpu);
        r.AvgCpu = Avg(withFrames.Count > 0 ? withFrames : s, x => x.Cpu);
        r.MaxGpuTemp = s.Max(x => x.GpuTemp);
        r.MaxVramPct = s.Max(x => x.VramPct);

        // Ping stats need at least 30 probed seconds; otherwise AvgPing and PingLossPct stay unset
        // and Hardware adds no network finding. Example: 40 probed seconds with 2 lost gives 5.0%
        // loss.
        var pinged = s.Where(x => x.PingMs != null || x.PingLost).ToList();
        if (pinged.Count >= 30) { r.AvgPing = Avg(pinged, x => x.PingMs); r.PingLossPct = Math.Round(pinged.Count(x => x.PingLost) * 100.0 / pinged.Count, 1); }

        // Compact line data: ~600 points over the session.
        int step = Math.Max(1, (int)Math.Ceiling(s.Count / 600.0));
        // Each point averages `step` consecutive seconds: 1200 samples give step 2 and 600 points,
        // 1500 give step 3 and 500 points, and anything up to 600 keeps one point per second. The
        // last chunk may be shorter.
        for (int i = 0; i < s.Count; i += step)
        {
            var chunk = s.Skip(i).Take(step).ToList();
            // A chunk with no non-null values yields a null point rather than zero.
            r.FpsLine.Add(Round(Avg(chunk, x => x.Fps)));
            r.GpuLine.Add(Round(Avg(chunk, x => x.Gpu)));
            r.CpuLine.Add(Round(Avg(chunk, x => x.Cpu)));
            // Stutters are summed rather than averaged, so the line's total matches the per-second
            // total.
            r.StutterLine.Add(chunk.Sum(x => x.Stutters));
        }

        // Causes must run before Overall, which reads r.Causes for the headline.
        Causes(r, s);
        Overall(r, s, withFrames, refreshHz);
        return r;
    }

    // Which process most plausibly caused the stutters: a process that was abnormally busy in the
    // stuttering second or the one just before it. Otherwise the stutter is put down to the
    // hardware state of that second, or to the game itself.
    static void Causes(SessionReport r, List<SessionSample> s)
    {
        // With no stutters, r.Causes is left untouched.
        if (r.Stutters == 0) return;

        // Per-process average across the session gives us a baseline so we can say "this process
        // was unusually busy *at that moment*" and not just "it exists".
        var mean = s.SelectMany(x => x.Top).GroupBy(p => p.Name)
                    .ToDictionary(g => g.Key, g => g.Sum(p => p.Cpu) / s.Count, StringComparer.OrdinalIgnoreCase);

        var causes = new Dictionary<string, StutterCause>();
        // Merges by key: label and advice come from the first hit and later hits only add to the
        // count.
        void Add(string key, string label, string advice, int n)
        {
            if (!causes.TryGetValue(key, out var c)) causes[key] = c = new StutterCause { Key = key, Label = label, Advice = advice };
            c.Stutters += n;
        }

        for (int i = 0; i < s.Count; i++)
        {
            var x = s[i];
            if (x.Stutters == 0) continue;

            // Candidates come from this second and the one before, so a spike just ahead of the
            // stutter still counts. A process must use at least 6% CPU and at least three times
            // its session mean. That mean divides by every second, including seconds where the
            // process was absent. In Demo, OneDrive at 22% in 12 of 1200 seconds has a mean of
            // 0.22, so 22 ≥ 0.66 qualifies, while chrome at 1.5 fails the 6% floor.
            var culprit = new[] { x, i > 0 ? s[i - 1] : null }.Where(y => y != null).SelectMany(y => y!.Top)
                .Where(p => p.Cpu >= 6 && p.Cpu >= mean.GetValueOrDefault(p.Name) * 3 && !IsSystemIdle(p.Name))
                .OrderByDescending(p => p.Cpu).FirstOrDefault();

            if (culprit != null)
            {
                Add("proc:" + culprit.Name, Friendly(culprit.Name),
                    Loc.T("{0} je u tim trenucima naglo uzimao procesor. Zatvori ga pre igre (Smart Boost) ili isključi njegove zadatke u pozadini (sinhronizacija, ažuriranja, skeniranje).", Friendly(culprit.Name)), x.Stutters);
                continue;
            }
            // Checks run in a fixed order (process, CPU ≥ 90, VRAM ≥ 97, RAM ≥ 92, GPU ≥ 90 °C),
            // so each second's stutters go to exactly one cause, the first that matches.
            if (x.Cpu >= 90) { Add("cpu", Loc.T("Procesor na maksimumu"), Loc.T("Procesor je bio skoro 100% zauzet. Zatvori programe u pozadini, a u igri smanji podešavanja koja opterećuju procesor (daljina pogleda, broj likova/NPC-ova, fizika)."), x.Stutters); continue; }
            if (x.VramPct >= 97) { Add("vram", Loc.T("Puna video memorija (VRAM)"), Loc.T("Grafička je ostala bez video memorije, pa je morala da prebacuje teksture. Smanji kvalitet tekstura za jedan stepen."), x.Stutters); continue; }
            if (x.RamPct >= 92) { Add("ram", Loc.T("Pun RAM"), Loc.T("Memorija je bila skoro puna, pa je Windows prebacivao podatke na disk. Zatvori browser i druge programe pre igre."), x.Stutters); continue; }
            if (x.GpuTemp >= 90) { Add("heat", Loc.T("Pregrevanje grafičke"), Loc.T("Grafička je bila preko 90 °C i verovatno je smanjivala takt. Proveri ventilatore, prašinu i protok vazduha u kućištu."), x.Stutters); continue; }

            // Reached only when nothing above matched for that second.
            Add("game", Loc.T("Sama igra (učitavanje, šejderi)"), Loc.T("U tim trenucima ništa na računaru nije bilo preopterećeno — ovakva štucanja najčešće izaziva sama igra dok učitava novi deo mape ili kompajlira šejdere. Obično nestanu posle prvih minuta ili sledećeg pokretanja."), x.Stutters);
        }
        // Sorted descending so the first entry is the top cause Overall uses.
        r.Causes = causes.Values.OrderByDescending(c => c.Stutters).ToList();
    }

    static void Overall(SessionReport r, List<SessionSample> s, List<SessionSample> active, int? refreshHz)
    {
        // Bands: below 1 per minute is 0, 1 up to under 4 is 1, and 4 or more is 2.
        r.Smoothness = r.StuttersPerMin < 1 ? 0 : r.StuttersPerMin < 4 ? 1 : 2;

        var top = r.Causes.FirstOrDefault();
        // Headline priority: no frame data, then smooth, then a named process, then another top
        // cause, then no cause found.
        if (!r.HasFrames)
            r.Headline = Loc.T("FPS nije meren (nema dozvole za merenje) — ostali podaci su ispod.");
        else if (r.Smoothness == 0)
            r.Headline = r.Stutters == 0 ? Loc.T("Igra je radila potpuno glatko — nijedno štucanje.")
                                         : Loc.T("Igra je radila glatko — {0} štucanja u minuti.", r.StuttersPerMin);
        else if (top != null && top.Key.StartsWith("proc:"))
            r.Headline = Loc.T("Najviše štucanja izazvao je {0} ({1} od {2}).", top.Label, top.Stutters, r.Stutters);
        else if (top != null)
            r.Headline = Loc.T("Igra je štucala {0} puta u minuti — glavni uzrok: {1}.", r.StuttersPerMin, top.Label.ToLowerInvariant());
        else
            r.Headline = Loc.T("Igra je štucala {0} puta u minuti — uzrok nije utvrđen.", r.StuttersPerMin);

        // Without frame data, no FPS-based bottleneck is judged, but hardware findings are still
        // added.
        if (r.HasFrames) Bottleneck(r, active, refreshHz);
        Hardware(r);
    }

    // What is actually limiting the frame rate: a frame cap, a GPU running near its limit, or a
    // GPU left waiting — three different diagnoses that lead to three different fixes.
    static void Bottleneck(SessionReport r, List<SessionSample> active, int? refreshHz)
    {
        // For an even count this takes the upper middle: [58, 60, 61, 62] gives index 2, so 61.
        // With no values the median is 0, which falls outside every cap band.
        var fps = active.Where(x => x.Fps != null).Select(x => x.Fps!.Value).OrderBy(v => v).ToList();
        double med = fps.Count > 0 ? fps[fps.Count / 2] : 0;

        // Typical caps. A session whose median lands within ±3 % of one of these, while the GPU
        // still has headroom, is being capped — almost certainly vsync or an in-game limiter,
        // not the hardware.
        var caps = new List<int> { 30, 60, 75, 90, 100, 120, 144, 165, 180, 200, 240, 360 };
        // Appended last, so a standard cap in the list wins if both bands match.
        if (refreshHz is > 0) caps.Add(refreshHz.Value);
        // The first cap whose ±3% band holds the median wins. A median of 142 is 2 from 144,
        // inside its 4.32 band, so the hit is 144.
        var hit = caps.Where(c => Math.Abs(med - c) <= c * 0.03).Select(c => (int?)c).FirstOrDefault();

        // A cap only counts while the GPU average is unknown or below 92%; a fully loaded GPU at a
        // round number is treated as GPU-bound instead.
        if (hit != null && r.AvgGpu is null or < 92)
        {
            r.Bottleneck = Loc.T("FPS je ograničen na {0} (V-Sync ili limiter u igri/drajveru).", hit);
            r.Findings.Add(new SessionFinding
            {
                Level = FindingLevel.Info, Title = r.Bottleneck,
                Detail = refreshHz is > 0 && hit < refreshHz
                    ? Loc.T("Tvoj monitor može {0} Hz. Ako želiš više FPS-a, podigni limit u igri na {0} ili ga isključi.", refreshHz)
                    : r.AvgGpu is null ? ""
                    : Loc.T("Grafička nije punom snagom ({0:0}%) — ima rezerve. Ovo je dobro: igra je stabilna i troši manje struje.", r.AvgGpu.GetValueOrDefault()),
            });
            // A cap diagnosis ends the method, so no GPU-bound or CPU-bound finding is added
            // alongside it.
            return;
        }

        // GPU-bound: the graphics card is the ceiling, so the honest advice is render-resolution
        // work (FSR/DLSS/scaling, lower shadows) — closing background apps will not move FPS.
        if (r.AvgGpu is >= 92)
        {
            r.Bottleneck = Loc.T("Ograničava grafička kartica ({0:0}% opterećenja) — to je normalno.", r.AvgGpu);
            r.Findings.Add(new SessionFinding
            {
                Level = FindingLevel.Info, Title = r.Bottleneck,
                Detail = Loc.T("Grafička daje sve od sebe. Za više FPS-a smanji rezoluciju ili senke ili uključi FSR / DLSS / XeSS u igri — zatvaranje programa ovde malo pomaže.")
            });
        }
        else if (r.AvgGpu is < 75)
        {
            // Between 75% and 92% neither branch runs, and Bottleneck stays unset.
            r.Bottleneck = Loc.T("Grafička radi samo {0:0}% — ograničava procesor ili sama igra.", r.AvgGpu);
            r.Findings.Add(new SessionFinding
            {
                Level = FindingLevel.Warning, Title = r.Bottleneck,
                Detail = Loc.T("Grafička čeka na procesor. Pomaže: zatvaranje programa u pozadini (Smart Boost), Windows Game Mode i niža podešavanja koja opterećuju procesor (daljina pogleda, gužva, fizika). Povećanje rezolucije u ovom slučaju skoro ne smanjuje FPS.")
            });
        }
    }

    static void Hardware(SessionReport r)
    {
        // 85 °C and above is a warning and 92 °C and above a problem; any known lower peak gets a
        // Good finding.
        if (r.MaxGpuTemp is >= 85)
            r.Findings.Add(new SessionFinding
            {
                Level = r.MaxGpuTemp >= 92 ? FindingLevel.Problem : FindingLevel.Warning,
                Title = Loc.T("Grafička se zagrejala do {0:0} °C", r.MaxGpuTemp),
                Detail = Loc.T("Na visokoj temperaturi grafička smanjuje takt, pa pada FPS. Očisti prašinu, proveri ventilatore i da li kućište ima dovoljno protoka vazduha.")
            });
        else if (r.MaxGpuTemp is not null)
            r.Findings.Add(new SessionFinding { Level = FindingLevel.Good, Title = Loc.T("Temperatura grafičke u redu (najviše {0:0} °C)", r.MaxGpuTemp), Detail = "" });

        if (r.MaxVramPct is >= 95)
            r.Findings.Add(new SessionFinding { Level = FindingLevel.Warning, Title = Loc.T("Video memorija je bila puna ({0:0}%)", r.MaxVramPct), Detail = Loc.T("Kad VRAM ponestane, igra štuca dok prebacuje teksture. Smanji kvalitet tekstura za jedan stepen.") });

        // A session whose every probe was lost has no average ping but is still reported.
        if (r.PingLossPct != null)
        {
            // Loss of at least 1% or an average of at least 80 ms marks the link as bad. When
            // every probe was lost, AvgPing is null and that comparison is false, but 100% loss
            // still makes it bad, and the title shows a dash for the ping.
            bool bad = r.PingLossPct >= 1 || r.AvgPing >= 80;
            r.Findings.Add(new SessionFinding
            {
                Level = bad ? FindingLevel.Warning : FindingLevel.Good,
                Title = bad ? Loc.T("Veza je imala problema: ping {0:0} ms, gubitak {1:0.#}%", (object?)r.AvgPing ?? "—", r.PingLossPct) : Loc.T("Internet veza je bila stabilna (ping {0:0} ms)", r.AvgPing),
                Detail = bad ? Loc.T("Lag i „teleportovanje” u igri dolaze od mreže, ne od računara. Otvori Net Boost da vidiš šta troši internet.") : ""
            });
        }
    }

    public static SessionReport Demo()
    {
        // A plausible synthetic session so the report can be reviewed without playing: mostly
        // good with one FPS dip and two moments where OneDrive woke up.
        var rnd = new Random(3);
        var s = new List<SessionSample>();
        // The fixed seed makes every Demo run produce the same report.
        for (int i = 0; i < 1200; i++)
        {
            // Seconds 401 to 429 drop 35 FPS; elsewhere FPS spreads over 138–152, so the median
            // sits near the 144 cap band.
            double baseFps = 138 + rnd.NextDouble() * 14 - (i > 400 && i < 430 ? 35 : 0);
            var smp = new SessionSample
            {
                T = i, Frames = (int)baseFps, Fps = baseFps,
                Cpu = 34 + rnd.NextDouble() * 8, Gpu = 86 + rnd.NextDouble() * 8,
                GpuTemp = 61 + i / 120.0, VramPct = 62, RamPct = 58, PingMs = 17 + rnd.NextDouble() * 3
            };
            smp.Top.Add(new("chrome.exe", 1.5, 0));
            // Two 6-second windows at 2 stutters each give 24, plus 1 at second 610 gives 25,
            // matching the snapshot's Stutters. The windows are blamed on OneDrive; second 610 has
            // no busy process or hardware limit, so it falls to the game cause.
            if (i is >= 300 and < 306 or >= 840 and < 846)
            {
                smp.Stutters = 2;
                smp.Top.Insert(0, new("OneDrive.exe", 22, 0));
            }
            if (i == 610) smp.Stutters = 1;
            s.Add(smp);
        }
        // The 240 Hz refresh lets the cap finding suggest raising the limit whenever the hit cap
        // is below it.
        return Analyze("ARK: Survival Ascended", "ArkAscended.exe", DateTime.Now.AddMinutes(-25), s,
            new FrameSnapshot { Frames = 171000, AvgFps = 143, Low1 = 96, Low01 = 71, Stutters = 25 }, 240);
    }

    // ── helpers ──────────────────────────────────────────────────────────────

    static bool IsSystemIdle(string n) => n is "Idle" or "Memory Compression" or "Registry";

    /// <summary>
    /// Strips the directory and extension, then lowercases only for the lookup, so an unknown
    /// "OneDrive.exe" comes back as "OneDrive" with its casing kept.
    /// </summary>
    public static string Friendly(string exe)
    {
        var n = Path.GetFileNameWithoutExtension(exe) ?? exe;
        return n.ToLowerInvariant() switch
        {
            "msmpeng" => "Windows Defender",
            "searchindexer" => Loc.T("Windows pretraga (indeksiranje)"),
            "wuauclt" or "tiworker" or "trustedinstaller" or "usoclient" => "Windows Update",
            "svchost" => Loc.T("Windows servis (svchost)"),
            "system" => Loc.T("Windows (drajveri)"),
            "dwm" => Loc.T("Windows prikaz (dwm)"),
            "steamwebhelper" => "Steam",
            "chrome" => "Google Chrome",
            "msedge" => "Microsoft Edge",
            "msedgewebview2" => "Edge WebView2",
            "discord" => "Discord",
            _ => n
        };
    }

    /// <summary>
    /// Null values are skipped; the result is rounded to one decimal, or null when nothing remains.
    /// </summary>
    static double? Avg(IEnumerable<SessionSample> s, Func<SessionSample, double?> f)
    {
        var v = s.Select(f).Where(x => x != null).Select(x => x!.Value).ToList();
        return v.Count > 0 ? Math.Round(v.Average(), 1) : null;
    }

    static double? Round(double? v) => v is { } x ? Math.Round(x, 1) : null;
}
