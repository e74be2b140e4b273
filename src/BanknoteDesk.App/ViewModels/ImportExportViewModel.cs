/*
 * Runs CSV export, backup creation and restore from one screen, reporting each outcome in Status.
 * Actions that need a path ask DialogService first and stop silently on cancel. An exception from
 * the export or backup service becomes a translated failure message holding its text.
 */
using BanknoteDesk.App.Services;
using BanknoteDesk.Core.Backup;
using BanknoteDesk.Core.Export;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BanknoteDesk.App.ViewModels;

/// <summary>CSV export of the collection, backups and restore.</summary>
public partial class ImportExportViewModel : ViewModelBase
{
    private readonly IExportService _export;
    private readonly IBackupService _backup;
    private readonly DialogService _dialog;

    [ObservableProperty] private string _status = "";
    [ObservableProperty] private string _lastBackupText = "";
    [ObservableProperty] private bool _restartNeeded;

    public ImportExportViewModel(IExportService export, IBackupService backup, DialogService dialog)
    {
        (_export, _backup, _dialog) = (export, backup, dialog);
        ShowLastBackup();
    }

    private void ShowLastBackup() =>
        LastBackupText = _backup.LastBackupAt() is { } at ? L.F("IeLastBackup", at) : L.T("IeNoBackup");

    [RelayCommand]
    private async Task ExportCsv()
    {
        var path = await _dialog.SaveFileAsync("collection", "csv", L.T("DialogCsvFileType"));
        if (path is null) return;
        try
        {
            await _export.ExportCollectionCsvAsync(path);
            Status = L.F("IeCsvExported", path);
        }
        catch (Exception e) { Status = L.F("IeFailed", e.Message); }
    }

    [RelayCommand]
    private async Task CreateBackup()
    {
        // The in-progress text shows first and is then replaced by the result or the error.
        Status = L.T("IeBackupInProgress");
        try { Status = L.F("IeBackupCreated", await _backup.CreateBackupAsync()); }
        catch (Exception e) { Status = L.F("IeFailed", e.Message); }
        // Runs after success and failure alike, so the line shows whatever the service reports
        // afterwards.
        ShowLastBackup();
    }

    [RelayCommand]
    private async Task Restore()
    {
        var zip = await _dialog.PickFileAsync(L.T("IeRestorePick"), "zip");
        // Restore needs both a chosen .zip and a yes; with no main window the confirmation is
        // false, so nothing is restored.
        if (zip is null || !await _dialog.ConfirmAsync(L.T("IeRestoreTitle"), L.T("IeRestoreConfirm"))) return;
        try
        {
            await _backup.RestoreAsync(zip);
            // The open screens still hold the replaced data: only a new start reads the restored files.
            Status = L.T("IeRestoreDone");
            RestartNeeded = true;
        }
        catch (Exception e) { Status = L.F("IeFailed", e.Message); }
    }
}
