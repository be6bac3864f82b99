/*
 * Runs a series of gaming-readiness checks on the Windows machine and turns each finding into a
 * CheckResult with a status, explanatory text and, where offered, a link, an in-app navigation
 * target or a Fix delegate. Run reads GPU and power information once and hands it to the checks
 * that need it, isolates every check so one failure does not stop the rest, and sorts the combined
 * list by status. Each Fix delegate returns (ok, message, undo); SetDword and SetGpuPreference
 * record the earlier HKCU registry values before writing, so their undo can restore those values
 * or delete ones that did not exist before. Demo returns a fixed list shaped like real output and
 * filters it by the same feature flag that gates the disk-type and VRAM checks.
 */
using System.IO;
using Microsoft.Win32;

namespace Lorvavo.Services;

/// <summary>
/// Provera zdravlja Windows-a za igranje. Svaki nalaz: šta je problem, zašto
/// igri smeta, i — gde je bezbedno — dugme za rešavanje.
/// </summary>
public static class SystemCheck
{
    /// <summary>
    /// Builds the full result list in a fixed order and then sorts it by Status. OrderBy is a
    /// stable sort, so results with equal status keep the order the checks were called in. The
    /// iterator-based checks only run their code when AddRange enumerates them, which happens
    /// inside Safe.
    /// </summary>
    public static List<CheckResult> Run()
    {
        var results = new List<CheckResult>();

        // Wraps one check so that any exception is logged as a warning with its message and then
        // swallowed, which lets the remaining checks still run and add their results.
        void Safe(Action a)
        {
            try { a(); }
            catch (Exception ex) { AppServices.Log?.Warn(Loc.T("Provera sistema"), ex.Message); }
        }

        // GPU and power data are read once, outside Safe, and shared by several checks so they all
        // judge the same snapshot; an exception here is not caught by Safe and leaves Run.
        var gpus = GpuInfo.List();
        var power = PowerInfo.Get();

        Safe(() => results.AddRange(Displays(gpus, power.IsLaptop)));
        Safe(() => results.AddRange(Memory()));
        Safe(() => results.AddRange(Power(power)));
        Safe(() => results.AddRange(HybridGraphics(gpus, power.IsLaptop)));
        Safe(() => results.Add(GameBarCapture()));
        Safe(() => results.Add(WindowsGameMode()));
        Safe(() => results.Add(Driver(gpus)));

        Safe(() => results.AddRange(Disks()));
        // The HDD-placement and VRAM checks run only behind this feature flag; Demo filters out
        // the "game-hdd" and "vram" entries under the same flag.
        if (Features.DiskVramChecks)
        {
            Safe(() => results.AddRange(GamesOnHdd()));
            Safe(() => results.AddRange(VideoMemory(gpus)));
        }
        Safe(() => results.Add(Startup()));

        // Po ozbiljnosti: prvo problemi pa saveti
        return results.OrderBy(r => r.Status).ToList();
    }

    // ---------------------------------------------------------------- ekran

    private static IEnumerable<CheckResult> Displays(List<GpuInfo> gpus, bool laptop)
    {
        // Produces one refresh-rate result per active display, plus a cabling warning for desktops
        // whose display is driven by integrated graphics while a discrete GPU is present.
        var list = new List<CheckResult>();
        var dGpu = gpus.Where(g => !g.Integrated).ToList();
        // Numbering starts at 1 and follows the order Display.Active returns, and it goes into the
        // Ids ("hz-1", "igpu-2"), so Ids are unique within one run.
        int i = 0;
        foreach (var d in Display.Active())
        {
            i++;
            string who = Loc.T("Monitor {0}", i) + (d.Primary ? Loc.T(" (glavni)") : "");

            // The +1 tolerance ignores small gaps: Hz 59 with MaxHz 60 gives 60 > 60, false, so
            // Ok; Hz 60 with MaxHz 144 gives a Problem with a Fix.
            if (d.MaxHz > d.Hz + 1)
            {
                // The Fix closure captures this display and, when invoked, calls
                // Display.SetRefresh with its MaxHz and false.
                var dev = d;
                list.Add(new CheckResult
                {
                    Id = "hz-" + i,
                    Status = CheckStatus.Problem,
                    Title = Loc.T("{0} radi na {1} Hz, a može {2} Hz", who, d.Hz, d.MaxHz),
                    Detail = Loc.T("Sve preko {0} FPS-a tvoj ekran trenutno ni ne prikazuje. Na {1} Hz igra deluje primetno glađe i brže reaguje — ovo je najveća besplatna razlika koju možeš da dobiješ.", d.Hz, d.MaxHz),
                    FixLabel = Loc.T("Prebaci na {0} Hz", d.MaxHz),
                    Fix = () => Display.SetRefresh(dev, dev.MaxHz, false),
                    LinkLabel = Loc.T("Podešavanja ekrana"),
                    Link = "ms-settings:display-advanced"
                });
            }
            else
                list.Add(new CheckResult
                {
                    Id = "hz-" + i,
                    Status = CheckStatus.Ok,
                    Title = Loc.T("{0} radi na najvećoj brzini osvežavanja ({1} Hz)", who, d.Hz),
                    Detail = Loc.T("Rezolucija {0} × {1}.", d.Width, d.Height)
                });

            // Desktop: da li je monitor priključen na integrisanu grafiku umesto na karticu
            var usedGpu = gpus.FirstOrDefault(g => g.Name.Equals(d.Adapter, StringComparison.OrdinalIgnoreCase));
            // Only on desktops: the display's Adapter is matched case-insensitively against GPU
            // names; if no name matches, usedGpu is null and the pattern fails, so no warning. The
            // text names the first discrete GPU in list order.
            if (!laptop && usedGpu is { Integrated: true } && dGpu.Count > 0)
            {
                list.Add(new CheckResult
                {
                    Id = "igpu-" + i,
                    Status = CheckStatus.Problem,
                    Title = Loc.T("{0} je priključen na matičnu ploču, ne na grafičku karticu", who),
                    Detail = Loc.T("Slika ide preko integrisane grafike ({0}) umesto preko {1}. Igre tako mogu da imaju i nekoliko puta manje FPS-a.", d.Adapter, dGpu[0].Name),
                    HowTo = Loc.T("Prebaci kabl monitora sa zadnje strane računara u izlaz na grafičkoj kartici (niži, horizontalni red konektora).")
                });
            }
        }
        return list;
    }

    // ---------------------------------------------------------------- RAM

    private static IEnumerable<CheckResult> Memory()
    {
        // Module details come from SMBIOS; SystemMonitor's total is used only when SMBIOS reports
        // no modules.
        var modules = Smbios.MemoryModules();
        var mem = SystemMonitor.GetMemory();
        // Example: two 8192 MB modules give 16384 / 1024 = 16 GB. Rounding to whole gigabytes here
        // also drives the size thresholds further down.
        double totalGb = modules.Count > 0 ? Math.Round(modules.Sum(m => m.SizeMb) / 1024.0) : Math.Round(mem.TotalGb);

        var list = new List<CheckResult>();

        // Without module data the method returns after a single Info entry, so the speed, channel
        // and size checks are skipped entirely.
        if (modules.Count == 0)
        {
            // BIOS/WMI nije dao detalje — ne lažemo korisniku nego kažemo šta
            // ovde ne možemo da proverimo.
            list.Add(new CheckResult
            {
                Id = "ram",
                Status = CheckStatus.Info,
                Title = Loc.T("RAM: {0:0} GB", totalGb),
                Detail = Loc.T("Windows ne daje detalje o pločicama na ovom računaru.")
            });
            return list;
        }

        // Zero speeds mean unknown and are filtered out, and the minimum is taken so the slowest
        // module decides. DefaultIfEmpty(0) keeps Min from throwing when every value is unknown,
        // which yields 0.
        int speed = modules.Select(m => m.ConfiguredMts).Where(s => s > 0).DefaultIfEmpty(0).Min();
        int rated = modules.Select(m => m.RatedMts).Where(s => s > 0).DefaultIfEmpty(0).Min();
        // Type and part number are taken from the first module only.
        string type = modules[0].Type;
        string part = modules[0].PartNumber;

        // A gap of at least 200 MT/s counts as the profile being off. Rated 6000 with speed 4800
        // gives 1200, a Problem; rated 3200 with speed 3066 gives 134, which falls to the Ok
        // branch. The profile name shown depends only on whether the type string equals "DDR5".
        if (rated > 0 && speed > 0 && rated - speed >= 200)
        {
            list.Add(new CheckResult
            {
                Id = "ram-speed",
                Status = CheckStatus.Problem,
                Title = Loc.T("RAM radi na {0} MT/s, a napravljen je za {1} MT/s", speed, rated),
                Detail = Loc.T("Pločice ({0}) podržavaju {1} MT/s, ali profil {2} nije uključen u BIOS-u, pa rade na osnovnoj brzini. Uključivanjem dobijaš više FPS-a i manje štucanja, naročito u igrama koje zavise od procesora.", part, rated, type == "DDR5" ? "EXPO/XMP" : "XMP/DOCP"),
                HowTo = Loc.T("Restartuj računar, uđi u BIOS (obično taster Delete ili F2), uključi XMP / EXPO / DOCP profil i sačuvaj (F10). To je zvanična, fabrički predviđena brzina tvojih pločica.")
            });
        }
        else
        {
            // An unknown configured speed is neither shown as 0 MT/s nor claimed to be full speed.
            list.Add(new CheckResult
            {
                Id = "ram-speed",
                Status = speed > 0 ? CheckStatus.Ok : CheckStatus.Info,
                Title = speed > 0 ? Loc.T("RAM radi na {0} MT/s", speed) : Loc.T("RAM: {0:0} GB", totalGb),
                Detail = rated > 0 && speed > 0 ? Loc.T("{0} {1:0} GB — puna brzina pločica.", type, totalGb) : Loc.T("{0} {1:0} GB.", type, totalGb)
            });
        }

        // Exactly one reported module produces the single-channel warning; two or more produce no
        // channel entry.
        if (modules.Count == 1)
        {
            list.Add(new CheckResult
            {
                Id = "ram-channel",
                Status = CheckStatus.Warning,
                Title = Loc.T("Samo jedna pločica RAM-a (single channel)"),
                Detail = Loc.T("Sa jednom pločicom memorija radi upola brzine. Dve iste pločice (dual channel) u mnogim igrama daju primetno više FPS-a i stabilniji 1% low."),
                HowTo = Loc.T("Kad budeš kupovao RAM, uzmi komplet od dve iste pločice (npr. 2 × 8 GB umesto 1 × 16 GB) i stavi ih u slotove koje preporučuje uputstvo matične ploče (obično 2. i 4.).")
            });
        }

        // Works on the rounded total: 12 GB gives a Warning, 6 GB gives a Problem, and 15 GB or
        // more produces no size entry.
        if (totalGb < 15)
        {
            list.Add(new CheckResult
            {
                Id = "ram-size",
                Status = totalGb < 8 ? CheckStatus.Problem : CheckStatus.Warning,
                Title = Loc.T("{0:0} GB RAM-a", totalGb),
                Detail = Loc.T("Za današnje igre preporučuje se 16 GB. Sa manje memorije zatvaranje programa pre igre (Smart Boost) pomaže najviše.")
            });
        }

        return list;
    }

    // ---------------------------------------------------------------- napajanje

    private static IEnumerable<CheckResult> Power(PowerInfo p)
    {
        // Up to three independent power findings can be added here, followed by either the
        // power-plan Problem or a single Ok summary.
        var list = new List<CheckResult>();

        // The battery warning applies only to laptops that are currently unplugged.
        if (p.IsLaptop && p.OnBattery)
            list.Add(new CheckResult
            {
                Id = "battery",
                Status = CheckStatus.Warning,
                Title = Loc.T("Laptop radi na bateriji"),
                Detail = Loc.T("Na bateriji Windows i grafika smanjuju snagu da bi baterija duže trajala — FPS može biti i duplo manji."),
                HowTo = Loc.T("Za igranje priključi punjač.")
            });

        // Battery saver is reported whenever PowerInfo flags it, whether or not the machine is a
        // laptop.
        if (p.BatterySaver)
            list.Add(new CheckResult
            {
                Id = "saver",
                Status = CheckStatus.Problem,
                Title = Loc.T("Uključena je ušteda baterije"),
                Detail = Loc.T("Ušteda baterije usporava procesor i aplikacije u pozadini."),
                LinkLabel = Loc.T("Podešavanja napajanja"),
                Link = "ms-settings:batterysaver"
            });

        // Compares the power-mode overlay against PowerInfo.BestEfficiency; any other overlay
        // value adds nothing.
        if (p.Overlay == PowerInfo.BestEfficiency)
            list.Add(new CheckResult
            {
                Id = "powermode",
                Status = CheckStatus.Warning,
                Title = Loc.T("Režim napajanja: „Najbolja energetska efikasnost”"),
                Detail = Loc.T("Windows ograničava brzinu procesora da bi štedeo struju."),
                LinkLabel = Loc.T("Promeni režim"),
                Link = "ms-settings:powersleep"
            });

        // Power saver plan — i to može da se popravi
        var active = AppServices.Power.GetActive();
        // Only the Power saver plan is flagged. The Ok entry in the else branch appears only when
        // none of the earlier power findings was added, so it means the power section is clean.
        if (active == PowerPlanService.PowerSaver)
        {
            list.Add(new CheckResult
            {
                Id = "plan",
                Status = CheckStatus.Problem,
                Title = Loc.T("Aktivan je plan napajanja „Power saver”"),
                Detail = Loc.T("Ovaj plan drži procesor na niskom taktu. Za igranje je „Balanced” sasvim dovoljan."),
                FixLabel = Loc.T("Prebaci na Balanced"),
                Fix = () =>
                {
                    // The undo is returned only when switching succeeded, and it switches back to
                    // Power saver, the plan that was active when the check ran.
                    var (ok, msg) = AppServices.Power.SetActive(PowerPlanService.Balanced);
                    return (ok, msg, ok
                        ? () => AppServices.Power.SetActive(PowerPlanService.PowerSaver)
                        : null);
                }
            });
        }
        else if (list.Count == 0)
            list.Add(new CheckResult
            {
                Id = "plan",
                Status = CheckStatus.Ok,
                Title = Loc.T("Napajanje je podešeno za performanse"),
                Detail = Loc.T("Plan „{0}”{1}.", AppServices.Power.NameOf(active), p.IsLaptop ? Loc.T(", laptop je na punjaču") : "")
            });

        return list;
    }

    // ---------------------------------------------------------------- dve grafike

    private static IEnumerable<CheckResult> HybridGraphics(List<GpuInfo> gpus, bool laptop)
    {
        // Lazy iterator: it runs only for laptops that have both an integrated and a discrete GPU,
        // and otherwise yields nothing.
        if (!laptop || !gpus.Any(g => g.Integrated) || !gpus.Any(g => !g.Integrated)) yield break;

        // Koje prepoznate igre nisu prikačene na jaču grafiku?
        var exes = KnownGameExes();
        // With no recognized game executables on disk nothing is yielded, not even an Ok entry.
        if (exes.Count == 0) yield break;

        var misrouted = new List<string>();
        // If the preference key does not exist, key is null, every value reads as null, and every
        // game is counted as misrouted.
        using (var key = Registry.CurrentUser.OpenSubKey(GpuPrefKey))
            foreach (var p in exes)
            {
                var val = key?.GetValue(p) as string;
                // A game counts as routed only if its value contains the same substring that
                // SetGpuPreference writes, so a game set through the Fix passes on the next run.
                if (val == null || !val.Contains("GpuPreference=2")) misrouted.Add(p);
            }

        // The Ok text names the first discrete GPU in list order.
        if (misrouted.Count == 0)
        {
            yield return new CheckResult
            {
                Id = "hybrid",
                Status = CheckStatus.Ok,
                Title = Loc.T("Igre koriste jaču grafiku"),
                Detail = Loc.T("Za sve prepoznate igre Windows bira {0}.", gpus.First(g => !g.Integrated).Name)
            };
            yield break;
        }

        // The Problem lists file names only, while the Fix captures the full paths in misrouted
        // and writes preferences for exactly those.
        yield return new CheckResult
        {
            Id = "hybrid",
            Status = CheckStatus.Problem,
            Title = Loc.T("{0} igara može da se pokrene na slabijoj, integrisanoj grafici", misrouted.Count),
            Detail = Loc.T("Laptop ima dve grafike. Windows za ove igre nema pravilo, pa ponekad bira štedljivu ({0}) umesto {1}: {2}", gpus.First(g => g.Integrated).Name, gpus.First(g => !g.Integrated).Name, string.Join(", ", misrouted.Select(Path.GetFileName))),
            FixLabel = Loc.T("Postavi „Visoke performanse”"),
            Fix = () => SetGpuPreference(misrouted),
            LinkLabel = Loc.T("Podešavanja grafike"),
            Link = "ms-settings:display-advancedgraphics"
        };
    }

    /// <summary>
    /// Registry path under HKCU where per-executable GPU preferences are read by HybridGraphics and
    /// written by SetGpuPreference.
    /// </summary>
    internal const string GpuPrefKey = @"Software\Microsoft\DirectX\UserGpuPreferences";

    /// <summary>
    /// For each path, reads the existing string value, remembers it in before, then overwrites it.
    /// If opening or writing throws, the method returns failure with the exception message and no
    /// undo; otherwise it logs the full path list and returns an undo built from before.
    /// </summary>
    internal static (bool ok, string msg, Func<(bool, string)>? undo) SetGpuPreference(List<string> exes)
    {
        // Holds each executable's previous value, with null meaning "was not set", and is captured
        // by the undo closure.
        var before = new Dictionary<string, string?>();
        try
        {
            // CreateSubKey opens the key for writing and creates it when it is missing, so the
            // write works even on a machine with no preferences yet.
            using var key = Registry.CurrentUser.CreateSubKey(GpuPrefKey, true)!;
            foreach (var p in exes)
            {
                before[p] = key.GetValue(p) as string;
                key.SetValue(p, "GpuPreference=2;", RegistryValueKind.String);
            }
        }
        catch (Exception ex) { return (false, ex.Message, null); }

        AppServices.Log.Success(Loc.T("Provera sistema"),
            Loc.T("Grafika „Visoke performanse” postavljena za: {0}", string.Join(", ", exes)));
        // The undo rewrites every recorded value and deletes the ones that had no prior value;
        // DeleteValue with false does not throw if the value is already gone.
        return (true, Loc.T("Postavljeno za {0} igara", exes.Count), () =>
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(GpuPrefKey, true)!;
                foreach (var (p, v) in before)
                    if (v == null) key.DeleteValue(p, false);
                    else key.SetValue(p, v, RegistryValueKind.String);
                return (true, Loc.T("Vraćeno"));
            }
            catch (Exception ex) { return (false, ex.Message); }
        });
    }

    /// <summary>Sve aplikacije koje aplikacija prepoznaje kao igru i čiji exe je negde na disku.</summary>
    private static List<string> KnownGameExes()
    {
        // Merges executable paths from the overlay games list and the games list, where a null
        // ExePath becomes "" and is dropped by the ".exe" test. Only files that exist are kept,
        // and duplicates are removed case-insensitively.
        var s = AppServices.Settings.Data;
        return s.Overlay.Games.Select(g => g.ExePath)
            .Concat(s.Games.Select(g => g.ExePath ?? ""))
            .Where(p => p.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    // ---------------------------------------------------------------- Game Bar / Game Mode

    // Dva podešavanja: snimanje aplikacija (podrazumevano uključeno) i
    // pozadinsko snimanje („Snimi šta se desilo”).
    private const string DvrKey = @"Software\Microsoft\Windows\CurrentVersion\GameDVR";
    /// <summary>
    /// Warns only when app capture and background capture are both on. The Fix turns off only
    /// background capture and leaves app capture unchanged.
    /// </summary>
    private static CheckResult GameBarCapture()
    {
        using var k = Registry.CurrentUser.OpenSubKey(DvrKey);
        // App capture counts as on unless the value is an int equal to 0, so a missing key, a
        // missing value or a value of another type all read as on. Background capture counts as on
        // only when it is an int other than 0.
        bool app = k?.GetValue("AppCaptureEnabled") is not int a || a != 0;
        bool bg  = k?.GetValue("HistoricalCaptureEnabled") is int b && b != 0;

        if (!(app && bg))
            return new CheckResult { Id = "dvr", Status = CheckStatus.Ok,
                Title = Loc.T("Xbox Game Bar ne snima u pozadini"),
                Detail = Loc.T("Pozadinsko snimanje („Snimi šta se desilo”) je isključeno.") };

        return new CheckResult
        {
            Id = "dvr", Status = CheckStatus.Warning,
            Title = Loc.T("Xbox Game Bar stalno snima igru u pozadini"),
            Detail = Loc.T("Uključeno je „Snimi šta se desilo” — Windows sve vreme snima video igre da bi mogao da sačuva poslednje sekunde. To troši grafiku i disk i smanjuje FPS. Ako ti ne treba, isključi ga."),
            FixLabel = Loc.T("Isključi pozadinsko snimanje"),
            Fix = () => SetDword(DvrKey, "HistoricalCaptureEnabled", 0, Loc.T("Pozadinsko snimanje isključeno")),
            LinkLabel = Loc.T("Podešavanja snimanja"),
            Link = "ms-settings:gaming-gamedvr"
        };
    }

    /// <summary>
    /// Reports Game Mode from the Enabled flag; the Fix sets AutoGameModeEnabled to 1 through
    /// SetDword, so its undo restores or removes that single value.
    /// </summary>
    private static CheckResult WindowsGameMode()
    {
        // Only Enabled of the status tuple is used.
        bool enabled = AppServices.WinGameMode.GetStatus().Enabled;
        if (enabled)
            return new CheckResult { Id = "gamemode", Status = CheckStatus.Ok,
                Title = Loc.T("Windows Game Mode je uključen"),
                Detail = Loc.T("Windows daje prednost igri dok je u prvom planu.") };

        return new CheckResult
        {
            Id = "gamemode", Status = CheckStatus.Warning,
            Title = Loc.T("Windows Game Mode je isključen"),
            Detail = Loc.T("Game Mode sprečava da Windows Update i održavanje rade dok igraš i daje prednost igri."),
            FixLabel = Loc.T("Uključi Game Mode"),
            Fix = () => SetDword(@"Software\Microsoft\GameBar", "AutoGameModeEnabled", 1, Loc.T("Windows Game Mode uključen"))
        };
    }

    /// <summary>
    /// Writes one DWord under HKCU after recording the previous value and its kind. On success it
    /// logs an old → new line (with "—" for a missing value) and returns an undo that puts back
    /// exactly that prior state.
    /// </summary>
    internal static (bool ok, string msg, Func<(bool, string)>? undo) SetDword(
        string key, string name, int value, string done)
    {
        object? before = null;
        // DWord is only the default; when a value already exists its real kind is read, so undo
        // writes it back with that kind.
        RegistryValueKind beforeKind = RegistryValueKind.DWord;
        try
        {
            // CreateSubKey creates the key if needed. Undo removes only the value, not a key that
            // this call created.
            using (var k = Registry.CurrentUser.CreateSubKey(key, true)!)
            {
                before = k.GetValue(name);
                if (before != null) beforeKind = k.GetValueKind(name);
                k.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex) { return (false, ex.Message, null); }

        AppServices.Log.Success(Loc.T("Provera sistema"), $"{done} (HKCU\\{key}\\{name}: {before ?? "—"} → {value})");
        return (true, done, () =>
        {
            try
            {
                using var k = Registry.CurrentUser.CreateSubKey(key, true)!;
                // before is null exactly when the value did not exist, so undo deletes it instead
                // of writing a null.
                if (before == null) k.DeleteValue(name, false);
                else k.SetValue(name, before, beforeKind);
                AppServices.Log.Info(Loc.T("Provera sistema"), Loc.T("Vraćeno: {0}", name));
                return (true, Loc.T("Vraćeno"));
            }
            catch (Exception ex) { return (false, ex.Message); }
        });
    }

    // ---------------------------------------------------------------- drajver

    internal static CheckResult Driver(List<GpuInfo> gpus)
    {
        // Picks the discrete GPU with the most memory and falls back to the first GPU of any kind;
        // with an empty list g is null.
        var g = gpus.Where(x => !x.Integrated).OrderByDescending(x => x.MemoryBytes).FirstOrDefault()
                ?? gpus.FirstOrDefault();
        // The pattern covers both a null GPU and a missing driver date, and both lead to the Info
        // entry.
        if (g?.DriverDate is not DateTime d)
            return new CheckResult { Id = "driver", Status = CheckStatus.Info,
                Title = Loc.T("Drajver grafičke"), Detail = Loc.T("Datum drajvera nije dostupan.") };

        // Counts whole days from today's midnight to the driver date; the cast truncates any
        // fraction.
        int days = (int)(DateTime.Today - d).TotalDays;
        // The vendor string is matched exactly and case-sensitively; any other vendor links to the
        // Windows Update settings page.
        string link = g.Vendor switch
        {
            "AMD"    => "https://www.amd.com/en/support/download/drivers.html",
            "NVIDIA" => "https://www.nvidia.com/en-us/drivers/",
            "Intel"  => "https://www.intel.com/content/www/us/en/support/detect.html",
            _        => "ms-settings:windowsupdate"
        };

        // More than 270 days gives a Warning, with months computed by integer division: 300 days
        // gives 300 / 30 = 10 months. Exactly 270 days is still Ok.
        if (days > 270)
            return new CheckResult
            {
                Id = "driver",
                Status = CheckStatus.Warning,
                Title = Loc.T("Drajver grafičke je star {0} meseci", days / 30),
                Detail = Loc.T("{0}, drajver od {1:dd.MM.yyyy}. Novi drajveri često donose više FPS-a i ispravke baš za nove igre.", g.Name, g.DriverDate),
                LinkLabel = Loc.T("Preuzmi novi drajver"),
                Link = link
            };

        return new CheckResult
        {
            Id = "driver",
            Status = CheckStatus.Ok,
            Title = Loc.T("Drajver grafičke je svež"),
            Detail = Loc.T("{0}, drajver od {1:dd.MM.yyyy}.", g.Name, g.DriverDate)
        };
    }

    // ---------------------------------------------------------------- disk i VRAM

    private static IEnumerable<CheckResult> Disks()
    {
        // Sistemski disk i diskovi na kojima su prepoznate igre.
        var roots = new HashSet<string?>(StringComparer.OrdinalIgnoreCase)
        {
            Path.GetPathRoot(Environment.SystemDirectory)
        };
        // Adds the drive root of every recognized game; the case-insensitive set keeps "c:\" and
        // "C:\" as a single entry.
        foreach (var p in KnownGameExes())
        {
            var r = Path.GetPathRoot(p);
            if (!string.IsNullOrEmpty(r)) roots.Add(r);
        }

        // Drives are reported in alphabetical order of their root. A drive that is not ready, or
        // whose DriveInfo throws, is skipped with no entry.
        foreach (var root in roots.OrderBy(r => r))
        {
            DriveInfo di;
            try { di = new DriveInfo(root!); if (!di.IsReady) continue; }
            catch { continue; }

            // Free space in GB and as a percentage of total size. Either threshold alone triggers
            // the Problem: 30 GB free on a 500 GB drive is 6%, below 7, so it is a Problem even
            // though more than 15 GB is free.
            double freeGb = di.AvailableFreeSpace / 1024.0 / 1024 / 1024;
            double pct = di.AvailableFreeSpace * 100.0 / di.TotalSize;
            // The label only tells apart the Windows system drive from game drives. The Problem
            // entry sets Navigate to "maintenance" instead of a Fix or Link.
            bool isSystem = root!.Equals(Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase);
            string what = isSystem ? Loc.T("Disk {0} (Windows)", root.TrimEnd('\\')) : Loc.T("Disk {0} (igre)", root.TrimEnd('\\'));

            if (freeGb < 15 || pct < 7)
                yield return new CheckResult
                {
                    Id = "disk-" + root,
                    Status = CheckStatus.Problem,
                    Title = Loc.T("{0} je skoro pun — slobodno {1:0.#} GB", what, freeGb),
                    Detail = Loc.T("Kad je disk pun, Windows i igre ne mogu normalno da koriste keš i virtuelnu memoriju, pa igre štucaju i duže se učitavaju."),
                    FixLabel = null,
                    Navigate = "maintenance",
                    LinkLabel = Loc.T("Obriši privremene fajlove")
                };
            else
                yield return new CheckResult
                {
                    Id = "disk-" + root,
                    Status = CheckStatus.Ok,
                    Title = Loc.T("{0}: dovoljno mesta", what),
                    Detail = Loc.T("Slobodno {0:0} GB od {1:0} GB.", freeGb, di.TotalSize / 1024.0 / 1024 / 1024)
                };
        }
    }

    /// <summary>
    /// Igre koje su instalirane na mehaničkom disku (HDD)?
    /// </summary>
    /// <remarks>
    /// Mehanički disk učitava mape i teksture mnogo sporije od SSD-a, zato igra
    /// štuca usput i duže se pali.
    /// </remarks>
    private static IEnumerable<CheckResult> GamesOnHdd()
    {
        // Collects (name, path) pairs from both game lists, preferring ExePath and then
        // InstallDir. Only paths longer than two characters that exist as a file or a directory
        // are kept.
        var s = AppServices.Settings.Data;
        var knownInstall = s.Games
            .Select(g => (name: g.Name, path: g.ExePath ?? g.InstallDir ?? ""))
            .Concat(s.Overlay.Games.Select(g => (name: g.Name, path: g.ExePath)))
            .Where(g => g.path.Length > 2 && (File.Exists(g.path) || Directory.Exists(g.path)))
            .ToList();

        if (knownInstall.Count == 0) yield break;

        // DiskKind.IsSpinning is called at most once per drive root. Its nullable result is cached
        // as is, with null meaning the kind could not be determined.
        var cache = new Dictionary<string, bool?>(StringComparer.OrdinalIgnoreCase);
        var onHdd = new List<(string name, string root)>();
        foreach (var (name, path) in knownInstall)
        {
            string? root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root)) continue;
            if (!cache.TryGetValue(root, out var spinning))
                cache[root] = spinning = DiskKind.IsSpinning(root);
            // Only a definite true counts as HDD. A game present in both lists is listed once
            // because names are compared case-insensitively.
            if (spinning == true && !onHdd.Any(g => g.name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                onHdd.Add((name, root.TrimEnd('\\')));
        }

        if (onHdd.Count > 0)
        {
            // At most four names are shown. With six games on HDD, the first four are listed
            // followed by " i još 2".
            string list = string.Join(", ", onHdd.Take(4).Select(g => g.name)) +
                          (onHdd.Count > 4 ? Loc.T(" i još {0}", onHdd.Count - 4) : "");
            yield return new CheckResult
            {
                Id = "game-hdd",
                Status = CheckStatus.Warning,
                Title = onHdd.Count == 1
                    ? Loc.T("{0} je na HDD disku ({1})", onHdd[0].name, onHdd[0].root)
                    : Loc.T("{0} igara je na HDD disku", onHdd.Count),
                Detail = Loc.T("Mehanički disk (HDD) mnogo sporije učitava mape i teksture nego SSD, pa igra štuca dok se krećeš i duže se učitava — naročito u otvorenim svetovima. Na HDD-u: {0}.", list),
                HowTo = Loc.T("Premesti igru na SSD bez ponovnog skidanja: u Steam-u desni klik na igru → Properties → Installed Files → Move install folder (Epic, EA i Battle.net imaju sličnu opciju). Ako nemaš SSD, to je najisplativija nadogradnja za igre.")
            };
        }
        else if (cache.Values.Any(v => v == false))
        {
            // Nijedna igra nije na HDD-u, a bar jedan disk je prepoznat kao SSD —
            // kažemo korisniku i šta je u redu.
            yield return new CheckResult
            {
                Id = "game-hdd",
                Status = CheckStatus.Ok,
                Title = Loc.T("Igre su na SSD-u"),
                Detail = Loc.T("Mape i teksture se učitavaju brzo.")
            };
        }
    }

    /// <summary>Koliko video memorije (VRAM) ima grafička u odnosu na to što igre traže.</summary>
    internal static IEnumerable<CheckResult> VideoMemory(List<GpuInfo> gpus)
    {
        // Uses the discrete GPU with the most memory, ignoring GPUs that report zero; if none
        // qualifies, nothing is yielded.
        var v = gpus.Where(x => !x.Integrated && x.MemoryBytes > 0).OrderByDescending(x => x.MemoryBytes).FirstOrDefault();
        if (v == null) yield break;

        // Rounds to whole gigabytes before comparing: 6 GB gives a Warning, 3 GB a Problem, and
        // 7.6 GB rounds to 8 and is Ok.
        double gb = Math.Round(v.MemoryBytes / 1024.0 / 1024 / 1024);
        if (gb < 8)
        {
            yield return new CheckResult
            {
                Id = "vram",
                Status = gb < 4 ? CheckStatus.Problem : CheckStatus.Warning,
                Title = Loc.T("Grafička ima {0:0} GB video memorije (VRAM)", gb),
                Detail = Loc.T("{0}. Novije igre na High/Ultra teksturama traže 8 GB i više. Kad se VRAM napuni, igra prebacuje teksture u običan RAM i tada štuca, iako je prosečan FPS dobar.", v.Name),
                HowTo = Loc.T("U igri spusti kvalitet tekstura (Textures / Texture Quality) na Medium — to najviše štedi VRAM, a slika se malo promeni. Isključi i teksture visoke rezolucije (HD texture pack) ako ih igra nudi.")
            };
        }
        else
            yield return new CheckResult
            {
                Id = "vram",
                Status = CheckStatus.Ok,
                Title = Loc.T("Grafička ima {0:0} GB video memorije", gb),
                Detail = Loc.T("{0} — dovoljno za većinu igara na visokim teksturama.", v.Name)
            };
    }

    // ---------------------------------------------------------------- Autorun

    private static CheckResult Startup()
    {
        int count = AppServices.Startup.Get().Names.Count;
        // Ten or more startup entries are reported as Info only, never as a warning. Only the
        // count of Names is used.
        if (count >= 10)
            return new CheckResult
            {
                Id = "startup",
                Status = CheckStatus.Info,
                Title = Loc.T("{0} programa se pali sa Windows-om", count),
                Detail = Loc.T("Svaki od njih troši memoriju i procesor i dok igraš. Isključi one koji ti ne trebaju odmah po paljenju."),
                Navigate = "maintenance",
                LinkLabel = Loc.T("Otvori Održavanje")
            };
        // Fewer than ten startup entries, including zero, produce the Ok entry with the count
        // shown.
        return new CheckResult
        {
            Id = "startup",
            Status = CheckStatus.Ok,
            Title = Loc.T("Malo programa se pali sa Windows-om ({0})", count),
            Detail = Loc.T("Pozadina je uredna.")
        };
    }

    /// <summary>Primer ispisa za demo režim.</summary>
    public static List<CheckResult> Demo() => new List<CheckResult>
    {
        new CheckResult
        {
            // Every demo Fix returns success with "demo" and an undo that also returns success, so
            // nothing on the system is changed. The final Where drops "game-hdd" and "vram" when
            // the feature flag is off, matching Run.
            Id = "hz-1", Status = CheckStatus.Problem,
            Title = Loc.T("{0} radi na {1} Hz, a može {2} Hz", Loc.T("Monitor {0}", 1) + Loc.T(" (glavni)"), 60, 144),
            Detail = Loc.T("Sve preko {0} FPS-a tvoj ekran trenutno ni ne prikazuje. Na {1} Hz igra deluje primetno glađe i brže reaguje — ovo je najveća besplatna razlika koju možeš da dobiješ.", 60, 144),
            FixLabel = Loc.T("Prebaci na {0} Hz", 144), Fix = () => (true, "demo", () => (true, "demo")),
            LinkLabel = Loc.T("Podešavanja ekrana"), Link = "ms-settings:display-advanced"
        },
        new CheckResult
        {
            Id = "ram-speed", Status = CheckStatus.Problem,
            Title = Loc.T("RAM radi na {0} MT/s, a napravljen je za {1} MT/s", 4800, 6000),
            Detail = Loc.T("Pločice ({0}) podržavaju {1} MT/s, ali profil {2} nije uključen u BIOS-u, pa rade na osnovnoj brzini. Uključivanjem dobijaš više FPS-a i manje štucanja, naročito u igrama koje zavise od procesora.", "F5-6000J3038F16G", 6000, "EXPO/XMP"),
            HowTo = Loc.T("Restartuj računar, uđi u BIOS (obično taster Delete ili F2), uključi XMP / EXPO / DOCP profil i sačuvaj (F10). To je zvanična, fabrički predviđena brzina tvojih pločica.")
        },
        new CheckResult
        {
            Id = "dvr", Status = CheckStatus.Warning,
            Title = Loc.T("Xbox Game Bar stalno snima igru u pozadini"),
            Detail = Loc.T("Uključeno je „Snimi šta se desilo” — Windows sve vreme snima video igre da bi mogao da sačuva poslednje sekunde. To troši grafiku i disk i smanjuje FPS. Ako ti ne treba, isključi ga."),
            FixLabel = Loc.T("Isključi pozadinsko snimanje"), Fix = () => (true, "demo", () => (true, "demo")),
            LinkLabel = Loc.T("Podešavanja snimanja"), Link = "ms-settings:gaming-gamedvr"
        },
        new CheckResult
        {
            Id = "game-hdd", Status = CheckStatus.Warning,
            Title = Loc.T("{0} je na HDD disku ({1})", "ARK: Survival Ascended", "E:"),
            Detail = Loc.T("Mehanički disk (HDD) mnogo sporije učitava mape i teksture nego SSD, pa igra štuca dok se krećeš i duže se učitava — naročito u otvorenim svetovima. Na HDD-u: {0}.", "ARK: Survival Ascended"),
            HowTo = Loc.T("Premesti igru na SSD bez ponovnog skidanja: u Steam-u desni klik na igru → Properties → Installed Files → Move install folder (Epic, EA i Battle.net imaju sličnu opciju). Ako nemaš SSD, to je najisplativija nadogradnja za igre.")
        },
        new CheckResult
        {
            Id = "vram", Status = CheckStatus.Info,
            Title = Loc.T("Grafička ima {0:0} GB video memorije (VRAM)", 6),
            Detail = Loc.T("{0}. Novije igre na High/Ultra teksturama traže 8 GB i više. Kad se VRAM napuni, igra prebacuje teksture u običan RAM i tada štuca, iako je prosečan FPS dobar.", "NVIDIA GeForce RTX 2060"),
            HowTo = Loc.T("U igri spusti kvalitet tekstura (Textures / Texture Quality) na Medium — to najviše štedi VRAM, a slika se malo promeni. Isključi i teksture visoke rezolucije (HD texture pack) ako ih igra nudi.")
        },
        new CheckResult
        {
            Id = "startup", Status = CheckStatus.Info,
            Title = Loc.T("{0} programa se pali sa Windows-om", 14),
            Detail = Loc.T("Svaki od njih troši memoriju i procesor i dok igraš. Isključi one koji ti ne trebaju odmah po paljenju."),
            Navigate = "maintenance", LinkLabel = Loc.T("Otvori Održavanje")
        },
        new CheckResult
        {
            Id = "gamemode", Status = CheckStatus.Ok,
            Title = Loc.T("Windows Game Mode je uključen"),
            Detail = Loc.T("Windows daje prednost igri dok je u prvom planu.")
        },
        new CheckResult
        {
            Id = "driver", Status = CheckStatus.Ok,
            Title = Loc.T("Drajver grafičke je svež"),
            Detail = Loc.T("{0}, drajver od {1:dd.MM.yyyy}.", "AMD Radeon RX 9070 XT", DateTime.Today.AddDays(-9))
        }
    }.Where(c => Features.DiskVramChecks || (c.Id != "game-hdd" && c.Id != "vram")).ToList();
}
