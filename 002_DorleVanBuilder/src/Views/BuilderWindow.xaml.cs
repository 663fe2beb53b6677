/*
 * Code-behind for the main Builder window. The constructor subscribes to the view-model's request
 * events, and most handlers then open a sub-window, run an export, or start, open or save a
 * project. Unsaved-change checks for closing, opening another project and a Windows sign-out all
 * go through ConfirmProceedWithUnsavedChanges. That method leaves the decision to the static
 * ResolveUnsavedChangesChoice, and DoSave, DoSaveAs and SaveToPath do the writing. Three flags
 * shared by the close and session-ending handlers keep the prompt and the protected-session end
 * from running twice when the window is re-closed. Exports that begin a protected action run their
 * input checks first and finish every path through the handle's CompleteAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorleVan.Builder.Services;
using DorleVan.Builder.Services.ProtectedSessions;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Diagnostics;
using DorleVan.Builder.Services.Licensing;

namespace DorleVan.Builder.Views;

public partial class BuilderWindow : Window
{
    // Non-modal — shared so bridge notifications can update it
    private StructurePlansWindow? _structurePlansWindow;

    // IPC pipe server, started once the window has loaded
    private Services.BuilderBridge.BuilderBridgePipeServer? _bridgePipeServer;

    // True once the active protected session has been ended on this window's
    // close path. Prevents ending it twice when the window is re-closed.
    private bool _sessionCleanupDone = false;

    // True once unsaved changes have been confirmed away (Save / Don't Save
    // chosen) on this window's close or sign-out path. Prevents a second
    // dialog if the close handler is re-entered — e.g. when the window is
    // re-closed after the protected session has ended.
    private bool _unsavedChangesGuardDone = false;

    // True while the unsaved-changes dialog is open for a Windows sign-out
    // (WM_QUERYENDSESSION). Kept separate from _unsavedChangesGuardDone so a
    // cancelled sign-out still prompts again on the next attempt.
    private bool _sessionEndingInProgress = false;

    /// <summary>
    /// Sets up the window in a fixed order: components first, so DataContext exists; then the
    /// view-model request events; then the load and close hooks; and last the application-wide
    /// SessionEnding hook, which the lambda on Closed detaches again.
    /// </summary>
    public BuilderWindow()
    {
        InitializeComponent();
        // Handlers are wired only when the DataContext created by InitializeComponent is a
        // BuilderViewModel. With any other DataContext, no request event reaches this window.
        if (DataContext is BuilderViewModel vm)
        {
            vm.OpenQuickStartRequested     += OnOpenQuickStart;
            vm.OpenGridManagerRequested    += OnOpenGridManager;
            vm.OpenLevelManagerRequested   += OnOpenLevelManager;
            vm.OpenStructurePlansRequested += OnOpenStructurePlans;
            vm.OpenUsageManagerRequested        += OnOpenUsageManager;
            vm.OpenMaterialLibraryRequested     += OnOpenMaterialLibrary;
            vm.OpenElementMaterialSettingsRequested += OnOpenElementMaterialSettings;
            vm.OpenRebarSizesRequested          += OnOpenRebarSizes;
            vm.OpenRftSettingsRequested         += OnOpenRftSettings;
            vm.ExportRevitJsonRequested         += OnExportRevitJson;
            vm.ExportToEtabsRequested           += OnExportToEtabs;
            vm.ExportToEtabsMaterialsRequested  += OnExportToEtabsMaterials;
            vm.ExportEtabsDatabaseRequested          += OnExportEtabsDatabase;
            vm.ExportEtabsDatabaseWithLoadsRequested += OnExportEtabsDatabaseWithLoads;
            vm.OpenLoadingPlansRequested        += OnOpenLoadingPlans;
            vm.OpenLoadPatternsRequested                += OnOpenLoadPatterns;
            vm.OpenUsageLoadPatternMappingRequested     += OnOpenUsageLoadPatternMapping;
            vm.OpenLoadCombinationsRequested            += OnOpenLoadCombinations;
            vm.OpenLineLoadsRequested                   += OnOpenLineLoads;
            vm.OpenSeismicWindRequested                 += OnOpenSeismicWind;
            vm.OpenProjectParametersRequested           += OnOpenProjectParameters;
            vm.OpenRevitMappingRequested                += OnOpenRevitMapping;
            vm.OpenCoverSettingsRequested               += OnOpenCoverSettings;
            vm.OpenPropertyModifiersRequested           += OnOpenPropertyModifiers;
            vm.OpenReinforcementRatioRequested          += OnOpenReinforcementRatio;
            vm.OpenPierSpandrelRequested                += OnOpenPierSpandrel;
            vm.OpenDiaphragmRequested                   += OnOpenDiaphragm;
            vm.OpenPDeltaRequested                      += OnOpenPDelta;
            vm.OpenMassSourceRequested                  += OnOpenMassSource;
            vm.OpenDrawingOutputSetupRequested          += OnOpenDrawingOutputSetup;
            vm.OpenColumnGroupingRequested              += OnOpenColumnGrouping;
            // Unlike the other subscriptions, this one is a lambda that starts the static async
            // write and discards its Task, so the view-model's raise returns at once. It captures
            // the view-model and this window, which becomes the owner of the write's dialogs.
            vm.EtabsWriteFullModelRequested             += () => _ = DoEtabsWriteFullModelAsync(vm, this);
            vm.OpenBaseRestraintRequested               += OnOpenBaseRestraint;
            vm.NewProjectRequested                      += OnNewProject;
            vm.OpenProjectRequested                     += OnOpenProject;
            vm.SaveProjectRequested                     += OnSaveProject;
            vm.SaveAsProjectRequested                   += OnSaveAsProject;
            // Marks the state that exists right after construction as the clean baseline, so
            // HasUnsavedChanges reports only edits made after the window opened.
            vm.MarkProjectStateClean();
        }

        // The bridge pipe server is created on Loaded, after the view-model is in place, and it is
        // stopped on the first pass through OnBuilderWindowClosing.
        Loaded += (_, _) => StartBridgePipeServer();
        Closing += OnBuilderWindowClosing;

        // A Windows sign-out or shutdown bypasses the normal close path, so
        // hook SessionEnding to give the user a chance to save first.
        var sessionApp = System.Windows.Application.Current;
        if (sessionApp != null)
        {
            sessionApp.SessionEnding += OnSessionEnding;
            // Application.Current outlives this window, so without this detach the application
            // would keep calling OnSessionEnding on a closed window.
            Closed += (_, _) =>
            {
                try { sessionApp.SessionEnding -= OnSessionEnding; }
                catch { /* already detached */ }
            };
        }
    }

    /// <summary>
    /// Windows asks each running application before a sign-out or shutdown, and setting e.Cancel
    /// asks it to keep the session alive. Leaving e.Cancel unset lets the session end.
    /// </summary>
    private void OnSessionEnding(object sender, SessionEndingCancelEventArgs e)
    {
        // Windows can raise SessionEnding more than once for a single
        // shutdown. Block re-entry while the dialog is open, and skip the
        // prompt once the user has already chosen Save / Don't Save.
        if (_sessionEndingInProgress) { e.Cancel = true; return; }
        // When Save or Don't Save was already chosen on the close path or an earlier
        // session-ending pass, the event passes with no prompt and no cancel.
        if (_unsavedChangesGuardDone) return;

        _sessionEndingInProgress = true;
        try
        {
            // Cancelling here keeps the session alive so the user can save
            // first and sign out again.
            bool proceed;
            try
            {
                // The same Save / Don't Save / Cancel flow as a window close, with the phrase
                // picked from the reason. For example, ReasonSessionEnding.Shutdown reads "before
                // shutting Windows down?".
                proceed = ConfirmProceedWithUnsavedChanges(SessionEndingActionPhrase(e.ReasonSessionEnding));
            }
            catch (Exception ex)
            {
                // The prompt failed: cancel the sign-out rather than lose
                // work, and tell the user why.
                e.Cancel = true;
                try
                {
                    DorleVanDialog.Show(this,
                        "Windows is ending your session, but DorleVan Builder could " +
                        "not check for unsaved changes:\n" + ex.Message +
                        "\n\nSign-out has been cancelled so your work is not lost. " +
                        "Save your project, then sign out again.",
                        "DorleVan Builder",
                        MessageBoxButton.OK,
                        DorleVanDialogIcon.Warning);
                }
                catch
                {
                    // The notice is best-effort.
                }
                return;
            }

            // Cancel in the dialog, or a save that was cancelled or failed, gives false here, and
            // the sign-out is refused so the user stays in Builder.
            if (!proceed)
            {
                e.Cancel = true;
                return;
            }

            // Marks the choice as made, so a close that follows the sign-out does not ask again.
            _unsavedChangesGuardDone = true;

            // Re-arm the guard once the dispatcher is idle, so a sign-out
            // that does not complete still prompts on a later close.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(() => _unsavedChangesGuardDone = false));
        }
        finally
        {
            // Cleared on every exit, including the early returns, so the next SessionEnding is not
            // treated as re-entry.
            _sessionEndingInProgress = false;
        }
    }

    // User-facing verb phrase used in the unsaved-changes dialog text, so the
    // same dialog works for both a normal window close and a forced Windows
    // sign-out / shutdown.
    internal static string SessionEndingActionPhrase(ReasonSessionEnding reason)
        => reason == ReasonSessionEnding.Shutdown
            ? "shutting Windows down"
            : "signing out of Windows";

    /// <summary>
    /// async void is required by the Closing event's signature. Any cancellation has to be set on e
    /// before the first await, because WPF reads e.Cancel as soon as the handler returns at that
    /// await. The handler runs twice when a protected session is active. The first pass cancels,
    /// ends the session and calls Close. The second pass skips the prompt and the session end
    /// because both flags are then set.
    /// </summary>
    private async void OnBuilderWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // Skipped when a session-ending choice or an earlier close pass has already settled
        // unsaved changes.
        if (!_unsavedChangesGuardDone)
        {
            bool proceed;
            try
            {
                proceed = ConfirmCloseWithUnsavedChanges();
            }
            catch (Exception ex)
            {
                // Never trap the user in Builder if the prompt itself fails:
                // warn and close anyway.
                DorleVanDialog.Show(this,
                    "Could not check for unsaved changes before closing:\n" + ex.Message +
                    "\n\nBuilder will close. Any unsaved work may be lost.",
                    "Close Builder",
                    MessageBoxButton.OK,
                    DorleVanDialogIcon.Warning);
                // A failing prompt counts as consent to close, so the guard is set below and the
                // close continues.
                proceed = true;
            }
            if (!proceed)
            {
                e.Cancel = true;
                return;
            }
            // Set before the await further down, so the re-entrant Close does not prompt a second
            // time.
            _unsavedChangesGuardDone = true;
        }

        // Runs on every pass. The second call finds the field already null and does nothing.
        StopBridgePipeServer();

        if (_sessionCleanupDone) return;
        // With no active protected session, nothing needs ending and the close goes ahead on this
        // pass.
        if (!ProtectedSessionManager.Instance.HasActiveSession) return;

        // Active grant — defer close until the session end completes (or
        // fails gracefully), then re-close.
        e.Cancel = true;

        try
        {
            // Any exception is swallowed below, and _sessionCleanupDone is still set, so a failed
            // session end never leaves the window unable to close.
            await ProtectedSessionManager.Instance.EndActiveSessionBestEffortAsync();
        }
        catch
        {
            // Never block close on a logout failure.
        }

        _sessionCleanupDone = true;
        // Raises Closing again. This time both flags are set, so the handler returns without
        // cancelling and the window really closes.
        Close();
    }

    private bool ConfirmCloseWithUnsavedChanges()
        => ConfirmProceedWithUnsavedChanges("closing");

    /// <summary>
    /// If the active project has unsaved changes, ask Save / Don't Save / Cancel
    /// (saving first when asked, and proceeding only if that save was not
    /// cancelled); otherwise, or on Don't Save, proceed silently.
    /// <paramref name="actionPhrase"/> is interpolated into the dialog text
    /// and must read naturally after "Save changes to “…” before ".
    ///
    /// Used for a normal window close (<see cref="ConfirmCloseWithUnsavedChanges"/>),
    /// for opening another project, and for a forced Windows sign-out /
    /// shutdown, which bypasses the normal close event and is checked via
    /// <see cref="OnSessionEnding"/>.
    /// </summary>
    private bool ConfirmProceedWithUnsavedChanges(string actionPhrase)
    {
        // Without a BuilderViewModel there is no project to lose, so the action proceeds with no
        // prompt.
        if (DataContext is not BuilderViewModel vm) return true;
        // HasUnsavedChanges is read before the dialog is built, and the prompt and save delegates
        // run only when ResolveUnsavedChangesChoice calls them. A save through DoSave falls back
        // to Save As when the project has no file path yet.
        return ResolveUnsavedChangesChoice(
            vm.HasUnsavedChanges(),
            () => DorleVanDialog.Show(this,
                $"Save changes to “{vm.ProjectDisplayName}” before {actionPhrase}?\n\n" +
                "If you don't save, your changes will be lost.",
                "DorleVan Builder",
                MessageBoxButton.YesNoCancel,
                DorleVanDialogIcon.Warning,
                "Save",
                "Don't Save"),
            () => DoSave(vm));
    }

    /// <summary>
    /// Pure decision core of <see cref="ConfirmProceedWithUnsavedChanges"/>,
    /// internal so every save path can be tested without WPF dialogs.
    /// </summary>
    /// <param name="prompt">Shows the Save / Don't Save / Cancel dialog; returns its result.</param>
    /// <param name="save">Attempts the save; returns false if it was cancelled
    /// or failed (the caller must not proceed).</param>
    internal static bool ResolveUnsavedChangesChoice(
        bool hasUnsavedChanges,
        Func<MessageBoxResult> prompt,
        Func<bool> save)
    {
        // A clean project proceeds at once, so neither delegate runs and no dialog appears.
        if (!hasUnsavedChanges) return true;
        // Yes gives the save's own result: a Save As dialog that is cancelled, or a write that
        // fails, returns false and blocks the action. No proceeds without saving. Cancel, and any
        // other result such as None, blocks it.
        return prompt() switch
        {
            MessageBoxResult.Yes => save(),
            MessageBoxResult.No  => true,
            _                    => false,
        };
    }

    // ── bridge pipe server ────────────────────────────────────────────────────

    private void StartBridgePipeServer()
    {
        // A missing view-model or any exception from construction or Start leaves
        // _bridgePipeServer null or unstarted, and the window carries on without the bridge.
        try
        {
            if (DataContext is not BuilderViewModel vm) return;
            // The server gets the view-model and this window's Dispatcher, and it is given no
            // other state.
            _bridgePipeServer = new Services.BuilderBridge.BuilderBridgePipeServer(vm, Dispatcher);
            _bridgePipeServer.Start();
        }
        catch { /* never block Builder startup on a pipe failure */ }
    }

    private void StopBridgePipeServer()
    {
        // Only Stop is guarded. Dispose runs unguarded after it, and clearing the field makes
        // later calls, such as the second closing pass, do nothing.
        try { _bridgePipeServer?.Stop(); } catch { /* best-effort */ }
        _bridgePipeServer?.Dispose();
        _bridgePipeServer = null;
    }

    private void OnOpenQuickStart(QuickStartViewModel qsVm)
    {
        new QuickStartWindow { DataContext = qsVm, Owner = this }.ShowDialog();
    }

    private void OnOpenGridManager(GridManagerViewModel gridVm)
    {
        var win = new GridManagerWindow { DataContext = gridVm, Owner = this };
        win.ShowDialog();
    }

    private void OnOpenLevelManager(LevelManagerViewModel levelVm)
    {
        var win = new LevelManagerWindow { DataContext = levelVm, Owner = this };
        win.ShowDialog();
    }

    /// <summary>
    /// Opens the plans window non-modally and keeps it in _structurePlansWindow, so the 3D
    /// selection and plan-refresh events from the view-model can be forwarded to it while it is
    /// open.
    /// </summary>
    private void OnOpenStructurePlans(StructurePlansViewModel spVm)
    {
        var win = new StructurePlansWindow { DataContext = spVm, Owner = this };
        _structurePlansWindow = win;

        // Direct cast: this handler assumes the DataContext is a BuilderViewModel, which holds
        // whenever the constructor wired this event.
        var builderVm = (BuilderViewModel)DataContext;

        // 3D button opens the Builder 3D view.
        win.Open3DAction = () => builderVm.Show3DViewCommand.Execute(null);

        // Bridge subscriptions
        builderVm.ElementSelected3D   += OnElementSelected3D;
        builderVm.ElementDeselected3D += OnElementDeselected3D;
        builderVm.PlanRefreshRequested += OnPlanRefreshRequested;

        // Undoes exactly the three subscriptions made above and clears the shared field, so the
        // forwarding handlers stop reaching this window once it is closed.
        win.Closed += (_, _) =>
        {
            builderVm.ElementSelected3D   -= OnElementSelected3D;
            builderVm.ElementDeselected3D -= OnElementDeselected3D;
            builderVm.PlanRefreshRequested -= OnPlanRefreshRequested;
            _structurePlansWindow = null;
        };

        win.Show();
    }

    /// <summary>
    /// The three forwarding handlers copy the field into a local first, then act only when a plans
    /// window exists and is visible. An event raised while no plans window is shown is dropped.
    /// </summary>
    private void OnElementSelected3D(string type, string id)
    {
        var win = _structurePlansWindow;
        if (win is not null && win.IsVisible)
            win.SetExternalSelection(type, id);
    }

    private void OnElementDeselected3D()
    {
        var win = _structurePlansWindow;
        if (win is not null && win.IsVisible)
            win.ClearExternalSelection();
    }

    private void OnPlanRefreshRequested()
    {
        var win = _structurePlansWindow;
        if (win is not null && win.IsVisible)
            win.ForceDrawPlan();
    }

    private void OnOpenUsageManager(UsageManagerViewModel uvm)
    {
        var win = new UsageManagerWindow { DataContext = uvm, Owner = this };
        win.ShowDialog();
    }

    private void OnOpenMaterialLibrary(MaterialLibraryViewModel libVm)
    {
        new MaterialLibraryWindow(libVm) { Owner = this }.ShowDialog();
    }

    private void OnOpenElementMaterialSettings(ElementMaterialSettingsViewModel settingsVm)
    {
        new ElementMaterialSettingsWindow(settingsVm) { Owner = this }.ShowDialog();
    }

    private void OnOpenRebarSizes(RebarSizesViewModel rebarVm)
    {
        new RebarSizesWindow(rebarVm) { Owner = this }.ShowDialog();
    }

    /// <summary>
    /// Shown non-modally, unlike the rebar sizes dialog that shares the same view-model, so the
    /// panel stays open while the main window is in use.
    /// </summary>
    private void OnOpenRftSettings(RebarSizesViewModel rebarVm)
    {
        // RFT Settings opens as a non-modal panel.
        new RftSettingsWindow(rebarVm) { Owner = this }.Show();
    }

    /// <summary>
    /// async void event handler for the Revit JSON export. Level and grid checks run before a
    /// protected action is begun. Once a handle exists, every exit calls CompleteAsync: true only
    /// after the file is written and the summary is shown, false on cancel, refusal or exception.
    /// </summary>
    private async void OnExportRevitJson(
        string projectName,
        System.Collections.Generic.IReadOnlyList<BuilderGrid> xGrids,
        System.Collections.Generic.IReadOnlyList<BuilderGrid> yGrids,
        System.Collections.Generic.IReadOnlyList<BuilderLevel> levels,
        System.Collections.Generic.IReadOnlyList<Elements.Columns.ColumnElement> columns,
        System.Collections.Generic.IReadOnlyList<Elements.Beams.BeamElement> beams)
    {
        // Levels are checked before grids, so a project with neither reports only the missing
        // levels.
        if (levels.Count == 0)
        {
            DorleVanDialog.Show("No levels are defined. Please define levels before exporting.",
                "Export Revit JSON", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        // Either grid direction is enough. For example, three X grids and no Y grids pass.
        if (xGrids.Count == 0 && yGrids.Count == 0)
        {
            DorleVanDialog.Show("No grids are defined. Please define grids before exporting.",
                "Export Revit JSON", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        ProtectedActionHandle? handle = await ProtectedActionRunner.BeginAsync(
            "builder.export.revit",
            LorriVioduct.Builder,
            LicenseSessionType.Ultimate,
            this);
        // A null handle means the protected action was not started, so nothing is exported and
        // nothing is completed.
        if (handle == null) return;

        try
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Export Revit JSON",
                Filter = "Revit JSON (*.dorlevan-revit.json)|*.dorlevan-revit.json",
                FileName = projectName + ".dorlevan-revit.json",
                DefaultExt = ".dorlevan-revit.json",
            };

            // Closing the save dialog without choosing a file completes the action as
            // unsuccessful.
            if (BuilderFileDialogs.ShowFileDialog(dlg, this) != true)
            {
                await handle.CompleteAsync(false, "Builder Revit Export", "DorleVan.Builder");
                return;
            }

            if (DataContext is not BuilderViewModel vm)
            {
                await handle.CompleteAsync(false, "Builder Revit Export", "DorleVan.Builder");
                return;
            }

            // The project identity is ensured before the export model is built and is passed to
            // BuildExport.
            string identity = ProjectIdentityService.EnsureProjectIdentity(vm);

            BuildExportResult build = BuilderProjectPackageProvider.BuildExport(vm, identity);

            // A non-null message refuses the export after the model is built but before any file
            // is written, and the message is shown to the user as it is.
            string? validationError = FoundationRefusalRules.ExportRefusalMessage(build.Model);
            if (validationError != null)
            {
                DorleVanDialog.Show(validationError, "Export Revit JSON",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                await handle.CompleteAsync(false, "Builder Revit Export", "DorleVan.Builder");
                return;
            }

            // The file is written only after the refusal check. Whatever is thrown while writing
            // or building is handled by the catch below.
            RevitJsonExportService.WriteExportFile(build.Model, dlg.FileName);

            // The summary reports level and grid counts from the built model and element counts
            // from the build result, then lists any warnings after a blank line.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Export complete.");
            sb.AppendLine();
            sb.AppendLine($"Levels exported:  {build.Model.Levels.Count}");
            sb.AppendLine($"Grids exported:   {build.Model.Grids.Count}");
            sb.AppendLine($"User grids:       {build.Model.UserGrids.Count}");
            sb.AppendLine($"Columns exported: {build.ColsExported}");
            sb.AppendLine($"Columns skipped:  {build.ColsSkipped}");
            sb.AppendLine($"Beams exported:   {build.BeamsExported}");
            sb.AppendLine($"Beams skipped:    {build.BeamsSkipped}");
            sb.AppendLine($"Walls exported:   {build.WallsExported}");
            sb.AppendLine($"Ret. walls:       {build.RetWallsExported}");
            sb.AppendLine($"Slabs exported:   {build.SlabsExported}");
            sb.AppendLine($"Openings:         {build.OpeningsExported}");
            sb.AppendLine($"Foundations:      {build.FoundsExported}");
            sb.AppendLine($"Piles exported:   {build.PilesExported}");

            if (build.Warnings.Count > 0)
            {
                sb.AppendLine();
                foreach (var w in build.Warnings)
                    sb.AppendLine(w);
            }

            DorleVanDialog.Show(sb.ToString().TrimEnd(), "Export Revit JSON",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            await handle.CompleteAsync(true, "Builder Revit Export", "DorleVan.Builder");
        }
        catch (Exception ex)
        {
            // Any exception from building, validating or writing ends in an error dialog and an
            // unsuccessful completion.
            DorleVanDialog.Show($"Export failed:\n{ex.Message}",
                "Export Revit JSON", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            await handle.CompleteAsync(false, "Builder Revit Export", "DorleVan.Builder");
        }
    }

    /// <summary>
    /// Writes only grids and levels to a workbook. Input validation runs before the file dialog,
    /// and no protected action is begun for this export.
    /// </summary>
    private void OnExportToEtabs(
        System.Collections.Generic.IReadOnlyList<BuilderGrid> xGrids,
        System.Collections.Generic.IReadOnlyList<BuilderGrid> yGrids,
        System.Collections.Generic.IReadOnlyList<BuilderLevel> levels)
    {
        var service = new BuilderReportService();
        var result  = service.ValidateInputs(xGrids, yGrids, levels);
        if (!result.IsValid)
        {
            DorleVanDialog.Show(result.Message, "Export to ETABS — Validation Error",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title      = "Save ETABS Excel File",
            Filter     = "Excel Workbook (*.xlsx)|*.xlsx",
            FileName   = "DorleVan_ETABS_Grids_Stories.xlsx",
            DefaultExt = ".xlsx",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        // Cancelling the file dialog returns quietly, with no message.
        if (DorleVan.Builder.Services.BuilderFileDialogs.ShowFileDialog(dlg, this) != true) return;
        try
        {
            service.ExportWorkbook(xGrids, yGrids, levels, dlg.FileName);
            DorleVanDialog.Show($"ETABS Excel file saved successfully:\n{dlg.FileName}", "Export to ETABS",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            DorleVanDialog.Show($"Export failed:\n{ex.Message}", "Export to ETABS — Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// async void handler for the geometry-only database export. It snapshots the project into
    /// local lists before the protected action begins, so an early validation failure leaves
    /// nothing to complete.
    /// </summary>
    private async void OnExportEtabsDatabase(string projectName)
    {
        var bvm  = DataContext as BuilderViewModel;
        var levs = bvm?.Levels.ToList() ?? new();
        // Fewer than two levels, including a missing view-model that yields an empty list, stops
        // the export before any protected action.
        if (levs.Count < 2)
        {
            DorleVanDialog.Show("At least two levels are required for ETABS Database export.", "Export ETABS Database",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var xGrids            = bvm?.XGrids.ToList()                              ?? new();
        var yGrids            = bvm?.YGrids.ToList()                              ?? new();
        // Element dictionaries are keyed by level, and SelectMany flattens them into one list per
        // element kind across all levels.
        var cols              = bvm?.ColumnsByLevel.SelectMany(kv => kv.Value).ToList() ?? new();
        var beams             = bvm?.BeamsByLevel.SelectMany(kv => kv.Value).ToList()   ?? new();
        var walls             = bvm?.WallsByLevel.SelectMany(kv => kv.Value).ToList()   ?? new();
        var retWalls          = bvm?.RetainingWallsByLevel.SelectMany(kv => kv.Value).ToList() ?? new();
        // The dictionaries and collections from here down are passed through as the view-model's
        // own objects, not copies. The empty fallbacks are used only when there is no
        // BuilderViewModel.
        var slabsByLev        = bvm?.SlabsByLevel    ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Elements.Slabs.SlabElement>>();
        var openingsByLev     = bvm?.OpeningsByLevel ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SlabOpening>>();
        var foundationsByLev  = bvm?.FoundationsByLevel ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FoundationElement>>();
        var concreteMaterials = bvm?.ConcreteMaterials ?? new System.Collections.ObjectModel.ObservableCollection<ConcreteMaterial>();
        var rebarMaterials    = bvm?.RebarMaterials    ?? new System.Collections.ObjectModel.ObservableCollection<RebarMaterial>();
        var steelMaterials    = bvm?.SteelMaterials    ?? new System.Collections.ObjectModel.ObservableCollection<SteelMaterial>();
        var rebarSizes        = bvm?.RebarSizes        ?? new System.Collections.ObjectModel.ObservableCollection<RebarSize>();
        var loadPatterns      = bvm?.LoadPatterns      ?? new System.Collections.ObjectModel.ObservableCollection<LoadPatternDefinition>();

        ProtectedActionHandle? handle = await ProtectedActionRunner.BeginAsync(
            "builder.export.etabs",
            LorriVioduct.Builder,
            LicenseSessionType.Ultimate,
            this);
        // A null handle means the protected action was not started, so the export stops with
        // nothing to complete.
        if (handle == null) return;

        try
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title      = "Save ETABS Database Excel",
                Filter     = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName   = $"{projectName}_ETABS_Import.xlsx",
                DefaultExt = ".xlsx",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };

            // Cancelling the save dialog completes the action as unsuccessful.
            if (BuilderFileDialogs.ShowFileDialog(dlg, this) != true)
            {
                await handle.CompleteAsync(false, "Builder ETABS Export", "DorleVan.Builder");
                return;
            }

            // The six export-setting flags select which parts the exporter writes. Without a
            // view-model every flag is false.
            var selectedSections = EtabsExporter.BuildNameFilter(
                bvm?.ExportSettings.EtabsStories ?? false,
                bvm?.ExportSettings.EtabsGrids ?? false,
                bvm?.ExportSettings.EtabsMaterials ?? false,
                bvm?.ExportSettings.EtabsLoadPatternsAndCases ?? false,
                bvm?.ExportSettings.EtabsGeometry ?? false,
                bvm?.ExportSettings.EtabsSectionDefinitions ?? false);

            // The false argument together with the two nulls for usage definitions and load
            // mappings makes this the geometry-only export. OnExportEtabsDatabaseWithLoads passes
            // true and both collections instead.
            var result = EtabsExporter.ExportToWorkbook(
                projectName, xGrids, yGrids, levs,
                cols, beams, walls, retWalls,
                slabsByLev, foundationsByLev,
                concreteMaterials, dlg.FileName,
                false,
                openingsByLev,
                null,
                null,
                loadPatterns,
                rebarSizes,
                rebarMaterials,
                steelMaterials,
                bvm?.ElementMaterialSettings,
                selectedSections,
                bvm?.PropertyModifiers);

            var sb = new System.Text.StringBuilder();
            sb.AppendLine("ETABS Database export complete.");
            sb.AppendLine();
            sb.AppendLine($"Stories exported:    {result.StoriesExported}");
            sb.AppendLine($"Grids exported:      {result.GridsExported}");
            sb.AppendLine($"Points exported:     {result.PointsExported}");
            sb.AppendLine($"Column frames:       {result.ColFramesExported}");
            sb.AppendLine($"Beam frames:         {result.BeamFramesExported}");
            sb.AppendLine($"Slabs exported:      {result.SlabsExported}");
            sb.AppendLine($"Walls exported:      {result.WallsExported}");
            sb.AppendLine($"Retaining walls:     {result.RetWallsExported}");
            sb.AppendLine($"Rafts exported:      {result.RaftsExported}");
            sb.AppendLine($"Frame sections:      {result.FrameSecsExported}");
            sb.AppendLine($"Area sections:       {result.AreaSecsExported}");

            // Warnings come after the counts, under a heading with their number. For example,
            // three warnings add "Warnings (3):" and then one line for each.
            if (result.Warnings.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine($"Warnings ({result.Warnings.Count}):");
                foreach (var w in result.Warnings)
                    sb.AppendLine(w);
            }

            DorleVanDialog.Show(sb.ToString().TrimEnd(), "Export ETABS Database",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            await handle.CompleteAsync(true, "Builder ETABS Export", "DorleVan.Builder");
        }
        catch (Exception ex)
        {
            // Any exception from the exporter shows the message and completes the action as
            // unsuccessful.
            DorleVanDialog.Show($"Export failed:\n{ex.Message}",
                "Export ETABS Database", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            await handle.CompleteAsync(false, "Builder ETABS Export", "DorleVan.Builder");
        }
    }

    /// <summary>
    /// Same flow as OnExportEtabsDatabase, but the loads flag is set, and usage definitions and
    /// load mappings are passed, so area loads are written as well.
    /// </summary>
    private async void OnExportEtabsDatabaseWithLoads(string projectName)
    {
        var bvm    = DataContext as BuilderViewModel;
        var levs   = bvm?.Levels.ToList()                            ?? new();
        var xGrids = bvm?.XGrids.ToList()                            ?? new();
        var yGrids = bvm?.YGrids.ToList()                            ?? new();
        var cols   = bvm?.ColumnsByLevel.SelectMany(kv => kv.Value).ToList() ?? new();
        var beams  = bvm?.BeamsByLevel.SelectMany(kv => kv.Value).ToList()   ?? new();
        var walls  = bvm?.WallsByLevel.SelectMany(kv => kv.Value).ToList()   ?? new();
        var rw     = bvm?.RetainingWallsByLevel.SelectMany(kv => kv.Value).ToList() ?? new();
        var slabsByLev    = bvm?.SlabsByLevel    ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Elements.Slabs.SlabElement>>();
        var openingsByLev = bvm?.OpeningsByLevel ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SlabOpening>>();
        var foundsByLev   = bvm?.FoundationsByLevel ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FoundationElement>>();
        var concMat       = bvm?.ConcreteMaterials ?? new System.Collections.ObjectModel.ObservableCollection<ConcreteMaterial>();
        var rebarMat      = bvm?.RebarMaterials    ?? new System.Collections.ObjectModel.ObservableCollection<RebarMaterial>();
        var steelMat      = bvm?.SteelMaterials    ?? new System.Collections.ObjectModel.ObservableCollection<SteelMaterial>();
        var rebarSizesCol = bvm?.RebarSizes        ?? new System.Collections.ObjectModel.ObservableCollection<RebarSize>();
        var defs          = bvm?.UsageDefinitions  ?? new System.Collections.ObjectModel.ObservableCollection<SlabUsageDefinition>();
        var maps          = bvm?.UsageLoadMappings ?? new System.Collections.ObjectModel.ObservableCollection<UsageLoadPatternMapping>();
        var loadPats      = bvm?.LoadPatterns      ?? new System.Collections.ObjectModel.ObservableCollection<LoadPatternDefinition>();

        // The level check comes after the snapshot here but still before any protected action, so
        // too few levels leaves nothing to complete.
        if (levs.Count < 2)
        {
            DorleVanDialog.Show("At least two levels are required for ETABS export.", "Export ETABS + Loads",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Warn about slabs whose usage has no load definition
        var invalidSlabs = slabsByLev.Values.SelectMany(v => v).ToList()
                                     .Where(s => defs.All(u => !string.Equals(u.Name, s.Geometry.UsageName, StringComparison.OrdinalIgnoreCase)))
                                     .ToList();
        // A slab counts when no usage definition's name equals its usage name, ignoring case. For
        // example, with definitions "Office" and "Roof", a slab marked "office" matches, and one
        // marked "Parking" is counted. With no definitions at all, every slab is counted. The
        // warning is informational and the export continues.
        if (invalidSlabs.Count > 0)
            DorleVanDialog.Show($"{invalidSlabs.Count} slab(s) have a usage not found in load definitions. " +
                                 "Export will continue with warnings for those slabs.",
                                "Export ETABS + Loads",
                                MessageBoxButton.OK, MessageBoxImage.Warning);

        ProtectedActionHandle? handle = await ProtectedActionRunner.BeginAsync(
            "builder.export.etabs",
            LorriVioduct.Builder,
            LicenseSessionType.Ultimate,
            this);
        // A null handle means the protected action was not started, so the export stops here.
        if (handle == null) return;

        try
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title      = "Save ETABS Database Excel (Geometry + Loads)",
                Filter     = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName   = $"{projectName}_ETABS_Import_Loads.xlsx",
                DefaultExt = ".xlsx",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };

            // Cancelling the save dialog completes the action as unsuccessful.
            if (BuilderFileDialogs.ShowFileDialog(dlg, this) != true)
            {
                await handle.CompleteAsync(false, "Builder ETABS Export (with Loads)", "DorleVan.Builder");
                return;
            }

            var selectedSections = EtabsExporter.BuildNameFilter(
                bvm?.ExportSettings.EtabsStories ?? false,
                bvm?.ExportSettings.EtabsGrids ?? false,
                bvm?.ExportSettings.EtabsMaterials ?? false,
                bvm?.ExportSettings.EtabsLoadPatternsAndCases ?? false,
                bvm?.ExportSettings.EtabsGeometry ?? false,
                bvm?.ExportSettings.EtabsSectionDefinitions ?? false);

            // The true argument, together with defs and maps, asks the exporter to write area
            // loads in addition to geometry.
            var result = EtabsExporter.ExportToWorkbook(
                projectName, xGrids, yGrids, levs,
                cols, beams, walls, rw, slabsByLev, foundsByLev,
                concMat, dlg.FileName,
                true,
                openingsByLev,
                defs,
                maps,
                loadPats,
                rebarSizesCol,
                rebarMat,
                steelMat,
                bvm?.ElementMaterialSettings,
                selectedSections,
                bvm?.PropertyModifiers);

            // This summary shows a smaller set of counts than the geometry-only export and adds
            // the number of area loads written.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("ETABS Database export (Geometry + Loads) complete.");
            sb.AppendLine();
            sb.AppendLine($"Stories exported:    {result.StoriesExported}");
            sb.AppendLine($"Grids exported:      {result.GridsExported}");
            sb.AppendLine($"Points exported:     {result.PointsExported}");
            sb.AppendLine($"Column frames:       {result.ColFramesExported}");
            sb.AppendLine($"Slabs exported:      {result.SlabsExported}");
            sb.AppendLine($"Walls exported:      {result.WallsExported}");
            sb.AppendLine($"Area loads written:  {result.AreaLoadsExported}");

            if (result.Warnings.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine($"Warnings ({result.Warnings.Count}):");
                foreach (var w in result.Warnings)
                    sb.AppendLine(w);
            }

            DorleVanDialog.Show(sb.ToString().TrimEnd(), "Export ETABS + Loads",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            await handle.CompleteAsync(true, "Builder ETABS Export (with Loads)", "DorleVan.Builder");
        }
        catch (Exception ex)
        {
            DorleVanDialog.Show($"Export failed:\n{ex.Message}",
                "Export ETABS + Loads", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            await handle.CompleteAsync(false, "Builder ETABS Export (with Loads)", "DorleVan.Builder");
        }
    }

    /// <summary>
    /// The loading plans window opens non-modally, while the other pattern, combination and load
    /// windows below open as modal dialogs.
    /// </summary>
    private void OnOpenLoadingPlans(LoadingPlansViewModel lpVm)
    {
        new LoadingPlansWindow { DataContext = lpVm, Owner = this }.Show();
    }

    private void OnOpenLoadPatterns(LoadPatternsViewModel lpVm)
    {
        new LoadPatternsWindow { DataContext = lpVm, Owner = this }.ShowDialog();
    }

    private void OnOpenUsageLoadPatternMapping(UsageLoadPatternMappingViewModel mapVm)
    {
        new UsageLoadPatternMappingWindow { DataContext = mapVm, Owner = this }.ShowDialog();
    }

    private void OnOpenLoadCombinations(LoadCombinationsViewModel comboVm)
    {
        new LoadCombinationsWindow { DataContext = comboVm, Owner = this }.ShowDialog();
    }

    private void OnOpenLineLoads(LineLoadsViewModel llVm)
    {
        new LineLoadsWindow { DataContext = llVm, Owner = this }.ShowDialog();
    }

    private void OnOpenSeismicWind(SeismicWindViewModel swVm)
    {
        new SeismicWindWindow { DataContext = swVm, Owner = this }.ShowDialog();
    }

    private void OnOpenProjectParameters(ProjectParametersViewModel ppVm)
    {
        new ProjectParametersWindow { DataContext = ppVm, Owner = this }.ShowDialog();
    }

    private void OnOpenRevitMapping(RevitMappingViewModel revitVm)
    {
        new RevitMappingWindow { DataContext = revitVm, Owner = this }.ShowDialog();
    }

    private void OnOpenCoverSettings(CoverSettingsViewModel csVm)
    {
        new CoverSettingsWindow(csVm) { Owner = this }.ShowDialog();
    }

    private void OnOpenPropertyModifiers(PropertyModifiersViewModel pmVm)
    {
        new PropertyModifiersWindow(pmVm) { Owner = this }.ShowDialog();
    }

    private void OnOpenReinforcementRatio(Models.ProjectParameters pp)
    {
        new ReinforcementRatioWindow { DataContext = pp, Owner = this }.ShowDialog();
    }

    /// <summary>
    /// Builds the pier and spandrel dialog with the view-model's wall naming when one is available,
    /// and falls back to the parameterless constructor otherwise.
    /// </summary>
    private void OnOpenPierSpandrel(Models.ProjectParameters pp)
    {
        // Wall naming lives on the view-model; pass it to the panel when available
        if (DataContext is BuilderViewModel bvm)
        {
            new PierSpandrelWindow(bvm.WallLabelNaming)
            {
                DataContext = pp,
                Owner = this
            }.ShowDialog();
        }
        else
        {
            new PierSpandrelWindow { DataContext = pp, Owner = this }.ShowDialog();
        }
    }

    private void OnOpenColumnGrouping(BuilderViewModel bvm)
    {
        new ColumnGroupingWindow(bvm) { Owner = this }.ShowDialog();
    }

    private void OnOpenDiaphragm(
        Models.DiaphragmSettings settings,
        System.Collections.Generic.IReadOnlyList<string> storyNames)
    {
        new DiaphragmWindow(settings, storyNames) { Owner = this }.ShowDialog();
    }

    private void OnOpenPDelta(
        Models.PDeltaSettings settings,
        System.Collections.Generic.IReadOnlyList<string> patterns)
    {
        new PDeltaWindow(settings, patterns) { Owner = this }.ShowDialog();
    }

    private void OnOpenMassSource(
        Models.MassSourceSettings settings,
        System.Collections.Generic.IReadOnlyList<string> patterns)
    {
        new MassSourceWindow(settings, patterns) { Owner = this }.ShowDialog();
    }

    private void OnOpenDrawingOutputSetup(DrawingOutputSetupViewModel doVm)
    {
        new DrawingOutputSetupWindow { DataContext = doVm, Owner = this }.ShowDialog();
    }

    /// <summary>
    /// Runs three checks in order before the protected action begins: more than one ETABS process,
    /// foundations in the project, and a project identity that cannot be persisted. Each check can
    /// stop the write, and none of them starts a charge. The core build then runs inside a handle
    /// that the finally block always completes. Success needs both a successful result and no
    /// load-assignment errors.
    /// </summary>
    private static async Task DoEtabsWriteFullModelAsync(BuilderViewModel bvm, System.Windows.Window owner)
    {
        // More than one ETABS window running: block before anything is built,
        // charged or sent.
        var multipleEtabs = Services.EtabsDirect.EtabsProcessProbe.ProbeEtabsInstances();
        // When Proceed is false the probe's own message is shown if there is one, and otherwise
        // the fixed text.
        if (!multipleEtabs.Proceed)
        {
            DorleVanDialog.Show(
                multipleEtabs.Message ?? "More than one ETABS window is open. Close the other ETABS windows, keep only the model you want to export, then try again. Nothing was charged.",
                "ETABS Direct — More Than One ETABS Window",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        // A project with foundations is refused before any sign-in or charge.
        var foundationBlock = FoundationGuard.CheckFoundations(
            bvm.FoundationsByLevel.Values.SelectMany(v => v));
        // Any foundation element on any level blocks the write, with the guard's message.
        if (foundationBlock != null)
        {
            DorleVanDialog.Show(foundationBlock,
                "ETABS Direct — Foundations Not Supported",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        // A workspace whose identity cannot be persisted must not start the
        // protected action either, so nothing is charged.
        string identity;
        // Only ProjectIdentityPersistenceException is caught here. Other exceptions from
        // EnsureProjectIdentity leave the returned Task faulted, and the caller's discarded Task
        // does not observe them.
        try
        {
            identity = ProjectIdentityService.EnsureProjectIdentity(bvm);
        }
        catch (ProjectIdentityPersistenceException ex)
        {
            DorleVanDialog.Show(ex.Message + "\n\nThis ETABS Direct write would be billed as an ETABS Session, and it has not been started — so nothing has been charged.", "ETABS Direct — Project Identity Not Saved", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // The identity ensured above is passed to BeginAsync, unlike the Excel exports, which
        // start their actions without one.
        ProtectedActionHandle? handle = await ProtectedActionRunner.BeginAsync(
            "etabs.direct.modeling",
            LorriVioduct.Etabs,
            LicenseSessionType.Advanced,
            owner,
            identity);
        if (handle == null) return; // user cancelled or not allowed

        // Starts false, so an exception before the assignment, or a failed build, completes the
        // action as unsuccessful.
        bool success = false;
        try
        {
            Services.EtabsDirect.ReportResult? result = null;
            try
            {
                result = DoEtabsWriteFullModelCore(bvm);
                // A result that reports success but has even one load-assignment error counts as a
                // failure for completion.
                success = result.Success && result.LoadAssignmentErrors.Count == 0;
                // Persist the earned receipt before the modal report window,
                // so a crash while it is open still leaves it on disk.
                if (success && !handle.PersistEarnedReceipt())
                {
                    // A failed receipt write is only logged. The run still counts as successful,
                    // and the report window still opens.
                    Diagnostics.FatalErrorLog.WriteDiagnostic(
                        nameof(BuilderWindow),
                        "EARNED receipt could not be written to disk before the report window; " +
                        "finalize will retry the write. A crash before finalize completes would " +
                        "leave only an intent receipt for this run.");
                }
            }
            catch (Exception)
            {
                // An exception from the build leaves result null, so no report window opens and
                // the action completes as unsuccessful.
                success = false;
            }

            if (result != null)
            {
                // The report opens modally for every result that was produced, failed builds
                // included. A failure to show it changes nothing about success.
                try { new EtabsDirectReportWindow("ETABS DIRECT — WRITE FULL MODEL REPORT", result.ReportText) { Owner = owner }.ShowDialog(); }
                catch (Exception) { /* report is best-effort */ }
            }
        }
        finally
        {
            // Always complete the protected action, whatever the outcome.
            await handle.CompleteAsync(success, "ETABS Direct Modeling — Full Model", "DorleVan.Builder");
        }
    }

    /// <summary>
    /// Repeats the foundation check so that the core itself returns a blocked result rather than
    /// building a model that has foundations. It then flattens the per-level element dictionaries
    /// and hands all project settings to ModelWriter.BuildModel in one call.
    /// </summary>
    private static Services.EtabsDirect.ReportResult DoEtabsWriteFullModelCore(BuilderViewModel bvm)
    {
        var floundationBlock = FoundationGuard.CheckFoundations(
            bvm.FoundationsByLevel.Values.SelectMany(v => v));
        if (floundationBlock != null)
            return FoundationGuard.BlockedResult(floundationBlock);

        var levels = bvm.Levels;
        var xg     = bvm.XGrids;     var yg = bvm.YGrids;
        var mats   = bvm.ConcreteMaterials; var rebarMats = bvm.RebarMaterials; var steelMats = bvm.SteelMaterials;
        var emSettings = bvm.ElementMaterialSettings;
        // Only the element collections and openings are flattened into lists. The line-load
        // placements stay a lazy sequence, and every other value is the view-model's own object.
        var cols   = bvm.ColumnsByLevel.Values.SelectMany(v => v).ToList();
        var beams  = bvm.BeamsByLevel.Values.SelectMany(v => v).ToList();
        var walls  = bvm.WallsByLevel.Values.SelectMany(v => v).ToList();
        var ret    = bvm.RetainingWallsByLevel.Values.SelectMany(v => v).ToList();
        var slabs  = bvm.SlabsByLevel.Values.SelectMany(v => v).ToList();
        var lpats  = bvm.LoadPatterns;
        var pm     = bvm.PropertyModifiers;
        var cover  = bvm.CoverSettings;
        var naming = bvm.EtabsNaming;
        var lines  = bvm.LineLoads;
        var lplace = bvm.LineLoadPlacementsByLevel.Values.SelectMany(v => v);
        var usages = bvm.UsageDefinitions;
        var rebarSizes = bvm.RebarSizes;
        var allOpenings = bvm.OpeningsByLevel.Values.SelectMany(v => v).ToList();

        // Column group reinforcement choices and the project-wide column reinforcement ratio are
        // passed alongside the selected tie bar id.
        var acceptedReinf = bvm.ColumnGroupAcceptedReinf;
        var selSolutions  = bvm.ColumnGroupSelectedSolutions;
        double colsReinfPct = bvm.ProjectParameters.ColumnsReinfRatioPct;

        string? colTieBarId = bvm.SelectedColumnTieBarId;
        var baseRestraint = bvm.BaseRestraintSettings;
        var diaphragm     = bvm.DiaphragmSettings;
        var pdelta        = bvm.PDeltaSettings;
        var massSource    = bvm.MassSourceSettings;
        var beamsA        = bvm.BeamColumnModeling;
        var drawnGrids    = bvm.DrawnGrids;
        var temperature   = bvm.TemperatureLoad;
        var seismicWind   = bvm.SeismicWind;

        return Services.EtabsDirect.ModelWriter.BuildModel(
            levels, xg, yg, mats, rebarMats, steelMats, emSettings,
            cols, beams, walls, ret, slabs, lpats, pm, cover, naming,
            lines, lplace, usages, rebarSizes, allOpenings,
            bvm.WallReinforcement, acceptedReinf, selSolutions, colsReinfPct, colTieBarId, baseRestraint,
            diaphragm, pdelta, massSource,
            beamsA, drawnGrids, temperature,
            seismicWind);
    }

    private void OnOpenBaseRestraint(BaseRestraintViewModel brVm)
    {
        var win = new BaseRestraintWindow { DataContext = brVm, Owner = this };
        // CloseAction is set before ShowDialog so the view-model can close the modal window from
        // inside the dialog.
        brVm.CloseAction = () => win.Close();
        win.ShowDialog();
    }

    /// <summary>
    /// Asks a plain Yes/No question rather than offering Save, and anything other than Yes leaves
    /// the current project untouched.
    /// </summary>
    private void OnNewProject()
    {
        if (DorleVanDialog.Show(
                "Start a new project?\nAny unsaved changes will be lost.",
                "New Project", MessageBoxButton.YesNo, MessageBoxImage.Question)
            != MessageBoxResult.Yes) return;
        var vm = (BuilderViewModel)DataContext;
        // Resets the project, then takes the fresh state as the clean baseline, so the next close
        // does not prompt about the project that was discarded.
        vm.NewProject();
        // Mark the fresh project clean so the next close does not prompt
        // about work that belonged to the discarded project.
        vm.MarkProjectStateClean();
    }

    /// <summary>
    /// The unsaved-changes check runs before the file dialog, so Save can run, or the user can
    /// cancel, before another file is chosen.
    /// </summary>
    private void OnOpenProject()
    {
        bool proceed;
        try
        {
            proceed = ConfirmProceedWithUnsavedChanges("opening another project");
        }
        catch (Exception ex)
        {
            // If the save-prompt itself fails, proceed without it rather than
            // trapping the user.
            DorleVanDialog.Show(this,
                "Could not check for unsaved changes before opening another project:\n" + ex.Message +
                "\n\nAny unsaved work in the current project may be lost.",
                "Open Project",
                MessageBoxButton.OK,
                DorleVanDialogIcon.Warning);
            proceed = true;
        }
        // A Cancel in the prompt, or a failed save, stops here with the current project unchanged.
        if (!proceed) return;

        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Open DorleVan Builder Project",
            Filter = "DorleVan Builder Project (*.ocb)|*.ocb",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        if (DorleVan.Builder.Services.BuilderFileDialogs.ShowFileDialog(dlg, this) != true) return;
        try
        {
            // If LoadProject throws, ApplyProject is never reached and the current project stays
            // loaded. An error dialog is shown instead.
            var project = ProjectService.LoadProject(dlg.FileName);
            var vm = (BuilderViewModel)DataContext;
            vm.ApplyProject(project, dlg.FileName);
            // Marks the loaded project clean, so only edits made after opening count as unsaved.
            vm.MarkProjectStateClean();
        }
        catch (Exception ex)
        {
            DorleVanDialog.Show($"Failed to open project:\n{ex.Message}",
                "Open Project — Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Both entry points cast DataContext directly and ignore the bool result, which matters only
    /// to ResolveUnsavedChangesChoice through DoSave.
    /// </summary>
    private void OnSaveProject()    => DoSave((BuilderViewModel)DataContext);
    private void OnSaveAsProject()  => DoSaveAs((BuilderViewModel)DataContext);

    private bool DoSave(BuilderViewModel vm)
    {
        var path = vm.CurrentFilePath;
        // A project that has never been saved has a null path and goes through Save As. Otherwise
        // it is written straight back to its file with no dialog.
        return path == null ? DoSaveAs(vm) : SaveToPath(vm, path);
    }

    private bool DoSaveAs(BuilderViewModel vm)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title      = "Save DorleVan Builder Project",
            Filter     = "DorleVan Builder Project (*.ocb)|*.ocb",
            FileName   = vm.ProjectName + ".ocb",
            DefaultExt = ".ocb",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        // Returns false when the dialog is dismissed, which ResolveUnsavedChangesChoice treats as
        // "do not proceed".
        if (DorleVan.Builder.Services.BuilderFileDialogs.ShowFileDialog(dlg, this) != true) return false;
        return SaveToPath(vm, dlg.FileName);
    }

    /// <summary>
    /// Writes the project to path and reports success as a bool. On success the path is recorded
    /// and the state marked clean. On failure an error dialog is shown and false is returned, and
    /// the recorded path and clean baseline stay as they were.
    /// </summary>
    private static bool SaveToPath(BuilderViewModel vm, string path)
    {
        try
        {
            // Saving to a DIFFERENT file makes it a different project, so it
            // gets a fresh project id before it is written.
            if (vm.CurrentFilePath is not null
                && !string.Equals(vm.CurrentFilePath, path, StringComparison.OrdinalIgnoreCase))
                vm.AssignNewProjectId();

            // AssignNewProjectId above runs before ToProject, so the file written to a different
            // path already carries the new id. For example, saving A.ocb as B.ocb assigns a new
            // id, while saving to "a.OCB" counts as the same file. A first save, with no current
            // path, keeps the existing id.
            ProjectService.SaveProject(vm.ToProject(), path);
            vm.SetCurrentFilePath(path);
            // Marking clean comes after the path is recorded, so it is skipped when SaveProject
            // throws.
            vm.MarkProjectStateClean();
            return true;
        }
        catch (Exception ex)
        {
            DorleVanDialog.Show($"Failed to save project:\n{ex.Message}",
                "Save Project — Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Exports concrete, rebar and steel materials plus rebar sizes to a workbook, after the
    /// material validation passes. No protected action is begun.
    /// </summary>
    private void OnExportToEtabsMaterials(
        System.Collections.Generic.IReadOnlyList<ConcreteMaterial> concrete,
        System.Collections.Generic.IReadOnlyList<RebarMaterial> rebar,
        System.Collections.Generic.IReadOnlyList<SteelMaterial> steel,
        System.Collections.Generic.IReadOnlyList<RebarSize> rebarSizes)
    {
        var service = new MaterialWorkbookExporter();
        var result  = service.ValidateMaterials(concrete, rebar, steel);
        if (!result.IsValid)
        {
            DorleVanDialog.Show(result.Message, "Export ETABS Materials — Validation Error",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title      = "Save ETABS Materials Excel File",
            Filter     = "Excel Workbook (*.xlsx)|*.xlsx",
            FileName   = "DorleVan_ETABS_Materials.xlsx",
            DefaultExt = ".xlsx",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        };
        // Cancelling the file dialog returns quietly, without writing anything.
        if (DorleVan.Builder.Services.BuilderFileDialogs.ShowFileDialog(dlg, this) != true) return;
        try
        {
            // ExportWorkbook returns three counts, which the message shows in concrete, rebar and
            // steel order.
            var (mat, rs, ss) = service.ExportWorkbook(concrete, rebar, steel, rebarSizes, dlg.FileName);
            DorleVanDialog.Show(
                $"ETABS Materials Excel saved:\n{dlg.FileName}\n\n" +
                $"Concrete: {mat}  |  Rebar: {rs}  |  Steel: {ss}",
                "Export ETABS Materials",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            DorleVanDialog.Show($"Export failed:\n{ex.Message}", "Export ETABS Materials — Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
