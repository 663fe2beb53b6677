using System.Windows;

namespace DorleVan.Builder.Views;

/// <summary>The icon a DorleVan dialog shows.</summary>
public enum DorleVanDialogIcon
{
    Warning,
}

/// <summary>
/// The program's message dialog, shown through the WPF MessageBox. A MessageBox cannot relabel
/// its buttons, so custom Yes/No captions are named under the message.
/// </summary>
public static class DorleVanDialog
{
    public static MessageBoxResult Show(
        string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        => MessageBox.Show(message, title, buttons, image);

    /// <summary>A null owner shows the dialog without one.</summary>
    public static MessageBoxResult Show(
        Window? owner, string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        => owner is null
            ? MessageBox.Show(message, title, buttons, image)
            : MessageBox.Show(owner, message, title, buttons, image);

    public static MessageBoxResult Show(
        Window? owner, string message, string title, MessageBoxButton buttons, DorleVanDialogIcon icon,
        string? yesText = null, string? noText = null)
    {
        if (yesText is not null) message += "\n\nYes: " + yesText;
        if (noText is not null) message += (yesText is null ? "\n\n" : "\n") + "No: " + noText;
        return Show(owner, message, title, buttons, ImageFor(icon));
    }

    private static MessageBoxImage ImageFor(DorleVanDialogIcon icon) => icon switch
    {
        DorleVanDialogIcon.Warning => MessageBoxImage.Warning,
        _ => MessageBoxImage.None,
    };
}
