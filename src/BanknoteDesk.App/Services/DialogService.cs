/*
 * Shows modal questions and the platform file pickers, each owned by the desktop main window.
 * Every method first looks up that window and, without one, returns false or null at once, so
 * callers treat a missing window like a no or a cancel. The file methods give a local file system
 * path, or null when the picker is cancelled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace BanknoteDesk.App.Services;

/// <summary>Questions and file choices over the main window (Avalonia's dialogs).</summary>
public class DialogService
{
    /// <summary>
    /// Read on each call, so a dialog uses whichever window is the main one at that moment; null
    /// outside a desktop lifetime or before App sets it.
    /// </summary>
    private static Window? Owner =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>True when the user answers yes; false when no window is there to ask from.</summary>
    public virtual async Task<bool> ConfirmAsync(string title, string message)
    {
        if (Owner is not { } owner) return false;
        var dialog = new Window
        {
            Title = title, Width = 440, SizeToContent = SizeToContent.Height, CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        var yes = new Button { Content = L.T("Yes"), Classes = { "accent" } };
        var no = new Button { Content = L.T("No"), Classes = { "ghost" } };
        // Closing with a result completes ShowDialog<bool> with it; closing the window by its
        // frame gives the default, false.
        yes.Click += (_, _) => dialog.Close(true);
        no.Click += (_, _) => dialog.Close(false);
        dialog.Content = new StackPanel
        {
            Margin = new Thickness(24), Spacing = 18,
            Children =
            {
                new TextBlock { Text = title, Classes = { "h2" } },
                new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { no, yes } },
            },
        };
        return await dialog.ShowDialog<bool>(owner);
    }

    /// <summary>The local path of the picked image, or null when cancelled.</summary>
    public async Task<string?> PickImageAsync()
    {
        if (Owner is not { } owner) return null;
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("DialogPickImage"), AllowMultiple = false,
            FileTypeFilter = new[] { FilePickerFileTypes.ImageAll },
        });
        // Only the first file counts, as multiple selection is off; TryGetLocalPath gives null for
        // an item with no local path.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>The local path chosen to save to, or null when cancelled.</summary>
    public virtual async Task<string?> SaveFileAsync(string suggestedName, string extension, string fileTypeLabel)
    {
        if (Owner is not { } owner) return null;
        // The extension is appended to the suggested name, e.g. "collection" and "csv" give
        // "collection.csv"; the picker itself asks before overwriting.
        var file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggestedName + "." + extension, DefaultExtension = extension, ShowOverwritePrompt = true,
            FileTypeChoices = new[] { new FilePickerFileType(fileTypeLabel) { Patterns = new[] { "*." + extension } } },
        });
        return file?.TryGetLocalPath();
    }

    /// <summary>The local path of the picked file with that extension, or null when cancelled.</summary>
    public virtual async Task<string?> PickFileAsync(string title, string extension)
    {
        if (Owner is not { } owner) return null;
        // The filter label is the extension in upper case, e.g. "zip" shows as ZIP with the
        // pattern *.zip.
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title, AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType(extension.ToUpperInvariant()) { Patterns = new[] { "*." + extension } } },
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
