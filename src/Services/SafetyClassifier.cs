/*
 * Decides, for one grouped application, whether Lorvavo may offer to close it, how strongly to
 * warn, and whether to suggest closing it. Classify runs a fixed ladder of checks, and the first
 * rule that matches sets the fields and returns. The ladder goes from unconditional process and
 * system checks, to keyword tables, library games and elevation, then catalog recognition with
 * publisher verification, then vendor keywords, and finally a fallback by autostart and window
 * state. The instance captures the running process's PID, user SID, session and Windows directory
 * once, so every comparison is made against Lorvavo itself. Callers supply the startup sets, a
 * library-game predicate and saved-list keys on each call.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>
/// Razvrstavanje jedne aplikacije: zaštita ima prednost nad svim, zatim anti-cheat
/// guard, zatim verifikovano prepoznavanje, pa detaljne zone.
/// Sve oslonjeno na .NET; nema P/Invoke.
/// </summary>
public sealed class SafetyClassifier
{
    /// <summary>
    /// 200 &lt;&lt; 20 is 200 × 1,048,576 = 209,715,200 bytes, which is 200 MiB.
    /// </summary>
    private const long SuggestMinRam = 200L << 20;
    /// <summary>
    /// Compared against app.Cpu, and crossing either this or the RAM threshold is enough for a
    /// suggestion.
    /// </summary>
    private const double SuggestMinCpu = 1.0;

    /// <summary>
    /// These are read once per instance, so one classifier reflects the identity, session and
    /// elevation context it was created in.
    /// </summary>
    private readonly int _myPid = Environment.ProcessId;
    private readonly SecurityIdentifier? _mySid = WindowsIdentity.GetCurrent().User;
    private readonly int _mySession = Process.GetCurrentProcess().SessionId;
    /// <summary>
    /// Normalizes to exactly one trailing backslash, so "C:\Windows" becomes "C:\Windows\". A path
    /// like "C:\WindowsApps\x.exe" therefore does not count as being under the system root.
    /// </summary>
    private readonly string _sysRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\') + "\\";

    /// <summary>Jezgro Windowsa i deca koja se ni na šta ne oslanjaju.</summary>
    private static readonly HashSet<string> ProtectedNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "system","idle","registry","smss","csrss","wininit","winlogon","services","lsass","lsaiso","svchost","fontdrvhost",
        "dwm","explorer","sihost","ctfmon","taskhostw","runtimebroker","searchhost","searchapp","searchindexer","searchprotocolhost",
        "searchfilterhost","startmenuexperiencehost","shellexperiencehost","shellhost","textinputhost","lockapp",
        "applicationframehost","systemsettings","securityhealthsystray","securityhealthservice","securityhealthhost",
        "msmpeng","nissrv","mpdefendercoreservice","mpcmdrun","smartscreen",
        "audiodg","conhost","dllhost","spoolsv","wudfhost","wmiprvse","memory compression","secure system",
        "msedgewebview2","gamebar","gamebarftserver","gamebarpresencewriter","gameinputsvc","xboxgamebarwidgets",
        "widgets","widgetservice","phoneexperiencehost","crossdeviceresume","useroobebroker","dashost",
        "rundll32","backgroundtaskhost","userinit","consent","logonui","wlanext",
        "nvcontainer","nvdisplay.container","nvsphelper64","atieclxx","atiesrxx","amdfendrsr","rtkauduservice64",
        "ravbg64","nahimicsvc64","igfxem","igfxhk","igfxtray","dataexchangehost","credentialuibroker","filecoauth",
        "mousocoreworker","tiworker","trustedinstaller","usocoreworker","wuauclt","sppsvc","unsecapp","vmmem","vmcompute",
        "lorvavo","presentmon-2.6.0-x64"
    };

    /// <summary>Bezbednosni softver — što znači veća šteta pri zatvaranju.</summary>
    private static readonly string[] SecurityKeywords =
    {
        "windows defender","microsoft defender","antimalware","antivirus","kaspersky","eset,","eset spol","eset security",
        "avast","avg technologies","bitdefender","norton","symantec","gen digital","mcafee","malwarebytes","sophos",
        "trend micro","f-secure","panda security","webroot","comodo","emsisoft","g data","crowdstrike","sentinelone",
        "zonealarm","check point","avira","360 total security","qihoo","glasswire","simplewall","tinywall","firewall",
        "windows security"
    };

    /// <summary>Mrežni/VPN — zatvaranje prekida vezu.</summary>
    private static readonly string[] NetworkKeywords =
    {
        "nordvpn","expressvpn","protonvpn","proton vpn","wireguard","openvpn","mullvad","surfshark","windscribe",
        "cloudflare warp","cyberghost","private internet access","tailscale","zerotier","hamachi","logmein"," vpn"
    };

    /// <summary>
    /// Like the security and network tables, this is matched against the lowercased meta string,
    /// which includes the path. A process inside a folder named "EasyAntiCheat" is protected even
    /// if its own metadata never mentions it.
    /// </summary>
    private static readonly string[] AntiCheatKeywords =
    {
        "anticheat","anti-cheat","easyanticheat","battleye","beservice","vanguard","vgc","vgtray","faceit","esportal",
        "ricochet","xigncode","nprotect","gameguard","punkbuster","javelin"
    };

    /// <summary>Izdavači drajver-pipelinea — zatvaranje ovog efekta čuje odmah svako.</summary>
    private static readonly string[] CoreDriverVendorKeywords =
    {
        "realtek","intel corporation","intel(r)","dolby","nahimic","a-volute","waves audio","synaptics","elan microelectronics",
        "conexant","creative technology","qualcomm","rivet networks","killer networking","broadcom","mediatek","dts, inc","dts inc"
    };

    /// <summary>Softver za grafičku karticu i periferiju — zatvara se, ali uz VISOKO UPOZORENJE:
    /// drajver i igra rade i bez njega, ali dok je ugašen gube
    /// se overlay/makroi/RGB/krive ventilatora — dok ga ne vratiš ili restartuješ.</summary>
    private static readonly string[] HardwareUtilityVendorKeywords =
    {
        // Samo namenski softver za grafičku i periferiju — PC proizvođači (acer, dell, lenovo...) su NAMERNO
        // ispušteni: tu je i sistemska upravljačka aplikacija bez veze sa grafikom.
        "advanced micro devices","nvidia","asustek","micro-star","msi co","gigabyte","asrock",
        "razer","logitech","corsair","steelseries","thermaltake","hyperx","hewlett-packard","hp inc",
        "cooler master","nzxt","elgato","roccat","turtle beach","glorious","wooting","lian li",
        "signalrgb","openrgb","marvo","redragon","fantech","deepcool","a4tech","bloody","havit","genesis",
        "natec","trust international","zowie","benq","endgame gear","pulsar","xtrfy","sharkoon","cougar",
        "mad catz","patriot","kingston","g.skill","teamgroup","arctic","be quiet","fractal design",
        "montech","phanteks","aorus","rog ","armoury"
    };

    /// <summary>
    /// Every field it sets goes on app, and nothing is returned. The order of the checks decides
    /// which reason wins: an app matching both the security and anti-cheat tables is reported as
    /// security software.
    /// </summary>
    public void Classify(AppGroup app, HashSet<string> startupPaths, HashSet<string> startupNames,
                         Func<string?, bool> isLibraryGame, HashSet<string> savedList)
    {
        var procs = app.Processes;
        // The exe name without extension is the key for the catalog, ProtectedNames and
        // startupNames.
        var name = Path.GetFileNameWithoutExtension(app.ExeName);
        // Null fields become empty segments, so keyword searches cover company, product,
        // description, full path and exe name in one case-insensitive pass.
        var meta = $"{app.Company} | {app.Product} | {app.Description} | {app.Path} | {name}".ToLowerInvariant();
        var company = (app.Company ?? "").ToLowerInvariant();

        // && binds tighter than ||, so this is (the path is known and listed) OR (the name is
        // listed); a name match counts even when Path is null.
        app.IsAutostart = app.Path != null && startupPaths.Contains(app.Path) || startupNames.Contains(name);
        app.InSavedList = savedList.Contains(app.Key);

        // Prepoznat katalogom — on nosi proverenu kategoriju i odlučuje šta ide na savet.
        var known = AppCatalog.FindByName(name);
        // Set before any rule, so the early Protect returns keep the catalog name; only the
        // unverified-publisher branch replaces it.
        app.DisplayName = known?.Name ?? FriendlyName(app, name);

        // Bezuslovna pravila.
        if (procs.Any(p => p.Pid == _myPid)) { Protect(app, Loc.T("LORVAVO (ova aplikacija)")); return; }
        // PIDs 0 and 4 are Windows' Idle and System processes, and one such process is enough to
        // protect the whole group.
        if (procs.Any(p => p.Pid <= 4)) { Protect(app, Loc.T("Jezgro Windowsa")); return; }
        if (procs.Any(p => p.AccessDenied)) { Protect(app, Loc.T("Windows ne dozvoljava pristup — sistemski/zaštićen proces")); return; }
        if (procs.Any(p => p.SessionId == 0)) { Protect(app, Loc.T("Radi u sistemskoj sesiji (servis)")); return; }
        // Comes after the session-0 check, so services get the more specific reason.
        if (procs.Any(p => p.SessionId != _mySession)) { Protect(app, Loc.T("Pripada drugoj korisničkoj sesiji")); return; }
        if (procs.Any(p => p.IsCritical)) { Protect(app, Loc.T("Kritičan Windows proces")); return; }
        // Takes the first process that carries a service name; the property pattern both tests it
        // for non-null and binds it for the message.
        if (procs.Select(p => p.ServiceName).FirstOrDefault(s => s != null) is { } svc)
        { Protect(app, Loc.T("Windows servis ({0})", svc)); return; }
        // Skipped when either SID is unknown, so a missing owner never protects an app on its own.
        if (procs.Any(p => p.Owner != null && _mySid != null && !p.Owner.Equals(_mySid)))
        { Protect(app, Loc.T("Pokrenut pod drugim nalogom (sistem/servis)")); return; }
        // A case-insensitive prefix test against the normalized Windows directory.
        if (app.Path != null && app.Path.StartsWith(_sysRoot, StringComparison.OrdinalIgnoreCase))
        { Protect(app, Loc.T("Windows komponenta (C:\\Windows)")); return; }
        if (ProtectedNames.Contains(name)) { Protect(app, Loc.T("Sistemska komponenta")); return; }
        if (SecurityKeywords.Any(meta.Contains)) { Protect(app, Loc.T("Bezbednosni softver (antivirus/firewall)")); return; }
        if (NetworkKeywords.Any(meta.Contains)) { Protect(app, Loc.T("Mrežni / VPN softver")); return; }
        if (AntiCheatKeywords.Any(k => meta.Contains(k))) { Protect(app, Loc.T("Anti-cheat zaštita igre — ne dira se")); return; }
        // Unlike Protect, this path does not assign Selectable or CanForce.
        if (isLibraryGame(app.Path))
        {   // Aktivna igra iz biblioteke — nikad Auto Close.
            app.Category = AppCategory.ActiveGame;
            app.Protection = Protection.Protected;
            app.Reason = Loc.T("Igra iz tvoje biblioteke");
            return;
        }

        // Povišen proces: bez admin prava ga ne diramo.
        if (procs.Any(p => p.TokenDenied) || (!AppServices.IsElevated && procs.Any(p => p.IsElevated == true)))
        {
            // Reached when any process's token could not be read, or when Lorvavo is not elevated
            // and some process reports IsElevated true. A null IsElevated does not count as
            // elevated.
            app.Category = AppCategory.Protected;
            app.Protection = Protection.NeedsAdmin;
            app.Reason = Loc.T("Pokrenut kao administrator — Lorvavo radi bez admin prava i ostavlja ga netaknutim");
            return;
        }

        // Verifikovano prepoznavanje: ime + izdavač.
        if (known != null)
        {
            // The name matched the catalog; the publisher strings must also contain one of the
            // entry's markers before any catalog data is used.
            if (AppCatalog.VerifyPublisher(known, app.Company, app.Product, app.Description))
            {
                app.Category = known.Category;
                app.Recognized = true;
                app.Selectable = true;
                app.CanForce = true;
                // A verified entry with no catalog warning closes without a warning level;
                // otherwise its shared warning text applies.
                app.Protection = known.Warning == null ? Protection.Normal : Protection.Warning;
                app.Warning = known.Warning ?? "";
                // With an empty warning, "" plus " Nema otvoren..." would start with a space, and
                // Trim removes it. The check is skipped when the warning text already contains
                // "prozor".
                if (!app.HasWindow && !app.Warning.Contains("prozor"))
                    app.Warning = (app.Warning + Loc.T(" Nema otvoren prozor — normalno zatvaranje nije moguće, samo forsirano uz tvoju potvrdu.")).Trim();
                // For example, a Suggest entry with a window using 150 MiB and CPU 2.0 is
                // suggested, while 150 MiB and 0.5 is not. A windowless process is never
                // suggested.
                app.Suggested = known.Suggest && app.HasWindow && (app.RamBytes >= SuggestMinRam || app.Cpu >= SuggestMinCpu);
                app.Reason = app.Suggested
                    ? Loc.T("Nebitna za igru, troši resurse")
                    : Loc.T("Prepoznata aplikacija");
            }
            else
            {
                // Name matched but publisher did not, so the app keeps a warning and Selectable is
                // not assigned here.
                app.Category = AppCategory.Unknown;
                app.Protection = Protection.Warning;
                app.Reason = Loc.T("Nepotvrđen izdavač");
                app.Warning = Loc.T("Naziv liči na „{0}”, ali izdavač fajla ({1}) se ne poklapa. Ostavljeno netaknuto.",
                    known.Name, string.IsNullOrWhiteSpace(app.Company) ? Loc.T("nepoznat") : app.Company);
                // Drops the catalog name shown earlier so the unverified process does not appear
                // under the name it imitates.
                app.DisplayName = FriendlyName(app, name);
            }
            // Any catalog name match ends classification here, so an unverified one never reaches
            // the vendor-keyword or fallback rules below.
            return;
        }

        // Drajver audio/mrežnog/ulaznog pipelinea — zaštićen.
        if (CoreDriverVendorKeywords.Any(company.Contains))
        { Protect(app, Loc.T("Audio / mrežni / ulazni drajver ({0})", app.Company?.Trim())); return; }

        // Softver za grafičku karticu i periferiju → zatvara se, uz visoko upozorenje.
        var metaCo = company + " | " + (app.Product ?? "").ToLowerInvariant();
        // Matches only company plus product, not path or description. A company of exactly "amd"
        // is accepted because the "advanced micro devices" keyword would not catch it.
        if (HardwareUtilityVendorKeywords.Any(metaCo.Contains) || company.Trim() == "amd")
        {
            app.Category = AppCategory.HardwareUtility;
            app.Recognized = true;
            app.Selectable = true;
            app.CanForce = true;
            app.Protection = Protection.Warning;
            app.Reason = Loc.T("Softver proizvođača ({0})", app.Company?.Trim());
            // HardwareWarn is non-empty, so the optional no-window note can be appended without
            // trimming.
            app.Warning = AppCatalog.HardwareWarn + (app.HasWindow ? "" : Loc.T(" Nema prozor — zatvara se samo forsirano, uz tvoju potvrdu."));
            return;
        }

        // Microsoft pozadinska bez prozora — pod zaštitom.
        if (company.Contains("microsoft") && !app.HasWindow)
        { Protect(app, Loc.T("Microsoft pozadinska komponenta")); return; }

        // Nepoznata aplikacija — kategorizuj gde god stane.
        if (app.IsAutostart)
        {
            // Autostart is checked before window state, so a startup app with a window is
            // categorized as Startup, not OpenApp. Without a window it is left unselectable here.
            app.Category = AppCategory.Startup;
            app.Reason = Loc.T("Pokreće se sa Windowsom");
            if (app.HasWindow) { app.Selectable = true; app.Protection = Protection.Normal; }
            else { app.Protection = Protection.Warning; app.Warning = Loc.T("Radi u pozadini bez prozora. Nije jasno prepoznat, pa ga Lorvavo ne zatvara (ni forsirano). Ostavljeno netaknuto."); }
        }
        else if (app.HasWindow)
        {
            app.Category = AppCategory.OpenApp;
            app.Selectable = true;
            // A blank or missing company still allows closing but raises the level to Warning.
            app.Protection = string.IsNullOrWhiteSpace(app.Company) ? Protection.Warning : Protection.Normal;
            app.Warning = string.IsNullOrWhiteSpace(app.Company)
                ? Loc.T("Nepoznat izdavač. Zatvaranje šalje samo normalan zahtev — aplikacija može tražiti da sačuvaš rad.")
                : "";
            app.Reason = Loc.T("Otvoren prozor");
        }
        else
        {
            // The last fallback: no catalog match, no vendor match and no window, so the app gets
            // a warning and is not made selectable.
            app.Category = AppCategory.Unknown;
            app.Protection = Protection.Warning;
            app.Reason = Loc.T("Pozadinski proces");
            app.Warning = Loc.T("Nepoznat pozadinski proces bez prozora. Nije sigurno zatvoriti ga — ostavljen netaknut.");
        }
    }

    /// <summary>
    /// Clears both Selectable and CanForce, so the app cannot be picked or forced. Warning and
    /// Suggested are left as they were.
    /// </summary>
    private static void Protect(AppGroup app, string reason)
    {
        app.Category = AppCategory.Protected;
        app.Protection = Protection.Protected;
        app.Reason = reason;
        app.Selectable = false;
        app.CanForce = false;
    }

    private static string FriendlyName(AppGroup app, string nameNoExt)
    {
        // The 60-character limit is checked on the untrimmed text. A 75-character description is
        // skipped in favour of a short product such as "Photo Tool", and the bare exe name is the
        // last resort.
        if (!string.IsNullOrWhiteSpace(app.Description) && app.Description.Length <= 60) return app.Description.Trim();
        if (!string.IsNullOrWhiteSpace(app.Product) && app.Product.Length <= 60) return app.Product.Trim();
        return nameNoExt;
    }
}
