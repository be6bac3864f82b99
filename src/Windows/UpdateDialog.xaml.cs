/*
 * Shows the installed and published versions with the release notes, and on confirmation downloads
 * the installer with live progress, undoes pending changes, starts the installer and shuts the
 * application down. The `_busy` flag and `_cts` token are shared by the update handler, the Later
 * button and the window's Closing handler. While a download runs, both Later and closing cancel
 * the download instead of closing the window.
 */
using System;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;
using Lorvavo.Services;

namespace Lorvavo.Windows;

/// <summary>
/// Obaveštava o objavljenoj novoj verziji i — ako je korisnik potvrdi — preuzima
/// installer, verifikuje heš i pokreće ga.
/// </summary>
public partial class UpdateDialog : Window
{
    private readonly UpdateManifest _manifest;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// True from the start of an update until Reset runs or just before shutdown.
    /// </summary>
    private bool _busy;

    public UpdateDialog(UpdateManifest manifest)
    {
        InitializeComponent();
        WindowLook.Apply(this);
        Loc.Apply(this);
        _manifest = manifest;

        CurrentText.Text = AppVersion.Text;
        // Shows the parsed version to three components; if parsing fails, shows the manifest
        // string unchanged.
        NewText.Text = AppVersion.TryParse(manifest.Version)?.ToString(3) ?? manifest.Version;
        DateText.Text = manifest.Date;
        NotesText.Text = string.IsNullOrWhiteSpace(manifest.Notes) ? Loc.T("Nema opisa izmena.") : manifest.Notes;
        Closing += (_, e) =>
        {
            // Cancelling makes the awaited download throw OperationCanceledException, and that
            // path calls Reset and clears `_busy`, so a later close succeeds.
            if (_busy) { _cts?.Cancel(); e.Cancel = true; }   // ne gasi se usred preuzimanja
        };
    }

    private void Later_Click(object sender, RoutedEventArgs e)
    {
        // While busy, this button is relabelled "Otkaži" and only cancels the download.
        if (_busy) { _cts?.Cancel(); return; }
        Close();
    }

    private async void Update_Click(object sender, RoutedEventArgs e)
    {
        _busy = true;
        _cts = new CancellationTokenSource();
        UpdateButton.IsEnabled = false;
        LaterButton.Content = Loc.T("Otkaži");
        ProgressPanel.Visibility = Visibility.Visible;
        StatusText.Text = Loc.T("Preuzimam installer…");
        AppServices.Log.Info(Loc.T("Ažuriranje"), Loc.T("Preuzimanje verzije {0} sa {1}", _manifest.Version, _manifest.Url));

        string installer;
        try
        {
            // Progress<T> created here posts callbacks to the UI thread, so the controls can be
            // set directly; the value is formatted as a percentage.
            var progress = new Progress<double>(p =>
            {
                Progress.Value = p;
                StatusText.Text = Loc.T("Preuzimam installer… {0:0}%", p);
            });
            installer = await AppServices.Updates.DownloadAsync(_manifest, progress, _cts.Token);
        }
        catch (OperationCanceledException)
        {
            AppServices.Log.Info(Loc.T("Ažuriranje"), Loc.T("Preuzimanje otkazano."));
            Reset(Loc.T("Preuzimanje je otkazano. Ništa nije promenjeno."));
            return;
        }
        catch (Exception ex)
        {
            AppServices.Log.Error(Loc.T("Ažuriranje"), Loc.T("Neuspelo: ") + ex.Message);
            Reset(Loc.T("Ažuriranje nije uspelo: ") + ex.Message);
            return;
        }

        Progress.Value = 100;
        StatusText.Text = Loc.T("Fajl proveren (SHA-256 se poklapa). Pokrećem instalaciju…");
        AppServices.Log.Success(Loc.T("Ažuriranje"), Loc.T("Installer preuzet i proveren (SHA-256). Pokreće se instalacija."));

        // Pre gašenja aplikacije vraćamo sve izmene koje još nisu poništene.
        if (AppServices.Changes.HasPending)
            foreach (var r in AppServices.Changes.UndoAll())
                AppServices.Log.Info(Loc.T("Ažuriranje"), Loc.T("Pre ažuriranja: {0} — {1}", r.Record.Description, r.Message));

        // Pending changes are already undone at this point, even if the launch below fails.
        try
        {
            UpdateService.LaunchInstaller(installer);
        }
        catch (Exception ex)
        {
            AppServices.Log.Error(Loc.T("Ažuriranje"), Loc.T("Installer nije pokrenut: ") + ex.Message);
            Reset(Loc.T("Installer nije pokrenut: ") + ex.Message);
            return;
        }

        // Cleared first, because Shutdown closes this window and a true `_busy` would make the
        // Closing handler cancel that close.
        _busy = false;
        // Kratka pauza pre gašenja.
        await System.Threading.Tasks.Task.Delay(300);
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Returns the dialog to a state where the update can be retried or the window closed.
    /// </summary>
    private void Reset(string message)
    {
        _busy = false;
        UpdateButton.IsEnabled = true;
        LaterButton.Content = Loc.T("Zatvori");
        StatusText.Text = message;
        Progress.Value = 0;
    }
}
