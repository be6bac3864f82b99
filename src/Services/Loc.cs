/*
 * Translates a Serbian WPF interface into English when English is chosen, using the Serbian source
 * text itself as the lookup key. Four static dictionaries map exact Serbian strings to English:
 * one general table, then overlay and licence texts, network texts, and check and report texts.
 * Init sets the shared English flag. T translates strings that code builds at call sites. Apply
 * walks an already built element tree and rewrites literal text, content, tooltips and titles in
 * place. PlaceholderNumbers reduces a string to its sorted set of {n} indexes, so BadTranslations
 * can list every key whose English value uses a different set. Until Init is called with "en",
 * both T and Apply leave everything in Serbian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Lorvavo.Services;

/// <summary>
/// Static holder for all localization state. The only mutable state is the English flag. The four
/// dictionaries are readonly references that no shown code ever modifies, so concurrent lookups
/// through T only read them. Apply and Walk do write to dependency properties, and WPF only lets
/// the thread that owns an element do that. So Apply has to run on the UI thread of the tree it is
/// given, while T can be called from anywhere that only needs a string.
/// </summary>
public static class Loc
{
    /// <summary>
    /// Starts as false, the default for bool, so any text produced before Init runs stays Serbian.
    /// Only Init can change it because the setter is private. T and Apply read it on every call
    /// rather than caching it, so whatever Init last stored decides how later calls behave.
    /// Elements that Apply has already rewritten are not changed back by setting it again.
    /// </summary>
    public static bool English { get; private set; }

    /// <summary>
    /// Chooses the display language from a language code, normally read once at startup before any
    /// window is built. Init can be called again, and each call simply overwrites the flag.
    /// Switching back to Serbian this way does not restore English text already written into live
    /// elements, because Apply does nothing in Serbian mode. Windows built after the switch get the
    /// new language, but text already produced by earlier T calls keeps whatever language it was
    /// made in.
    /// </summary>
    public static void Init(string language)
    {
        // The match is exact, ordinal and ignores case, so "en" and "EN" both turn English on.
        // "en-US", "eng", an empty string and null all give false, because the static
        // string.Equals compares the whole value and accepts null arguments without throwing. So
        // any code other than a bare two-letter en, including a regional variant, leaves the
        // interface in Serbian rather than failing.
        English = string.Equals(language, "en", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ?:, the whole conjunction is the condition. In Serbian
    /// mode the call returns its argument without touching any dictionary. In English mode the
    /// dictionaries are tried in the order En, EnOverlay, EnNet, EnInsights, and the first hit
    /// wins. For example "FPS nije meren" exists in both En and EnInsights, so it returns En's "FPS
    /// not measured". A key found nowhere comes back unchanged, so untranslated text shows in
    /// Serbian instead of blank. Matching is ordinal and case-sensitive, and a null key throws in
    /// English mode.
    /// </summary>
    public static string T(string sr) =>
        English && (En.TryGetValue(sr, out var en) || EnOverlay.TryGetValue(sr, out en)
            || EnNet.TryGetValue(sr, out en) || EnInsights.TryGetValue(sr, out en)) ? en : sr;

    /// <summary>
    /// Formats after translating, so the chosen template decides the wording and where the
    /// arguments land. For example, T("Verzija {0}", "1.4") gives "Version 1.4" in English and
    /// "Verzija 1.4" in Serbian. string.Format runs in both languages, and without a provider it
    /// formats with the current culture, so "{0:0.0}" with 12.34 shows as 12.3 or 12,3 depending on
    /// the decimal separator. A template that refers to an index beyond the supplied arguments
    /// makes string.Format throw a FormatException. Literal braces in these texts must be doubled.
    /// </summary>
    public static string T(string sr, params object[] args) => string.Format(T(sr), args);

    // Ključevi čiji prevod nema iste oznake {0}, {1}… kao srpski original.
    internal static List<string> BadTranslations() =>
        new[] { En, EnOverlay, EnNet, EnInsights }
            .SelectMany(d => d)
            .Where(kv => PlaceholderNumbers(kv.Key) != PlaceholderNumbers(kv.Value))
            .Select(kv => kv.Key)
            .ToList();

    /// <summary>
    /// Entry point for translating a finished element tree, such as a window or page, after its
    /// markup has loaded. Only elements in the logical tree at the moment of the call are visited.
    /// Anything added later, such as pages loaded afterwards, rows built from data or parts
    /// generated by templates, stays Serbian unless Apply is called again on it. A second pass over
    /// the same tree uses the English text as keys. Entries that map to themselves, such as
    /// "Overlay", stay the same.
    /// </summary>
    public static void Apply(DependencyObject root)
    {
        // In Serbian mode the markup already holds the final text, so walking the tree would only
        // run lookups that cannot change anything. T would return each string unchanged. Returning
        // here skips the traversal entirely and leaves every property, including bound ones,
        // exactly as it was loaded.
        if (!English) return;
        // The root itself goes through Walk first, so a window passed in gets its title, tooltip
        // and string content translated before its children. Recursion then goes depth first
        // through the logical tree. The stack depth therefore grows with the nesting depth of the
        // markup, not with the number of elements.
        Walk(root);
    }

    /// <summary>
    /// Handles one node and then recurses. For each element it does three things in order: the text
    /// case (TextBlock or ContentControl), then the plain-string tooltip, then the window title.
    /// After that it descends into the logical children. Each property is translated by one lookup
    /// of its whole current value, so a string only changes if exactly that string is a key in one
    /// of the dictionaries.
    /// </summary>
    static void Walk(DependencyObject d)
    {
        // Pattern cases are tested in order, and at most one runs. TextBlock is not a
        // ContentControl, so the two cases never compete for the same element. An element whose
        // text or content is data bound fails its guard and matches no case. It still gets the
        // tooltip and title checks below, and its children are still walked.
        switch (d)
        {
            // The guard skips a TextBlock whose Text comes from a binding. Writing a local value
            // would interfere with that binding. Such text is whatever the bound source supplies,
            // so it has to be translated where the source builds it, for example with T. Unbound
            // TextBlocks written directly in markup are handled here.
            case TextBlock tb when !BindingOperations.IsDataBound(tb, TextBlock.TextProperty):
                // Several inlines mean the text is split into pieces. Reading Text would return
                // them joined, and setting Text would replace them all with one Run, losing their
                // separate formatting. So in that case each piece is translated on its own. For
                // example, a plain Run followed by a bold Run counts as two inlines and takes this
                // branch. Only top-level Run items are rewritten. A Bold or Span is not a Run, so
                // text held inside one is not changed here.
                if (tb.Inlines.Count > 1)
                {
                    // Each Run is its own key, so every fragment must appear in a dictionary
                    // exactly as written, including any leading or trailing spaces. That is why
                    // keys such as " i " → " and " carry their spaces. A sentence split across
                    // Runs is translated piece by piece. The pieces keep their original order, so
                    // the English word order can only follow the Serbian split.
                    foreach (var run in tb.Inlines.OfType<Run>())
                        run.Text = T(run.Text);
                }
                else if (!string.IsNullOrEmpty(tb.Text))
                {
                    // With zero or one inline, the whole Text is looked up as a single key. For
                    // example "Tražim…" becomes "Searching…". The ellipsis is the single …
                    // character, so the same word written with three dots would not match.
                    // Assigning Text replaces the inline content with one plain run. Null or empty
                    // text is skipped by the condition above, so an empty TextBlock is never
                    // touched.
                    tb.Text = T(tb.Text);
                }
                break;
            // Covers controls whose Content is a plain string, such as a button with literal text.
            // For example Content="Odustani" becomes "Cancel", and "Otkaži" also becomes "Cancel"
            // because two keys share that value. Content that is an element, such as a panel, is
            // not a string and is skipped here. Since it is a logical child, the walk still
            // reaches the TextBlocks inside it. Only Content is read, so a string held in a header
            // property is left as it is.
            case ContentControl cc when cc.Content is string text
                                        && !BindingOperations.IsDataBound(cc, ContentControl.ContentProperty):
                cc.Content = T(text);
                break;
        }

        // Only tooltips set to a plain string are translated. A ToolTip object or other element
        // assigned as the tooltip is not a string, so it is skipped. Tooltip elements are also not
        // logical children, so the walk does not reach them either. Assigning the property
        // replaces any local value, so a bound tooltip is left alone. Every FrameworkElement is
        // checked, whichever text case matched above.
        if (d is FrameworkElement fe && fe.ToolTip is string tip && !BindingOperations.IsDataBound(fe, FrameworkElement.ToolTipProperty))
            fe.ToolTip = T(tip);

        // The title is translated as one key, so a title composed at runtime, such as one with a
        // version number appended, only matches if exactly that string is in a dictionary. An
        // empty or bound title is skipped.
        if (d is Window w && !string.IsNullOrEmpty(w.Title) && !BindingOperations.IsDataBound(w, Window.TitleProperty))
            w.Title = T(w.Title);

        // GetChildren returns plain objects. A string Content, for instance, can appear as a
        // logical child but is not a DependencyObject, so the type test skips it. Its translation
        // was already done through Content above. Runs inside a TextBlock are visited here too but
        // match none of the cases. Elements built inside control or data templates belong to the
        // visual tree, not the logical tree, so this loop never reaches them.
        foreach (var child in LogicalTreeHelper.GetChildren(d))
            if (child is DependencyObject dep)
                Walk(dep);
    }

    /// <summary>
    /// The general table, searched first by T. Keys are the Serbian strings exactly as they appear
    /// in markup or are passed to T, including capitals, punctuation, the … character and {n}
    /// markers. Because it is searched first, a key repeated in a later table resolves here. For
    /// example "Promena nije potvrđena — plan je ostao isti." returns this table's value, not
    /// EnInsights'. The initializer uses indexer assignment, so a key repeated within this one
    /// table would overwrite the earlier value instead of throwing. Each value must keep the key's
    /// set of {n} indexes, or BadTranslations lists it.
    /// </summary>
    static readonly Dictionary<string, string> En = new()
    {
        ["MENI"] = "MENU", ["Održavanje"] = "Maintenance", ["Windows podešavanja"] = "Windows settings",
        ["Log i promene"] = "Log & changes", ["Bezbedni režim"] = "Safe mode",
        ["Windows, drajveri, audio i antivirus se nikad ne diraju. Ništa se ne zatvara bez tvoje potvrde."] =
            "Windows, drivers, audio and antivirus are never touched. Nothing is closed without your confirmation.",
        ["Pokrenuto bez admin prava"] = "Running without admin rights",
        ["Pokrenuto kao administrator"] = "Running as administrator", ["Verzija {0}"] = "Version {0}",
        ["Verzija aplikacije"] = "App version", ["U redu"] = "OK", ["Odustani"] = "Cancel", ["Otkaži"] = "Cancel",
        ["OTKAŽI"] = "CANCEL", ["Kasnije"] = "Later", ["Nastavi"] = "Continue", ["Sačuvaj"] = "Save",
        ["Obriši"] = "Delete", ["Očisti"] = "Clear", ["Osveži"] = "Refresh", ["Zanemari"] = "Dismiss",
        ["Uključi"] = "Turn on", ["Isključi"] = "Turn off", ["Gotovo."] = "Done.", ["Tražim…"] = "Searching…",
        ["Proveravam…"] = "Checking…", ["Skeniram…"] = "Scanning…", ["Brišem…"] = "Deleting…",
        // nazivi sekcija (meni i naslovi stranica u gornjoj traci)
        ["Aplikacija"] = "Application", ["Podešavanja"] = "Settings", ["Biblioteka"] = "Library",
        ["Vraćanje"] = "Restore", ["Ažuriranje"] = "Update", ["Ponovno otvaranje"] = "Reopen",
        ["Moja lista"] = "My list", ["Pokretanje sa Windowsom"] = "Windows startup",
        // stanja i oznake u tekstu
        ["da"] = "yes", ["ne"] = "no", ["uključen"] = "on", ["isključen"] = "off", ["uključeno"] = "enabled", ["isključeno"] = "disabled",
        ["Uključen"] = "On", ["Isključen"] = "Off", ["Uključen."] = "On.", ["Isključen."] = "Off.", ["Uključeno"] = "Enabled", ["Isključeno"] = "Disabled",
        ["Uključen (podrazumevano)"] = "On (default)", ["nepoznat"] = "unknown", ["nedostupno"] = "unavailable", ["ne postoji"] = "does not exist",
        // status nalepnice i oznake u logu
        ["USPEH"] = "SUCCESS", ["UPOZORENJE"] = "WARNING", ["GREŠKA"] = "ERROR",
        ["Ručno"] = "Manual",
        // poruke dijaloga i statusa
        ["Došlo je do greške"] = "An error occurred", ["Lorvavo — greška"] = "Lorvavo — error",
        ["LORVAVO je već pokrenut."] = "LORVAVO is already running.", ["Neobrađena greška: "] = "Unhandled error: ",
        ["Greška u pozadinskom zadatku: "] = "Background task error: ", ["Lorvavo zatvoren."] = "Lorvavo closed.",
        ["LORVAVO {0} pokrenut. Administrator: {1}. Podaci: {2}"] = "LORVAVO {0} started. Administrator: {1}. Data: {2}",
        ["Ponovno pokretanje sa administratorskim pravima (na zahtev korisnika)."] = "Restarting with administrator rights (requested by user).",
        ["Pokretanje kao administrator otkazano: "] = "Run as administrator cancelled: ",
        ["Pronađene su privremene promene iz prethodnog pokretanja koje nisu vraćene: {0}."] = "Temporary changes from a previous session were not restored: {0}.",
        ["VRATI SADA"] = "RESTORE NOW", ["Vrati sve privremene promene (power plan, Windows Game Mode, prioritet igre)"] = "Restore all temporary changes (power plan, Windows Game Mode, game priority)",
        ["Rezultat vraćanja privremenih promena:"] = "Result of restoring temporary changes:", ["Nema privremenih promena za vraćanje."] = "There are no temporary changes to restore.",
        ["Privremene promene su još aktivne"] = "Temporary changes are still active", ["Pre izlaska možeš da vratiš sve što je Lorvavo privremeno promenio:"] = "Before exiting you can restore everything Lorvavo changed temporarily:",
        ["Vrati i izađi"] = "Restore and exit", ["Izađi bez vraćanja"] = "Exit without restoring",
        ["Izlazak bez vraćanja promena — biće ponuđene pri sledećem pokretanju."] = "Exited without restoring changes — they will be offered on next start.",
        ["settings.json nije moguće pročitati ({0}). Napravljena su nova podešavanja, stari fajl sačuvan kao .broken."] = "Could not read settings.json ({0}). New settings were created; the old file was saved as .broken.",
        ["Čuvanje podešavanja nije uspelo: "] = "Saving settings failed: ",
        // telo glavnog ekrana — korisnik ga gleda čim otvori aplikaciju
        ["Oslobodi računar pre igranja"] = "Free up your PC before gaming",
        ["Izmeri stanje, pronađi nepotrebne aplikacije i zatvori samo ono što ti izabereš."] = "Measure your system, find unneeded apps and close only what you choose.",
        ["Pokreni Smart Boost (ništa se ne zatvara bez tvoje potvrde)"] = "Run Smart Boost (nothing is closed without your confirmation)",
        ["Skeniraj i izaberi pozadinske aplikacije za zatvaranje"] = "Scan and choose background apps to close",
        ["SISTEMSKI MONITOR"] = "SYSTEM MONITOR", ["UŽIVO"] = "LIVE", ["POSLEDNJIH 60 SEKUNDI"] = "LAST 60 SECONDS",
        ["PROCESA"] = "PROCESSES", ["APLIKACIJA SA PROZOROM"] = "APPS WITH A WINDOW", ["ZAŠTIĆENO"] = "PROTECTED",
        ["AKTIVNE APLIKACIJE — TOP 10 PO CPU"] = "ACTIVE APPS — TOP 10 BY CPU", ["Skeniram procese…"] = "Scanning processes…",
        ["POKRENI IGRU"] = "LAUNCH A GAME", ["Još nema igara. Dodaj ih u sekciji Game Mode (automatski Steam/Epic ili ručno .exe)."] = "No games yet. Add them in Game Mode (Steam/Epic automatically or a .exe manually).",
        ["POKRENI"] = "PLAY", ["POSLEDNJI REZULTAT (PRE → POSLE)"] = "LAST RESULT (BEFORE → AFTER)",
        ["Još nije pokrenuta optimizacija u ovoj sesiji."] = "No optimization has been run in this session yet.",
        ["Opterećenje grafičke kartice i zauzeta video memorija (VRAM). Izvor: Windows brojači performansi, kao u Task Manager-u."] = "Graphics card load and used video memory (VRAM). Source: Windows performance counters, same as Task Manager.",
        ["{0} logičkih jezgara"] = "{0} logical cores", ["{0} niti"] = "{0} threads", ["ažurirano {0}"] = "updated {0}",
        ["Zatvoreno aplikacija: {0}  •  Nije zatvoreno / problem: {1}"] = "Apps closed: {0}  •  Not closed / problem: {1}",
        ["Otkazano — ništa nije promenjeno."] = "Cancelled — nothing was changed.", ["{0}: pokretanje nije uspelo — {1}"] = "{0}: launch failed — {1}",
        ["Pokrenuta {0} ({1})."] = "Launched {0} ({1}).", ["Igra"] = "Game",
        // sekcije u sortiranom spisku procesa
        ["WEB BROWSERI"] = "WEB BROWSERS", ["CHAT APLIKACIJE"] = "CHAT APPS", ["LAUNCHERI I NEPOTREBNE APLIKACIJE"] = "LAUNCHERS & UNNEEDED APPS",
        ["PROGRAMI KOJI SE AUTOMATSKI POKREĆU"] = "PROGRAMS THAT START AUTOMATICALLY", ["OSTALE OTVORENE APLIKACIJE"] = "OTHER OPEN APPS",
        ["GRAFIČKI I PERIFERIJSKI SOFTVER (AMD, NVIDIA, RAZER, LOGITECH…)"] = "GRAPHICS & PERIPHERAL SOFTWARE (AMD, NVIDIA, RAZER, LOGITECH…)",
        ["LAUNCHERI, GLAS I SNIMANJE (STEAM, DISCORD, OBS…) — SAMO RUČNI IZBOR"] = "LAUNCHERS, VOICE & RECORDING (STEAM, DISCORD, OBS…) — MANUAL CHOICE ONLY",
        ["NEPOZNATI PROCESI"] = "UNKNOWN PROCESSES", ["IGRE IZ TVOJE BIBLIOTEKE"] = "GAMES FROM YOUR LIBRARY", ["ZAŠTIĆENO — NE DIRA SE"] = "PROTECTED — NEVER TOUCHED", ["{0} procesa"] = "{0} processes", ["MOJA LISTA"] = "MY LIST",
        // Smart Background Cleaner — lajbeli kategorija, poruke i opis procesa
        ["LORVAVO (ova aplikacija)"] = "LORVAVO (this app)", ["Jezgro Windowsa"] = "Windows kernel",
        ["Windows ne dozvoljava pristup — sistemski/zaštićen proces"] = "Windows denies access — system/protected process",
        ["Radi u sistemskoj sesiji (servis)"] = "Runs in the system session (service)", ["Pripada drugoj korisničkoj sesiji"] = "Belongs to another user session",
        ["Kritičan Windows proces"] = "Critical Windows process", ["Windows servis ({0})"] = "Windows service ({0})", ["Pokrenut pod drugim nalogom (sistem/servis)"] = "Running under another account (system/service)",
        ["Windows komponenta (C:\\Windows)"] = "Windows component (C:\\Windows)", ["Sistemska komponenta"] = "System component", ["Bezbednosni softver (antivirus/firewall)"] = "Security software (antivirus/firewall)",
        ["Mrežni / VPN softver"] = "Network / VPN software", ["Anti-cheat zaštita igre — ne dira se"] = "Game anti-cheat — never touched", ["Igra iz tvoje biblioteke"] = "Game from your library",
        ["Pokrenut kao administrator — Lorvavo radi bez admin prava i ostavlja ga netaknutim"] = "Running as administrator — Lorvavo runs without admin rights and leaves it untouched",
        ["Prepoznata aplikacija"] = "Recognized app", ["Nebitna za igru, troši resurse"] = "Not needed for gaming, uses resources",
        [" Nema otvoren prozor — normalno zatvaranje nije moguće, samo forsirano uz tvoju potvrdu."] = " No open window — a normal close is not possible, only a forced close with your confirmation.",
        ["Nepotvrđen izdavač"] = "Unverified publisher", ["Naziv liči na „{0}”, ali izdavač fajla ({1}) se ne poklapa. Ostavljeno netaknuto."] = "The name looks like “{0}”, but the file publisher ({1}) doesn't match. Left untouched.",
        ["Audio / mrežni / ulazni drajver ({0})"] = "Audio / network / input driver ({0})", ["Softver proizvođača ({0})"] = "Manufacturer software ({0})",
        [" Nema prozor — zatvara se samo forsirano, uz tvoju potvrdu."] = " No window — can only be force-closed, with your confirmation.", ["Microsoft pozadinska komponenta"] = "Microsoft background component",
        ["Pokreće se sa Windowsom"] = "Starts with Windows", ["Radi u pozadini bez prozora. Nije jasno prepoznat, pa ga Lorvavo ne zatvara (ni forsirano). Ostavljeno netaknuto."] = "Runs in the background without a window. Not clearly recognized, so Lorvavo won't close it (not even forced). Left untouched.",
        ["Nepoznat izdavač. Zatvaranje šalje samo normalan zahtev — aplikacija može tražiti da sačuvaš rad."] = "Unknown publisher. Closing only sends a normal request — the app may ask you to save your work.",
        ["Otvoren prozor"] = "Open window", ["Pozadinski proces"] = "Background process",
        ["Nepoznat pozadinski proces bez prozora. Nije sigurno zatvoriti ga — ostavljen netaknut."] = "Unknown background process without a window. Not safe to close — left untouched.",
        ["Možda je koristiš tokom igranja (glas, overlay, snimanje ili launcher igre). Lorvavo je nikad ne bira sam — zatvara se samo ako je ti štikliraš."] = "You may use it while gaming (voice, overlay, recording or a game launcher). Lorvavo never selects it on its own — it closes only if you tick it.",
        ["Softver za grafiku/periferiju. Igra, grafička i uređaji rade i bez njega (drajver ostaje), ali dok je ugašen možeš izgubiti: overlay i prečice, RGB efekte, makroe/DPI profile, custom krivu ventilatora ili zvučne efekte koje on primenjuje. Sve se vraća kad ga ponovo pokreneš ili restartuješ računar."] = "Graphics/peripheral software. Games, the graphics card and devices work without it (the driver stays), but while it's closed you may lose: overlay and hotkeys, RGB effects, macros/DPI profiles, a custom fan curve or sound effects it applies. Everything returns when you start it again or restart the PC.",
        ["Neke igre zahtevaju da launcher radi. Zatvori ga samo ako ti ne treba za igru koju pokrećeš."] = "Some games need their launcher running. Close it only if you don't need it for the game you're starting.",
        ["Glasovna komunikacija — zatvori je samo ako je ne koristiš tokom igranja."] = "Voice chat — close it only if you don't use it while gaming.",
        ["Sinhronizacija fajlova biće pauzirana dok ga ponovo ne pokreneš."] = "File sync will be paused until you start it again.",
        ["Muzika — zatvori je samo ako je ne slušaš tokom igranja."] = "Music — close it only if you don't listen while gaming.",
        // Smart Boost prozor — naslovi, koraci i tok rada
        ["Lorvavo — Smart Boost"] = "Lorvavo — Smart Boost", ["GAME MODE — ZATVARANJE APLIKACIJA"] = "GAME MODE — CLOSING APPS",
        ["1 / 4  Merenje i skeniranje"] = "1 / 4  Measuring and scanning", ["2 / 4  Izaberi šta zatvaraš"] = "2 / 4  Choose what to close",
        ["3 / 4  Zatvaranje"] = "3 / 4  Closing", ["3 / 4  Aplikacije koje nisu zatvorene"] = "3 / 4  Apps that didn't close",
        ["4 / 4  Rezultati"] = "4 / 4  Results", ["Merim CPU i RAM…"] = "Measuring CPU and RAM…",
        ["Prosečno opterećenje tokom 2 sekunde — ništa se ne menja."] = "Average load over 2 seconds — nothing is changed.", ["Skeniram aktivne procese…"] = "Scanning active processes…",
        ["Proveravam vlasnika, putanju, izdavača, servise i prozore svakog procesa."] = "Checking owner, path, publisher, services and windows of every process.",
        ["CPU (PROSEK 2 s)"] = "CPU (2 s AVERAGE)", ["RAM U UPOTREBI"] = "RAM IN USE", ["AKTIVNI PROCESI"] = "ACTIVE PROCESSES",
        ["Prikaži zaštićene procese"] = "Show protected processes", ["Prikaži zaštićene"] = "Show protected",
        ["Pronađeno {0} aplikacija koje možeš da zatvoriš. {1} zaštićenih procesa ostaje netaknuto"] = "Found {0} apps you can close. {1} protected processes stay untouched",
        [", {0} nepoznatih/nesigurnih je samo prikazano."] = ", {0} unknown/uncertain ones are only shown.",
        ["Nema korisničkih aplikacija koje bi bilo bezbedno zatvoriti. Sve što radi je ili zaštićeno ili potrebno."] = "There are no user apps that are safe to close. Everything running is either protected or needed.",
        ["OPCIONE WINDOWS RADNJE (NIŠTA NIJE UKLJUČENO BEZ TVOG IZBORA)"] = "OPTIONAL WINDOWS ACTIONS (NOTHING IS ENABLED WITHOUT YOUR CHOICE)",
        ["Uključi Windows Game Mode (trenutno isključen). Vraća se dugmetom STOP / UNDO."] = "Turn on Windows Game Mode (currently off). Restored with the STOP / UNDO button.",
        ["Nema predloženih Windows promena: Windows Game Mode je već uključen, a High performance plan ne postoji na ovom sistemu ili je već aktivan. Lorvavo ne pravi nove power planove."] = "No suggested Windows changes: Windows Game Mode is already on, and the High performance plan doesn't exist on this system or is already active. Lorvavo doesn't create new power plans.",
        ["Privremeno prebaci power plan na „High performance” (trenutno: „{0}”). "] = "Temporarily switch the power plan to “High performance” (currently: “{0}”). ",
        ["Veća potrošnja struje; vraća se dugmetom STOP / UNDO."] = "Higher power use; restored with the STOP / UNDO button.", ["Sačuvaj izbor kao moju listu pre igranja"] = "Save selection as my pre-game list",
        ["ZATVORI IZABRANE"] = "CLOSE SELECTED", ["ZATVORI IZABRANE ({0})"] = "CLOSE SELECTED ({0})",
        ["PRIMENI IZABRANO"] = "APPLY SELECTED", ["Potvrdi optimizaciju"] = "Confirm optimization",
        ["Ovim aplikacijama biće poslat normalan zahtev za zatvaranje. Nesačuvan rad neće biti izgubljen — aplikacija će te pitati da ga sačuvaš. Sistemski i zaštićeni procesi se ne diraju."] = "These apps will receive a normal close request. Unsaved work won't be lost — the app will ask you to save it. System and protected processes are not touched.",
        ["Biće primenjene samo izabrane Windows radnje."] = "Only the selected Windows actions will be applied.", ["Potvrdi i zatvori"] = "Confirm and close",
        ["Power plan → High performance (privremeno)"] = "Power plan → High performance (temporary)", ["Windows Game Mode → uključen"] = "Windows Game Mode → on",
        ["Zatvaranje počinje za 3…"] = "Closing starts in 3…", ["Zatvaranje počinje za {0}…"] = "Closing starts in {0}…",
        ["Aplikacijama se šalje normalan zahtev za zatvaranje (kao klik na X). Ako imaš nesačuvan rad, aplikacija će te pitati da ga sačuvaš. Možeš da otkažeš u svakom trenutku — zahtevi koji su već poslati ne mogu se povući."] = "Apps receive a normal close request (like clicking X). If you have unsaved work, the app will ask you to save it. You can cancel at any time — requests already sent can't be taken back.",
        ["Zatvaram izabrane aplikacije…"] = "Closing selected apps…", ["Otkazano pre početka — ništa nije promenjeno."] = "Cancelled before starting — nothing was changed.",
        ["Otkazano pre slanja zahteva."] = "Cancelled before sending requests.",
        ["Otkazujem… (zahtevi koji su već poslati ne mogu se povući)"] = "Cancelling… (requests already sent can't be taken back)", ["Korisnik je otkazao zatvaranje."] = "The user cancelled closing.",
        ["Korisnik je potvrdio: {0} aplikacija, power plan: {1}, Windows Game Mode: {2}."] = "User confirmed: {0} apps, power plan: {1}, Windows Game Mode: {2}.",
        ["Neke aplikacije nisu zatvorene normalno"] = "Some apps didn't close normally",
        ["Forsirano zatvaranje ODMAH gasi aplikaciju — nesačuvan rad biće izgubljen. Ponuđene su samo jasno prepoznate korisničke aplikacije. Ništa nije izabrano unapred; ako ne izabereš ništa, aplikacije ostaju otvorene."] = "A forced close shuts the app down IMMEDIATELY — unsaved work will be lost. Only clearly recognized user apps are offered. Nothing is pre-selected; if you select nothing, the apps stay open.",
        ["Preskoči — ostavi ih otvorene"] = "Skip — leave them open", ["FORSIRAJ IZABRANE"] = "FORCE CLOSE SELECTED",
        ["Forsirano zatvaranje"] = "Forced close", ["Izabrane aplikacije biće odmah ugašene. Sav nesačuvan rad u njima biće izgubljen. Da li si siguran?"] = "The selected apps will be shut down immediately. All unsaved work in them will be lost. Are you sure?",
        ["Da, forsiraj"] = "Yes, force close", ["Forsirano zatvaranje…"] = "Force closing…",
        ["Korisnik je potvrdio forsirano zatvaranje: "] = "User confirmed forced close: ",
        ["Korisnik je preskočio forsirano zatvaranje."] = "User skipped the forced close.",
        ["Merim stanje nakon optimizacije…"] = "Measuring after optimization…",
        ["Kratka pauza da se sistem smiri, pa prosek CPU-a tokom 2 sekunde."] = "A short pause for the system to settle, then the CPU average over 2 seconds.",
        ["Merenje PRE: CPU {0:0.0}%, RAM {1:0.00}/{2:0.0} GB ({3:0}%), procesa {4}."] = "Measurement BEFORE: CPU {0:0.0}%, RAM {1:0.00}/{2:0.0} GB ({3:0}%), processes {4}.",
        ["Merenje POSLE: CPU {0:0.0}%, RAM {1:0.00} GB, procesa {2}. Zatvoreno: {3}, problema: {4}."] = "Measurement AFTER: CPU {0:0.0}%, RAM {1:0.00} GB, processes {2}. Closed: {3}, problems: {4}.",
        ["Skeniranje: {0} procesa, {1} aplikacija, {2} se može zatvoriti, {3} zaštićeno."] = "Scan: {0} processes, {1} apps, {2} can be closed, {3} protected.",
        ["Rezultati optimizacije"] = "Optimization results", ["Otkazano — ništa nije promenjeno"] = "Cancelled — nothing was changed",
        ["Nijedna aplikacija nije zatvorena i nijedno podešavanje nije menjano."] = "No app was closed and no setting was changed.",
        ["{0:HH:mm:ss}  •  zatvoreno aplikacija: {1}  •  problema: {2}"] = "{0:HH:mm:ss}  •  apps closed: {1}  •  problems: {2}",
        // rezultati Game Mode pre/posle merenja — kartice i opisi promene
        ["CPU OPTEREĆENJE"] = "CPU LOAD", ["▼ {0:0.0} procentnih poena manje"] = "▼ {0:0.0} percentage points lower",
        ["▲ {0:0.0} p.p. više (CPU varira — nije pogoršanje izazvano optimizacijom)"] = "▲ {0:0.0} pp higher (CPU fluctuates — not caused by the optimization)",
        ["≈ bez merljive razlike"] = "≈ no measurable difference", ["▼ oslobođeno {0:0} MB"] = "▼ {0:0} MB freed",
        ["▲ {0:0} MB više (druge aplikacije su u međuvremenu zauzele memoriju)"] = "▲ {0:0} MB more (other apps used memory in the meantime)",
        ["Nije mereno (ništa nije promenjeno)"] = "Not measured (nothing was changed)",
        // ishodi zatvaranja i oznake u Smart Boost spisku
        ["ZATVORENO"] = "CLOSED", ["DELIMIČNO / BEZ PROZORA"] = "PARTIAL / NO WINDOW", ["NIJE ZATVORENO / GREŠKA"] = "NOT CLOSED / ERROR", ["PROCESI"] = "PROCESSES", ["DETALJI"] = "DETAILS",
        ["Sve vrednosti su stvarna merenja (CPU = prosek tokom 2 sekunde, pre i posle). CPU opterećenje prirodno varira iz sekunde u sekundu, pa razlika može biti mala ili čak negativna. FPS ovde nije meren (za to služi stranica FPS test). Zatvorene aplikacije se ne pokreću ponovo same."] =
            "All values are real measurements (CPU = 2-second average, before and after). CPU load naturally fluctuates second to second, so the difference may be small or even negative. FPS isn't measured here (use the FPS test page). Closed apps are not restarted automatically.",
        ["GOTOVO"] = "DONE", ["Ponovo otvori zatvorene ({0}) — bez prethodnih tabova/parametara"] = "Reopen closed apps ({0}) — without previous tabs/parameters",
        ["Ponovo otvori aplikacije"] = "Reopen apps",
        ["Lorvavo pokreće samo .exe fajl aplikacije. Ne čuva otvorene tabove, dokumente ni parametre sa kojima je aplikacija bila pokrenuta — neke aplikacije same vraćaju prethodnu sesiju, neke ne."] =
            "Lorvavo only starts the app's .exe file. It doesn't keep open tabs, documents or launch parameters — some apps restore their previous session on their own, some don't.",
        ["Otvori"] = "Open", ["{0} pokrenut ({1})."] = "{0} started ({1}).", ["Ništa nije izabrano"] = "Nothing selected",
        ["Izaberi aplikacije koje želiš da sačuvaš kao listu za zatvaranje pre igranja."] = "Select the apps you want to save as your pre-game close list.",
        ["Lista sačuvana"] = "List saved", ["Ove aplikacije će biti unapred izabrane u Game Mode-u i Background Cleaner-u:"] = "These apps will be pre-selected in Game Mode and Background Cleaner:",
        ["Sačuvana lista pre igranja: "] = "Saved pre-game list: ",
        ["Čitanje power planova nije uspelo: "] = "Reading power plans failed: ", ["✗ Power plan nije promenjen: "] = "✗ Power plan not changed: ",
        ["✗ Windows Game Mode: "] = "✗ Windows Game Mode: ", ["Power plan: "] = "Power plan: ", ["Windows Game Mode: "] = "Windows Game Mode: ",
        ["FORSIRANO ZATVORENO"] = "FORCE CLOSED", ["DELIMIČNO"] = "PARTIAL", ["NIJE ZATVORENO"] = "NOT CLOSED", ["NEMA PROZOR"] = "NO WINDOW", ["OTKAZANO"] = "CANCELLED",
        ["VEĆ ZATVORENO"] = "ALREADY CLOSED", ["PRESKOČENO"] = "SKIPPED",
        ["Otkazano pre slanja zahteva — aplikacija nije dirana."] = "Cancelled before sending the request — the app wasn't touched.",
        ["Aplikacija je već bila zatvorena."] = "The app was already closed.",
        ["Aplikacija nema otvoren prozor (radi u pozadini/tray-u), pa normalan zahtev za zatvaranje nije moguć."] = "The app has no open window (runs in the background/tray), so a normal close request isn't possible.",
        ["{0}: nema prozor — normalno zatvaranje nije moguće."] = "{0}: no window — a normal close isn't possible.",
        ["Windows je odbio zahtev za zatvaranje (kod {0}). Aplikacija verovatno radi sa većim privilegijama."] = "Windows refused the close request (code {0}). The app probably runs with higher privileges.",
        ["{0}: WM_CLOSE odbijen (kod {1})."] = "{0}: WM_CLOSE refused (code {1}).", ["{0}: poslat normalan zahtev za zatvaranje ({1} prozor(a))."] = "{0}: normal close request sent ({1} window(s)).",
        ["Poslat zahtev za zatvaranje: {0}"] = "Close request sent: {0}", ["Čekam da se aplikacije zatvore (do 12 s)…"] = "Waiting for apps to close (up to 12 s)…",
        ["Zatvorena normalno."] = "Closed normally.", ["{0}: zatvorena normalno."] = "{0}: closed normally.",
        ["Prozori su zatvoreni, ali {0} pozadinskih procesa i dalje radi (aplikacija nastavlja u pozadini)."] = "The windows are closed, but {0} background processes are still running (the app keeps running in the background).",
        ["Čekanje je otkazano; zahtev je već poslat, aplikacija je i dalje otvorena."] = "Waiting was cancelled; the request was already sent, the app is still open.",
        ["Aplikacija je i dalje otvorena — verovatno čeka da sačuvaš rad ili je odbila zahtev."] = "The app is still open — it's probably waiting for you to save your work or it refused the request.",
        [" Forsirano zatvaranje nije dozvoljeno za ovu aplikaciju."] = " A forced close isn't allowed for this app.", ["{0}: odbijeno — nije jasno prepoznata korisnička aplikacija."] = "{0}: refused — not a clearly recognized user app.",
        ["Forsirano zatvorena (na tvoj zahtev)."] = "Force closed (at your request).", ["{0}: forsirano zatvorena."] = "{0}: force closed.",
        ["Forsirano zatvaranje nije uspelo za {0} procesa{1}."] = "Forced close failed for {0} processes{1}.", ["proces se promenio u međuvremenu — nije diran"] = "the process changed in the meantime — left untouched",
        ["Forsirano"] = "Forced", ["Zatvaranje"] = "Closing",
        // Smart Background Cleaner — glavni ekran
        ["Smart Background Cleaner"] = "Smart Background Cleaner",
        ["Ti biraš šta se zatvara. Grafički/periferijski softver (AMD, Razer, Logitech…) i gaming aplikacije (Steam, Discord, Epic, OBS, TeamSpeak…) zatvaraju se samo ako ih štikliraš. Windows, drajveri, audio i antivirus su zaključani."] =
            "You choose what gets closed. Graphics/peripheral software (AMD, Razer, Logitech…) and gaming apps (Steam, Discord, Epic, OBS, TeamSpeak…) close only if you tick them. Windows, drivers, audio and antivirus are locked.",
        ["Sve"] = "All", ["Web browseri"] = "Web browsers", ["Launcheri i aplikacije"] = "Launchers & apps", ["Chat"] = "Chat",
        ["Autostart programi"] = "Startup programs", ["Nepoznati procesi"] = "Unknown processes", ["Grafika i periferija"] = "Graphics & peripherals", ["Launcheri, glas, snimanje"] = "Launchers, voice, recording",
        ["Ostale aplikacije"] = "Other apps", ["Skeniraj ponovo"] = "Scan again", ["U ovoj kategoriji trenutno nema aplikacija."] = "There are no apps in this category right now.",
        ["MOJA LISTA PRE IGRANJA"] = "MY PRE-GAME LIST",
        ["Aplikacije koje obično zatvaraš pre igre. Unapred se biraju u Game Mode-u — i dalje uz tvoju potvrdu."] = "Apps you usually close before playing. They're pre-selected in Game Mode — still with your confirmation.",
        ["Lista je prazna."] = "The list is empty.", ["Dodaj izabrane u listu"] = "Add selected to list", ["Izaberi samo aplikacije sa liste"] = "Select only apps from the list",
        ["Očisti listu"] = "Clear list", ["Ukloni sa liste"] = "Remove from list",
        ["KAKO LORVAVO ODLUČUJE"] = "HOW LORVAVO DECIDES",
        ["Za svaki proces proverava: sesiju, vlasnika, da li je Windows servis ili kritičan proces, putanju (C:\\Windows), izdavača fajla i da li ima prozor. Antivirus, firewall, VPN, anti-cheat, drajveri i audio su zaključani. Aplikacija se prepoznaje tek kad se poklope naziv I izdavač. Nepoznati pozadinski procesi se samo prikazuju — ne zatvaraju se."] =
            "For every process it checks: session, owner, whether it's a Windows service or critical process, path (C:\\Windows), file publisher and whether it has a window. Antivirus, firewall, VPN, anti-cheat, drivers and audio are locked. An app is recognized only when both name AND publisher match. Unknown background processes are only shown — never closed.",
        ["Poništi izbor"] = "Clear selection", ["CLEAN BACKGROUND APPS ({0})"] = "CLEAN BACKGROUND APPS ({0})",
        ["{0} aplikacija može da se zatvori. Izaberi ih na listi."] = "{0} apps can be closed. Select them in the list.",
        ["Izabrano: {0}  •  trenutno koriste {1} RAM-a (stvarno oslobođena memorija biće izmerena posle zatvaranja)"] = "Selected: {0}  •  currently using {1} of RAM (the memory actually freed is measured after closing)",
        ["Ništa novo"] = "Nothing new", ["Izaberi aplikacije na listi (koje već nisu na tvojoj listi) pa klikni ponovo."] = "Select apps in the list (that aren't on your list yet) and click again.",
        ["Dodato {0} aplikacija. Lista: {1}"] = "Added {0} apps. List: {1}", ["Nijedna aplikacija sa liste ne radi"] = "No app from the list is running",
        ["Aplikacije sa tvoje liste trenutno nisu pokrenute (ili nemaju prozor koji može normalno da se zatvori)."] = "Apps from your list aren't running right now (or have no window that can be closed normally).",
        ["Uklonjeno: {0}"] = "Removed: {0}", ["Ukloniti sve aplikacije sa liste pre igranja?"] = "Remove all apps from the pre-game list?",
        ["Lista je očišćena."] = "The list was cleared.", ["Skeniranje nije uspelo: "] = "Scan failed: ",
        // Game Mode ekran
        ["Izaberi igru, uključi samo ono što želiš i pokreni. Prikazano je tačno šta je aktivirano. Fajlovi igre i anti-cheat se nikad ne menjaju."] = "Pick a game, enable only what you want and start. It shows exactly what was activated. Game files and anti-cheat are never modified.",
        ["BIBLIOTEKA IGARA"] = "GAME LIBRARY", ["Pronađi instalirane (Steam / Epic)"] = "Find installed (Steam / Epic)", ["Dodaj .exe ručno"] = "Add .exe manually", ["Ukloni izabranu"] = "Remove selected",
        ["Biblioteka je prazna. Klikni „Pronađi instalirane” ili dodaj .exe igre ručno."] = "The library is empty. Click “Find installed” or add a game .exe manually.",
        ["Proveri da li neka igra iz biblioteke trenutno radi."] = "Check whether a game from the library is running right now.", ["Pronađi pokrenutu igru"] = "Find running game",
        ["PODEŠAVANJA GAME MODE-A"] = "GAME MODE SETTINGS", ["Podešavanja ispod se pamte posebno za svaku igru."] = "The settings below are remembered separately for each game.",
        ["Podešavanja ispod se pamte posebno za igru „{0}”."] = "The settings below are remembered separately for “{0}”.",
        ["Izaberi igru — podešavanja se pamte posebno za svaku igru."] = "Pick a game — settings are remembered separately for each game.",
        ["Zatvori aplikacije pre igre"] = "Close apps before playing", ["Moja opšta lista"] = "My general list", ["Posebna lista za ovu igru"] = "Separate list for this game",
        ["Uredi listu…"] = "Edit list…", ["Uključi Windows Game Mode ako je isključen"] = "Turn on Windows Game Mode if it's off",
        ["Privremeno High performance power plan"] = "Temporary High performance power plan", ["Prioritet procesa igre: High (nikad Realtime)"] = "Game process priority: High (never Realtime)",
        ["Ako Windows ili zaštita igre odbije, Lorvavo to prijavljuje i ne pokušava da zaobiđe."] = "If Windows or the game's protection refuses, Lorvavo reports it and doesn't try to get around it.",
        ["Pokreni igru nakon optimizacije"] = "Launch the game after optimizing",
        ["Ponovo otvori zatvorene aplikacije kad izađem iz igre"] = "Reopen closed apps when I exit the game",
        ["Pokreće se samo .exe aplikacije — prethodni tabovi i parametri se možda neće vratiti."] = "Only the app's .exe is started — previous tabs and parameters may not come back.",
        ["Vrati privremene promene kada se igra zatvori"] = "Restore temporary changes when the game closes",
        ["Power plan, Windows Game Mode i prioritet se vraćaju na prethodno stanje."] = "Power plan, Windows Game Mode and priority are restored to their previous state.",
        ["ŠTA JE STVARNO AKTIVIRANO"] = "WHAT WAS ACTUALLY ACTIVATED", ["AKTIVNO"] = "ACTIVE",
        ["Game Mode nije pokrenut. Ovde će biti prikazan svaki korak — šta je uspelo, šta nije i zašto."] = "Game Mode isn't running. Every step will be shown here — what worked, what didn't and why.",
        ["{0} igara"] = "{0} games", ["Posebna lista za ovu igru je prazna — klikni „Uredi listu…”."] = "This game's own list is empty — click “Edit list…”.",
        ["Lista je prazna — dodaj aplikacije u Background Cleaner-u ili klikni „Uredi listu…”."] = "The list is empty — add apps in Background Cleaner or click “Edit list…”.",
        ["{0}: {1}. Pre zatvaranja ćeš videti listu i potvrditi."] = "{0}: {1}. You'll see the list and confirm before anything is closed.",
        // prikaz izabrane igre, načina i liste aplikacija za zatvaranje
        ["Posebna lista"] = "Own list", ["Opšta lista"] = "General list", ["Trenutno: uključen — ništa neće biti menjano."] = "Currently: on — nothing will be changed.",
        ["Trenutno: isključen."] = "Currently: off.", ["Trenutno: „{0}”. Veća potrošnja; vraća se posle igre. Balanced je za većinu modernih procesora sasvim dovoljan."] = "Currently: “{0}”. Higher power use; restored after the game. Balanced is perfectly fine for most modern CPUs.",
        ["Trenutno: „{0}”. High performance plan ne postoji na ovom sistemu — opcija neće ništa menjati."] = "Currently: “{0}”. The High performance plan doesn't exist on this system — this option won't change anything.",
        ["Power plan nije moguće pročitati."] = "The power plan couldn't be read.", ["Aplikacije za zatvaranje — {0}"] = "Apps to close — {0}",
        ["Moja opšta lista pre igranja"] = "My general pre-game list",
        ["Štikliraj aplikacije koje želiš da se zatvore pre igre. Prikazane su pokrenute aplikacije koje mogu bezbedno da se zatvore i one koje su već na listi."] = "Tick the apps you want closed before playing. Shown are running apps that can be closed safely and those already on the list.",
        ["Nije izabrana igra (izaberi levo)"] = "No game selected (pick one on the left)",
        // detekcija, ručno dodavanje i pokretanje igara
        ["Tražim instalirane igre…"] = "Searching for installed games…", ["Dodato novih: {0}."] = "New games added: {0}.",
        ["Izaberi .exe fajl igre"] = "Choose the game's .exe file", ["Igra (*.exe)|*.exe"] = "Game (*.exe)|*.exe",
        ["Već postoji"] = "Already exists", ["Ova igra je već u biblioteci."] = "This game is already in the library.",
        ["Ručno dodata igra: {0} ({1})"] = "Manually added game: {0} ({1})",
        ["Uklonjena iz biblioteke: {0} (fajlovi igre nisu dirani)"] = "Removed from library: {0} (game files were not touched)",
        ["Pokrenuta igra: {0}  ({1}, PID {2})"] = "Running game: {0}  ({1}, PID {2})",
        ["Biblioteka je prazna — dodaj igru da bi mogla da se prepozna."] = "The library is empty — add a game so it can be recognized.",
        ["Nijedna igra iz biblioteke trenutno ne radi."] = "No game from the library is running right now.",
        // Game Mode tok rada i statusne poruke
        ["Game Mode pokrenut"] = "Game Mode started", ["Igra: {0}"] = "Game: {0}", ["Bez izabrane igre"] = "No game selected",
        ["Windows Game Mode je uključen"] = "Windows Game Mode is on", ["Već je bio uključen — nije menjano."] = "It was already on — not changed.",
        ["Podrazumevano Windows podešavanje — nije menjano."] = "Default Windows setting — not changed.",
        ["Windows Game Mode uključen"] = "Windows Game Mode turned on", ["Windows Game Mode isključen"] = "Windows Game Mode turned off",
        ["Biće vraćen na isključen pri STOP / UNDO."] = "It will be turned back off on STOP / UNDO.",
        ["Windows Game Mode nije uključen"] = "Windows Game Mode was not turned on", ["Windows Game Mode je isključen"] = "Windows Game Mode is off",
        ["Nije menjano (opcija nije izabrana)."] = "Not changed (option not selected).",
        ["Lista aplikacija za zatvaranje je prazna"] = "The list of apps to close is empty",
        ["Dodaj aplikacije u sekciji Background Cleaner."] = "Add apps in the Background Cleaner section.",
        ["Zatvaranje aplikacija je otkazano"] = "Closing apps was cancelled",
        ["Nijedna aplikacija nije zatvorena."] = "No app was closed.",
        ["Nije zatvoreno / problem: {0}"] = "Not closed / problem: {0}", ["Zatvoreno aplikacija: {0}"] = "Apps closed: {0}",
        ["High performance plan ne postoji na ovom sistemu"] = "The High performance plan doesn't exist on this system",
        ["Lorvavo ne pravi nove power planove. Plan nije menjan."] = "Lorvavo doesn't create new power plans. The plan wasn't changed.",
        ["Power plan nije promenjen"] = "Power plan not changed", ["Igra pokrenuta: {0}"] = "Game launched: {0}", ["Pokretanje igre nije uspelo"] = "Launching the game failed",
        ["Nije izabrana igra"] = "No game selected", ["Prioritet igre i automatsko vraćanje rade samo uz izabranu igru."] = "Game priority and automatic restore only work with a selected game.",
        ["FPS nije meren"] = "FPS not measured", ["Game Mode ne meri FPS — za stvarno merenje pre/posle koristi stranicu FPS test."] = "Game Mode doesn't measure FPS — use the FPS test page for a real before/after measurement.",
        ["Čekam da se igra pokrene…"] = "Waiting for the game to start…", ["Tražim proces igre do 3 minuta."] = "Looking for the game process for up to 3 minutes.",
        ["Proces igre nije pronađen"] = "Game process not found", ["Prioritet nije menjan. Ako igra radi, proveri putanju igre u biblioteci."] = "Priority wasn't changed. If the game is running, check the game's path in the library.",
        ["Igra detektovana: {0}"] = "Game detected: {0}", ["Igra je zatvorena"] = "The game was closed", ["automatski, nakon zatvaranja igre"] = "automatically, after the game closed",
        ["Greška u praćenju igre"] = "Error while watching the game", ["Prioritet igre je već High"] = "Game priority is already High",
        ["Nije menjano."] = "Not changed.", ["Igra je na Realtime prioritetu"] = "The game is on Realtime priority", ["Lorvavo ne koristi Realtime i ne dira ovo podešavanje."] = "Lorvavo doesn't use Realtime and doesn't touch this setting.",
        ["Prioritet nije promenjen"] = "Priority not changed", ["Windows nije prihvatio promenu."] = "Windows didn't accept the change.",
        ["Prioritet {0}: {1} → High"] = "Priority {0}: {1} → High", ["Prioritet igre postavljen na High"] = "Game priority set to High",
        ["Prethodno: {0}. Vraća se pri STOP / UNDO."] = "Previously: {0}. Restored on STOP / UNDO.",
        ["Prioritet igre nije promenjen"] = "Game priority not changed",
        ["Windows ili zaštita igre su odbili promenu ({0}). To je normalno kod nekih anti-cheat sistema — Lorvavo ih ne zaobilazi."] =
            "Windows or the game's protection refused the change ({0}). This is normal with some anti-cheat systems — Lorvavo doesn't bypass them.",
        ["Nije ponovo otvoreno: {0}"] = "Not reopened: {0}", ["Ponovo otvoreno: {0}"] = "Reopened: {0}",
        ["Pokrenut je samo .exe — prethodni tabovi i parametri se možda neće vratiti."] = "Only the .exe was started — previous tabs and parameters may not come back.",
        ["Nema privremenih promena za vraćanje"] = "There are no temporary changes to restore",
        ["Vraćeno: "] = "Restored: ", ["Nije vraćeno: "] = "Not restored: ", ["Game Mode zaustavljen"] = "Game Mode stopped",
        ["Zatvorene aplikacije se ne pokreću ponovo automatski."] = "Closed apps are not restarted automatically.",
        // detekcija biblioteke (Steam / Epic / ručno dodavanje)
        ["Steam nije pronađen."] = "Steam was not found.", ["Epic Games nije pronađen."] = "Epic Games was not found.",
        ["Steam: greška pri čitanju — "] = "Steam: read error — ", ["Epic: greška pri čitanju — "] = "Epic: read error — ",
        ["Pokrenuto preko Steam-a"] = "Started through Steam", ["Pokrenuto preko Epic Games Launcher-a"] = "Started through Epic Games Launcher",
        ["Pokrenut .exe fajl igre"] = "Started the game's .exe", ["Fajl igre ne postoji: "] = "Game file doesn't exist: ",
        // FPS test ekran — merenje pre i posle Boost-a (PresentMon)
        ["Meri stvarni FPS igre koja radi — pre i posle Boost-a — da vidiš da li optimizacija zaista pomaže. Koristi PresentMon (Intel/GameTechDev, isti alat koji koriste recenzenti hardvera). Windows traži admin dozvolu (UAC) samo kad pokreneš merenje."] =
            "Measures the real FPS of a running game — before and after Boost — so you can see whether optimizing really helps. Uses PresentMon (Intel/GameTechDev, the same tool hardware reviewers use). Windows asks for admin permission (UAC) only when you start a measurement.",
        ["NOVO MERENJE"] = "NEW MEASUREMENT", ["Osveži listu pokrenutih aplikacija"] = "Refresh the list of running apps",
        ["Pokreni igru, pa je izaberi ovde. Igre iz tvoje biblioteke se prepoznaju same."] = "Start the game, then select it here. Games from your library are recognized automatically.",
        ["TRAJANJE"] = "DURATION", ["OZNAKA"] = "LABEL", ["Pre Boost-a"] = "Before Boost", ["Posle Boost-a"] = "After Boost", ["Ostalo"] = "Other",
        ["IZMERI FPS"] = "MEASURE FPS", ["Posle klika: potvrdi UAC, Lorvavo prebaci na igru, a merenje počinje za 5 sekundi. Igraj normalno. Kad je gotovo, čuje se zvučni signal."] =
            "After clicking: confirm UAC, Lorvavo switches to the game and measuring starts in 5 seconds. Play normally. A sound plays when it's done.",
        ["PRE → POSLE (POSLEDNJA MERENJA ISTE IGRE)"] = "BEFORE → AFTER (LATEST MEASUREMENTS OF THE SAME GAME)", ["PROSEČAN FPS"] = "AVERAGE FPS", ["1% LOW FPS"] = "1% LOW FPS",
        ["Za poređenje izmeri istu igru dva puta: jednom sa oznakom „Pre Boost-a”, pa uradi Boost, pa jednom sa „Posle Boost-a”. Igraj istu scenu oba puta."] =
            "To compare, measure the same game twice: once labeled “Before Boost”, then run Boost, then once with “After Boost”. Play the same scene both times.",
        ["1% low = FPS u najsporijih 1% frejmova (koliko igra „štuca”). Razlika manja od ~3% je u granicama normalnog variranja između dva merenja."] =
            "1% low = FPS of the slowest 1% of frames (how much the game “stutters”). A difference below ~3% is within normal variation between two measurements.",
        ["ISTORIJA MERENJA"] = "MEASUREMENT HISTORY", ["Obriši istoriju"] = "Clear history", ["VREME"] = "TIME", ["IGRA / OZNAKA"] = "GAME / LABEL", ["PROSEK"] = "AVERAGE", ["NAJGORI"] = "WORST", ["FREJMOVA"] = "FRAMES",
        ["Još nema merenja."] = "No measurements yet.", ["PRE"] = "BEFORE", ["POSLE"] = "AFTER",
        ["Nema izabrane igre"] = "No game selected", ["Pokreni igru, klikni osveži i izaberi je sa liste."] = "Start the game, click refresh and select it from the list.",
        ["Čekam admin dozvolu (UAC)…"] = "Waiting for admin permission (UAC)…", ["Merenje: {0} (PID {1}), {2} s."] = "Measuring: {0} (PID {1}), {2} s.",
        ["Merenje počinje za {0} s i traje {1} s — igraj normalno…"] = "Measuring starts in {0} s and lasts {1} s — play normally…",
        ["Gotovo: prosečno {0:0} FPS, 1% low {1:0} FPS ({2} frejmova)."] = "Done: average {0:0} FPS, 1% low {1:0} FPS ({2} frames).",
        ["Merenje nije uspelo: {0}"] = "Measurement failed: {0}", ["≈ bez značajne razlike ({0:+0.0;-0.0}%)"] = "≈ no significant difference ({0:+0.0;-0.0}%)",
        ["Obrisati sva FPS merenja iz istorije?"] = "Delete all FPS measurements from history?",
        ["Merenje je otkazano (admin dozvola nije data)."] = "Measurement cancelled (admin permission wasn't given).", ["PresentMon nije pokrenut."] = "PresentMon didn't start.",
        ["PresentMon nije završio na vreme."] = "PresentMon didn't finish in time.", ["Nema izmerenih frejmova. Da li je igra bila otvorena i aktivna tokom merenja?"] = "No frames were measured. Was the game open and active during the measurement?",
        ["Neočekivan format PresentMon izveštaja."] = "Unexpected PresentMon report format.", ["Premalo frejmova za pouzdan rezultat. Igraj aktivno tokom merenja (ne u meniju na pauzi)."] = "Too few frames for a reliable result. Play actively during the measurement (not in a pause menu).",
        ["Ugrađeni PresentMon nije ispravan (SHA-256)."] = "The bundled PresentMon is invalid (SHA-256).",
        // Autostart ekran — Task Manager/Windows Settings semantika
        ["Manje programa pri paljenju računara i manje nepotrebnih fajlova. Sve promene su vidljive, logovane i mogu da se vrate."] = "Fewer programs at startup and fewer unneeded files. All changes are visible, logged and reversible.",
        ["PROGRAMI KOJI SE PALE SA WINDOWSOM"] = "PROGRAMS THAT START WITH WINDOWS",
        ["Isključen program ostaje instaliran i radi normalno kad ga ti otvoriš — samo se ne pali sam pri pokretanju računara. Ovo je isto podešavanje kao u Task Manager-u (kartica Startup apps) i vraća se istim prekidačem. Promena važi od sledećeg paljenja računara."] =
            "A disabled program stays installed and works normally when you open it — it just doesn't start by itself with the PC. This is the same setting as in Task Manager (Startup apps tab) and is reversed with the same switch. The change takes effect from the next startup.",
        ["Napomena: programi koji se pale preko Task Scheduler-a ili kao Windows servisi ovde nisu prikazani i Lorvavo ih ne menja."] = "Note: programs started through Task Scheduler or as Windows services aren't shown here, and Lorvavo doesn't change them.",
        ["{0} uključeno  •  {1} isključeno"] = "{0} enabled  •  {1} disabled", ["Registar (trenutni korisnik)"] = "Registry (current user)", ["Registar (svi korisnici)"] = "Registry (all users)",
        ["Registar (svi korisnici, 32-bit)"] = "Registry (all users, 32-bit)", ["Startup folder (trenutni korisnik)"] = "Startup folder (current user)", ["Startup folder (svi korisnici)"] = "Startup folder (all users)",
        ["fajl više ne postoji"] = "file no longer exists", ["promena zahteva admin prava"] = "change requires admin rights",
        ["Ova stavka važi za sve korisnike i menja se samo sa admin pravima."] = "This entry applies to all users and can only be changed with admin rights.",
        ["Promena nije potvrđena."] = "The change wasn't confirmed.", ["{0}: {1} (vraća se istim prekidačem)"] = "{0}: {1} (reversed with the same switch)",
        ["Promena nije uspela"] = "The change failed", ["Promena nije uspela: "] = "The change failed: ",
        // Čišćenje privremenih fajlova
        ["ČIŠĆENJE PRIVREMENIH FAJLOVA"] = "TEMPORARY FILE CLEANUP", ["Klikni „Skeniraj” da vidiš koliko prostora može da se oslobodi."] = "Click “Scan” to see how much space can be freed.",
        ["Brišu se samo privremeni fajlovi stariji od 7 dana (isto pravilo kao Windows Disk Cleanup). Fajlovi koje neka aplikacija trenutno koristi se preskaču. Keš shadera igara (AMD/NVIDIA/DirectX) se NE briše, jer bi igre posle štucale dok ga ponovo ne naprave. Korpa za otpatke se ne dira."] =
            "Only temporary files older than 7 days are deleted (same rule as Windows Disk Cleanup). Files an app is currently using are skipped. The game shader cache (AMD/NVIDIA/DirectX) is NOT deleted, because games would stutter until it's rebuilt. The Recycle Bin is not touched.",
        ["Skeniraj"] = "Scan", ["Obriši privremene fajlove"] = "Delete temporary files", ["Privremeni fajlovi korisnika (%TEMP%)"] = "User temporary files (%TEMP%)",
        ["Izveštaji o padovima aplikacija"] = "App crash dumps", ["Windows izveštaji o greškama (arhiva)"] = "Windows error reports (archive)", ["Windows izveštaji o greškama (red čekanja)"] = "Windows error reports (queue)",
        ["Windows privremeni fajlovi (C:\\Windows\\Temp)"] = "Windows temporary files (C:\\Windows\\Temp)", ["zahteva admin prava — preskočeno"] = "requires admin rights — skipped",
        ["nije privremeni folder — preskočeno radi bezbednosti"] = "not a temporary folder — skipped for safety", ["{0} fajlova"] = "{0} files", ["Nema starih privremenih fajlova za brisanje."] = "There are no old temporary files to delete.",
        ["Može da se oslobodi do {0} ({1} fajlova)"] = "Up to {0} can be freed ({1} files)", ["Skeniranje privremenih fajlova: {0} fajlova, {1}."] = "Temporary file scan: {0} files, {1}.",
        ["Biće obrisani privremeni fajlovi stariji od 7 dana (do {0}). Ovi fajlovi ne idu u korpu i ne mogu da se vrate, ali ih aplikacije više ne koriste. Fajlovi u upotrebi se preskaču."] =
            "Temporary files older than 7 days will be deleted (up to {0}). These files don't go to the Recycle Bin and can't be restored, but apps no longer use them. Files in use are skipped.",
        ["Obrisano {0} fajlova, oslobođeno {1}. Preskočeno (u upotrebi ili bez prava): {2}."] = "Deleted {0} files, freed {1}. Skipped (in use or no permission): {2}.",
        // Održavanje ekran — opšte
        ["Samo provera i bezbedne, zvanične Windows opcije. Svaka promena se loguje i može da se vrati. Ništa se ne menja dok ne klikneš."] = "Only checks and safe, official Windows options. Every change is logged and reversible. Nothing changes until you click.",
        ["WINDOWS GAME MODE"] = "WINDOWS GAME MODE", ["Windows funkcija koja daje prioritet igri i odlaže Windows Update instalacije tokom igranja. Na Windows 11 je podrazumevano uključena."] = "A Windows feature that prioritizes the game and postpones Windows Update installs while you play. On Windows 11 it's on by default.",
        ["Otvori Windows podešavanja"] = "Open Windows settings", ["POWER PLAN"] = "POWER PLAN", ["Aktivan: {0}"] = "Active: {0}", ["   (aktivan)"] = "   (active)", ["Primeni izabrani plan"] = "Apply selected plan",
        ["Balanced — preporuka Windowsa za većinu sistema"] = "Balanced — Windows' recommendation for most systems", ["High performance — veća potrošnja, brži odziv"] = "High performance — more power use, faster response",
        ["Power saver — štedi energiju, sporiji"] = "Power saver — saves energy, slower", ["Prilagođen plan"] = "Custom plan",
        ["Balanced je dobar izbor za većinu modernih procesora (Windows i proizvođači CPU-a ga preporučuju). "] = "Balanced is a good choice for most modern CPUs (recommended by Windows and CPU makers). ",
        ["High performance može malo da smanji kašnjenje uz veću potrošnju struje i toplotu. Lorvavo ne forsira promenu."] = "High performance can slightly reduce latency at the cost of more power and heat. Lorvavo doesn't force the change.",
        ["High performance plan ne postoji na ovom sistemu. Lorvavo ne pravi nove planove."] = "The High performance plan doesn't exist on this system. Lorvavo doesn't create new plans.",
        ["Power plan nije moguće pročitati"] = "The power plan couldn't be read", ["Prethodni plan se vraća dugmetom STOP / UNDO u gornjem desnom uglu."] = "The previous plan is restored with the STOP / UNDO button in the top-right corner.",
        ["GRAFIKA"] = "GRAPHICS", ["Hardware-accelerated GPU scheduling: {0}"] = "Hardware-accelerated GPU scheduling: {0}", ["Podrazumevano (zavisi od drajvera)"] = "Default (depends on the driver)", ["Nije moguće pročitati"] = "Couldn't be read",
        ["Lorvavo samo čita ovo podešavanje (Hardware-accelerated GPU scheduling) i ne dira drajvere. Promena je moguća kroz Windows podešavanja i zahteva restart."] = "Lorvavo only reads this setting (Hardware-accelerated GPU scheduling) and doesn't touch drivers. It can be changed in Windows settings and needs a restart.",
        ["Otvori podešavanja grafike"] = "Open graphics settings", ["ADMINISTRATORSKA PRAVA"] = "ADMINISTRATOR RIGHTS", ["Aplikacija radi kao administrator"] = "The app is running as administrator",
        ["Aplikacija radi bez admin prava"] = "The app is running without admin rights",
        ["Lorvavo normalno radi bez admin prava. Admin je potreban samo ako želiš da zatvoriš aplikaciju koja je i sama pokrenuta kao administrator. Sistemski procesi ostaju zaštićeni i sa admin pravima."] =
            "Lorvavo normally runs without admin rights. Admin is only needed if you want to close an app that itself runs as administrator. System processes stay protected even with admin rights.",
        ["Pokreni ponovo kao administrator"] = "Restart as administrator", ["Pokreni kao administrator"] = "Run as administrator",
        ["Windows će prikazati UAC upit. Lorvavo će se zatvoriti i ponovo otvoriti sa admin pravima. Zaštita sistemskih procesa ostaje ista."] =
            "Windows will show a UAC prompt. Lorvavo will close and reopen with admin rights. System process protection stays the same.",
        ["JEZIK / LANGUAGE"] = "LANGUAGE / JEZIK", ["Promena jezika važi posle ponovnog pokretanja aplikacije. / Changing the language requires restarting the app."] = "Changing the language requires restarting the app. / Promena jezika važi posle ponovnog pokretanja.",
        ["O APLIKACIJI I AŽURIRANJA"] = "ABOUT & UPDATES", ["Proveri ažuriranja"] = "Check for updates", ["Proveri da li postoji nova verzija kad otvorim Lorvavo"] = "Check for a new version when I open Lorvavo",
        ["Server za ažuriranja još nije podešen — provera trenutno nije moguća."] = "The update server isn't set up yet — checking isn't possible right now.",
        ["Klikni „Proveri ažuriranja” da vidiš da li postoji novija verzija."] = "Click “Check for updates” to see whether a newer version exists.",
        ["Nije moguće otvoriti {0}: {1}"] = "Couldn't open {0}: {1}",
        // Maintenance — iskrena sekcija ispod kartica
        ["ŠTA LORVAVO NAMERNO NE RADI"] = "WHAT LORVAVO DELIBERATELY DOESN'T DO",
        ["✗ Ne isključuje Windows Defender, antivirus, firewall, Windows Update ni sistemske servise.\n✗ Ne koristi registry tweakove, .bat skripte niti alate za prisilno gašenje servisa.\n✗ Ne „čisti RAM na silu” — Windows bolje upravlja memorijom sam, a prisilno pražnjenje usporava aplikacije.\n✗ Ne menja CPU affinity i nikad ne postavlja Realtime prioritet.\n✗ Ne menja fajlove igara, anti-cheat ni zaštitu igre.\n✗ Ne obećava procenat povećanja FPS-a — prikazuje samo stvarna merenja (FPS test).\n✗ Ne pokreće se sa Windowsom i ne radi u pozadini — radi samo dok ga ti ne zatvoriš."] =
            "✗ Doesn't disable Windows Defender, antivirus, firewall, Windows Update or system services.\n✗ Doesn't use registry tweaks, .bat scripts or tools that force-stop services.\n✗ Doesn't “force-clean RAM” — Windows manages memory better on its own, and forced flushing slows apps down.\n✗ Doesn't change CPU affinity and never sets Realtime priority.\n✗ Doesn't modify game files, anti-cheat or game protection.\n✗ Doesn't promise an FPS increase percentage — it only shows real measurements.\n✗ Doesn't start with Windows or run in the background — it runs only until you close it.",
        // Maintenance — dugmad za popravke (praćeno promenama)
        ["Windows je odbio promenu power plana (kod {0})."] = "Windows refused the power plan change (code {0}).",
        ["Aktivan plan: {0}"] = "Active plan: {0}", ["Promena nije potvrđena — plan je ostao isti."] = "The change wasn't confirmed — the plan stayed the same.",
        ["„{0}” je već aktivan — ništa nije menjano."] = "“{0}” is already active — nothing was changed.", ["Promenjen sa „{0}” na „{1}”."] = "Changed from “{0}” to “{1}”.",
        // Vraćanje privremenih promena i ostatak Održavanja ekrana
        ["Windows Game Mode vraćen na prethodno stanje"] = "Windows Game Mode restored to its previous state",
        ["Originalni plan nije poznat."] = "The original plan isn't known.",
        ["Power plan je u međuvremenu ručno promenjen — Lorvavo ga ne dira."] = "The power plan was changed manually in the meantime — Lorvavo leaves it alone.",
        ["Power plan vraćen na „{0}”"] = "Power plan restored to “{0}”", ["Nepoznata vrsta promene"] = "Unknown change type", ["{0}  (promena bila: {1})"] = "{0}  (change was: {1})",
        ["NIJE vraćeno: {0}  (promena: {1})"] = "NOT restored: {0}  (change: {1})",
        ["Proces više ne radi — nema šta da se vrati."] = "The process is no longer running — nothing to restore.", ["Prioritet procesa {0} vraćen na {1}"] = "Priority of {0} restored to {1}",
        ["Fajl sa privremenim promenama nije moguće pročitati: "] = "The temporary changes file couldn't be read: ",
        ["Čuvanje liste promena nije uspelo: "] = "Saving the change list failed: ",
        ["Otvori folder sa logovima"] = "Open log folder", ["Očisti prikaz"] = "Clear view", ["Svaka akcija aplikacije se upisuje u: "] = "Every app action is written to: ",
        ["AKTIVNE PRIVREMENE PROMENE (MOGU SE VRATITI)"] = "ACTIVE TEMPORARY CHANGES (CAN BE RESTORED)",
        ["Nema aktivnih promena — sve je u originalnom stanju."] = "No active changes — everything is in its original state.",
        ["Folder nije moguće otvoriti: "] = "Couldn't open the folder: ",
        // Prozor ažuriranja (Settings) — verzije i stavke „šta je novo”
        ["Lorvavo — Ažuriranje"] = "Lorvavo — Update",
        ["Dostupna je nova verzija"] = "A new version is available", ["TRENUTNA"] = "CURRENT", ["NOVA"] = "NEW", ["ŠTA JE NOVO"] = "WHAT'S NEW",
        ["Lorvavo će preuzeti novi installer, proveriti da fajl nije oštećen ni izmenjen (SHA-256), zatvoriti se, instalirati novu verziju i ponovo se pokrenuti. Tvoja lista aplikacija i igre ostaju sačuvane."] =
            "Lorvavo will download the new installer, verify the file isn't damaged or altered (SHA-256), close, install the new version and start again. Your app list and games are kept.",
        ["AŽURIRAJ SADA"] = "UPDATE NOW", ["AŽURIRAJ"] = "UPDATE", ["Nema opisa izmena."] = "No description of changes.",
        // ── Auto-update statusne poruke: preuzimanje i SHA-256 verifikacija ──
        ["Preuzimam installer…"] = "Downloading installer…", ["Preuzimam installer… {0:0}%"] = "Downloading installer… {0:0}%",
        ["Preuzimanje verzije {0} sa {1}"] = "Downloading version {0} from {1}",
        ["Preuzimanje otkazano."] = "Download cancelled.", ["Preuzimanje je otkazano. Ništa nije promenjeno."] = "The download was cancelled. Nothing was changed.",
        ["Neuspelo: "] = "Failed: ", ["Ažuriranje nije uspelo: "] = "Update failed: ",
        ["Fajl proveren (SHA-256 se poklapa). Pokrećem instalaciju…"] = "File verified (SHA-256 matches). Starting installation…",
        ["Installer preuzet i proveren (SHA-256). Pokreće se instalacija."] = "Installer downloaded and verified (SHA-256). Installation is starting.",
        ["Pre ažuriranja: {0} — {1}"] = "Before updating: {0} — {1}", ["Installer nije pokrenut: "] = "The installer didn't start: ",
        // ── Provera ažuriranja ──
        ["Server za ažuriranja još nije podešen."] = "The update server isn't set up yet.",
        ["Informacije o ažuriranju su neispravne."] = "The update information is invalid.", ["Imaš najnoviju verziju ({0})."] = "You have the latest version ({0}).",
        ["Dostupna je verzija {0}."] = "Version {0} is available.",
        ["Provera nije uspela (nema interneta ili server nije dostupan)."] = "The check failed (no internet or the server is unavailable).",
        ["Preuzeti fajl nije ispravan (SHA-256 se ne poklapa). Fajl je obrisan i ništa nije instalirano."] = "The downloaded file is invalid (SHA-256 doesn't match). The file was deleted and nothing was installed.",
        ["PresentMon (kod {0})"] = "PresentMon (code {0})",
    };

    /// <summary>
    /// Searched last, after En, EnOverlay and EnNet. An entry here only takes effect when its key
    /// is in none of those tables. "Zatvori" → "Close" appears only here and is used. The entry for
    /// "FPS nije meren" is never returned, because En also has that key and is searched first. Keys
    /// are case-sensitive, so "PROVERAVAM…" here and "Proveravam…" in En are separate entries with
    /// separate values. Format templates follow the same rule as elsewhere. For example,
    /// "Proverenih stavki: {0}  •  u redu: {1}{2}" and its English value both use the set 0,1,2.
    /// </summary>
    static readonly Dictionary<string, string> EnInsights = new()
    {
        ["Zatvori"] = "Close", ["nepoznato"] = "unknown",
        ["Promena nije potvrđena — plan je ostao isti."] = "The change was not confirmed — the plan stayed the same.",
        ["Prethodni power plan više ne postoji — trenutni plan ostaje."] = "The previous power plan no longer exists — the current plan stays.",
        ["Windows Game Mode je u međuvremenu ručno promenjen — Lorvavo ga ne dira."] = "Windows Game Mode was changed manually in the meantime — Lorvavo leaves it alone.",
        ["Server nije potvrdio deaktivaciju, pa je licenca ostala na ovom računaru. Proveri internet i pokušaj ponovo."] = "The server did not confirm the deactivation, so the license stayed on this PC. Check your internet and try again.",
        ["Dostupna je nova verzija LORVAVO {0} (trenutna: {1})"] = "A new version of LORVAVO is available: {0} (current: {1})",
        ["Greška u Game Mode-u"] = "Game Mode error",
        ["Igra je štucala {0} puta u minuti — uzrok nije utvrđen."] = "The game stuttered {0} times a minute — the cause could not be determined.",
        ["Uzrok štucanja nije utvrđen za ovu sesiju."] = "The cause of the stutter could not be determined for this session.",
        ["Snimanje sesije je počelo."] = "Session recording started.", ["Izveštaji su isključeni — sesija se ne snima."] = "Reports are off — the session is not being recorded.",
        ["Sesija je kraća od minuta ({0} s) — izveštaj se ne pravi."] = "The session is shorter than a minute ({0} s) — no report is made.",
        ["Senzori: {0}"] = "Sensors: {0}",
        ["Snimanje izveštaja: {0}"] = "Report recording: {0}",
        // Provera sistema
        ["Provera sistema"] = "System Check",
        ["Pronalazi stvari koje stvarno koštaju FPS, a koje većina ljudi nikad ne primeti — monitor na 60 Hz, RAM bez XMP-a, monitor u pogrešnom izlazu, štednju energije, pozadinsko snimanje… Bez izmišljenih problema: ako je nešto u redu, tako i piše. Ništa se ne menja bez tvog klika."] =
            "Finds things that really cost FPS but most people never notice — a monitor running at 60 Hz, RAM without XMP, a monitor plugged into the wrong port, power saving, background recording… No made-up problems: if something is fine, it says so. Nothing changes without your click.",
        ["Podeli rezultat"] = "Share result", ["PROVERI PONOVO"] = "CHECK AGAIN", ["PROVERAVAM…"] = "CHECKING…", ["U REDU"] = "ALL GOOD",
        ["Lorvavo samo čita podešavanja. Popravke menjaju samo ono što piše na dugmetu (isto kao u Windows podešavanjima) i mogu da se vrate dugmetom „Vrati”. Stvari koje se rešavaju u BIOS-u ili kablom samo objašnjavamo — ne diramo ih."] =
            "Lorvavo only reads settings. Fixes change only what the button says (the same as in Windows Settings) and can be undone with “Undo”. Things that are fixed in the BIOS or with a cable are only explained — we don't touch them.",
        ["Sve je podešeno kako treba"] = "Everything is set up right", ["Pronađeno: {0}"] = "Found: {0}",
        ["Proverenih stavki: {0}  •  u redu: {1}{2}"] = "Items checked: {0}  •  OK: {1}{2}", ["  •  popravljeno sada: {0}"] = "  •  fixed now: {0}",
        ["1 problem"] = "1 problem", ["{0} problema"] = "{0} problems", ["1 upozorenje"] = "1 warning", ["{0} upozorenja"] = "{0} warnings", [" i "] = " and ",
        ["PROBLEM"] = "PROBLEM", ["UPOZORENJE"] = "WARNING", ["SAVET"] = "TIP", ["POPRAVLJENO"] = "FIXED", ["Popravi"] = "Fix", ["Vrati"] = "Undo",
        ["Vraćeno"] = "Undone", ["Vraćeno: {0}"] = "Undone: {0}", ["Kod {0}"] = "Code {0}",
        ["Problema: {0}, upozorenja: {1}, u redu: {2}."] = "Problems: {0}, warnings: {1}, OK: {2}.",
        ["Monitor {0}"] = "Monitor {0}", [" (glavni)"] = " (main)", ["{0} radi na {1} Hz, a može {2} Hz"] = "{0} runs at {1} Hz but can do {2} Hz",
        ["Sve preko {0} FPS-a tvoj ekran trenutno ni ne prikazuje. Na {1} Hz igra deluje primetno glađe i brže reaguje — ovo je najveća besplatna razlika koju možeš da dobiješ."] =
            "Your screen currently doesn't even show anything above {0} FPS. At {1} Hz games look noticeably smoother and respond faster — this is the biggest free improvement you can get.",
        ["Prebaci na {0} Hz"] = "Switch to {0} Hz", ["Podešavanja ekrana"] = "Display settings",
        ["{0} radi na najvećoj brzini osvežavanja ({1} Hz)"] = "{0} runs at its highest refresh rate ({1} Hz)", ["Rezolucija {0} × {1}."] = "Resolution {0} × {1}.",
        ["{0} je priključen na matičnu ploču, ne na grafičku karticu"] = "{0} is plugged into the motherboard, not the graphics card",
        ["Slika ide preko integrisane grafike ({0}) umesto preko {1}. Igre tako mogu da imaju i nekoliko puta manje FPS-a."] = "The picture goes through the integrated graphics ({0}) instead of the {1}. Games can run several times slower this way.",
        ["Prebaci kabl monitora sa zadnje strane računara u izlaz na grafičkoj kartici (niži, horizontalni red konektora)."] = "Move the monitor cable on the back of the PC to an output on the graphics card (the lower, horizontal row of connectors).",
        ["Drajver ne prihvata {0} Hz za ovu rezoluciju (kod {1})."] = "The driver doesn't accept {0} Hz at this resolution (code {1}).",
        ["Ekran nije pronađen."] = "Display not found.", ["Windows nije promenio brzinu osvežavanja (kod {0})."] = "Windows didn't change the refresh rate (code {0}).",
        ["{0}: {1} Hz → {2} Hz"] = "{0}: {1} Hz → {2} Hz", ["Ekran sada radi na {0} Hz"] = "The display now runs at {0} Hz", ["Vraćeno na {0} Hz"] = "Set back to {0} Hz",
        ["RAM: {0:0} GB"] = "RAM: {0:0} GB", ["Windows ne daje detalje o pločicama na ovom računaru."] = "Windows doesn't provide memory module details on this PC.",
        ["RAM radi na {0} MT/s, a napravljen je za {1} MT/s"] = "RAM runs at {0} MT/s but is rated for {1} MT/s",
        ["Pločice ({0}) podržavaju {1} MT/s, ali profil {2} nije uključen u BIOS-u, pa rade na osnovnoj brzini. Uključivanjem dobijaš više FPS-a i manje štucanja, naročito u igrama koje zavise od procesora."] =
            "Your modules ({0}) support {1} MT/s, but the {2} profile isn't enabled in the BIOS, so they run at base speed. Turning it on gives more FPS and less stutter, especially in CPU-heavy games.",
        ["Restartuj računar, uđi u BIOS (obično taster Delete ili F2), uključi XMP / EXPO / DOCP profil i sačuvaj (F10). To je zvanična, fabrički predviđena brzina tvojih pločica."] =
            "Restart the PC, enter the BIOS (usually the Delete or F2 key), enable the XMP / EXPO / DOCP profile and save (F10). That's the official factory-rated speed of your modules.",
        ["RAM radi na {0} MT/s"] = "RAM runs at {0} MT/s", ["{0} {1:0} GB — puna brzina pločica."] = "{0} {1:0} GB — full rated speed.", ["{0} {1:0} GB."] = "{0} {1:0} GB.",
        ["Samo jedna pločica RAM-a (single channel)"] = "Only one RAM module (single channel)",
        ["Sa jednom pločicom memorija radi upola brzine. Dve iste pločice (dual channel) u mnogim igrama daju primetno više FPS-a i stabilniji 1% low."] =
            "With one module, memory runs at half the bandwidth. Two identical modules (dual channel) give noticeably more FPS and steadier 1% lows in many games.",
        ["Kad budeš kupovao RAM, uzmi komplet od dve iste pločice (npr. 2 × 8 GB umesto 1 × 16 GB) i stavi ih u slotove koje preporučuje uputstvo matične ploče (obično 2. i 4.)."] =
            "When you buy RAM, get a kit of two identical modules (e.g. 2 × 8 GB instead of 1 × 16 GB) and put them in the slots your motherboard manual recommends (usually 2 and 4).",
        ["{0:0} GB RAM-a"] = "{0:0} GB of RAM",
        ["Za današnje igre preporučuje se 16 GB. Sa manje memorije zatvaranje programa pre igre (Smart Boost) pomaže najviše."] = "16 GB is recommended for today's games. With less memory, closing apps before playing (Smart Boost) helps the most.",
        ["Laptop radi na bateriji"] = "The laptop is running on battery",
        ["Na bateriji Windows i grafika smanjuju snagu da bi baterija duže trajala — FPS može biti i duplo manji."] = "On battery, Windows and the graphics card reduce power to make the battery last — FPS can be half as high.",
        ["Za igranje priključi punjač."] = "Plug in the charger for gaming.", ["Uključena je ušteda baterije"] = "Battery saver is on",
        ["Ušteda baterije usporava procesor i aplikacije u pozadini."] = "Battery saver slows down the CPU and background apps.", ["Podešavanja napajanja"] = "Power settings",
        ["Režim napajanja: „Najbolja energetska efikasnost”"] = "Power mode: “Best power efficiency”",
        ["Windows ograničava brzinu procesora da bi štedeo struju."] = "Windows limits CPU speed to save power.", ["Promeni režim"] = "Change mode",
        ["Aktivan je plan napajanja „Power saver”"] = "The “Power saver” power plan is active",
        ["Ovaj plan drži procesor na niskom taktu. Za igranje je „Balanced” sasvim dovoljan."] = "This plan keeps the CPU at low clocks. For gaming, “Balanced” is perfectly fine.",
        ["Prebaci na Balanced"] = "Switch to Balanced", ["Napajanje je podešeno za performanse"] = "Power is set up for performance",
        ["Plan „{0}”{1}."] = "Plan “{0}”{1}.", [", laptop je na punjaču"] = ", the laptop is plugged in",
        ["Igre koriste jaču grafiku"] = "Games use the stronger graphics card", ["Za sve prepoznate igre Windows bira {0}."] = "Windows picks the {0} for all recognized games.",
        ["{0} igara može da se pokrene na slabijoj, integrisanoj grafici"] = "{0} games may start on the weaker, integrated graphics",
        ["Laptop ima dve grafike. Windows za ove igre nema pravilo, pa ponekad bira štedljivu ({0}) umesto {1}: {2}"] = "The laptop has two graphics chips. Windows has no rule for these games, so it sometimes picks the power-saving one ({0}) instead of the {1}: {2}",
        ["Postavi „Visoke performanse”"] = "Set “High performance”", ["Podešavanja grafike"] = "Graphics settings",
        ["Grafika „Visoke performanse” postavljena za: {0}"] = "“High performance” graphics set for: {0}", ["Postavljeno za {0} igara"] = "Set for {0} games",
        ["Xbox Game Bar ne snima u pozadini"] = "Xbox Game Bar isn't recording in the background",
        ["Pozadinsko snimanje („Snimi šta se desilo”) je isključeno."] = "Background recording (“Record what happened”) is off.",
        ["Xbox Game Bar stalno snima igru u pozadini"] = "Xbox Game Bar is constantly recording your game in the background",
        ["Uključeno je „Snimi šta se desilo” — Windows sve vreme snima video igre da bi mogao da sačuva poslednje sekunde. To troši grafiku i disk i smanjuje FPS. Ako ti ne treba, isključi ga."] =
            "“Record what happened” is on — Windows records your game all the time so it can save the last few seconds. That uses the GPU and disk and lowers FPS. If you don't need it, turn it off.",
        ["Isključi pozadinsko snimanje"] = "Turn off background recording", ["Podešavanja snimanja"] = "Capture settings", ["Pozadinsko snimanje isključeno"] = "Background recording turned off",
        ["Windows daje prednost igri dok je u prvom planu."] = "Windows prioritizes the game while it's in the foreground.",
        ["Game Mode sprečava da Windows Update i održavanje rade dok igraš i daje prednost igri."] = "Game Mode stops Windows Update and maintenance from running while you play and prioritizes the game.",
        ["Uključi Game Mode"] = "Turn on Game Mode", ["Drajver grafičke"] = "Graphics driver", ["Datum drajvera nije dostupan."] = "The driver date isn't available.",
        ["Drajver grafičke je star {0} meseci"] = "The graphics driver is {0} months old",
        ["{0}, drajver od {1:dd.MM.yyyy}. Novi drajveri često donose više FPS-a i ispravke baš za nove igre."] = "{0}, driver from {1:dd.MM.yyyy}. New drivers often bring more FPS and fixes for new games.",
        ["Preuzmi novi drajver"] = "Download a new driver", ["Drajver grafičke je svež"] = "The graphics driver is up to date",
        ["{0} je na HDD disku ({1})"] = "{0} is on a hard drive (HDD, {1})", ["{0} igara je na HDD disku"] = "{0} games are on a hard drive (HDD)", [" i još {0}"] = " and {0} more",
        ["Mehanički disk (HDD) mnogo sporije učitava mape i teksture nego SSD, pa igra štuca dok se krećeš i duže se učitava — naročito u otvorenim svetovima. Na HDD-u: {0}."] =
            "A mechanical hard drive (HDD) loads maps and textures much slower than an SSD, so the game stutters while you move and loads longer — especially in open worlds. On the HDD: {0}.",
        ["Premesti igru na SSD bez ponovnog skidanja: u Steam-u desni klik na igru → Properties → Installed Files → Move install folder (Epic, EA i Battle.net imaju sličnu opciju). Ako nemaš SSD, to je najisplativija nadogradnja za igre."] =
            "Move the game to an SSD without downloading it again: in Steam, right-click the game → Properties → Installed Files → Move install folder (Epic, EA and Battle.net have a similar option). If you have no SSD, it is the best-value upgrade for gaming.",
        ["Igre su na SSD-u"] = "Your games are on an SSD", ["Mape i teksture se učitavaju brzo."] = "Maps and textures load quickly.",
        ["Grafička ima {0:0} GB video memorije (VRAM)"] = "Your graphics card has {0:0} GB of video memory (VRAM)",
        ["{0}. Novije igre na High/Ultra teksturama traže 8 GB i više. Kad se VRAM napuni, igra prebacuje teksture u običan RAM i tada štuca, iako je prosečan FPS dobar."] =
            "{0}. Newer games on High/Ultra textures need 8 GB or more. When VRAM fills up, the game moves textures to regular RAM and stutters, even if the average FPS is good.",
        ["U igri spusti kvalitet tekstura (Textures / Texture Quality) na Medium — to najviše štedi VRAM, a slika se malo promeni. Isključi i teksture visoke rezolucije (HD texture pack) ako ih igra nudi."] =
            "In the game, lower Texture Quality to Medium — it saves the most VRAM with little visual change. Also turn off high-resolution textures (HD texture pack) if the game offers them.",
        ["Grafička ima {0:0} GB video memorije"] = "Your graphics card has {0:0} GB of video memory",
        ["{0} — dovoljno za većinu igara na visokim teksturama."] = "{0} — enough for most games on high textures.",
        ["{0}, drajver od {1:dd.MM.yyyy}."] = "{0}, driver from {1:dd.MM.yyyy}.",
        ["Disk {0} (Windows)"] = "Drive {0} (Windows)", ["Disk {0} (igre)"] = "Drive {0} (games)", ["{0} je skoro pun — slobodno {1:0.#} GB"] = "{0} is almost full — {1:0.#} GB free",
        ["Kad je disk pun, Windows i igre ne mogu normalno da koriste keš i virtuelnu memoriju, pa igre štucaju i duže se učitavaju."] = "When the drive is full, Windows and games can't use their cache and virtual memory properly, so games stutter and load longer.",
        ["Obriši privremene fajlove"] = "Delete temporary files", ["{0}: dovoljno mesta"] = "{0}: enough space", ["Slobodno {0:0} GB od {1:0} GB."] = "{0:0} GB free of {1:0} GB.",
        ["{0} programa se pali sa Windows-om"] = "{0} programs start with Windows",
        ["Svaki od njih troši memoriju i procesor i dok igraš. Isključi one koji ti ne trebaju odmah po paljenju."] = "Each of them uses memory and CPU even while you play. Turn off the ones you don't need right at startup.",
        ["Otvori Održavanje"] = "Open Maintenance", ["Malo programa se pali sa Windows-om ({0})"] = "Few programs start with Windows ({0})", ["Pozadina je uredna."] = "The background is tidy.",
        // kartice za deljenje
        ["Kartica"] = "Card", ["Kartica je spremna"] = "Your card is ready",
        ["Kopirana je — samo je nalepi (Ctrl+V) u Discord, TikTok ili Instagram."] = "It's copied — just paste it (Ctrl+V) into Discord, TikTok or Instagram.",
        ["Sačuvana je i ovde:"] = "It's also saved here:", ["Sačuvana: {0}"] = "Saved: {0}", ["Otvori folder"] = "Open folder",
        ["stvarno izmereno, ne obećano"] = "actually measured, not promised", ["Napravi karticu za deljenje"] = "Make a share card",
        ["PROVERA SISTEMA"] = "SYSTEM CHECK", ["Popravljeno: {0}"] = "Fixed: {0}", ["FPS TEST — PRE I POSLE BOOST-A"] = "FPS TEST — BEFORE AND AFTER BOOST",
        ["0.1% LOW FPS"] = "0.1% LOW FPS", ["Izmereno PresentMon-om, {0} s igranja ({1} frejmova)."] = "Measured with PresentMon, {0} s of gameplay ({1} frames).",
        ["≈ isto ({0:+0.0;−0.0}%)"] = "≈ same ({0:+0.0;−0.0}%)", ["NET BOOST — PRE I POSLE"] = "NET BOOST — BEFORE AND AFTER", ["NET BOOST — TEST VEZE"] = "NET BOOST — CONNECTION TEST",
        ["Ping do interneta (Cloudflare 1.1.1.1), {0} merenja."] = "Ping to the internet (Cloudflare 1.1.1.1), {0} measurements.",
        ["≈ isto"] = "≈ same", ["▼ {0:0.#} {1} manje"] = "▼ {0:0.#} {1} lower", ["▲ {0:0.#} {1} više"] = "▲ {0:0.#} {1} higher",
        // izveštaji posle igre
        ["IZVEŠTAJ IGRE — {0}"] = "GAME REPORT — {0}", ["ŠTUCANJA U MINUTI"] = "STUTTERS PER MINUTE", ["Zašto mi štuca?"] = "Why does it stutter?",
        ["Izveštaj posle svake igre"] = "Report after every game",
        ["Kad izađeš iz igre, Lorvavo napravi izveštaj: koliko je bilo štucanja, šta ih je izazvalo (program u pozadini, procesor, video memorija, pregrevanje…) i šta ograničava tvoj FPS. Radi dok je Lorvavo otvoren (može biti minimizovan), za igre duže od minuta. Ništa se ne šalje na internet."] =
            "When you exit a game, Lorvavo makes a report: how much it stuttered, what caused it (a background app, the CPU, video memory, overheating…) and what limits your FPS. Works while Lorvavo is open (minimized is fine), for games longer than a minute. Nothing is sent to the internet.",
        ["Još nema izveštaja"] = "No reports yet",
        ["Ostavi Lorvavo otvoren i igraj. Kad izađeš iz igre (posle bar minut igranja), izveštaj će se pojaviti ovde."] = "Leave Lorvavo open and play. When you exit the game (after at least a minute of play), the report will show up here.",
        ["Izveštaji su isključeni — uključi ih prekidačem gore desno."] = "Reports are off — turn them on with the switch in the top right.",
        ["Obriši ovaj izveštaj"] = "Delete this report", ["Obriši izveštaj"] = "Delete report", ["ŠTUCANJA"] = "STUTTERS", ["TRAJANJE"] = "DURATION",
        ["{0} u minuti"] = "{0} per minute", ["TOK IGRE"] = "SESSION TIMELINE", ["Grafička %"] = "GPU %", ["Štucanje"] = "Stutter",
        ["ŠTA JE IZAZVALO ŠTUCANJE"] = "WHAT CAUSED THE STUTTER", ["ŠTA OGRANIČAVA FPS I KAKO JE RADIO RAČUNAR"] = "WHAT LIMITS FPS AND HOW THE PC PERFORMED",
        ["Nije bilo štucanja — nema šta da se popravlja."] = "No stutters — nothing to fix.", ["{0} štucanja ({1:0}%)"] = "{0} stutters ({1:0}%)", ["1 štucanje ({0:0}%)"] = "1 stutter ({0:0}%)",
        ["Otključaj sa Pro"] = "Unlock with Pro", ["Kako se rešava i popravka jednim klikom — u Lorvavo Pro"] = "How to fix it and one-click fixes — in Lorvavo Pro",
        ["  •  rešenja i popravke jednim klikom su u Lorvavo Pro"] = "  •  solutions and one-click fixes are in Lorvavo Pro",
        ["Igra je štucala {0} puta ({1} u minuti). Saznaj zašto uz Lorvavo Pro."] = "The game stuttered {0} times ({1} per minute). Find out why with Lorvavo Pro.",
        ["Šta je izazvalo štucanje, šta ograničava tvoj FPS, grafikon toka igre i saveti — u Lorvavo Pro"] = "What caused the stutter, what limits your FPS, the session timeline and tips — in Lorvavo Pro",
        ["Provera sistema — pronalazi šta ti košta FPS"] = "System Check — finds what's costing you FPS",
        ["Provera sistema — kako se rešava i popravka jednim klikom"] = "System Check — how to fix it and one-click fixes",
        ["Net Boost — test veze i ko troši internet"] = "Net Boost — connection test and who uses your internet", ["Overlay: ping"] = "Overlay: ping",
        ["Izveštaj posle igre — FPS, 1% low i broj štucanja"] = "Game report — FPS, 1% low and stutter count",
        ["Izveštaj posle igre — šta je izazvalo štucanje, šta ograničava FPS, grafikon i saveti"] = "Game report — what caused the stutter, what limits FPS, timeline and tips",
        ["Kartice za deljenje (FPS test i Net Boost)"] = "Share cards (FPS test and Net Boost)",
        ["FPS overlay prikazuje samo FPS, Color Settings je zaključan, a Provera sistema pokazuje probleme bez rešenja. Pro otključava sve."] = "The FPS overlay shows FPS only, Color Settings is locked and System Check shows problems without solutions. Pro unlocks everything.",
        ["Pro otključava ceo FPS overlay, Color Settings i rešenja iz Provere sistema (sa popravkom jednim klikom). Sve ostalo u Lorvavo-u ostaje besplatno."] = "Pro unlocks the full FPS overlay, Color Settings and System Check solutions (with one-click fixes). Everything else in Lorvavo stays free.",
        ["Merenje FPS-a se prekinulo dok igra radi — ponovo pokrećem ({0}/5)."] = "FPS capture stopped while the game is still running — restarting ({0}/5).",
        ["FPS nije meren"] = "FPS wasn't measured",
        ["Windows dozvoljava merenje frejmova samo uz dozvolu „Performance Log Users” — uključi je jednom na stranici FPS Overlay."] = "Windows only allows frame capture with the “Performance Log Users” permission — turn it on once on the FPS Overlay page.",
        ["Nema posebnih nalaza."] = "Nothing special to report.", ["Izveštaj igre"] = "Game report",
        ["Izveštaji posle igre su uključeni."] = "Reports after games are on.", ["Izveštaji posle igre su isključeni."] = "Reports after games are off.",
        ["Izveštaj za {0} je spreman: {1}"] = "The report for {0} is ready: {1}", ["OTVORI IZVEŠTAJ"] = "OPEN REPORT", ["Čuvanje nije uspelo: "] = "Saving failed: ",
        ["FPS nije meren (nema dozvole za merenje) — ostali podaci su ispod."] = "FPS wasn't measured (no capture permission) — the other data is below.",
        ["Igra je radila potpuno glatko — nijedno štucanje."] = "The game ran perfectly smoothly — not a single stutter.",
        ["Igra je radila glatko — {0} štucanja u minuti."] = "The game ran smoothly — {0} stutters per minute.",
        ["Najviše štucanja izazvao je {0} ({1} od {2})."] = "Most of the stutter was caused by {0} ({1} of {2}).",
        ["Igra je štucala {0} puta u minuti — glavni uzrok: {1}."] = "The game stuttered {0} times per minute — main cause: {1}.",
        ["{0} je u tim trenucima naglo uzimao procesor. Zatvori ga pre igre (Smart Boost) ili isključi njegove zadatke u pozadini (sinhronizacija, ažuriranja, skeniranje)."] =
            "{0} suddenly grabbed the CPU at those moments. Close it before playing (Smart Boost) or turn off its background tasks (syncing, updates, scanning).",
        ["Procesor na maksimumu"] = "CPU maxed out",
        ["Procesor je bio skoro 100% zauzet. Zatvori programe u pozadini, a u igri smanji podešavanja koja opterećuju procesor (daljina pogleda, broj likova/NPC-ova, fizika)."] =
            "The CPU was almost 100% busy. Close background apps, and in the game lower CPU-heavy settings (view distance, number of characters/NPCs, physics).",
        ["Puna video memorija (VRAM)"] = "Video memory (VRAM) full",
        ["Grafička je ostala bez video memorije, pa je morala da prebacuje teksture. Smanji kvalitet tekstura za jedan stepen."] = "The graphics card ran out of video memory and had to swap textures. Lower texture quality by one step.",
        ["Pun RAM"] = "RAM full",
        ["Memorija je bila skoro puna, pa je Windows prebacivao podatke na disk. Zatvori browser i druge programe pre igre."] = "Memory was almost full, so Windows moved data to the disk. Close your browser and other apps before playing.",
        ["Pregrevanje grafičke"] = "Graphics card overheating",
        ["Grafička je bila preko 90 °C i verovatno je smanjivala takt. Proveri ventilatore, prašinu i protok vazduha u kućištu."] = "The graphics card was over 90 °C and probably lowered its clocks. Check the fans, dust and airflow in your case.",
        ["Sama igra (učitavanje, šejderi)"] = "The game itself (loading, shaders)",
        ["U tim trenucima ništa na računaru nije bilo preopterećeno — ovakva štucanja najčešće izaziva sama igra dok učitava novi deo mape ili kompajlira šejdere. Obično nestanu posle prvih minuta ili sledećeg pokretanja."] =
            "Nothing on the PC was overloaded at those moments — stutters like these are usually caused by the game itself while loading a new part of the map or compiling shaders. They usually go away after the first minutes or the next launch.",
        ["FPS je ograničen na {0} (V-Sync ili limiter u igri/drajveru)."] = "FPS is capped at {0} (V-Sync or a limiter in the game/driver).",
        ["Tvoj monitor može {0} Hz. Ako želiš više FPS-a, podigni limit u igri na {0} ili ga isključi."] = "Your monitor can do {0} Hz. If you want more FPS, raise the in-game limit to {0} or turn it off.",
        ["Grafička nije punom snagom ({0:0}%) — ima rezerve. Ovo je dobro: igra je stabilna i troši manje struje."] = "The graphics card isn't at full load ({0:0}%) — it has headroom. That's good: the game is stable and uses less power.",
        ["Ograničava grafička kartica ({0:0}% opterećenja) — to je normalno."] = "The graphics card is the limit ({0:0}% load) — that's normal.",
        ["Grafička daje sve od sebe. Za više FPS-a smanji rezoluciju ili senke ili uključi FSR / DLSS / XeSS u igri — zatvaranje programa ovde malo pomaže."] =
            "The graphics card is giving everything it has. For more FPS, lower the resolution or shadows or turn on FSR / DLSS / XeSS in the game — closing apps helps little here.",
        ["Grafička radi samo {0:0}% — ograničava procesor ili sama igra."] = "The graphics card is only at {0:0}% — the CPU or the game itself is the limit.",
        ["Grafička čeka na procesor. Pomaže: zatvaranje programa u pozadini (Smart Boost), Windows Game Mode i niža podešavanja koja opterećuju procesor (daljina pogleda, gužva, fizika). Povećanje rezolucije u ovom slučaju skoro ne smanjuje FPS."] =
            "The graphics card is waiting for the CPU. What helps: closing background apps (Smart Boost), Windows Game Mode and lower CPU-heavy settings (view distance, crowds, physics). Raising the resolution barely lowers FPS in this case.",
        ["Grafička se zagrejala do {0:0} °C"] = "The graphics card heated up to {0:0} °C",
        ["Na visokoj temperaturi grafička smanjuje takt, pa pada FPS. Očisti prašinu, proveri ventilatore i da li kućište ima dovoljno protoka vazduha."] =
            "At high temperatures the graphics card lowers its clocks, so FPS drops. Clean the dust, check the fans and whether your case has enough airflow.",
        ["Temperatura grafičke u redu (najviše {0:0} °C)"] = "Graphics card temperature OK (max {0:0} °C)",
        ["Video memorija je bila puna ({0:0}%)"] = "Video memory was full ({0:0}%)",
        ["Kad VRAM ponestane, igra štuca dok prebacuje teksture. Smanji kvalitet tekstura za jedan stepen."] = "When VRAM runs out, the game stutters while it swaps textures. Lower texture quality by one step.",
        ["Veza je imala problema: ping {0:0} ms, gubitak {1:0.#}%"] = "The connection had problems: ping {0:0} ms, loss {1:0.#}%",
        ["Internet veza je bila stabilna (ping {0:0} ms)"] = "The internet connection was stable (ping {0:0} ms)",
        ["Lag i „teleportovanje” u igri dolaze od mreže, ne od računara. Otvori Net Boost da vidiš šta troši internet."] = "Lag and “teleporting” in games come from the network, not the PC. Open Net Boost to see what's using your internet.",
        ["Windows pretraga (indeksiranje)"] = "Windows Search (indexing)", ["Windows servis (svchost)"] = "Windows service (svchost)",
        ["Windows (drajveri)"] = "Windows (drivers)", ["Windows prikaz (dwm)"] = "Windows display (dwm)",
    };

    // Net Boost ekran — test veze i praćenje mreže po programima
    static readonly Dictionary<string, string> EnNet = new()
    {
        ["Steam skida update, a ti gineš od laga? E, više ne."] = "Steam is downloading an update and you keep dying to lag? Not anymore.",
        ["Testira tvoju vezu, pokazuje koji programi troše internet dok igraš i zatvara ih uz tvoju potvrdu. Iskreno: ping do servera igre zavisi od udaljenosti i provajdera i to niko ne može da smanji — Net Boost sklanja ono što ti guši vezu na tvom računaru."] =
            "Tests your connection, shows which apps use your internet while you play and closes them after you confirm. Honestly: ping to the game server depends on distance and your provider, and nobody can lower that — Net Boost removes what's choking your connection on your own PC.",
        ["TEST VEZE"] = "CONNECTION TEST", ["GUBITAK PAKETA"] = "PACKET LOSS", ["Klikni „Testiraj vezu” — traje oko 10 sekundi."] = "Click “Test connection” — it takes about 10 seconds.",
        ["TESTIRAJ VEZU"] = "TEST CONNECTION", ["TESTIRAJ PONOVO"] = "TEST AGAIN", ["TESTIRAM…"] = "TESTING…",
        ["Jitter = koliko ping skače između dva merenja. Gubitak paketa u igri izgleda kao teleportovanje. Meri se ping do interneta (Cloudflare 1.1.1.1), ne do servera igre — tačan ping servera prikazuje sama igra."] =
            "Jitter = how much the ping jumps between two measurements. Packet loss looks like teleporting in games. This measures ping to the internet (Cloudflare 1.1.1.1), not to the game server — the game itself shows the exact server ping.",
        ["TVOJA VEZA"] = "YOUR CONNECTION", ["↓ PREUZIMANJE SADA"] = "↓ DOWNLOAD NOW", ["↑ SLANJE SADA"] = "↑ UPLOAD NOW", ["SAVETI ZA TVOJ RAČUNAR"] = "TIPS FOR YOUR PC",
        ["ŠTA TROŠI INTERNET (UŽIVO)"] = "WHAT'S USING YOUR INTERNET (LIVE)",
        ["Windows dozvoljava praćenje mreže po programima samo administratoru ili članu grupe „Performance Log Users” — istu dozvolu koristi i FPS overlay. Test veze i ukupna potrošnja rade i bez nje."] =
            "Windows only allows per-app network tracking for administrators or members of the “Performance Log Users” group — the FPS overlay uses the same permission. The connection test and total usage work without it.",
        ["Trenutno nijedan program primetno ne koristi internet."] = "No app is noticeably using the internet right now.",
        ["Windows servisi (npr. Windows Update) i zaštićeni procesi se samo prikazuju — ne zatvaraju se. Steam, Discord i slični se zatvaraju samo ako ih ti štikliraš. Drugi uređaji u kući (TV, telefon, konzola) takođe troše internet, ali njih Lorvavo ne vidi."] =
            "Windows services (e.g. Windows Update) and protected processes are only shown — they're never closed. Steam, Discord and similar apps are closed only if you tick them. Other devices at home (TV, phone, console) also use the internet, but Lorvavo can't see them.",
        ["↓ PREUZIMA"] = "↓ DOWN", ["↑ ŠALJE"] = "↑ UP", ["Praćenje mreže po programima je pokrenuto."] = "Per-app network tracking started.",
        ["osvežava se svake sekunde"] = "updates every second", ["Windows servis: {0}"] = "Windows service: {0}",
        ["svchost.exe  •  servis {0}  •  zaštićeno — ne zatvara se"] = "svchost.exe  •  service {0}  •  protected — never closed",
        ["Proces {0} (već zatvoren)"] = "Process {0} (already closed)", ["prepoznajem…"] = "identifying…",
        ["NET BOOST — ZATVORI IZABRANE ({0})"] = "NET BOOST — CLOSE SELECTED ({0})",
        ["Test veze radi i bez dozvole. Za spisak programa koji troše internet potrebna je dozvola (gore)."] = "The connection test works without permission. The list of apps using the internet needs permission (above).",
        ["Štikliraj programe koji ti ne trebaju dok igraš, pa klikni Net Boost."] = "Tick the apps you don't need while gaming, then click Net Boost.",
        ["Izabrano: {0}  •  trenutno troše ↓ {1}  ↑ {2}"] = "Selected: {0}  •  currently using ↓ {1}  ↑ {2}",
        ["Nema internet veze"] = "No internet connection", ["Nijedan mrežni adapter nema izlaz na internet."] = "No network adapter has a route to the internet.",
        ["Wi-Fi  •  signal {0}%"] = "Wi-Fi  •  signal {0}%", ["Kabl (Ethernet)"] = "Cable (Ethernet)", ["brzina adaptera {0}"] = "adapter speed {0}",
        ["Nema veze sa internetom. Proveri kabl ili Wi-Fi i ruter."] = "No internet connection. Check the cable or Wi-Fi and your router.",
        ["Wi-Fi signal je slab ({0}%). Priđi ruteru, izaberi 5 GHz mrežu ili — najbolje — uključi kabl."] = "Your Wi-Fi signal is weak ({0}%). Move closer to the router, pick the 5 GHz network or — best of all — plug in a cable.",
        ["Na Wi-Fi-ju si. Kabl skoro uvek daje stabilniji ping i manje izgubljenih paketa — najveća razlika koju možeš da napraviš besplatno."] =
            "You're on Wi-Fi. A cable almost always gives a steadier ping and less packet loss — the biggest free improvement you can make.",
        ["Na kablu si — to je najbolja veza za igranje."] = "You're on a cable — the best connection for gaming.",
        ["VPN je aktivan ({0}). Saobraćaj ide zaobilaznim putem — ping je obično veći. Isključi ga dok igraš, osim ako ti baš treba."] =
            "A VPN is active ({0}). Traffic takes a detour — ping is usually higher. Turn it off while gaming unless you really need it.",
        ["Windows Update trenutno koristi internet ({0}). Možeš da pauziraš ažuriranja dok igraš."] = "Windows Update is using the internet right now ({0}). You can pause updates while you play.",
        ["{0} troši {1}. Ako ti ne treba dok igraš, pauziraj preuzimanje ili ga štikliraj i klikni Net Boost."] = "{0} is using {1}. If you don't need it while gaming, pause the download or tick it and click Net Boost.",
        ["Na ovom računaru ništa ne guši vezu. Ako i dalje štuca, restartuj ruter ili proveri da li neko u kući skida ili gleda video — ako potraje, javi provajderu."] =
            "Nothing on this PC is choking the connection. If it still stutters, restart the router or check whether someone at home is downloading or streaming — if it keeps happening, contact your provider.",
        ["Sve izgleda u redu. Uradi test veze da vidiš ping, jitter i gubitak paketa."] = "Everything looks fine. Run the connection test to see ping, jitter and packet loss.",
        ["Šaljem 40 pingova u 10 sekundi — ne skidaj ništa u međuvremenu."] = "Sending 40 pings over 10 seconds — don't download anything meanwhile.",
        ["Test veze: nema odgovora od {0}."] = "Connection test: no reply from {0}.",
        ["Test veze ({0}): ping {1:0} ms (min {2:0}, max {3:0}), jitter {4:0.0} ms, gubitak {5:0.#}%."] = "Connection test ({0}): ping {1:0} ms (min {2:0}, max {3:0}), jitter {4:0.0} ms, loss {5:0.#}%.",
        ["Test veze nije uspeo: "] = "Connection test failed: ",
        ["≈ isto kao pre ({0:0.#} {1})"] = "≈ same as before ({0:0.#} {1})", ["▼ {0:0.#} {1} bolje nego pre"] = "▼ {0:0.#} {1} better than before",
        ["▲ {0:0.#} {1} lošije nego pre"] = "▲ {0:0.#} {1} worse than before", ["Izabrano za zatvaranje: {0}"] = "Selected for closing: {0}",
        ["{0}  •  igra — Net Boost je ne zatvara"] = "{0}  •  game — Net Boost never closes it", ["NET BOOST — ZATVARANJE APLIKACIJA"] = "NET BOOST — CLOSING APPS",
        ["Nema odgovora — proveri internet (ili tvoja mreža blokira ping)"] = "No reply — check your internet (or your network blocks ping)",
        ["Gubiš pakete — u igri to izgleda kao teleportovanje i „rubber banding”"] = "You're losing packets — in games that looks like teleporting and rubber-banding",
        ["Veza štuca — ping skače gore-dole (visok jitter)"] = "Your connection stutters — ping jumps up and down (high jitter)",
        ["Visok ping do interneta — problem je verovatno u mreži ili kod provajdera"] = "High ping to the internet — the problem is probably your network or your provider",
        ["Odlična veza za igranje"] = "Excellent connection for gaming", ["Dobra veza za igranje"] = "Good connection for gaming",
        ["Za spisak po programima Windows traži dozvolu — istu kao za merenje FPS-a."] = "For the per-app list Windows needs permission — the same one as for FPS capture.",
        ["Praćenje mreže nije pokrenuto (Windows kod {0})."] = "Network tracking didn't start (Windows code {0}).", ["Ping (internet)"] = "Ping (internet)",
        ["Ping ka internetu (1.1.1.1), ne ka serveru igre — tačan ping servera prikazuje sama igra. Narandžast = izgubljen paket ili ping preko 100 ms."] =
            "Ping to the internet (1.1.1.1), not to the game server — the game itself shows the exact server ping. Orange = lost packet or ping over 100 ms.",
        ["MREŽA"] = "NETWORK",
    };

    // FPS overlay, licenca (Pro), Auto Boost i Color Settings
    static readonly Dictionary<string, string> EnOverlay = new()
    {
        ["Prikaz FPS-a, frame time-a i opterećenja hardvera preko igre. Overlay se sam pojavi kad pokreneš prepoznatu igru i nestane kad izađeš. Ne ubacuje ništa u igru i ne čita njenu memoriju — podaci dolaze iz Windows-a i drajvera grafičke."] =
            "FPS, frame time and hardware load on top of your game. The overlay appears by itself when you start a recognized game and disappears when you exit. Nothing is injected into the game and its memory is never read — data comes from Windows and the graphics driver.",
        ["Overlay je isključen"] = "Overlay is off", ["Overlay je uključen — čekam igru"] = "Overlay is on — waiting for a game", ["Overlay je aktivan"] = "Overlay is active",
        ["Overlay je sakriven prečicom (Ctrl+Alt+O)"] = "Overlay hidden with the shortcut (Ctrl+Alt+O)",
        ["Uključi ga, pa pokreni igru. Lorvavo mora ostati otvoren (može biti minimizovan)."] = "Turn it on, then start a game. Lorvavo must stay open (it can be minimized).",
        ["Kad igra dođe u prvi plan, overlay se pojavi sam. Lorvavo mora ostati otvoren (može biti minimizovan)."] = "When a game comes to the foreground, the overlay appears by itself. Lorvavo must stay open (it can be minimized).",
        ["Za ovu igru je overlay isključen (lista igara ispod)."] = "The overlay is turned off for this game (game list below).",
        ["Prikazuje se preko igre dok je ona u prvom planu."] = "Shown on top of the game while it is in the foreground.",
        ["IGRA"] = "GAME", ["MERENJE FPS-A"] = "FPS CAPTURE", ["SENZORI"] = "SENSORS", ["Nijedna igra trenutno nije aktivna"] = "No game is active right now",
        ["Spremno — PresentMon će meriti FPS kad igra radi (bez admin upita)."] = "Ready — PresentMon will measure FPS while a game runs (no admin prompt).",
        ["Potrebna je dozvola za merenje (vidi dole)."] = "Capture permission is needed (see below).", ["Radi — {0} frejmova izmereno."] = "Running — {0} frames measured.",
        ["Ne meri se (nijedna FPS metrika nije izabrana ili je overlay isključen za ovu igru)."] = "Not measuring (no FPS metric selected or the overlay is off for this game).",
        ["Temperatura i takt grafičke: {0}."] = "GPU temperature and clock: {0}.",
        ["Temperatura i takt grafičke: nisu dostupni za ovu grafičku."] = "GPU temperature and clock: not available for this graphics card.",
        ["Temperatura procesora: nije podržana."] = "CPU temperature: not supported.", ["Dozvola za merenje FPS-a"] = "Permission for FPS capture",
        ["Windows dozvoljava praćenje frejmova (ETW) samo administratoru ili članu grupe „Performance Log Users”. Možeš jednom da dodaš svoj nalog u tu grupu (traži admin potvrdu i odjavu/prijavu na Windows) — posle toga overlay meri FPS bez ikakvih upita. Ili dozvoli merenje samo za trenutnu igru (UAC upit svaki put)."] =
            "Windows only allows frame tracing (ETW) for administrators or members of the “Performance Log Users” group. You can add your account to that group once (needs admin confirmation and a Windows sign-out/sign-in) — after that the overlay measures FPS without any prompts. Or allow capture only for the current game (UAC prompt every time).",
        ["Dozvoli trajno (jednom)"] = "Allow permanently (once)", ["Meri samo ovu igru (UAC)"] = "Capture this game only (UAC)",
        ["Sakrij overlay kad igra nije u prvom planu"] = "Hide the overlay when the game is not in the foreground",
        ["Sam prepoznaj igre (Steam, Epic, GOG, Xbox, Riot, EA, Ubisoft…)"] = "Recognize games automatically (Steam, Epic, GOG, Xbox, Riot, EA, Ubisoft…)",
        ["Prečica Ctrl+Alt+O sakriva/prikazuje overlay"] = "Shortcut Ctrl+Alt+O hides/shows the overlay", ["PROFIL"] = "PROFILE",
        ["Minimal: samo FPS i frame time."] = "Minimal: FPS and frame time only.",
        ["Performance: FPS, 1% low, frame time i opterećenje grafičke i procesora."] = "Performance: FPS, 1% low, frame time, GPU and CPU load.",
        ["Enthusiast: sve metrike koje su podržane na ovom računaru."] = "Enthusiast: every metric supported on this PC.",
        ["Custom: sam biraš metrike ispod."] = "Custom: pick the metrics yourself below.",
        ["SAČUVANI RASPOREDI"] = "SAVED LAYOUTS", ["Učitaj"] = "Load", ["Sačuvaj trenutni"] = "Save current", ["Ime rasporeda (npr. CS2 takmičarski)"] = "Layout name (e.g. CS2 competitive)",
        ["Sačuvan raspored možeš da dodeliš pojedinačnoj igri (lista igara ispod)."] = "A saved layout can be assigned to an individual game (game list below).",
        ["Upiši ime rasporeda."] = "Enter a layout name.", ["Raspored „{0}” je sačuvan."] = "Layout “{0}” saved.", ["Učitan raspored „{0}”."] = "Layout “{0}” loaded.",
        ["Raspored „{0}” je obrisan."] = "Layout “{0}” deleted.", ["METRIKE"] = "METRICS",
        ["Izaberi šta overlay prikazuje. Ako vrednost ne može pouzdano da se dobije, overlay piše N/A — nikad izmišljen broj."] = "Choose what the overlay shows. If a value cannot be obtained reliably, the overlay shows N/A — never a made-up number.",
        ["FPS I FRAME TIME"] = "FPS & FRAME TIME", ["GRAFIČKA"] = "GRAPHICS CARD", ["PROCESOR I MEMORIJA"] = "CPU & MEMORY", ["SISTEM"] = "SYSTEM",
        ["Trenutni FPS"] = "Current FPS", ["Prosečan FPS (sesija)"] = "Average FPS (session)", ["1% Low FPS"] = "1% Low FPS", ["0.1% Low FPS"] = "0.1% Low FPS",
        ["Prikazuje se posle prvih 100 frejmova."] = "Shown after the first 100 frames.", ["Prikazuje se posle prvih 1000 frejmova."] = "Shown after the first 1000 frames.",
        ["99. percentil FPS (P99)"] = "99th percentile FPS (P99)", ["Frame time (ms)"] = "Frame time (ms)", ["Prosečan frame time (ms)"] = "Average frame time (ms)",
        ["Frame time grafikon (uživo)"] = "Frame time graph (live)", ["Detekcija mikroštucanja"] = "Micro-stutter detection", ["Opterećenje grafičke"] = "GPU usage",
        ["Temperatura grafičke"] = "GPU temperature", ["Takt grafičke"] = "GPU clock speed", ["Zauzeće VRAM-a"] = "VRAM usage", ["Opterećenje procesora"] = "CPU usage",
        ["Temperatura procesora"] = "CPU temperature",
        ["Nije podržano: nema pouzdanog izvora bez kernel drajvera (vidi ograničenja dole)."] = "Not supported: no reliable source without a kernel driver (see limitations below).",
        ["Zauzeće RAM-a"] = "RAM usage", ["Grafički API"] = "Graphics API", ["DXGI = DirectX 10/11/12, tačna verzija se ne vidi."] = "DXGI = DirectX 10/11/12; the exact version is not visible.",
        ["Režim prikaza (fullscreen / borderless)"] = "Display mode (fullscreen / borderless)", ["Rezolucija igre"] = "Game resolution", ["Model grafičke"] = "GPU model",
        ["Model procesora"] = "CPU model", ["Izvor: {0} (drajver grafičke)."] = "Source: {0} (graphics driver).",
        ["Nije dostupno za ovu grafičku — drajver ne daje vrednost (podržano: AMD i NVIDIA)."] = "Not available for this graphics card — the driver does not provide it (supported: AMD and NVIDIA).",
        ["PREGLED"] = "PREVIEW", ["PRIMER VREDNOSTI"] = "SAMPLE VALUES", ["UŽIVO"] = "LIVE",
        ["Dok igra ne radi, pregled koristi primer vrednosti. Kad igra radi, ovde vidiš iste žive podatke kao u overlayu."] = "While no game is running, the preview uses sample values. While a game runs, you see the same live data as in the overlay.",
        ["IZGLED"] = "APPEARANCE", ["Veličina teksta"] = "Text size", ["Veličina overlaya"] = "Overlay size", ["Neprozirnost pozadine"] = "Background opacity",
        ["Razmak između metrika"] = "Spacing between metrics", ["BOJA TEKSTA"] = "TEXT COLOR", ["AKCENTNA BOJA"] = "ACCENT COLOR", ["POLOŽAJ NA EKRANU"] = "POSITION ON SCREEN",
        ["Gore levo"] = "Top left", ["Gore sredina"] = "Top center", ["Gore desno"] = "Top right", ["Dole levo"] = "Bottom left", ["Dole desno"] = "Bottom right",
        ["PRIKAZ"] = "VIEW", ["Detaljan (kolona)"] = "Detailed (column)", ["Kompaktan (red)"] = "Compact (row)", ["Prikaži frame time grafikon"] = "Show frame time graph",
        ["Nijedna metrika nije izabrana"] = "No metric selected", ["PREPOZNATE IGRE"] = "RECOGNIZED GAMES", ["Dodaj igru (.exe)"] = "Add game (.exe)",
        ["Igre se dodaju same kad ih pokreneš (launcheri kao Steam, Epic ili Riot Client se ne računaju kao igre). Za svaku igru možeš da isključiš overlay, izabereš raspored i profil boja."] =
            "Games are added automatically when you start them (launchers such as Steam, Epic or Riot Client are not counted as games). For each game you can turn the overlay off and choose a layout and a color profile.",
        ["Još nema prepoznatih igara. Uključi overlay i pokreni igru, ili dodaj .exe igre ručno."] = "No recognized games yet. Turn the overlay on and start a game, or add a game's .exe manually.",
        ["AUTOMATSKI"] = "AUTO", ["RUČNO"] = "MANUAL", ["Overlay"] = "Overlay", ["Globalni raspored"] = "Global layout", ["Bez promene boja"] = "No color change",
        ["Raspored overlaya za ovu igru"] = "Overlay layout for this game",
        ["Profil boja koji se primenjuje kad se igra pokrene (uključi u Color Settings)"] = "Color profile applied when the game starts (enable it in Color Settings)",
        ["Ukloni iz liste"] = "Remove from list", ["Igra (*.exe)|*.exe"] = "Game (*.exe)|*.exe", ["Izaberi .exe fajl igre"] = "Choose the game's .exe file",
        ["Igra je već na listi"] = "The game is already on the list", ["Igra ručno dodata: {0}"] = "Game added manually: {0}", ["Igra uklonjena iz liste: {0}"] = "Game removed from the list: {0}",
        ["KAKO SE MERI I OGRANIČENJA"] = "HOW IT IS MEASURED & LIMITATIONS",
        ["• FPS i frame time: PresentMon (Intel, otvoren kod) čita Windows ETW događaje kad igra preda frejm (Present). Frame time = vreme između dva uzastopna frejma. Radi za DirectX 9/10/11/12, Vulkan i OpenGL igre koje crtaju u prozor ili fullscreen."] =
            "• FPS and frame time: PresentMon (Intel, open source) reads Windows ETW events when the game presents a frame. Frame time = the time between two consecutive frames. Works for DirectX 9/10/11/12, Vulkan and OpenGL games that render to a window or fullscreen.",
        ["• Trenutni FPS = broj frejmova u poslednjoj sekundi. Prosečan FPS = svi frejmovi / ukupno vreme sesije. 1% / 0.1% low = prosek najsporijih 1% / 0.1% frejmova sesije (pretvoren u FPS). P99 = FPS na 99. percentilu frame time-a (99% frejmova je brže). Štucanje = frejm bar 2× duži od proseka poslednjih frejmova i duži bar 4 ms; „!” znači da je bilo štucanja u poslednjih 10 s."] =
            "• Current FPS = frames in the last second. Average FPS = all frames / total session time. 1% / 0.1% low = average of the slowest 1% / 0.1% of the session's frames (converted to FPS). P99 = FPS at the 99th percentile of frame time (99% of frames are faster). Stutter = a frame at least 2× longer than the recent average and at least 4 ms longer; “!” means stutter happened in the last 10 s.",
        ["• Grafička: opterećenje i VRAM iz Windows brojača (isto kao Task Manager). Temperatura i takt iz drajvera: AMD (ADL) i NVIDIA (NVML). Za Intel i ostale grafičke: N/A."] =
            "• Graphics card: usage and VRAM from Windows counters (same as Task Manager). Temperature and clock from the driver: AMD (ADL) and NVIDIA (NVML). Intel and other GPUs: N/A.",
        ["• Temperatura procesora: N/A. Windows nema pouzdan izvor bez posebnog kernel drajvera, a takvi drajveri (npr. WinRing0) su poznati sigurnosni rizik i anti-cheat sistemi ih blokiraju — zato ih Lorvavo ne koristi."] =
            "• CPU temperature: N/A. Windows has no reliable source without a special kernel driver, and such drivers (e.g. WinRing0) are a known security risk that anti-cheat systems block — so Lorvavo does not use them.",
        ["• API: PresentMon vidi samo sloj kroz koji igra predaje sliku — DXGI znači DirectX 10/11/12 (tačna verzija bi tražila čitanje memorije igre, što Lorvavo namerno ne radi). Rezolucija = veličina prozora igre (render rezolucija može biti manja uz FSR/DLSS)."] =
            "• API: PresentMon only sees the layer the game presents through — DXGI means DirectX 10/11/12 (the exact version would require reading game memory, which Lorvavo deliberately does not do). Resolution = the game window size (render resolution can be lower with FSR/DLSS).",
        ["• Prikaz: overlay je poseban providni prozor (bez ubacivanja u igru, bezbedno za anti-cheat). Vidi se u borderless i windowed režimu i u većini modernih „fullscreen” igara. U pravom exclusive fullscreen režimu Windows ga ne prikazuje — prebaci igru na borderless/windowed fullscreen. Metrika MODE pokazuje režim."] =
            "• Display: the overlay is a separate transparent window (no injection, safe with anti-cheat). It is visible in borderless and windowed mode and in most modern “fullscreen” games. In true exclusive fullscreen Windows does not show it — switch the game to borderless/windowed fullscreen. The MODE metric shows the current mode.",
        ["Dodaj nalog u grupu"] = "Add account to the group",
        ["Lorvavo će tvoj Windows nalog dodati u ugrađenu grupu „Performance Log Users”. Ta grupa sme da prati događaje performansi (ETW) — to je sve što treba za merenje FPS-a i praćenje mreže po programima. Windows će tražiti admin potvrdu (UAC). Promena važi posle odjave i ponovne prijave na Windows."] =
            "Lorvavo will add your Windows account to the built-in “Performance Log Users” group. That group may trace performance events (ETW) — which is all that FPS capture and per-app network tracking need. Windows will ask for admin confirmation (UAC). The change takes effect after you sign out and back in to Windows.",
        ["Ne daje administratorska prava i ne menja ništa drugo."] = "It does not grant administrator rights and changes nothing else.",
        ["Poništavanje: Computer Management → Local Users and Groups → Groups → Performance Log Users → ukloni svoj nalog."] = "To undo: Computer Management → Local Users and Groups → Groups → Performance Log Users → remove your account.",
        ["Nalog je dodat u grupu Performance Log Users (važi posle odjave/prijave)."] = "Account added to Performance Log Users (takes effect after sign-out/sign-in).",
        ["Gotovo"] = "Done",
        ["Nalog je dodat u grupu. Odjavi se i ponovo prijavi na Windows (ili restartuj računar) — posle toga overlay meri FPS, a Net Boost prati mrežu bez upita."] =
            "Your account was added to the group. Sign out and back in to Windows (or restart) — after that the overlay measures FPS and Net Boost tracks the network without prompts.",
        ["Dodavanje u grupu Performance Log Users nije uspelo (kod {0})."] = "Adding to Performance Log Users failed (code {0}).", ["Nije uspelo"] = "Failed",
        ["Windows nije dodao nalog u grupu. Možeš i dalje da meriš uz UAC upit za svaku igru."] = "Windows did not add the account to the group. You can still capture with a UAC prompt for each game.",
        ["FPS overlay uključen."] = "FPS overlay turned on.", ["FPS overlay isključen."] = "FPS overlay turned off.",
        ["Pro otključava ceo FPS overlay i Color Settings. Sve ostalo u Lorvavo-u ostaje besplatno."] = "Pro unlocks the full FPS overlay and Color Settings. Everything else in Lorvavo stays free.",
        ["Besplatna verzija"] = "Free version", ["Lorvavo Pro je aktivan"] = "Lorvavo Pro is active", ["Pretplata je istekla"] = "Subscription has expired",
        ["Licenca je onemogućena"] = "License is disabled",
        ["Licenca nije proverena više od 7 dana — poveži se na internet"] = "License has not been checked for over 7 days — connect to the internet",
        ["Licenca nije aktivna"] = "License is not active",
        ["Provera licence nije uspela, važi poslednja provera: {0}"] = "License check failed, the last check still applies: {0}",
        ["Upiši licencni ključ iz mejla koji si dobio posle kupovine."] = "Enter the license key from the email you received after purchase.",
        ["Prodaja Lorvavo Pro još nije pokrenuta."] = "Lorvavo Pro sales have not started yet.", ["Ovaj ključ nije za Lorvavo Pro."] = "This key is not for Lorvavo Pro.",
        ["Lorvavo Pro aktiviran na ovom računaru ({0})."] = "Lorvavo Pro activated on this PC ({0}).",
        ["Lorvavo Pro je aktiviran. Hvala na podršci!"] = "Lorvavo Pro is activated. Thanks for your support!",
        ["Nema veze sa serverom za licence. Proveri internet i pokušaj ponovo."] = "Cannot reach the license server. Check your internet connection and try again.",
        ["Lorvavo Pro deaktiviran na ovom računaru."] = "Lorvavo Pro deactivated on this PC.",
        ["Licenca je uklonjena sa ovog računara — možeš je aktivirati na drugom."] = "The license was removed from this PC — you can activate it on another one.",
        ["Licenca je uklonjena sa ovog računara (server nije bio dostupan — aktivacija se možda još vidi u tvom nalogu)."] = "The license was removed from this PC (the server was unreachable — the activation may still show in your account).",
        ["Ključ je već aktiviran na drugom računaru (ili pre reinstalacije Windows-a). Deaktiviraj ga tamo (Lorvavo → Lorvavo Pro → Deaktiviraj), ili klikni „Zatraži reset aktivacije”."] =
            "This key is already active on another PC (or before Windows was reinstalled). Deactivate it there (Lorvavo → Lorvavo Pro → Deactivate), or click “Request activation reset”.",
        ["Zatraži reset aktivacije"] = "Request activation reset",
        ["Otvara mejl ka podršci sa tvojim ključem — aktivacija na starom računaru se oslobađa, pa ključ radi ovde"] = "Opens an email to support with your key — the activation on the old PC is released so the key works here",
        ["Pošalji mejl na support@mail.example sa svojim licencnim ključem i napiši da tražiš reset aktivacije."] = "Send an email to support@mail.example with your license key and say you need an activation reset.",
        ["Ključ nije pronađen. Proveri da li si ga tačno prekopirao."] = "Key not found. Check that you copied it correctly.",
        ["Aktivacija nije uspela: {0}"] = "Activation failed: {0}", ["Proveri sada"] = "Check now", ["Upravljaj pretplatom"] = "Manage subscription",
        ["Deaktiviraj na ovom računaru"] = "Deactivate on this PC", ["MESEČNO"] = "MONTHLY", [" / mesec"] = " / month",
        ["Otkaži kad hoćeš, jednim klikom."] = "Cancel anytime with one click.", ["Kupi mesečno"] = "Buy monthly", ["NAJPOVOLJNIJE"] = "BEST VALUE",
        ["GODIŠNJE"] = "YEARLY", [" / godina"] = " / year", ["Oko 2 € mesečno — uštediš više od polovine."] = "About €2 a month — save more than half.",
        ["Kupi godišnje"] = "Buy yearly", ["DOŽIVOTNO"] = "LIFETIME", [" jednom"] = " once",
        ["Platiš jednom, Pro ostaje zauvek — bez pretplate."] = "Pay once, keep Pro forever — no subscription.", ["Kupi doživotno"] = "Buy lifetime",
        ["Prodaja Lorvavo Pro još nije pokrenuta — dugmad za kupovinu biće aktivna uskoro."] = "Lorvavo Pro sales have not started yet — the buy buttons will be active soon.",
        ["AKTIVIRAJ PRO"] = "ACTIVATE PRO",
        ["Posle kupovine stiže ti mejl sa licencnim ključem. Nalepi ga ovde. Jedan ključ važi na jednom računaru."] = "After purchase you get an email with your license key. Paste it here. One key works on one PC.",
        ["Aktiviraj"] = "Activate",
        ["Licencni ključ (npr. XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX)"] = "License key (e.g. XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX)",
        ["BESPLATNO ILI PRO"] = "FREE OR PRO", ["BESPLATNO"] = "FREE",
        ["Plaćanje i porez obrađuje Lemon Squeezy (kartica, PayPal, Apple Pay, Google Pay). Lorvavo ne vidi podatke tvoje kartice. Kad pretplata istekne, Pro funkcije se zaključaju, a besplatne rade i dalje."] =
            "Payment and tax are handled by Lemon Squeezy (card, PayPal, Apple Pay, Google Pay). Lorvavo never sees your card details. When the subscription ends, Pro features lock and the free ones keep working.",
        ["Boost, Background Cleaner, Game Mode"] = "Boost, Background Cleaner, Game Mode",
        ["Auto Boost — Game Mode se sam uključi kad igra krene"] = "Auto Boost — Game Mode turns on by itself when a game starts",
        ["Kad Lorvavo prepozna igru, primeni podešavanja ispod (te igre ili opšta), bez pitanja. Kad zatvoriš igru, sve se vraća. Radi dok je Lorvavo otvoren (može biti minimizovan)."] =
            "When Lorvavo detects a game, it applies the settings below (that game's or the general ones) without asking. When you close the game, everything is restored. Works while Lorvavo is open (it can be minimized).",
        ["Uključi Auto Boost"] = "Turn on Auto Boost",
        ["Svaki put kad Lorvavo prepozna igru, Game Mode će se sam pokrenuti sa podešavanjima ispod. Aplikacije dobijaju normalan zahtev za zatvaranje, kao klik na X — nesačuvan rad se ne gubi i ništa se ne gasi na silu. Kad zatvoriš igru, privremene promene se vraćaju."] =
            "Every time Lorvavo detects a game, Game Mode will start by itself with the settings below. Apps get a normal close request, like clicking X — unsaved work is not lost and nothing is force-closed. When you close the game, temporary changes are undone.",
        ["Zatvara se (opšta lista): {0}"] = "Will be closed (general list): {0}",
        ["Aplikacije se ne zatvaraju (lista je prazna ili opcija nije izabrana)."] = "No apps will be closed (the list is empty or the option is off).",
        ["Igre sa posebnim podešavanjima koriste svoja podešavanja."] = "Games with their own settings use those settings.",
        ["Auto Boost je uključen."] = "Auto Boost is on.", ["Auto Boost je isključen."] = "Auto Boost is off.", ["Auto Boost: prepoznata igra {0}"] = "Auto Boost: detected {0}",
        ["Game Mode je pokrenut automatski."] = "Game Mode was started automatically.", ["Auto Boost čeka da zatvoriš igru"] = "Auto Boost is waiting for you to close the game",
        ["Tada se privremene promene same vraćaju."] = "Temporary changes will then be undone automatically.",
        ["Auto Boost, nakon zatvaranja igre"] = "Auto Boost, after the game was closed", ["FPS test (merenje pre i posle)"] = "FPS test (before/after measurement)",
        ["Održavanje i Windows podešavanja"] = "Maintenance and Windows settings", ["FPS overlay — trenutni FPS"] = "FPS overlay — current FPS",
        ["Overlay: 1% / 0.1% low, P99, frame time, grafikon, štucanje"] = "Overlay: 1% / 0.1% low, P99, frame time, graph, stutter",
        ["Overlay: GPU/CPU opterećenje, temperatura, takt, VRAM, RAM"] = "Overlay: GPU/CPU usage, temperature, clock, VRAM, RAM",
        ["Overlay: API, režim prikaza, rezolucija, modeli hardvera"] = "Overlay: API, display mode, resolution, hardware models",
        ["Overlay: veličina, boje, providnost, kompaktni prikaz"] = "Overlay: size, colors, transparency, compact view",
        ["Sačuvani rasporedi i raspored po igri"] = "Saved layouts and a layout per game",
        ["Color Settings: osvetljenost, kontrast, gama, temperatura, plava svetlost, zasićenost"] = "Color Settings: brightness, contrast, gamma, temperature, blue light, saturation",
        ["Profili boja i automatski profil po igri"] = "Color profiles and an automatic profile per game",
        ["Plan: {0}"] = "Plan: {0}", ["važi do {0:dd.MM.yyyy}"] = "valid until {0:dd.MM.yyyy}", ["poslednja provera {0:dd.MM. HH:mm}"] = "last checked {0:dd.MM. HH:mm}",
        ["FPS overlay prikazuje samo FPS, a Color Settings je zaključan. Pro otključava sve."] = "The FPS overlay shows FPS only and Color Settings is locked. Pro unlocks everything.",
        ["Proveravam ključ…"] = "Checking key…", ["Deaktiviraj Pro na ovom računaru"] = "Deactivate Pro on this PC",
        ["Pro funkcije će se zaključati na ovom računaru, a ključ možeš da aktiviraš na drugom. Pretplata se NE otkazuje — za otkazivanje koristi „Upravljaj pretplatom”."] =
            "Pro features will lock on this PC and you can activate the key on another one. The subscription is NOT cancelled — use “Manage subscription” to cancel.",
        ["Deaktiviraj"] = "Deactivate", ["Otključaj Pro"] = "Unlock Pro", ["Podrži razvoj"] = "Support development", ["Svetli režim"] = "Light mode",
        ["Licenca: nema aktivacije (besplatna verzija)."] = "License: not activated (free version).", ["Tamni režim"] = "Dark mode",
        ["Ne treba ti Pro, a želiš da pomogneš?"] = "Don't need Pro but want to help?",
        ["Lorvavo pravi jedan nezavisni developer. Podrži razvoj bilo kojim iznosom — svaka donacija ide u nove funkcije i brža ažuriranja."] =
            "Lorvavo is built by one independent developer. Support development with any amount — every donation goes into new features and faster updates.",
        ["Besplatna verzija prikazuje samo FPS"] = "The free version shows FPS only",
        ["Lorvavo Pro otključava svih 21 metrika (1% low, frame time, grafikon, temperature, takt…), izgled, sačuvane rasporede i podešavanja po igri."] =
            "Lorvavo Pro unlocks all 21 metrics (1% low, frame time, graph, temperatures, clock…), appearance, saved layouts and per-game settings.",
        ["Color Settings je deo Lorvavo Pro"] = "Color Settings is part of Lorvavo Pro",
        ["Sa Pro licencom dobijaš sve klizače, gotove i svoje profile i automatski profil boja za svaku igru."] = "With a Pro license you get every slider, built-in and your own profiles, and an automatic color profile for each game.",
        ["Čekam frejmove igre…"] = "Waiting for game frames…", ["Admin dozvola nije data — FPS se ne meri."] = "Admin permission was not given — FPS is not measured.",
        ["FPS merenje traži dozvolu (vidi FPS Overlay → Dozvola za merenje)."] = "FPS capture needs permission (see FPS Overlay → Permission for FPS capture).",
        ["Merenje radi (admin režim)."] = "Capture running (admin mode).", ["Merenje radi."] = "Capture running.",
        ["Nema frejmova od igre. Možda je u meniju/minimizovana ili koristi način prikaza koji PresentMon ne vidi."] = "No frames from the game. It may be in a menu/minimized or use a presentation path PresentMon cannot see.",
        ["Merenje je završeno (igra je zatvorena)."] = "Capture finished (the game was closed).", ["Merenje FPS-a nije uspelo: {0}"] = "FPS capture failed: {0}",
        ["Igra je pokrenuta: {0} ({1})."] = "Game started: {0} ({1}).",
        ["Igra zatvorena: {0}. Prosek {1:0} FPS, 1% low {2}, frejmova {3}, štucanja {4}."] = "Game closed: {0}. Average {1:0} FPS, 1% low {2}, frames {3}, stutters {4}.",
        ["Igra zatvorena: {0}."] = "Game closed: {0}.", ["Overlay sakriven prečicom."] = "Overlay hidden with the shortcut.", ["Overlay prikazan prečicom."] = "Overlay shown with the shortcut.",
        ["Prepoznata nova igra: {0} ({1})"] = "New game recognized: {0} ({1})", ["Greška u prepoznavanju igre: "] = "Game detection error: ",
        ["Senzor grafičke nije dostupan: "] = "GPU sensor not available: ",
        ["Prečica Ctrl+Alt+O je zauzeta od strane drugog programa — overlay sakrij/prikaži iz aplikacije."] = "The Ctrl+Alt+O shortcut is used by another program — hide/show the overlay from the app.",
        ["Profil boja za {0}: {1}"] = "Color profile for {0}: {1}", ["igra je zatvorena"] = "the game was closed", ["Lorvavo je zatvoren"] = "Lorvavo was closed",
        ["Podesi izgled slike bez traženja opcija u meniju monitora ili drajvera. Promene važe za ceo ekran (sve aplikacije i igre) dok su primenjene, i nikad se ne primenjuju bez tvog klika. Kad zatvoriš Lorvavo, slika se vraća na original."] =
            "Tune the picture without digging through monitor or driver menus. Changes apply to the whole screen (all apps and games) while active, and are never applied without your click. When you close Lorvavo, the picture returns to the original.",
        ["Slika je podrazumevana"] = "Picture is at default", ["Nijedan profil nije primenjen."] = "No profile is applied.",
        ["Poslednji korišćen profil: {0} — nije primenjen dok ne klikneš PRIMENI."] = "Last used profile: {0} — not applied until you click APPLY.",
        ["Primenjen profil: {0}"] = "Applied profile: {0}",
        ["Važi za ceo ekran dok je Lorvavo otvoren. „Reset to Default” odmah vraća original."] = "Applies to the whole screen while Lorvavo is open. “Reset to Default” restores the original immediately.",
        ["PODEŠAVANJA"] = "SETTINGS", ["PRIMENI"] = "APPLY", ["Vrati klizače na podrazumevano"] = "Reset sliders to default", ["Sačuvaj kao profil"] = "Save as profile",
        ["Ime profila (npr. Valorant)"] = "Profile name (e.g. Valorant)", ["Brightness (osvetljenost)"] = "Brightness", ["Contrast (kontrast)"] = "Contrast",
        ["Color Temperature (temperatura boja)"] = "Color Temperature", ["Blue Light Filter (plava svetlost)"] = "Blue Light Filter", ["Saturation (zasićenost)"] = "Saturation",
        ["Podiže ili spušta celu sliku."] = "Raises or lowers the whole picture.", ["Razlika između tamnih i svetlih delova."] = "The difference between dark and bright areas.",
        ["Iznad 1.00 posvetljuje senke (lakše vidiš protivnike u mraku)."] = "Above 1.00 brightens shadows (easier to spot enemies in the dark).",
        ["6500 K je neutralno. Manje = toplije (žuće), više = hladnije (plavlje)."] = "6500 K is neutral. Lower = warmer (more yellow), higher = cooler (more blue).",
        ["Smanjuje plavu komponentu — prijatnije za oči noću."] = "Reduces the blue component — easier on the eyes at night.",
        ["100% je bez promene. Koristi Windows filter boja (vidi „Kako radi”)."] = "100% is unchanged. Uses the Windows color filter (see “How it works”).",
        ["Svetlije senke, malo više kontrasta i zasićenosti — lakše uočavanje u tamnim delovima."] = "Brighter shadows, a bit more contrast and saturation — easier spotting in dark areas.",
        ["Original — bez ikakve promene slike."] = "Original — no change to the picture.",
        ["Življe boje (veća zasićenost) i malo više kontrasta."] = "Livelier colors (higher saturation) and a bit more contrast.",
        ["Toplije boje, manje plave svetlosti i malo tamnija slika — za igranje noću."] = "Warmer colors, less blue light and a slightly darker picture — for gaming at night.",
        ["Tvoja podešavanja — pomeri klizače i klikni PRIMENI."] = "Your own settings — move the sliders and click APPLY.",
        ["Sačuvan profil. Desni klik na njega za brisanje."] = "Saved profile. Right-click it to delete.", ["Obriši profil"] = "Delete profile",
        ["Desni klik za brisanje"] = "Right-click to delete",
        ["Profil „{0}” je učitan u klizače. Klikni PRIMENI da se primeni na ekran."] = "Profile “{0}” loaded into the sliders. Click APPLY to apply it to the screen.",
        ["Klizači su vraćeni na podrazumevano. Klikni PRIMENI (ili Reset to Default) da se i ekran vrati."] = "Sliders reset to default. Click APPLY (or Reset to Default) to restore the screen too.",
        ["Upiši novo ime profila (ugrađena imena su zauzeta)."] = "Enter a new profile name (built-in names are taken).",
        ["Profil „{0}” je sačuvan. Možeš da ga dodeliš igri u FPS Overlay → Prepoznate igre."] = "Profile “{0}” saved. You can assign it to a game in FPS Overlay → Recognized games.",
        ["Profil „{0}” je obrisan."] = "Profile “{0}” deleted.", ["Profil boja po igri"] = "Color profile per game",
        ["Kad je uključeno, Lorvavo primeni profil dodeljen igri čim igra dođe u prvi plan, a posle izlaska iz igre vrati prethodnu sliku. Profil igri dodeljuješ u FPS Overlay → Prepoznate igre."] =
            "When on, Lorvavo applies the profile assigned to a game as soon as the game comes to the foreground, and restores the previous picture after you exit. Assign profiles in FPS Overlay → Recognized games.",
        ["Nijedna igra još nema dodeljen profil boja."] = "No game has a color profile assigned yet.", ["Igara sa dodeljenim profilom: {0}."] = "Games with an assigned profile: {0}.",
        ["Automatski profili boja po igri: uključeno."] = "Automatic color profiles per game: on.", ["Automatski profili boja po igri: isključeno."] = "Automatic color profiles per game: off.",
        ["KAKO RADI"] = "HOW IT WORKS",
        ["• Osvetljenost, kontrast, gama, temperatura boja i filter plave svetlosti menjaju tablicu boja grafičke (Windows gamma ramp). Ne troši CPU/GPU i ne usporava igru."] =
            "• Brightness, contrast, gamma, color temperature and the blue light filter change the graphics card's color table (Windows gamma ramp). It uses no CPU/GPU and does not slow the game down.",
        ["• Zasićenost koristi Windows filter boja (Magnification API). Aktivan je samo kad zasićenost nije 100%; u borderless igrama može da doda malo kašnjenja slike, pa ga za takmičarske igre koristi umereno."] =
            "• Saturation uses the Windows color filter (Magnification API). It is only active when saturation is not 100%; in borderless games it can add a little display latency, so use it sparingly for competitive games.",
        ["• Promene važe za sve ekrane. U HDR režimu Windows ignoriše tablicu boja. Neke igre u exclusive fullscreen režimu postave svoju gamu preko ove."] =
            "• Changes apply to all displays. In HDR mode Windows ignores the color table. Some games in exclusive fullscreen set their own gamma over it.",
        ["NIJE DOSTUPNO KROZ WINDOWS"] = "NOT AVAILABLE THROUGH WINDOWS",
        ["Vibrance je funkcija drajvera (NVIDIA Digital Vibrance, AMD Saturation u Custom Color). Windows nema bezbedan API za nju, pa Lorvavo ne prikazuje lažan klizač. Za sličan efekat koristi Saturation."] =
            "Vibrance is a driver feature (NVIDIA Digital Vibrance, AMD Saturation in Custom Color). Windows has no safe API for it, so Lorvavo does not show a fake slider. Use Saturation for a similar effect.",
        ["Izoštravanje rade drajveri unutar igre (AMD Radeon Image Sharpening, NVIDIA Image Scaling / NIS). Uključuje se u AMD Software ili NVIDIA Control Panel — Windows ga ne može primeniti spolja."] =
            "Sharpening is done by drivers inside the game (AMD Radeon Image Sharpening, NVIDIA Image Scaling / NIS). Enable it in AMD Software or NVIDIA Control Panel — Windows cannot apply it from outside.",
        ["{0}: Windows ili drajver je odbio promenu (moguće u HDR režimu ili sa preširokim vrednostima)"] = "{0}: Windows or the driver rejected the change (possible in HDR mode or with values that are too extreme)",
        ["Windows dozvoljava samo ograničen opseg promene, pa je profil primenjen sa {0:0}% jačine."] = "Windows only allows a limited range of change, so the profile was applied at {0:0}% strength.",
        ["Zasićenost: Windows nije prihvatio filter boja."] = "Saturation: Windows did not accept the color filter.",
        ["Primenjeno: {0} (ekrana: {1})."] = "Applied: {0} (displays: {1}).", ["Profil „{0}” nije primenjen."] = "Profile “{0}” was not applied.",
        ["profil „{0}” ne menja sliku"] = "profile “{0}” does not change the picture", ["Nije pronađen nijedan ekran."] = "No display found.",
        ["Slika je vraćena na podrazumevanu."] = "The picture was restored to default.",
        ["Vraćanje slike nije potpuno uspelo — isključi/uključi ekran ili restartuj računar."] = "Restoring the picture did not fully succeed — turn the display off/on or restart the PC.",
        ["Slika ekrana je vraćena na original (prethodno pokretanje nije zatvoreno normalno)."] = "The screen picture was restored to the original (the previous session did not close normally).",
    };

    // Skup brojeva oznaka {n} u tekstu, sortiran i bez ponavljanja.
    internal static string PlaceholderNumbers(string s) =>
        string.Join(",", Regex.Matches(s, @"\{(\d+)")
            .Select(m => m.Groups[1].Value)
            .Distinct()
            .Order());
}
