using System;
using System.Windows;
using Microsoft.Win32;

namespace DorleVan.Builder.Services;

/// <summary>
/// Shows WPF open/save file dialogs.
/// When no override is assigned the dialog is shown directly,
/// otherwise the override decides the result.
/// </summary>
public static class BuilderFileDialogs
{
    /// <summary>
    /// This is static and applies to the whole process. When set, it receives the dialog and owner,
    /// and its result replaces showing the dialog.
    /// </summary>
    public static Func<FileDialog, Window?, bool?>? DialogShowOverride;

    public static bool? ShowFileDialog(FileDialog dialog, Window? owner)
    {
        // Reading the override into a local once means a reset between the null check and the call
        // cannot change which path runs.
        var hook = DialogShowOverride;
        return hook is not null ? hook(dialog, owner) : (owner is null ? dialog.ShowDialog() : dialog.ShowDialog(owner));
    }
}
