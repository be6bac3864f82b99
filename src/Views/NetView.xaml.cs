/*
 * Shows which programs are using the network right now, explains what they are, and runs a
 * before/after connection test whose result can be saved as a share card. A one-second background
 * timer drives Tick, which turns adapter byte counters into a five-sample average rate and turns
 * per-process traffic deltas into rows keyed by program or svchost service. RescanAsync rebuilds
 * the pid-to-program map that those keys come from, and Describe fills in each row's name, colour
 * and whether it may be closed. OnShown must run first: it starts the monitor, takes the first
 * adapter reading and scan, then starts the timer. OnHidden stops the timer and the monitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lorvavo.Models;
using Lorvavo.Services;
using Lorvavo.Windows;

namespace Lorvavo.Views
{
    // Mrežni Boost — onlajn igrice troše resurse koji utiču na ping: Windows
    // Update servisi koji skidaju ažuriranja, torent klijenti i druge aplikacije
    // koje se skidaju dok ti igraš ili streamuješ. Ovde vidiš koji programi troše
    // internet SADA, šta Lorvavo razume o tome, i test veze — ping, jitter i
    // gubitak paketa — pre i posle, s kartom koju možeš da sačuvaš za društvene
    // mreže. Neki savet ovde je namerno prazan: ako ništa ne troši, ne izmišlja
    // se problem.
    public partial class NetView : UserControl, IPageView
    {
        /// <summary>
        /// Per-process traffic source; its State decides whether the program list is filled at all,
        /// and TakeDelta hands over bytes per pid since the last call.
        /// </summary>
        private readonly NetTrafficMonitor _traffic = new NetTrafficMonitor();

        /// <summary>
        /// Bound list in display order; _byKey indexes the same row objects by key, so every add or
        /// remove must touch both to keep them in step.
        /// </summary>
        private readonly ObservableCollection<NetAppRow> _rows = new ObservableCollection<NetAppRow>();
        private readonly Dictionary<string, NetAppRow> _byKey = new Dictionary<string, NetAppRow>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Pid to (row key, scanned group, svchost service name), replaced as a whole by each
        /// rescan; pids missing from it fall back to QuickKey until the next scan.
        /// </summary>
        private Dictionary<int, (string Key, AppGroup Group, string Service)> _pids = new Dictionary<int, (string, AppGroup, string)>();
        private Dictionary<string, AppGroup> _groups = new Dictionary<string, AppGroup>(StringComparer.OrdinalIgnoreCase);

        // Servisi za ažuriranja — ne zatvaraju se.
        private static readonly HashSet<string> UpdateServices = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "wuauserv", "UsoSvc", "BITS", "DoSvc", "WaaSMedicSvc" };

        /// <summary>
        /// Static, so the last two results are shared by every instance of this view and outlive
        /// it; each finished test moves _lastTest into _prevTest.
        /// </summary>
        private static NetTestResult _lastTest;     // poslednji test (za kartu)
        private static NetTestResult _prevTest;     // test pre njega (za "pre/posle")

        private readonly DispatcherTimer _timer;
        private ConnectionInfo _conn;
        /// <summary>
        /// Stopwatch timestamp of the previous tick, used to measure the real time between samples
        /// instead of trusting the nominal one-second interval.
        /// </summary>
        private long _lastTick;
        /// <summary>
        /// Counts ticks since the view was created; odd values rebuild the tips and every tenth
        /// forces a rescan.
        /// </summary>
        private int _tick;
        /// <summary>
        /// Guards so only one scan and one connection test run at a time; a second request while
        /// one is running just returns.
        /// </summary>
        private bool _scanning;
        private bool _testing;
        private bool _shown;

        // Tekuća brzina adaptera kao prosek poslednjih pet odbiraka.
        private readonly Queue<(long Down, long Up, double Sec)> _adapterSamples = new Queue<(long, long, double)>();
        /// <summary>
        /// Averaged adapter rates in bytes per second, kept between ticks so ShowConnection can
        /// show the last value even when the sample queue was just cleared.
        /// </summary>
        private double _downTotal, _upTotal;

        public NetView()
        {
            InitializeComponent();
            Loc.Apply(this);
            NetList.ItemsSource = _rows;

            // Background priority lets input and rendering go ahead of the refresh; the timer is
            // started only at the end of OnShown.
            _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (_, _) => Tick();

            // Test veze i kartica veze zajedno ne stanu u uzak prozor —
            // kartica veze tada ide ispod testa.
            SizeChanged += (_, _) =>
            {
                // Below 900 pixels the right column is collapsed to zero width and the connection
                // card moves to column 0, row 1, under the test card; margins switch so the two
                // cards don't keep the gap that only made sense side by side.
                bool narrow = ActualWidth < 900;
                RightCol.Width = narrow ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
                Grid.SetColumn(ConnCard, narrow ? 0 : 1);
                Grid.SetRow(ConnCard, narrow ? 1 : 0);
                TestCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(0, 0, 8, 16);
                ConnCard.Margin = narrow ? new Thickness(0, 0, 0, 16) : new Thickness(8, 0, 0, 16);
            };
        }

        // ---------------- životni vek ----------------

        public async void OnShown()
        {
            // A repeat call while already shown only redraws the last test; the monitor, scan and
            // timer are already running.
            if (_shown) { ShowTest(); return; }
            _shown = true;
            ShowTest();

            // Starting the monitor runs off the UI thread; the view may be hidden during that
            // await, in which case the monitor just started is stopped again and nothing else is
            // set up.
            await Task.Run(_traffic.Start);
            if (!_shown) { _traffic.Stop(); return; }
            if (_traffic.State == NetTrafficState.Running)
                AppServices.Log.Info("Net Boost", Loc.T("Praćenje mreže po programima je pokrenuto."));
            else
                AppServices.Log.Warn("Net Boost", _traffic.Message);

            // Seed the timestamp and adapter reading so the first Tick has a previous sample to
            // subtract from.
            _lastTick = Stopwatch.GetTimestamp();
            _conn = NetConnection.Get();
            UpdatePermission();
            // The scan finishes before the first Tick so that pids already resolve to program keys
            // instead of falling back to QuickKey.
            await RescanAsync();
            Tick();
            _timer.Start();
        }

        public void OnHidden()
        {
            _shown = false;
            _timer.Stop();
            _traffic.Stop();
        }

        // ---------------- osveženje ----------------

        private void Tick()
        {
            // Guards against a tick queued before OnHidden stopped the timer, and against the
            // direct Tick call in OnShown.
            if (!_shown) return;
            _tick++;

            long now = Stopwatch.GetTimestamp();
            // Elapsed seconds are clamped to at least 0.2 so a tick arriving right after the
            // previous one can't divide by a tiny number and report a huge rate.
            double sec = Math.Max(0.2, (now - _lastTick) / (double)Stopwatch.Frequency);
            _lastTick = now;

            // ---- veza i adapter ----
            var prev = _conn;
            _conn = NetConnection.Get();
            // Counters are only compared for the same adapter; after a switch or loss of
            // connection the queue is cleared, because a difference between two adapters' counters
            // is meaningless.
            if (prev != null && _conn != null && prev.Name == _conn.Name)
            {
                // Negative differences, e.g. after a counter reset, are clamped to zero.
                _adapterSamples.Enqueue((Math.Max(0, _conn.BytesReceived - prev.BytesReceived),
                                  Math.Max(0, _conn.BytesSent - prev.BytesSent), sec));
                while (_adapterSamples.Count > 5) _adapterSamples.Dequeue();
                // Rate is total bytes over total time of the last five samples, not an average of
                // rates: five one-second samples of 1,000,000 bytes each give 5,000,000 / 5.0 =
                // 1,000,000 B/s.
                double total = _adapterSamples.Sum(a => a.Sec);
                _downTotal = _adapterSamples.Sum(a => a.Down) / total;
                _upTotal = _adapterSamples.Sum(a => a.Up) / total;
            }
            else _adapterSamples.Clear();
            ShowConnection();

            // ---- koji program troši ----
            if (_traffic.State == NetTrafficState.Running)
            {
                // Pids are summed into keys here, so several processes of one program, or several
                // pids running the same svchost service, show as one row.
                var perPid = _traffic.TakeDelta();
                bool unknownPid = false;
                var perKey = new Dictionary<string, (long D, long U)>(StringComparer.OrdinalIgnoreCase);
                foreach (var (pid, (d, u)) in perPid)
                {
                    // Non-positive pids are skipped and never get a row.
                    if (pid <= 0) continue;
                    string key;
                    if (_pids.TryGetValue(pid, out var info)) key = info.Key;
                    else
                    {
                        // Nov proces. Mapa se osvežava na sledećem skeniranju;
                        // dotle ide pod imenom procesa.
                        key = QuickKey(pid);
                        // Flags that the pid map is out of date so a rescan is started at the end
                        // of this tick.
                        unknownPid = true;
                    }
                    var cur = perKey.TryGetValue(key, out var c) ? c : (D: 0L, U: 0L);
                    perKey[key] = (cur.D + d, cur.U + u);
                }

                foreach (var (key, delta) in perKey)
                {
                    // New keys need at least 2048 bytes in this sample to get a row; keys that
                    // already have a row always get their sample, however small.
                    if (_byKey.ContainsKey(key) || delta.D + delta.U >= 2048)  // ispod 2 KB — šum
                        Row(key).Add(delta.D, delta.U, sec);
                }
                // Programi koji u ovom odbirku nisu imali saobraćaj: brojač mora da
                // upiše nulu, inače stara brzina ostane zapisana zauvek.
                foreach (var old in _byKey.Values.Where(r => !perKey.ContainsKey(r.Key)).ToList())
                    old.Add(0, 0, sec);

                // Rows whose LastActive is more than 20 seconds old are dropped, except selected
                // ones, so a program the user ticked doesn't vanish before Net Boost runs.
                foreach (var r in _byKey.Values.Where(r => DateTime.Now - r.LastActive > TimeSpan.FromSeconds(20) && !r.IsSelected).ToList())
                {
                    _byKey.Remove(r.Key);
                    _rows.Remove(r);
                }

                // Sorting runs after adds and removals so positions reflect this tick's rates.
                Sort();

                // Fire-and-forget; _scanning keeps overlapping rescans from piling up when unknown
                // pids show up on every tick.
                if (unknownPid || _tick % 10 == 0) _ = RescanAsync();
                LiveText.Text = Loc.T("osvežava se svake sekunde");
            }

            // The empty text only makes sense while monitoring runs; without permission the
            // permission panel explains the empty list instead.
            EmptyText.Visibility = _traffic.State == NetTrafficState.Running && _rows.Count == 0
                ? Visibility.Visible : Visibility.Collapsed;
            UpdateSelection();

            // Saveti se sastavljaju svake druge sekunde.
            if (_tick % 2 == 1) ShowTips();
        }

        /// <summary>
        /// Returns the existing row or creates, describes and registers one in both _byKey and
        /// _rows.
        /// </summary>
        private NetAppRow Row(string key)
        {
            if (_byKey.TryGetValue(key, out var row)) return row;
            row = new NetAppRow { Key = key };
            // Ticking or unticking a row updates the Boost button and summary at once, without
            // waiting for the next tick.
            row.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(NetAppRow.IsSelected)) UpdateSelection();
            };
            Describe(row);
            _byKey[key] = row;
            _rows.Add(row);
            return row;
        }

        // Najteže gore; ime kao prekid da se lista ne premiče na svaku sekundu.
        private void Sort()
        {
            // Sorts by combined down and up rate, heaviest first; equal rates fall back to name so
            // ties keep a steady order.
            var ordered = _rows.OrderByDescending(r => r.DownRate + r.UpRate).ThenBy(r => r.Name).ToList();
            // Redosled kao u "ordered" — najteže gore. Lista je kratka, pa
            // premeštanje nekoliko stavki na sekundu nije problem.
            for (int i = 0; i < ordered.Count; i++)
            {
                // Moves only rows that are out of place, so the list sends a few move
                // notifications instead of being rebuilt, and selection and scroll are kept.
                int cur = _rows.IndexOf(ordered[i]);
                if (cur != i) _rows.Move(cur, i);
            }
        }

        // Brzo razreši pid → ime programa, bez punog skeniranja.
        private static string QuickKey(int pid)
        {
            // Yields a lowercased "<process name>.exe", matching the group key format; if the
            // process has already exited or can't be opened, the key becomes "pid:<number>", which
            // Describe shows as a closed process.
            try
            {
                using var p = Process.GetProcessById(pid);
                return p.ProcessName.ToLowerInvariant() + ".exe";
            }
            catch { return "pid:" + pid; }
        }

        // ---------------- skeniranje ----------------

        private async Task RescanAsync()
        {
            // The flag is cleared in finally, so a failed scan doesn't block later rescans.
            if (_scanning) return;
            _scanning = true;
            try
            {
                // The scan result replaces both maps as wholes rather than being merged, so pids
                // of exited processes drop out.
                var result = await AppServices.Scanner.ScanAsync(false);
                var pids = new Dictionary<int, (string, AppGroup, string)>();
                var groups = new Dictionary<string, AppGroup>(StringComparer.OrdinalIgnoreCase);
                foreach (var g in result.Groups)
                {
                    groups[g.Key] = g;
                    foreach (var p in g.Processes)
                    {
                        // svchost se grupiše po servisu; ažuriranja se najčešće
                        // skidaju kroz BITS i WaaS — da se objasni bolje nego
                        // "svchost".
                        bool isSvc = g.Key == "svchost.exe" && p.ServiceName != null;
                        // For svchost processes with a known service the key is "svc:<service>"
                        // and the service name is kept; every other process uses its group key and
                        // null.
                        pids[p.Pid] = (isSvc ? "svc:" + p.ServiceName : g.Key, g, isSvc ? p.ServiceName : null);
                    }
                }
                _pids = pids;
                _groups = groups;
                // Existing rows are described again because a scan can turn a "pid:" or fallback
                // row into a recognised program or change whether it is a game.
                foreach (var r in _byKey.Values) Describe(r);
            }
            catch (Exception ex) { AppServices.Log.Warn("Net Boost", Loc.T("Skeniranje nije uspelo: ") + ex.Message); }
            finally { _scanning = false; }
        }

        /// <summary>
        /// Fills in a row's name, subtitle, colour, tooltip and Selectable from its key; called
        /// when a row is created and again after each rescan.
        /// </summary>
        private void Describe(NetAppRow r)
        {
            // Service rows are never selectable; the five update services share one "Windows
            // Update" name, which ShowTips later matches to add up their traffic.
            if (r.Key.StartsWith("svc:"))
            {
                string svc = r.Key.Substring(4);
                r.IsService = true;
                r.Name = UpdateServices.Contains(svc) ? Loc.T("Windows Update")
                       : svc.Equals("Dnscache", StringComparison.OrdinalIgnoreCase) ? Loc.T("Windows DNS")
                       : Loc.T("Windows servis: {0}", svc);
                r.Sub = Loc.T("svchost.exe  •  servis {0}  •  zaštićeno — ne zatvara se", svc);
                r.Brush = CategoryInfo.Brush(AppCategory.Protected);
                r.Selectable = false;
                r.Tooltip = svc;
                return;
            }
            // Known programs take the group's display name, or the exe name when that is empty; a
            // game is shown in the active-game colour and can't be selected even when its group is
            // selectable.
            if (_groups.TryGetValue(r.Key, out var g))
            {
                // Igra troši mrežu dok igraš — ne nudi se za zatvaranje.
                bool game = IsGame(r.Key);
                r.Group = g;
                r.Name = g.DisplayName.Length > 0 ? g.DisplayName : g.ExeName;
                r.Sub = game ? Loc.T("{0}  •  igra — Net Boost je ne zatvara", g.ExeName) : g.SubText;
                r.Brush = game ? CategoryInfo.Brush(AppCategory.ActiveGame) : g.CategoryBrush;
                r.Selectable = g.Selectable && !game;
                r.Tooltip = g.Tooltip;
            }
            else
            {
                // Unknown keys can't be selected until a scan recognises them; "pid:" keys name
                // the process as already closed.
                r.Name = r.Key.StartsWith("pid:") ? Loc.T("Proces {0} (već zatvoren)", r.Key.Substring(4)) : r.Key;
                r.Sub = Loc.T("prepoznajem…");
                r.Selectable = false;
            }
        }

        // Igra: ili je trenutno u freejmovanoj sesiji ili je na listi te sesije.
        // Net Boost nikad ne zatvara ono zbog čega si uključio Lorvavo.
        private static bool IsGame(string key)
        {
            // A key counts as a game if it is the exe of the current overlay session or any game
            // in the overlay settings, compared ignoring case.
            var s = AppServices.Overlay?.Session;
            if (s != null && s.ExeName.Equals(key, StringComparison.OrdinalIgnoreCase)) return true;
            return AppServices.Settings.Data.Overlay.Games.Any(x => x.ExeName.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        // ---------------- stanje ----------------

        private void UpdatePermission()
        {
            // Both missing permission and a failed start show the panel with the monitor's message
            // and clear the live hint.
            bool blocked = _traffic.State is NetTrafficState.NeedsPermission or NetTrafficState.Failed;
            PermissionPanel.Visibility = blocked ? Visibility.Visible : Visibility.Collapsed;
            PermissionText.Text = _traffic.Message;
            LiveText.Text = blocked ? "" : LiveText.Text;
        }

        private void UpdateSelection()
        {
            // The button is enabled only with at least one selected row, and its label carries the
            // count.
            var sel = _rows.Where(r => r.IsSelected).ToList();
            BoostButton.IsEnabled = sel.Count > 0;
            BoostButtonText.Text = sel.Count > 0
                ? Loc.T("NET BOOST — ZATVORI IZABRANE ({0})", sel.Count) : "NET BOOST";
            // The summary has three cases: monitoring not running, nothing selected, or a count
            // with the selected rows' current combined download and upload rates.
            SelectionText.Text = _traffic.State != NetTrafficState.Running
                ? Loc.T("Test veze radi i bez dozvole. Za spisak programa koji troše internet potrebna je dozvola (gore).")
                : sel.Count == 0
                ? Loc.T("Štikliraj programe koji ti ne trebaju dok igraš, pa klikni Net Boost.")
                : Loc.T("Izabrano: {0}  •  trenutno troše ↓ {1}  ↑ {2}", sel.Count,
                        NetConnection.FormatRate(sel.Sum(r => r.DownRate)),
                        NetConnection.FormatRate(sel.Sum(r => r.UpRate)));
        }

        private void ShowConnection()
        {
            var c = _conn;
            // With no connection the rate fields show a dash rather than the last averages, which
            // are left as they were.
            if (c == null)
            {
                ConnIcon.Text = "\uF384";
                ConnType.Text = Loc.T("Nema internet veze");
                ConnDetail.Text = Loc.T("Nijedan mrežni adapter nema izlaz na internet.");
                DownTotal.Text = UpTotal.Text = "—";
                return;
            }
            ConnIcon.Text = c.IsWifi ? "\uE701" : "\uE839";
            // Wi-Fi shows the signal percentage when one is known, Ethernet a fixed label,
            // anything else the adapter name.
            ConnType.Text = c.IsWifi ? (c.WifiSignal is int s ? Loc.T("Wi-Fi  •  signal {0}%", s) : "Wi-Fi")
                                     : (c.IsEthernet ? Loc.T("Kabl (Ethernet)") : c.Name);

            // Detail line: description, SSID on Wi-Fi, adapter speed and VPN name when active,
            // joined with bullets.
            var bits = new List<string> { c.Description };
            if (c.IsWifi && !string.IsNullOrEmpty(c.WifiSsid)) bits.Add(c.WifiSsid);
            bits.Add(Loc.T("brzina adaptera {0}", NetConnection.FormatSpeed(c.SpeedBps)));
            if (c.VpnActive) bits.Add(Loc.T("VPN: {0}", c.VpnName));
            ConnDetail.Text = string.Join("  •  ", bits);
            DownTotal.Text = NetConnection.FormatRate(_downTotal);
            UpTotal.Text = NetConnection.FormatRate(_upTotal);
        }

        // ---------------- saveti ----------------

        private void ShowTips()
        {
            // Tips are rebuilt from scratch each time and the list source is replaced, so stale
            // advice disappears as soon as its condition ends.
            var tips = new List<NetTip>();
            var c = _conn;

            // Veza uopšte: bez nje sve ostalo je bespredmetno.
            if (c == null)
            {
                tips.Add(new NetTip { Glyph = "\uE7BA", Color = UiBrushes.Danger,
                    Text = Loc.T("Nema veze sa internetom. Proveri kabl ili Wi-Fi i ruter.") });
            }
            else
            {
                // On Wi-Fi exactly one tip is added: weak signal below 60%, otherwise the general
                // cable advice; a signal of 60% or an unknown signal gets the general one.
                if (c.IsWifi)
                {
                    if (c.WifiSignal is int s && s < 60)
                        tips.Add(new NetTip { Glyph = "\uE7BA", Color = UiBrushes.Warning,
                            Text = Loc.T("Wi-Fi signal je slab ({0}%). Priđi ruteru, izaberi 5 GHz mrežu ili — najbolje — uključi kabl.", c.WifiSignal) });
                    else
                        tips.Add(new NetTip { Glyph = "\uE701", Color = UiBrushes.Warning,
                            Text = Loc.T("Na Wi-Fi-ju si. Kabl skoro uvek daje stabilniji ping i manje izgubljenih paketa — najveća razlika koju možeš da napraviš besplatno.") });
                }
                else if (c.IsEthernet)
                {
                    tips.Add(new NetTip { Glyph = "\uE73E", Color = UiBrushes.Success,
                        Text = Loc.T("Na kablu si — to je najbolja veza za igranje.") });
                }
                // A VPN tip is added on any connection type, in addition to the Wi-Fi or cable
                // tip.
                if (c.VpnActive)
                    tips.Add(new NetTip { Glyph = "\uE72E", Color = UiBrushes.Warning,
                        Text = Loc.T("VPN je aktivan ({0}). Saobraćaj ide zaobilaznim putem — ping je obično veći. Isključi ga dok igraš, osim ako ti baš treba.", c.VpnName) });
            }

            // Windows Update — ne zatvara se, ali može da se pauzira.
            double wuRate = _rows.Where(r => r.IsService && r.Name == Loc.T("Windows Update"))
                                 .Sum(r => r.DownRate + r.UpRate);
            // Update services are matched by their shared row name; their combined rate must
            // exceed 50,000 before the tip and the settings button appear.
            if (wuRate > 50_000)
                tips.Add(new NetTip { Glyph = "\uE895", Color = UiBrushes.Warning,
                    Text = Loc.T("Windows Update trenutno koristi internet ({0}). Možeš da pauziraš ažuriranja dok igraš.", NetConnection.FormatRate(wuRate)),
                    ActionText = Loc.T("Otvori"), Action = () => OpenUri("ms-settings:windowsupdate") });

            // Najveći drugi potrošač.
            var hog = _rows.Where(r => !r.IsService && r.DownRate + r.UpRate > 500_000).OrderByDescending(r => r.DownRate + r.UpRate).FirstOrDefault();
            // Hog is the busiest non-service row above 500,000, so a heavy Windows Update never
            // counts here.
            if (hog != null)
                tips.Add(new NetTip { Glyph = "\uE896", Color = UiBrushes.Warning,
                    Text = Loc.T("{0} troši {1}. Ako ti ne treba dok igraš, pauziraj preuzimanje ili ga štikliraj i klikni Net Boost.", hog.Name, NetConnection.FormatRate(hog.DownRate + hog.UpRate)) });

            // Test je loš a na ovom računaru se ništa ne vuče — kažeš tačno.
            var t = _lastTest;
            // The "nothing on this computer" tip needs a graded test of 2 or worse that got
            // replies, a connection that isn't Wi-Fi (no connection also passes), no hog and
            // update traffic at or below the threshold.
            if (t != null && t.Grade >= 2 && !t.NoReply && (c?.IsWifi != true) && hog == null && wuRate <= 50_000)
                tips.Add(new NetTip { Glyph = "\uE946", Color = UiBrushes.Warning,
                    Text = Loc.T("Na ovom računaru ništa ne guši vezu. Ako i dalje štuca, restartuj ruter ili proveri da li neko u kući skida ili gleda video — ako potraje, javi provajderu.") });

            // When no rule fired, a single all-clear tip is shown so the list is never empty.
            if (tips.Count == 0)
                tips.Add(new NetTip { Glyph = "\uE73E", Color = UiBrushes.Success,
                    Text = Loc.T("Sve izgleda u redu. Uradi test veze da vidiš ping, jitter i gubitak paketa.") });

            TipsList.ItemsSource = tips;
        }

        // Dugme na savetu (postavke za Windows Update).
        private void TipAction_Click(object sender, RoutedEventArgs e)
        {
            // The tip object comes from the button's Tag; tips without an Action do nothing.
            if (sender is Button b && b.Tag is NetTip tip) tip.Action?.Invoke();
        }

        /// <summary>
        /// Shell execute lets the settings URI open in its registered handler; any failure is
        /// ignored.
        /// </summary>
        private static void OpenUri(string uri)
        { try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); } catch { } }

        // ---------------- test veze ----------------

        private async void Test_Click(object sender, RoutedEventArgs e) => await RunTestAsync();

        /// <summary>
        /// Runs 40 pings 250 ms apart, 40 × 250 = 10,000 ms, matching the ten seconds in the
        /// message shown to the user.
        /// </summary>
        private async Task RunTestAsync()
        {
            // Repeated clicks are ignored while a test runs, and the button is disabled for its
            // length.
            if (_testing) return;
            _testing = true;
            TestButton.IsEnabled = false;
            TestButtonText.Text = Loc.T("TESTIRAM…");
            TestProgress.Value = 0;
            TestProgress.Visibility = Visibility.Visible;
            VerdictText.Text = Loc.T("Šaljem 40 pingova u 10 sekundi — ne skidaj ništa u međuvremenu.");
            VerdictText.Foreground = UiBrushes.Dim;

            try
            {
                // Progress is created on the UI thread, so its callback updates the bar on that
                // thread.
                var progress = new Progress<int>(p => TestProgress.Value = p);
                var res = await NetTest.RunAsync(40, 250, progress);
                // The older result is shifted only when the test returns; on an exception both
                // stored results stay as they were.
                _prevTest = _lastTest;
                _lastTest = res;
                AppServices.Log.Info("Net Boost", res.NoReply
                    ? Loc.T("Test veze: nema odgovora od {0}.", res.Host)
                    : Loc.T("Test veze ({0}): ping {1:0} ms (min {2:0}, max {3:0}), jitter {4:0.0} ms, gubitak {5:0.#}%.",
                        res.Host, res.AvgMs, res.MinMs, res.MaxMs, res.JitterMs, res.LossPct));
            }
            catch (Exception ex) { AppServices.Log.Error("Net Boost", Loc.T("Test veze nije uspeo: ") + ex.Message); }
            finally
            {
                // The finally block re-enables the button and redraws the result and tips whether
                // the test succeeded or failed.
                _testing = false;
                TestButton.IsEnabled = true;
                TestButtonText.Text = Loc.T("TESTIRAJ PONOVO");
                TestProgress.Visibility = Visibility.Collapsed;
                ShowTest();
                ShowTips();
            }
        }

        /// <summary>
        /// Does nothing until the first test has finished; the share button stays hidden for a test
        /// without replies or when share cards are turned off.
        /// </summary>
        private void ShowTest()
        {
            var t = _lastTest;
            if (t == null) return;
            NetShareButton.Visibility = t.NoReply || !Features.ShareCards ? Visibility.Collapsed : Visibility.Visible;
            // The label depends on _testing because OnShown can redraw the result while a test is
            // still running.
            TestButtonText.Text = _testing ? Loc.T("TESTIRAM…") : Loc.T("TESTIRAJ PONOVO");

            PingValue.Text = t.AvgMs is double a ? $"{a:0} ms" : "N/A";
            JitterValue.Text = t.JitterMs is double j ? $"{j:0.0} ms" : "N/A";
            LossValue.Text = $"{t.LossPct:0.#}%";

            VerdictText.Text = t.Verdict;
            // Grades 0 and 1 are shown in the success colour, 2 as a warning, anything else as
            // danger.
            VerdictText.Foreground = t.Grade switch
            {
                0 => UiBrushes.Success,
                1 => UiBrushes.Success,
                2 => UiBrushes.Warning,
                _ => UiBrushes.Danger,
            };

            // With no previous test the ping and jitter deltas come back empty from Delta; loss is
            // checked here because LossPct is never null.
            var pr = _prevTest;
            PingDelta.Text = Delta(pr?.AvgMs, t.AvgMs, "ms", 2, PingDelta);
            JitterDelta.Text = Delta(pr?.JitterMs, t.JitterMs, "ms", 1, JitterDelta);
            LossDelta.Text = pr == null ? "" : Delta(pr.LossPct, t.LossPct, "%", 0.9, LossDelta);
        }

        // Manje je bolje: ispod zadate granice buke je "isto".
        private static string Delta(double? before, double? after, string unit, double noise, TextBlock target)
        {
            // Returns empty and leaves the colour unchanged when either value is missing.
            if (before is not double b || after is not double a) return "";
            double d = a - b;
            // Lower is better: with noise 2, 40 → 37 ms gives d = -3, the success colour and "3 ms
            // better"; 40 → 41 gives d = 1, which is under the noise and shown dim as unchanged. A
            // difference exactly at the noise counts as a change.
            target.Foreground = d <= -noise ? UiBrushes.Success : d >= noise ? UiBrushes.Warning : UiBrushes.Dim;
            return Math.Abs(d) < noise ? Loc.T("≈ isto kao pre ({0:0.#} {1})", b, unit)
                 : d < 0              ? Loc.T("▼ {0:0.#} {1} bolje nego pre", -d, unit)
                 :                      Loc.T("▲ {0:0.#} {1} lošije nego pre", d, unit);
        }

        /// <summary>
        /// Each cleared row raises its change event, so the selection summary updates once per row.
        /// </summary>
        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            foreach (var r in _rows) r.IsSelected = false;
        }

        // ---------------- Net Boost ----------------

        private async void Boost_Click(object sender, RoutedEventArgs e)
        {
            // Only rows with a scanned group are passed on, so service and unrecognised rows are
            // never sent to the close window.
            var names = _rows.Where(r => r.IsSelected && r.Group != null).Select(r => r.Key).Distinct().ToList();
            if (names.Count == 0) return;
            AppServices.Log.Info("Net Boost", Loc.T("Izabrano za zatvaranje: {0}", string.Join(", ", names)));

            var win = new BoostWindow(BoostMode.Net, names) { Owner = Window.GetWindow(this) };
            // The boost counts as done only if the dialog returned true and its result shows at
            // least one program closed and the run wasn't cancelled as a whole.
            bool done = win.ShowDialog() == true && win.Result is { CancelledAll: false, Closed: > 0 };

            // Selection is cleared and the maps rescanned whatever the outcome, because programs
            // may have closed even when the dialog was cancelled.
            foreach (var r in _rows) r.IsSelected = false;
            await RescanAsync();

            // Odmah posle zatvaranja meri se pravi efekat, ne stara slika.
            if (done && _shown && _lastTest != null) { await Task.Delay(1500); if (_shown) await RunTestAsync(); }
        }

        // ---------------- dozvola i karta ----------------

        // Dozvola je potrebna samo za spisak programa; test veze radi i bez nje.
        private void Grant_Click(object sender, RoutedEventArgs e) =>
            OverlayView.GrantPerfLogPermission(Window.GetWindow(this));

        /// <summary>
        /// Builds the card from the last test, adding the previous one as "before" only when it
        /// also got replies.
        /// </summary>
        private void Share_Click(object sender, RoutedEventArgs e)
        {
            var t = _lastTest;
            if (t == null || t.NoReply) return;
            var before = _prevTest is { NoReply: false } ? _prevTest : null;
            var owner = Window.GetWindow(this);

            var data = new ShareCardData
            {
                Kind = before != null ? Loc.T("NET BOOST — PRE I POSLE") : Loc.T("NET BOOST — TEST VEZE"),
                Title = t.Verdict,
                Subtitle = _conn is null ? "" : _conn.IsWifi ? "Wi-Fi" : Loc.T("Kabl (Ethernet)"),
                Metrics = new List<ShareMetric>
                {
                    new("PING", before != null ? FormatMs(before.AvgMs, "0") : null, FormatMs(t.AvgMs, "0"),
                        before != null ? Change(before.AvgMs, t.AvgMs, "ms") : null,
                        before != null ? t.AvgMs <= before.AvgMs : null),
                    new("JITTER", before != null ? FormatMs(before.JitterMs, "0.0") : null, FormatMs(t.JitterMs, "0.0"),
                        before != null ? Change(before.JitterMs, t.JitterMs, "ms") : null,
                        before != null ? t.JitterMs <= before.JitterMs : null),
                    new(Loc.T("GUBITAK PAKETA"), before != null ? $"{before.LossPct:0.#}%" : null,
                        $"{t.LossPct:0.#}%", null, before != null ? t.LossPct <= before.LossPct : null),
                },
                Note = Loc.T("Ping do interneta (Cloudflare 1.1.1.1), {0} merenja.", t.Sent),
            };
            ShareCard.SaveAndShow(owner, data);
        }

        /// <summary>
        /// Card version of Delta with a fixed 0.5 threshold: 30 → 29.6 ms counts as the same, while
        /// 30 → 28 gives "2 ms less".
        /// </summary>
        private static string? Change(double? before, double? after, string unit)
        {
            if (before is not double b || after is not double a) return null;
            double d = a - b;
            return Math.Abs(d) < 0.5 ? Loc.T("≈ isto")
                 : d < 0 ? Loc.T("▼ {0:0.#} {1} manje", -d, unit)
                 : Loc.T("▲ {0:0.#} {1} više", d, unit);
        }

        /// <summary>
        /// A missing value shows as "N/A"; otherwise the number uses the given format with " ms"
        /// added.
        /// </summary>
        internal static string FormatMs(double? v, string f) => v is double d ? d.ToString(f) + " ms" : "N/A";
    }
}
