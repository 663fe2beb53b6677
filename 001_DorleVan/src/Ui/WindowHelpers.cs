using System;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;

namespace DorleVan;

/// <summary>Keeps the add-in's windows in front of Revit.</summary>
public static class WindowOwnerHelper
{
    /// <summary>
    /// Makes Revit's main window the owner of a window that has no owner yet, so it stays in
    /// front of Revit and is minimised with it. Without a known Revit window nothing changes.
    /// </summary>
    public static void ApplyRevitOwner(Window window)
    {
        var helper = new WindowInteropHelper(window);
        if (helper.Owner == IntPtr.Zero && window.Owner == null && RevitContext.MainWindowHandle != IntPtr.Zero)
            helper.Owner = RevitContext.MainWindowHandle;
    }
}

/// <summary>Fits a window into the screen's work area.</summary>
public static class WindowSizing
{
    public static void Apply(Window window)
    {
        Rect area = SystemParameters.WorkArea;
        window.MaxWidth = area.Width;
        window.MaxHeight = area.Height;
    }
}

/// <summary>The language the add-in's windows format numbers and dates in.</summary>
public static class UiLanguage
{
    private static bool _applied;

    /// <summary>
    /// WPF formats with en-US unless told otherwise; this makes every element use the user's
    /// culture. WPF allows the default to be set once per process, so later calls do nothing.
    /// </summary>
    public static void Apply()
    {
        if (_applied) return;
        _applied = true;
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
    }
}
