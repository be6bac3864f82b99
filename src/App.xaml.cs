/*
 * Starts the WPF application in one of three modes chosen from command-line arguments: a self-test
 * run that writes its result to a file and exits, a UI-test run that skips the single-instance
 * check and logs startup timings, or a normal run. A normal run takes a session-wide named mutex
 * so that a second copy refuses to start, hooks the global exception handlers, initializes
 * services and theme, then shows the main window once the optional splash finishes. Restart and
 * RestartAsAdmin release that mutex before launching a new process with --after-restart, and take
 * it back if the launch throws.
 */
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace Lorvavo;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Owned only in a normal run; stays null in self-test and UI-test runs, and is reset to null
    /// once released.
    /// </summary>
    private Mutex? _mutex;

    public static bool UiTest { get; private set; }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Services.Features.All = e.Args.Contains("--all-features");
        UiTest = e.Args.Contains("--uitest");

        // The argument after --selftest is the output file path. For args "--selftest out.txt", i
        // is 0 and the path is e.Args[1]; if --selftest is the last argument, this branch is
        // skipped and startup continues normally.
        var i = System.Array.IndexOf(e.Args, "--selftest");
        if (i >= 0 && i + 1 < e.Args.Length)
        {
            // No window opens in this mode, so explicit shutdown keeps the process alive while the
            // awaited tests run, until Shutdown below.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Services.AppServices.Init();
            var cleanIdx = System.Array.IndexOf(e.Args, "--cleantest");
            try
            {
                var captureIdx = System.Array.IndexOf(e.Args, "--capturetest");
                // --capturetest wins over --sessiontest; otherwise the general run gets the value
                // after --cleantest, or null if there is none.
                if (captureIdx >= 0 && captureIdx + 1 < e.Args.Length) await Services.SelfTest.LiveCaptureAsync(e.Args[i + 1], e.Args[captureIdx + 1]);
                else if (e.Args.Contains("--sessiontest")) await Services.SelfTest.SessionPipelineAsync(e.Args[i + 1]);
                else await Services.SelfTest.RunAsync(e.Args[i + 1], cleanIdx >= 0 && cleanIdx + 1 < e.Args.Length ? e.Args[cleanIdx + 1] : null);
            }
            catch (Exception ex) { System.IO.File.WriteAllText(e.Args[i + 1], "SELFTEST FAILED: " + ex); }
            Shutdown();
            return;
        }

        if (UiTest)
        {
            // merenje trajanja pokretanja (početak procesa -> glavni prozor prikazan), svakim pokretanjem
            double Ms() => (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
            Services.AppServices.Init();
            if (e.Args.Contains("--lang-en")) Services.Loc.Init("en");
            if (e.Args.Contains("--demo-checks")) Views.CheckView.DemoSource = Services.SystemCheck.Demo;
            Services.AppServices.ForceFree = e.Args.Contains("--as-free");
            if (e.Args.Contains("--demo-report")) Services.SessionStore.Save(Services.SessionAnalyzer.Demo());
            Services.ThemeManager.Apply(e.Args.Contains("--light") ? "light" : e.Args.Contains("--dark") ? "dark" : Services.AppServices.Settings.Data.Theme);
            var initMs = Ms();
            var testSplash = e.Args.Contains("--with-splash") ? global::Lorvavo.Windows.StartupSplash.Show(Services.ThemeManager.IsLight) : null;
            var splashMs = Ms();
            var testWindow = new MainWindow();
            MainWindow = testWindow;
            var createMs = Ms();
            // The main window is built while the splash is showing, but it is shown only after the
            // splash reports it has finished.
            if (testSplash != null) await testSplash.Finished;
            testWindow.Show();
            testSplash?.Close();
            if (e.Args.Contains("--demo-report"))
            {
                var s = Services.SessionStore.Load().FirstOrDefault();
                if (s != null) testWindow.ShowReportBanner(s);
            }
            Services.AppServices.Log.Info("UiTest", $"vreme: init gotov {initMs:0} ms, splash prikazan {splashMs:0} ms, glavni prozor napravljen {createMs:0} ms, prikazan {Ms():0} ms");
            return;
        }

        // The Local\ prefix scopes the name to the current login session; with initiallyOwned
        // true, createdNew tells whether this process now holds the mutex.
        _mutex = new Mutex(true, @"Local\Lorvavo.SingleInstance", out var createdNew);
        if (!createdNew && e.Args.Contains("--after-restart"))
        {
            // A restarted process can start before the old one has exited, so it waits up to ten
            // seconds for ownership. An abandoned mutex is still acquired by the waiter, hence it
            // counts as owned.
            try { createdNew = _mutex.WaitOne(TimeSpan.FromSeconds(10)); }
            catch (AbandonedMutexException) { createdNew = true; }
        }

        if (!createdNew)
        {
            MessageBox.Show(Services.Loc.T("LORVAVO je već pokrenut."), Services.Loc.T("LORVAVO"),
                MessageBoxButton.OK, MessageBoxImage.Information);
            _mutex.Dispose(); _mutex = null;
            Shutdown();
            return;
        }

        DispatcherUnhandledException += OnUiException;
        AppDomain.CurrentDomain.UnhandledException += (_, ev) =>
            Services.AppServices.Log?.Error("Aplikacija", Services.Loc.T("Neobrađena greška: ") + ev.ExceptionObject);
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, ev) =>
        {
            Services.AppServices.Log?.Error("Aplikacija", Services.Loc.T("Greška u pozadinskom zadatku: ") + ev.Exception.GetBaseException().Message);
            // Marking the exception observed keeps the runtime from escalating it after it has
            // been logged.
            ev.SetObserved();
        };

        Services.AppServices.Init();
        Services.ThemeManager.Apply(Services.AppServices.Settings.Data.Theme);
        var splash = e.Args.Contains("--after-restart") ? null : global::Lorvavo.Windows.StartupSplash.Show(Services.ThemeManager.IsLight);
        var window = new MainWindow();
        MainWindow = window;
        if (splash != null) await splash.Finished;
        window.Show();
        splash?.Close();
    }

    private void OnUiException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Services.AppServices.Log?.Error("Aplikacija", e.Exception.ToString());
        // If the custom dialog itself throws, a plain MessageBox with the full exception text is
        // shown instead.
        try
        {
            global::Lorvavo.Windows.MessageDialog.Show(MainWindow, Services.Loc.T("Došlo je do greške"),
                e.Exception.GetBaseException().Message + "\n\nDetalji su upisani u log:\n" + Services.AppServices.Log?.CurrentFile,
                Services.Loc.T("U redu"), cancelLabel: null);
        }
        catch { System.Windows.MessageBox.Show(e.Exception.ToString(), Services.Loc.T("Lorvavo — greška")); }
        // Marking the exception handled keeps the application running instead of terminating.
        e.Handled = true;
    }

    public void ReleaseSingleInstance()
    {
        // ReleaseMutex throws when the calling thread does not own the mutex; that is swallowed,
        // so the handle is still disposed and repeated calls do nothing.
        try { _mutex?.ReleaseMutex(); } catch { }
        _mutex?.Dispose(); _mutex = null;
    }

    public void RestartAsAdmin()
    {
        var exe = Environment.ProcessPath;
        if (exe == null) return;
        // If the window declines to prepare for restart, nothing has been released yet and the
        // method simply returns.
        if (MainWindow is MainWindow m && !m.PrepareForRestart()) return;
        ReleaseSingleInstance();
        try
        {
            // The runas verb needs shell execute and asks Windows for elevation; if the user
            // declines, Process.Start throws and the catch block runs.
            Process.Start(new ProcessStartInfo(exe, "--after-restart") { UseShellExecute = true, Verb = "runas" });
            Services.AppServices.Log.Info("Aplikacija", Services.Loc.T("Ponovno pokretanje sa administratorskim pravima (na zahtev korisnika)."));
            Shutdown();
        }
        catch (Exception ex)
        {
            // Takes the mutex again so this instance, still running, keeps blocking second copies.
            _mutex = new Mutex(true, @"Local\Lorvavo.SingleInstance", out _);
            Services.AppServices.Log.Warn("Aplikacija", Services.Loc.T("Pokretanje kao administrator otkazano: ") + ex.Message);
        }
    }

    public void Restart()
    {
        var exe = Environment.ProcessPath;
        if (exe == null) return;
        if (MainWindow is MainWindow m && !m.PrepareForRestart()) return;
        ReleaseSingleInstance();
        try { Process.Start(new ProcessStartInfo(exe, "--after-restart") { UseShellExecute = true }); Shutdown(); }
        catch (Exception ex) { _mutex = new Mutex(true, @"Local\Lorvavo.SingleInstance", out _); Services.AppServices.Log.Error("Aplikacija", ex.Message); }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Services.AppServices.Log?.Info("Aplikacija", Services.Loc.T("Lorvavo zatvoren."));
        // Releasing here lets a restarted process waiting in WaitOne take ownership as this one
        // exits.
        ReleaseSingleInstance();
        base.OnExit(e);
    }
}
