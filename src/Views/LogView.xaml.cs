/*
 * Shows the application's log entries and the folder they are written to, together with the list
 * of change records. The change list reloads when the page is shown and whenever the change
 * service raises its Changed event.
 */
using Lorvavo.Services;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Lorvavo.Views;

public partial class LogView : UserControl, IPageView
{
    public LogView()
    {
        InitializeComponent();
        Loc.Apply(this);
        LogList.ItemsSource = AppServices.Log.Entries;
        PathText.Text = Loc.T("Svaka akcija aplikacije se upisuje u: ") + AppServices.Log.LogDirectory;
        // BeginInvoke queues RefreshChanges on this control's UI thread, so the list is rebuilt
        // there whichever thread raised Changed.
        AppServices.Changes.Changed += () => Dispatcher.BeginInvoke(new System.Action(RefreshChanges));
    }

    public void OnShown() => RefreshChanges();
    public void OnHidden() { }

    private void RefreshChanges()
    {
        var records = AppServices.Changes.Records;
        ChangesList.ItemsSource = records;
        // The "no changes" placeholder is visible only while the record list is empty.
        NoChanges.Visibility = records.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        // The directory is wrapped in quotes so that a path with spaces reaches Explorer as one
        // argument.
        try { Process.Start(new ProcessStartInfo("explorer.exe", "\"" + AppServices.Log.LogDirectory + "\"") { UseShellExecute = true }); }
        catch (System.Exception ex) { AppServices.Log.Error("Log", Loc.T("Folder nije moguće otvoriti: ") + ex.Message); }
    }

    /// <summary>
    /// Clearing Entries empties the shared collection the list is bound to, not the files on disk.
    /// </summary>
    private void Clear_Click(object sender, RoutedEventArgs e) => AppServices.Log.Entries.Clear();
}
