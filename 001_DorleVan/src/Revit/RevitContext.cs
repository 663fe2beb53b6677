using System;
using Autodesk.Revit.UI;

namespace DorleVan;

/// <summary>
/// The Revit session the add-in's windows work in: the document of the last command Revit ran
/// and Revit's main window. Each command records them before it opens a window.
/// </summary>
public static class RevitContext
{
    public static UIDocument UIDocument { get; set; }

    public static IntPtr MainWindowHandle { get; private set; }

    public static void Remember(UIApplication application)
    {
        UIDocument = application.ActiveUIDocument;
        MainWindowHandle = application.MainWindowHandle;
    }
}

/// <summary>What the running Revit build supports.</summary>
public static class BuildContext
{
    private static readonly Version FramingPlanViewRelease = new Version(2026, 3);

    /// <summary>The running Revit's release, e.g. "2026.3"; set at start-up.</summary>
    public static string RevitSubVersion { get; set; }

    /// <summary>Framing plans need Revit 2026.3 or later.</summary>
    public static bool HasFramingPlanViewSupport =>
        Version.TryParse(RevitSubVersion, out var running) && running >= FramingPlanViewRelease;
}

/// <summary>The styling tools work on an open project, not on a family being edited.</summary>
public static class RevitStylingToolSession
{
    public static bool IsEnabled => RevitContext.UIDocument?.Document is Autodesk.Revit.DB.Document doc && !doc.IsFamilyDocument;
}
