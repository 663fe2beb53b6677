using System.Windows;

namespace DorleVan;

public static partial class DorleVanLog
{
    /// <summary>Logs when a window opens and closes, by its type.</summary>
    public static void AttachToWindow(Window window)
    {
        string name = window.GetType().Name;
        window.Loaded += (_, _) => Write(name + ": opened");
        window.Closed += (_, _) => Write(name + ": closed");
    }
}
