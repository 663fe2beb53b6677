/*
 * Revit calls OnStartup once. It reloads AppSettings, stores the Revit sub-version, and plugs two
 * delegates into BuilderBridgeController: one for the server grant check and one for drawing into
 * the active document. Only after that does it build the ribbon from the Buttons table. Each table
 * row becomes a push button that Revit binds to a command class by its full name in this assembly.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using DorleVan.Services;

namespace DorleVan;

/// <summary>
/// The add-in's start: Revit loads it through DorleVan.addin and calls OnStartup, which reads the
/// saved settings, adds the DorleVan ribbon tab with one button per command and joins the Builder
/// bridge to the server's grant check and to the Revit drawing.
/// </summary>
public class DorleVanApp : IExternalApplication
{
    /// <summary>
    /// This is used for the tab and again when each panel is created, so every panel lands on this
    /// tab.
    /// </summary>
    public const string TabName = "DorleVan";

    /// <summary>The ribbon: panel, button name, button text and the command the button runs.</summary>
    private static readonly (string Panel, string Name, string Text, Type Command)[] Buttons =
    {
        ("DorleVan", "Main", "DorleVan", typeof(MainWindowCommand)),
        ("DorleVan", "Settings", "Settings", typeof(SettingsCommand)),
        ("DorleVan", "SettingsWindow", "Settings (dialog)", typeof(SettingsWindowCommand)),
        ("DorleVan", "About", "About", typeof(AboutCommand)),
        ("ETABS", "CsiTools", "CSI Tools", typeof(CsiToolsCommand)),
        ("ETABS", "LinkEtabs", "Link ETABS", typeof(LinkEtabsCommand)),
        ("ETABS", "Sync", "Sync", typeof(SyncCommand)),
        ("ETABS", "Compare", "Compare", typeof(CompareCommand)),
        ("ETABS", "SyncModel", "Sync Model", typeof(SyncModelCommand)),
        ("ETABS", "CompareModel", "Compare Model", typeof(CompareModelCommand)),
        ("Views & Plans", "CreateViews", "Create Views", typeof(CreateViewsCommand)),
        ("Views & Plans", "FramingPlans", "Framing Plans", typeof(FramingPlansCommand)),
        ("Views & Plans", "LoadingPlans", "Loading Plans", typeof(LoadingPlansCommand)),
        ("Views & Plans", "ColumnsAxes", "Columns & Axes", typeof(ColumnsAxesCommand)),
        ("Views & Plans", "ColumnDetails", "Column Details", typeof(ColumnDetailsCommand)),
        ("Views & Plans", "ViewsSheets", "Views & Sheets", typeof(ViewsSheetsCommand)),
        ("Builder", "BuilderImport", "Import Builder File", typeof(BuilderImportCommand)),
        ("Builder", "DrawFromBuilder", "Draw from Builder", typeof(DrawFromBuilderCommand)),
        ("Templates", "TemplateCurator", "Template Curator", typeof(TemplateCuratorCommand)),
    };

    public Result OnStartup(UIControlledApplication application)
    {
        AppSettings.Reload();
        BuildContext.RevitSubVersion = application.ControlledApplication.SubVersionNumber;
        // These are assigned as method groups, so the bridge calls these methods directly whenever
        // it checks a grant or draws a package.
        BuilderBridgeController.ValidateGrantAsync = IDM.ControlID.ValidateBridgeGrantAsync;
        BuilderBridgeController.DrawPackage = BuilderImportWriter.DrawIntoActiveDocument;

        application.CreateRibbonTab(TabName);
        // PushButtonData needs the assembly path together with the command's full type name. Revit
        // uses both to load the command class when the button is clicked.
        string assembly = typeof(DorleVanApp).Assembly.Location;
        // GroupBy keeps the order in which each panel name first appears, giving five panels from
        // left to right: DorleVan, ETABS, Views & Plans, Builder, Templates.
        foreach (var panelButtons in Buttons.GroupBy(b => b.Panel))
        {
            RibbonPanel panel = application.CreateRibbonPanel(TabName, panelButtons.Key);
            foreach (var button in panelButtons)
                panel.AddItem(new PushButtonData(button.Name, button.Text, assembly, button.Command.FullName));
        }
        return Result.Succeeded;
    }

    /// <summary>
    /// Startup opens nothing that needs closing, so shutdown just reports success.
    /// </summary>
    public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
}
