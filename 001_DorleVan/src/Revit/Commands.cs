/*
 * Every ribbon command shares one Execute: it passes the UIApplication to RevitContext.Remember,
 * then runs the subclass's Run, and turns any exception from Run into a failed result with a log
 * entry. ModuleCommand subclasses only supply a title and a factory for their panel, which is
 * built fresh on each click and hosted in a StationModuleWindow. The remaining commands open their
 * own windows, either through ShowModal or through the windows' static Open methods.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DorleVan;

/// <summary>
/// A ribbon command: records the Revit session the windows work in, then opens its window
/// modally, so everything the window does to the model happens while Revit runs the command.
/// </summary>
[Transaction(TransactionMode.Manual)]
public abstract class AddinCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // This call sits outside the try, so an exception thrown here is not logged and goes
        // straight back to Revit.
        RevitContext.Remember(commandData.Application);
        try
        {
            Run(commandData.Application);
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // When Failed is returned, Revit shows this text to the user. The log gets the full
            // exception text, prefixed with the concrete command's class name, e.g.
            // "SyncModelCommand: ...".
            message = ex.Message;
            DorleVanLog.Write(GetType().Name + ": " + ex);
            return Result.Failed;
        }
    }

    /// <summary>
    /// Any exception thrown here, including a deliberate throw such as SyncModelCommand's, becomes
    /// Result.Failed through Execute.
    /// </summary>
    protected abstract void Run(UIApplication application);

    /// <summary>Shows a window in front of Revit, in the add-in's theme, until it closes.</summary>
    protected static bool? ShowModal(Window window)
    {
        // The theme and the Revit owner are both set before ShowDialog, because ShowDialog blocks
        // until the window closes.
        ThemeManager.ApplyTheme(window, ThemeManager.CurrentTheme);
        WindowOwnerHelper.ApplyRevitOwner(window);
        // This returns the window's DialogResult, and LinkEtabsCommand acts only on true.
        return window.ShowDialog();
    }
}

/// <summary>A command that opens one module panel in a StationModuleWindow.</summary>
public abstract class ModuleCommand : AddinCommand
{
    private readonly string _title;
    /// <summary>
    /// This is a factory rather than a panel, so each run gets a new panel instead of reusing one
    /// from an earlier click.
    /// </summary>
    private readonly Func<UIElement> _content;

    protected ModuleCommand(string title, Func<UIElement> content)
    {
        _title = title;
        _content = content;
    }

    /// <summary>
    /// This path does not go through ShowModal; the Revit main window handle is handed to
    /// StationModuleWindow's constructor instead.
    /// </summary>
    protected override void Run(UIApplication application) =>
        new StationModuleWindow(_title, _content(), application.MainWindowHandle).ShowDialog();
}

/// <summary>
/// Each lambda defers building the panel until the command runs.
/// </summary>
public class CsiToolsCommand : ModuleCommand { public CsiToolsCommand() : base("CSI Tools", () => new CsiToolsPanel()) { } }
public class SyncCommand : ModuleCommand { public SyncCommand() : base("Sync", () => new SyncPanel()) { } }
public class CompareCommand : ModuleCommand { public CompareCommand() : base("Compare", () => new ComparePanel()) { } }
public class FramingPlansCommand : ModuleCommand { public FramingPlansCommand() : base("Framing Plans", () => new FramingPlansPanel()) { } }
public class LoadingPlansCommand : ModuleCommand { public LoadingPlansCommand() : base("Loading Plans", () => new LoadingPlansPanel()) { } }
public class ColumnsAxesCommand : ModuleCommand { public ColumnsAxesCommand() : base("Columns & Axes Plans", () => new ColumnsAxesPlanPanel()) { } }
public class ColumnDetailsCommand : ModuleCommand { public ColumnDetailsCommand() : base("Column Details", () => new ColumnDetailsPanel()) { } }
public class ViewsSheetsCommand : ModuleCommand { public ViewsSheetsCommand() : base("Views & Sheets", () => new ViewsSheetsModulePanel()) { } }
public class SettingsCommand : ModuleCommand { public SettingsCommand() : base("Settings", () => new SettingsPanel()) { } }

public class MainWindowCommand : AddinCommand
{
    protected override void Run(UIApplication application) => MainWindow.Open();
}

public class SettingsWindowCommand : AddinCommand
{
    protected override void Run(UIApplication application) => ShowModal(new SettingsWindow());
}

public class AboutCommand : AddinCommand
{
    protected override void Run(UIApplication application) => ShowModal(new InfoWindow());
}

/// <summary>Picks an installed ETABS version and links it.</summary>
public class LinkEtabsCommand : AddinCommand
{
    protected override void Run(UIApplication application)
    {
        var chooser = new EtabsVersionWindow();
        // Connect runs only when the chooser returns true; cancelling or closing the chooser links
        // nothing.
        if (ShowModal(chooser) == true)
            new EtabsSapModelAccessor().Connect(chooser.SelectedEtabs);
    }
}

public class SyncModelCommand : AddinCommand
{
    /// <summary>
    /// ActiveUIDocument is null when no project is open. The exception is then caught by Execute,
    /// and its message is what Revit shows.
    /// </summary>
    protected override void Run(UIApplication application) =>
        ShowModal(new SyncModel(application.ActiveUIDocument ?? throw new InvalidOperationException("Open a Revit project first.")));
}

public class CompareModelCommand : AddinCommand
{
    protected override void Run(UIApplication application) => ShowModal(new CompareModel());
}

public class CreateViewsCommand : AddinCommand
{
    protected override void Run(UIApplication application) => ShowModal(new CreateViews());
}

public class BuilderImportCommand : AddinCommand
{
    /// <summary>
    /// This uses the window's own static Open rather than ShowModal.
    /// </summary>
    protected override void Run(UIApplication application) => BuilderImportWindow.Open();
}

public class DrawFromBuilderCommand : AddinCommand
{
    protected override void Run(UIApplication application) => DrawFromBuilderWindow.Open(application.MainWindowHandle);
}

public class TemplateCuratorCommand : AddinCommand
{
    protected override void Run(UIApplication application) => TemplateCuratorWindow.Open();
}
