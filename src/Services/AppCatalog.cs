/*
 * Maps a process's file name (without extension) to a known application and checks that the file's
 * publisher strings agree before the match is trusted. Entries is the single source of data. ByExe
 * is a case-insensitive index built from it once, when the type is first initialized. FindByName
 * does the lookup and VerifyPublisher confirms it, and callers need both steps before treating a
 * process as recognized. The shared warning strings are attached to many entries and end up as the
 * user-facing warning for a verified match.
 */
using Lorvavo.Models;

namespace Lorvavo.Services;

/// <summary>
/// Poznate aplikacije: matiranje po imenu procesa + verifikacija izdavača.
/// Ime SAMO nije dovoljno — "chrome.exe" može biti malver, pa se mora poklopiti i
/// potpisnik. Lista je namerno konzervativna: nepoznato ostaje zaštićeno.
/// </summary>
public static class AppCatalog
{
    /// <summary>
    /// Keys are stored bare, so callers must strip the extension first. "Battle.net.exe" becomes
    /// "Battle.net", which still matches the dotted key "battle.net", and the lookup ignores case.
    /// A name with no entry returns null.
    /// </summary>
    public static CatalogEntry? FindByName(string exeNoExt)
        => ByExe.TryGetValue(exeNoExt, out var e) ? e : null;

    /// <summary>
    /// Flattens Entries into one lookup keyed by every executable name, so an entry with three exe
    /// aliases gets three keys that all point at the same object.
    /// </summary>
    private static Dictionary<string, CatalogEntry> BuildIndex()
    {
        // The case-insensitive comparer lets "Steam", "STEAM" and "steam" all resolve to the same
        // entry.
        var d = new Dictionary<string, CatalogEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var e in Entries)
            foreach (var x in e.Exes)
                d[x] = e;
        return d;
    }

    /// <summary>Izdavač mora sadržati bar jedan očekivani marker (kompanija/proizvod).</summary>
    public static bool VerifyPublisher(CatalogEntry e, string? company, string? product, string? description)
    {
        // Null fields become empty text, so company "Google LLC" with no product or description
        // gives "google llc |  | ". All markers in Entries are lowercase, which makes this a
        // case-insensitive substring test.
        var blob = $"{company} | {product} | {description}".ToLowerInvariant();
        foreach (var m in e.Publishers)
        {
            // Za AMD: samo kao IZDAVAČ ime mora biti "AMD" — inače svaki program
            // koji koristi amd_ags_x64.dll (OBS, BetterDiscord) dobija lažno "AMD Software".
            if (m == "amd")
            {
                bool asCompany = (company ?? "").Trim().Equals("AMD", StringComparison.OrdinalIgnoreCase);
                // Either the company is exactly "AMD" after trimming, or some field contains "amd"
                // followed by a space. For example, product "AMD Software" lowercases to "amd
                // software" and passes, while a string holding only "amd_ags_x64.dll" does not.
                if (asCompany || blob.Contains("amd ")) return true;
                continue;
            }
            // Any single marker is enough: WhatsApp passes if any field contains "whatsapp",
            // "meta" or "facebook".
            if (blob.Contains(m)) return true;
        }
        // No marker matched, so the name alone is not accepted; SafetyClassifier then marks the
        // app as having an unverified publisher.
        return false;
    }

    /// <summary>
    /// These warning fields are declared above Entries on purpose. Static initializers run in text
    /// order, so moving them below Entries would leave every entry that uses them holding a null
    /// warning.
    /// </summary>
    private static readonly string GamingWarn = Loc.T(
        "Možda je koristiš tokom igranja (glas, overlay, snimanje ili launcher igre). Lorvavo je nikad ne bira sam — " +
        "zatvara se samo ako je ti štikliraš.");

    /// <summary>
    /// Public because SafetyClassifier also attaches this text to apps matched only by vendor
    /// keyword, not by catalog name.
    /// </summary>
    public static readonly string HardwareWarn = Loc.T(
        "Softver za grafiku/periferiju. Igra, grafička i uređaji rade i bez njega (drajver ostaje), ali dok je ugašen " +
        "možeš izgubiti: overlay i prečice, RGB efekte, makroe/DPI profile, custom krivu ventilatora ili zvučne " +
        "efekte koje on primenjuje. Sve se vraća kad ga ponovo pokreneš ili restartuješ računar.");

    private static readonly string LauncherWarn = Loc.T(
        "Neke igre zahtevaju da launcher radi. Zatvori ga samo ako ti ne treba za igru koju pokrećeš.");

    private static readonly string VoiceWarn = Loc.T("Glasovna komunikacija — zatvori je samo ako je ne koristiš tokom igranja.");
    private static readonly string SyncWarn = Loc.T("Sinhronizacija fajlova biće pauzirana dok ga ponovo ne pokreneš.");

    /// <summary>
    /// The constructor takes the display name, category, exe names, publisher markers, a flag that
    /// SafetyClassifier reads as Suggest, and an optional warning. Only browsers and the chat apps
    /// without a warning have Suggest true. Entries with a null warning, such as Adobe Creative
    /// Cloud and Notion, get Protection.Normal when verified.
    /// </summary>
    public static readonly CatalogEntry[] Entries = new[]
    {
        // Pretraživači
        new CatalogEntry("Google Chrome", AppCategory.Browser, new[]{"chrome"}, new[]{"google"}, true),
        new CatalogEntry("Microsoft Edge", AppCategory.Browser, new[]{"msedge"}, new[]{"microsoft"}, true),
        new CatalogEntry("Mozilla Firefox", AppCategory.Browser, new[]{"firefox"}, new[]{"mozilla"}, true),
        new CatalogEntry("Opera / Opera GX", AppCategory.Browser, new[]{"opera","opera_gx"}, new[]{"opera"}, true),
        new CatalogEntry("Brave", AppCategory.Browser, new[]{"brave"}, new[]{"brave"}, true),
        new CatalogEntry("Vivaldi", AppCategory.Browser, new[]{"vivaldi"}, new[]{"vivaldi"}, true),

        // Komunikacija
        new CatalogEntry("Telegram", AppCategory.Chat, new[]{"telegram"}, new[]{"telegram"}, true),
        new CatalogEntry("WhatsApp", AppCategory.Chat, new[]{"whatsapp","whatsapp.root"}, new[]{"whatsapp","meta","facebook"}, true),
        new CatalogEntry("Slack", AppCategory.Chat, new[]{"slack"}, new[]{"slack"}, true),
        new CatalogEntry("Signal", AppCategory.Chat, new[]{"signal"}, new[]{"signal"}, true),
        new CatalogEntry("Messenger", AppCategory.Chat, new[]{"messenger"}, new[]{"meta","facebook"}, true),
        new CatalogEntry("Viber", AppCategory.Chat, new[]{"viber"}, new[]{"viber","rakuten"}, true),
        new CatalogEntry("Microsoft Teams", AppCategory.Chat, new[]{"ms-teams","teams"}, new[]{"microsoft"}, false, VoiceWarn),
        new CatalogEntry("Skype", AppCategory.Chat, new[]{"skype"}, new[]{"skype","microsoft"}, false, VoiceWarn),
        new CatalogEntry("Zoom", AppCategory.Chat, new[]{"zoom"}, new[]{"zoom"}, false, VoiceWarn),

        // Igranje
        new CatalogEntry("Discord", AppCategory.GamingRelated, new[]{"discord","discordptb","discordcanary"}, new[]{"discord"}, false, GamingWarn),
        new CatalogEntry("Steam", AppCategory.GamingRelated, new[]{"steam","steamwebhelper"}, new[]{"valve"}, false, GamingWarn),
        new CatalogEntry("AMD Software", AppCategory.HardwareUtility, new[]{"radeonsoftware","amdrsserv","amdrssrcext"}, new[]{"advanced micro devices","amd"}, false, HardwareWarn),
        new CatalogEntry("NVIDIA App / Overlay", AppCategory.HardwareUtility, new[]{"nvidia app","nvidia overlay","nvidia share"}, new[]{"nvidia"}, false, HardwareWarn),
        new CatalogEntry("NVIDIA Broadcast", AppCategory.GamingRelated, new[]{"nvidia broadcast"}, new[]{"nvidia"}, false, GamingWarn),
        new CatalogEntry("OBS Studio", AppCategory.GamingRelated, new[]{"obs64","obs32","obs"}, new[]{"obs"}, false, GamingWarn),
        new CatalogEntry("Streamlabs", AppCategory.GamingRelated, new[]{"streamlabs obs","streamlabs desktop"}, new[]{"streamlabs","general workings","logitech"}, false, GamingWarn),
        new CatalogEntry("Medal", AppCategory.GamingRelated, new[]{"medal"}, new[]{"medal"}, false, GamingWarn),
        new CatalogEntry("Overwolf", AppCategory.GamingRelated, new[]{"overwolf"}, new[]{"overwolf"}, false, GamingWarn),
        new CatalogEntry("TeamSpeak", AppCategory.GamingRelated, new[]{"ts3client_win64","ts3client_win32","teamspeak"}, new[]{"teamspeak"}, false, GamingWarn),
        new CatalogEntry("Mumble", AppCategory.GamingRelated, new[]{"mumble"}, new[]{"mumble"}, false, GamingWarn),
        new CatalogEntry("MSI Afterburner", AppCategory.HardwareUtility, new[]{"msiafterburner"}, new[]{"msi","micro-star"}, false, HardwareWarn),
        new CatalogEntry("RivaTuner Statistics Server", AppCategory.HardwareUtility, new[]{"rtss"}, new[]{"unwinder","guru3d","rivatuner"}, false, HardwareWarn),
        new CatalogEntry("Logitech G HUB", AppCategory.HardwareUtility, new[]{"lghub","lghub_agent","lghub_system_tray"}, new[]{"logitech"}, false, HardwareWarn),
        new CatalogEntry("Razer Synapse", AppCategory.HardwareUtility, new[]{"razer synapse","razer synapse 3","razercentral","rzsynapse"}, new[]{"razer"}, false, HardwareWarn),
        new CatalogEntry("SteelSeries GG", AppCategory.HardwareUtility, new[]{"steelseriesgg","steelseriesengine","steelseriesggclient"}, new[]{"steelseries"}, false, HardwareWarn),
        new CatalogEntry("Corsair iCUE", AppCategory.HardwareUtility, new[]{"icue"}, new[]{"corsair"}, false, HardwareWarn),
        new CatalogEntry("Xbox", AppCategory.GamingRelated, new[]{"xboxpcapp","xboxapp"}, new[]{"microsoft"}, false, GamingWarn),

        // Launcheri
        new CatalogEntry("Epic Games Launcher", AppCategory.GamingRelated, new[]{"epicgameslauncher"}, new[]{"epic"}, false, LauncherWarn),
        new CatalogEntry("EA app", AppCategory.GamingRelated, new[]{"eadesktop"}, new[]{"electronic arts"}, false, LauncherWarn),
        new CatalogEntry("Ubisoft Connect", AppCategory.GamingRelated, new[]{"upc","ubisoftconnect","ubisoftgamelauncher"}, new[]{"ubisoft"}, false, LauncherWarn),
        new CatalogEntry("GOG Galaxy", AppCategory.GamingRelated, new[]{"galaxyclient"}, new[]{"gog"}, false, LauncherWarn),
        new CatalogEntry("Battle.net", AppCategory.GamingRelated, new[]{"battle.net"}, new[]{"blizzard"}, false, LauncherWarn),
        new CatalogEntry("Riot Client", AppCategory.GamingRelated, new[]{"riotclientservices","riotclientux"}, new[]{"riot"}, false, LauncherWarn),

        // Sinhronizacija / mediji
        new CatalogEntry("Spotify", AppCategory.Launcher, new[]{"spotify"}, new[]{"spotify"}, false, "Muzika — zatvori je samo ako je ne slušaš tokom igranja."),
        new CatalogEntry("OneDrive", AppCategory.Launcher, new[]{"onedrive"}, new[]{"microsoft"}, false, SyncWarn),
        new CatalogEntry("Dropbox", AppCategory.Launcher, new[]{"dropbox"}, new[]{"dropbox"}, false, SyncWarn),
        new CatalogEntry("Google Drive", AppCategory.Launcher, new[]{"googledrivefs"}, new[]{"google"}, false, SyncWarn),
        new CatalogEntry("Adobe Creative Cloud", AppCategory.Launcher, new[]{"creative cloud","adobe desktop service","ccxprocess"}, new[]{"adobe"}, false, null),
        new CatalogEntry("Notion", AppCategory.Launcher, new[]{"notion"}, new[]{"notion"}, false, null),
    };

    /// <summary>
    /// This must stay below Entries. If it were initialized first, BuildIndex would iterate a null
    /// array and the type initializer would fail, breaking every use of AppCatalog.
    /// </summary>
    private static readonly Dictionary<string, CatalogEntry> ByExe = BuildIndex();
}
