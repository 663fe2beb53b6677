/*
 * Builds a new structural model inside a running ETABS session and returns a ReportResult
 * describing the outcome. BuildModel connects, stops early when preflight shows the model locked,
 * unverified or already holding objects, and otherwise turns the inputs into separate plans (base
 * model, areas, frames, loads, line, slab and temperature loads) before anything is written.
 * ExecuteFullModel then runs those plans in a fixed order against one SapModel. Each step fills
 * result objects that were created beforehand, and a StepTracker records which step is running so
 * that a thrown exception can be tied to a report section. FormatReport renders all results as
 * text, and SaveReport writes a copy to the temp folder.
 */
namespace DorleVan.Builder.Services.EtabsDirect;

using System.IO;
using System.Text;
using ETABSv1;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// Direct-ETABS writer: connects to the running ETABS instance and refuses to
/// modify a model that is locked, whose state cannot be verified, or that
/// already has point/frame/area objects in it. Otherwise it plans and writes
/// the base model (units, levels, grids, materials), frames, walls and slabs,
/// load patterns, line/slab/temperature loads, diaphragms, mass source,
/// P-Delta, automatic lateral loads and the base restraint, and reports every
/// stage. No model file is ever opened or saved by this writer.
/// </summary>
public static class ModelWriter
{
    /// <summary>
    /// Every path returns a ReportResult whose ReportText is already formatted, but only the path
    /// that reaches execution also saves it to disk through SaveReport. Nullable element lists go
    /// to the planners as given. Line-load, slab-usage and rebar-size inputs are swapped for empty
    /// collections where needed. The settings objects (restraint, diaphragm, P-Delta, mass source,
    /// seismic/wind) are passed through unchanged. Column reinforcement data reaches frame planning
    /// only when both rebarSizes and columnRcAcceptedByGroup are supplied.
    /// </summary>
    public static ReportResult BuildModel(
        IReadOnlyList<BuilderLevel> levels,
        IReadOnlyList<BuilderGrid> xGrids,
        IReadOnlyList<BuilderGrid> yGrids,
        IReadOnlyList<ConcreteMaterial> concreteMaterials,
        IReadOnlyList<RebarMaterial> rebarMaterials,
        IReadOnlyList<SteelMaterial> steelMaterials,
        IReadOnlyList<ElementTypeMaterialSettings> materialAssignments,
        IReadOnlyList<ColumnElement>? columns,
        IReadOnlyList<BeamElement>? beams,
        IReadOnlyList<StructureWall>? structureWalls,
        IReadOnlyList<RetainingWallElement>? retainingWalls,
        IReadOnlyList<SlabElement>? slabs,
        IEnumerable<LoadPatternDefinition> loadPatterns,
        PropertyModifierSettings modifiers,
        CoverSettings? rebarCover = null,
        EtabsNamingSettings? namingSettings = null,
        IReadOnlyList<LineLoadDefinition>? lineLoadDefinitions = null,
        IEnumerable<LineLoadPlacement>? lineLoadPlacements = null,
        IReadOnlyList<SlabUsageDefinition>? slabUsageDefinitions = null,
        IReadOnlyList<RebarSize>? rebarSizes = null,
        IReadOnlyList<SlabOpening>? slabOpenings = null,
        WallReinforcementSettings? wallReinforcement = null,
        IReadOnlyDictionary<string, ReinforcementDesign>? columnRcAcceptedByGroup = null,
        IReadOnlyDictionary<string, int>? columnRcSelectedSolutions = null,
        double columnsReinfRatioPct = 0,
        string? selectedColumnTieBarId = null,
        BaseRestraintSettings? baseRestraint = null,
        DiaphragmSettings? diaphragm = null,
        PDeltaSettings? pDelta = null,
        MassSourceSettings? massSource = null,
        BeamColumnModelingSettings? beamColumnModeling = null,
        IReadOnlyList<DrawnGrid>? drawnGrids = null,
        TemperatureLoadSettings? temperatureLoad = null,
        SeismicWindSettings? seismicWind = null)
    {
        // Created before the outer try so that the early-exit branches and the catch at the bottom
        // all fill and return the same object.
        var result = new ReportResult();

        // An exception from connecting, preflight or planning lands in the outer catch, which
        // marks the result Blocked and formats a report with no stage data. Exceptions thrown
        // while the write steps execute are caught by the inner try further down instead.
        try
        {
            // The connection result carries both the success flag and the ETABS version that is
            // later handed to EtabsApiResolver.Create.
            EtabsConnection connection = EtabsConnector.ConnectInternal();
            EtabsOpenResult connectionResult = connection.ConnectionResult;

            // Both conditions are required, so a reported success with a null SapModel is handled
            // the same as a failed connection. Nothing has been read from the model yet, so the
            // report is formatted with every section argument null.
            if (!connectionResult.Success || connection.SapModel == null)
            {
                result.Blocked = true;
                result.SafetyStatus = StringLookup.Resolve(ConstantTables.DataTable022.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                result.Errors.Add(StringLookup.Resolve(ConstantTables.DataTable032.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                result.ReportText = FormatReport(result, null, null, null, null, null, null, null, null, null, null);
                return result;
            }

            // The version info is built once here and reused by the temperature step and by the
            // environment lines of the report.
            EtabsVersionInfo environment = EtabsApiResolver.Create(connectionResult.Version);
            // Preflight reads the lock flag and the frame, area and point object counts.
            // DescribeStatus turns them into the SafetyStatus text that every report from here on
            // carries, including the blocked ones below.
            ModelReport safety = EtabsPreflight.RunPreflight();
            result.SafetyStatus = EtabsPreflight.DescribeStatus(safety.ModelIsLocked, safety.FrameObjCount, safety.AreaObjCount, safety.PointObjCount, safety.StatusVerified);

            // ModelIsLocked is nullable, and GetValueOrDefault lets an unknown lock state pass
            // this check, leaving it to the StatusVerified check that follows. Blocked reports
            // from here on include the preflight data and the environment but no stage results.
            if (safety.ModelIsLocked.GetValueOrDefault())
            {
                result.Blocked = true;
                result.Errors.Add(StringLookup.Resolve(ConstantTables.DataTable042.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                result.ReportText = FormatReport(result, safety, null, null, null, null, null, null, null, environment, null);
                return result;
            }

            if (!safety.StatusVerified)
            {
                result.Blocked = true;
                result.Errors.Add(StringLookup.Resolve(ConstantTables.DataTable052.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                result.ReportText = FormatReport(result, safety, null, null, null, null, null, null, null, environment, null);
                return result;
            }

            // An existing object of any of the three kinds blocks the build, so the writer only
            // adds to an empty model. The message splices the three counts between looked-up text
            // fragments. For example, 0 frames, 2 areas and 5 points still blocks, because the
            // area and point counts are positive.
            if (safety.FrameObjCount > 0 || safety.AreaObjCount > 0 || safety.PointObjCount > 0)
            {
                result.Blocked = true;
                result.Errors.Add(
                    $"{StringLookup.Resolve(ConstantTables.DataTable062.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + $"{StringLookup.Resolve(ConstantTables.DataTable072.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + $"{safety.FrameObjCount}"
                    + $"{StringLookup.Resolve(ConstantTables.DataTable082.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + $"{safety.AreaObjCount}"
                    + $"{StringLookup.Resolve(ConstantTables.DataTable092.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + $"{StringLookup.Resolve(ConstantTables.DataTable102.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + $"{safety.PointObjCount}"
                    + $"{StringLookup.Resolve(ConstantTables.DataTable112.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                    + StringLookup.Resolve(ConstantTables.DataTable122.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                result.ReportText = FormatReport(result, safety, null, null, null, null, null, null, null, environment, null);
                return result;
            }

            // None of the planning calls below receives the SapModel. An exception thrown during
            // planning therefore reaches the outer catch before ExecuteFullModel has written
            // anything.
            BuilderModel writePlan = EtabsWriter.BuildPlan(levels, xGrids, yGrids, concreteMaterials, rebarMaterials, steelMaterials, materialAssignments, columns, beams, structureWalls, slabs, drawnGrids);

            // columnDesign stays null unless both the rebar catalogue and the accepted column
            // designs are supplied. The frame planner receives whichever of the two results.
            ColumnDesignResult? columnDesign = null;
            if (rebarSizes != null && columnRcAcceptedByGroup != null)
            {
                // Main-bar candidates are bars flagged as usable for main reinforcement that also
                // have a positive diameter, so a flagged bar with diameter 0 is dropped. BarId
                // fills both the id and the name slot of BarSizeDefinition.
                var mainEligible = rebarSizes
                    .Where(rs => rs.CanBeUsedAsMainBar && rs.BarDiameter > 0)
                    .Select(rs => new BarSizeDefinition(rs.BarId, rs.BarId, rs.BarDiameter))
                    .ToList();

                // The tie diameter is resolved only when a tie bar id was chosen. It stays null
                // when the id is blank, when no tie-capable bar matches, or when the match has a
                // non-positive diameter.
                double? tieDiameterMm = null;
                if (!string.IsNullOrWhiteSpace(selectedColumnTieBarId))
                {
                    // Matching trims both sides and ignores case, and the first matching bar wins.
                    // For example, a selected id " t10 " matches a bar "T10", whose diameter then
                    // becomes tieDiameterMm.
                    var tieBar = rebarSizes.FirstOrDefault(rs =>
                        rs.CanBeUsedAsTie
                        && !string.IsNullOrWhiteSpace(rs.BarId)
                        && string.Equals(rs.BarId.Trim(), selectedColumnTieBarId.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (tieBar != null && tieBar.BarDiameter > 0)
                        tieDiameterMm = tieBar.BarDiameter;
                }

                // SelectedSolutions is never null in the result, because a missing map becomes an
                // empty dictionary. The full rebar catalogue travels alongside the filtered
                // main-bar list.
                columnDesign = new ColumnDesignResult
                {
                    AcceptedByGroup = columnRcAcceptedByGroup,
                    SelectedSolutions = columnRcSelectedSolutions ?? new Dictionary<string, int>(),
                    MainEligible = mainEligible,
                    ColumnsReinfRatioPct = columnsReinfRatioPct,
                    SelectedTieBarId = selectedColumnTieBarId,
                    TieDiameterMm = tieDiameterMm,
                    RebarSizes = rebarSizes
                };
            }

            // The area plan is built first because the frame planner takes its Walls and
            // WallSections as inputs, so this order is required.
            ModelPlan areaPlan = EtabsDirectPlanner.BuildPlan(levels, concreteMaterials, materialAssignments, structureWalls, retainingWalls, slabs, modifiers, namingSettings, slabOpenings);
            BuildPlan framePlan = EtabsDrawPlanner.BuildPlan(levels, concreteMaterials, rebarMaterials, materialAssignments, columns, beams, modifiers, rebarCover, namingSettings, columnDesign, beamColumnModeling, areaPlan.Walls, areaPlan.WallSections);
            // Wall and core-wall covers come from two looked-up keys. 40 is passed as the default
            // to CoverForKey and is also used when rebarCover is null. Both values go to the area
            // draw step.
            double wallCoverMm = rebarCover?.CoverForKey(StringLookup.Resolve(ConstantTables.DataTable132.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), 40) ?? 40;
            double coreWallCoverMm = rebarCover?.CoverForKey(StringLookup.Resolve(ConstantTables.DataTable142.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), 40) ?? 40;
            // loadPatterns is enumerated here, again by the temperature planner, and once more
            // when it is listed for the lateral-load step. It therefore needs to be a collection
            // that yields the same items each time.
            LoadPlan loadPlan = EtabsLoadWriter.BuildLoadPlan(loadPatterns);
            // Line loads are planned against the beams in the frame plan, and slab loads against
            // the slabs in the area plan, so both depend on the two plans above. Null definition
            // and placement lists become empty ones.
            LineLoadPlan lineLoadPlan = LineLoadPlanner.PlanLineLoads(lineLoadDefinitions ?? Array.Empty<LineLoadDefinition>(), lineLoadPlacements ?? Enumerable.Empty<LineLoadPlacement>(), framePlan.Beams);
            SlabLoadPlan slabLoadPlan = SlabLoadAssigner.BuildSlabLoadPlan(areaPlan.Slabs, slabs, slabUsageDefinitions ?? Array.Empty<SlabUsageDefinition>());
            TemperaturePlan temperaturePlan = TemperatureLoadService.BuildPlan(loadPatterns, temperatureLoad);

            // Planning warnings are copied in before any write, so they reach the report even if
            // execution later throws.
            result.Warnings.AddRange(framePlan.PlanWarnings);
            result.Warnings.AddRange(areaPlan.PlanWarnings);
            result.Warnings.AddRange(loadPlan.PlanWarnings);
            result.Warnings.AddRange(lineLoadPlan.PlanWarnings);
            result.Warnings.AddRange(slabLoadPlan.PlanWarnings);
            result.Warnings.AddRange(temperaturePlan.PlanWarnings);

            // Each result object is created before the inner try and passed into ExecuteFullModel.
            // Whatever a step recorded before an exception is therefore still merged below and
            // shown in the report.
            var writeResult = new EtabsImportReport();
            var frameResult = new BuildResult();
            var areaResult = new BuildReport();
            var loadResult = new LoadResult();
            var lineLoadResult = new LineLoadAssignResult();
            var slabLoadResult = new TemperatureApplyStats();
            var temperatureResult = new ApplicationReport();
            var tracker = new StepTracker();
            // stoppedBy is set only by the inner catch. FormatReport treats null as a run that
            // reached the end of ExecuteFullModel.
            StepTracker? stoppedBy = null;

            try
            {
                // These level names feed the lateral-load step. Null or blank levels are skipped,
                // and the rest are sorted by elevation, trimmed, and de-duplicated ordinally,
                // keeping the lowest occurrence. Example: "Base"@0, " L1 "@3, "L1"@6 and "l1"@9
                // give ["Base", "L1", "l1"], because the comparison is case-sensitive.
                var orderedLevelNames = levels
                    .Where(level => level != null && !string.IsNullOrWhiteSpace(level.Name))
                    .OrderBy(level => level.Elevation)
                    .Select(level => level.Name.Trim())
                    .Distinct(StringComparer.Ordinal)
                    .ToList();

                // rebarSizes and the load pattern list are replaced with empty collections here,
                // so the steps receive non-null lists. The raw SapModel object is passed on and
                // cast where a step needs the typed API.
                ExecuteFullModel(
                    connection.SapModel, writePlan, writeResult, framePlan, frameResult, areaPlan, areaResult,
                    loadPlan, loadResult, lineLoadPlan, lineLoadResult, slabLoadPlan, slabLoadResult,
                    temperaturePlan, temperatureResult, rebarSizes ?? Array.Empty<RebarSize>(), wallCoverMm, coreWallCoverMm,
                    wallReinforcement, baseRestraint, diaphragm, pDelta, massSource, seismicWind,
                    loadPatterns?.ToList() ?? new List<LoadPatternDefinition>(), orderedLevelNames, tracker, environment);
            }
            catch (Exception ex)
            {
                // Keeping the tracker lets the report name the step that was running (its Gate)
                // and mark every later section as skipped. FormatError builds the single error
                // line from the tracker and the exception.
                stoppedBy = tracker;
                result.Errors.Add(StepTracker.FormatError(tracker, ex));
            }

            // Errors from the base write, frames, areas, loads, temperature and slab loads count
            // toward Success. Line-load errors go only to LoadAssignmentErrors, so they do not
            // affect Success. Slab-load errors land in both Errors and LoadAssignmentErrors.
            // Line-load warnings are still merged with the other warnings.
            result.Errors.AddRange(writeResult.Errors);
            result.Errors.AddRange(frameResult.Errors);
            result.Errors.AddRange(areaResult.Errors);
            result.Errors.AddRange(loadResult.Errors);
            result.Errors.AddRange(temperatureResult.Errors);
            result.Errors.AddRange(slabLoadResult.Errors);
            result.Warnings.AddRange(writeResult.Warnings);
            result.Warnings.AddRange(frameResult.Warnings);
            result.Warnings.AddRange(areaResult.Warnings);
            result.Warnings.AddRange(loadResult.Warnings);
            result.Warnings.AddRange(lineLoadResult.Warnings);
            result.Warnings.AddRange(slabLoadResult.Warnings);
            result.Warnings.AddRange(temperatureResult.Warnings);
            result.LoadAssignmentErrors.AddRange(lineLoadResult.Errors);
            result.LoadAssignmentErrors.AddRange(slabLoadResult.Errors);

            // No branch on this path sets Blocked, so Success here means that no stage collected
            // an error. That includes the base restraint pass, which reports its failures through
            // writeResult.Errors.
            result.Success = !result.Blocked && result.Errors.Count == 0;
            // The report is formatted before SaveReport, which appends the saved path to
            // ReportText only when the file write succeeds.
            result.ReportText = FormatReport(result, safety, writeResult, frameResult, areaResult, loadResult, lineLoadResult, slabLoadResult, temperatureResult, environment, stoppedBy);
            SaveReport(result);
            return result;
        }
        catch (Exception ex)
        {
            // This fallback formats a report with no preflight data and does not call SaveReport,
            // so no file is written for it. The message joins looked-up fragments with the
            // exception type name and the exception message.
            result.Blocked = true;
            result.SafetyStatus = StringLookup.Resolve(ConstantTables.DataTable152.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            result.Errors.Add(StringLookup.Resolve(ConstantTables.DataTable162.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.GetType().Name + StringLookup.Resolve(ConstantTables.DataTable172.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + ex.Message);
            result.ReportText = FormatReport(result, null, null, null, null, null, null, null, null, null, null);
            return result;
        }
    }

    /// <summary>
    /// Runs the write steps in order against one SapModel, calling progress.BeginStep before each
    /// so that an exception escaping a step is attributed to that step. Results are written into
    /// the objects passed in rather than returned. The diaphragm, mass source, P-Delta and
    /// lateral-load steps log into frameResult, which is why the report filters
    /// frameResult.LogEntries for those sections. The steps begun here are Step10 through Step110,
    /// with no Step50.
    /// </summary>
    private static void ExecuteFullModel(
        object sapModel,
        BuilderModel writePlan,
        EtabsImportReport writeResult,
        BuildPlan framePlan,
        BuildResult frameResult,
        ModelPlan areaPlan,
        BuildReport areaResult,
        LoadPlan loadPlan,
        LoadResult loadResult,
        LineLoadPlan lineLoadPlan,
        LineLoadAssignResult lineLoadResult,
        SlabLoadPlan slabLoadPlan,
        TemperatureApplyStats slabLoadResult,
        TemperaturePlan tempLoadPlan,
        ApplicationReport tempLoadResult,
        IReadOnlyList<RebarSize> rebarSizes,
        double wallCoverMm,
        double coreWallCoverMm,
        WallReinforcementSettings? wallReinforcement,
        BaseRestraintSettings? baseRestraint,
        DiaphragmSettings? diaphragm,
        PDeltaSettings? pDelta,
        MassSourceSettings? massSource,
        SeismicWindSettings? seismicWind,
        IReadOnlyList<LoadPatternDefinition> authoredLoadPatterns,
        IReadOnlyList<string> orderedLevelNames,
        StepTracker progress,
        EtabsVersionInfo environment)
    {
        progress.BeginStep(ExecutionStep.Step10);
        EtabsWriter.ExecuteWrite(sapModel, writePlan, writeResult, true);
        // When the base write reports UnitsBlocked, nothing else runs. Every downstream result is
        // marked Blocked with a Skipped error, and the method returns before frames, areas, loads
        // or the base restraint. These errors make Success false, except the line-load one, which
        // BuildModel moves to LoadAssignmentErrors.
        if (writeResult.UnitsBlocked)
        {
            frameResult.Blocked = true;
            areaResult.Blocked = true;
            loadResult.Blocked = true;
            lineLoadResult.Blocked = true;
            slabLoadResult.Blocked = true;
            tempLoadResult.Blocked = true;
            frameResult.Errors.Add("Skipped — base model write blocked on units.");
            areaResult.Errors.Add("Skipped — base model write blocked on units.");
            loadResult.Errors.Add("Skipped — base model write blocked on units.");
            lineLoadResult.Errors.Add("Skipped — base model write blocked on units.");
            slabLoadResult.Errors.Add("Skipped — base model write blocked on units.");
            tempLoadResult.Errors.Add("Skipped — base model write blocked on units; no temperature assigned.");
            // Returning here leaves BaseRestraintLog empty, so the base restraint section of the
            // report prints its empty-log line.
            return;
        }

        progress.BeginStep(ExecutionStep.Step20);
        EtabsDrawPlanner.ExecuteDraw(sapModel, framePlan, frameResult, rebarSizes);
        progress.BeginStep(ExecutionStep.Step30);
        // The area draw receives the wall and core-wall covers resolved in BuildModel, the rebar
        // catalogue, and the optional wall reinforcement settings.
        EtabsDirectPlanner.ExecuteAreaDraw(sapModel, areaPlan, areaResult, rebarSizes, wallCoverMm, coreWallCoverMm, wallReinforcement);
        progress.BeginStep(ExecutionStep.Step40);
        // Every step from here on receives loadResult.WrittenPatternNames. Moving this call later
        // would hand those steps the list as it stood before any pattern was written.
        EtabsLoadWriter.ExecuteLoad(sapModel, loadPlan, loadResult);
        progress.BeginStep(ExecutionStep.Step60);
        // Line loads need frameResult from the frame draw, and slab area loads need areaResult
        // from the area draw, so both come after the drawing steps.
        LineLoadPlanner.ApplyLineLoads(sapModel, lineLoadPlan, frameResult, loadResult.WrittenPatternNames, lineLoadResult);
        progress.BeginStep(ExecutionStep.Step70);
        SlabLoadAssigner.AssignSlabAreaLoads(sapModel, slabLoadPlan, areaResult, loadResult.WrittenPatternNames, slabLoadResult);
        progress.BeginStep(ExecutionStep.Step75);
        // The temperature step takes both draw results, the written pattern names, the tracker
        // itself and the environment built from the connected version.
        TemperatureLoadService.ApplyLoads(sapModel, tempLoadPlan, frameResult, areaResult, loadResult.WrittenPatternNames, tempLoadResult, progress, environment);
        progress.BeginStep(ExecutionStep.Step80);
        // The next four steps all take frameResult as the place they record into. The diaphragm
        // step also reads areaPlan and areaResult.
        EtabsSettingsApplier.ApplyDiaphragms(sapModel, diaphragm, areaPlan, areaResult, frameResult);
        progress.BeginStep(ExecutionStep.Step90);
        EtabsSettingsApplier.ApplyMassSource(sapModel, massSource, loadResult.WrittenPatternNames, frameResult);
        progress.BeginStep(ExecutionStep.Step100);
        EtabsSettingsApplier.ApplyPDelta(sapModel, pDelta, loadResult.WrittenPatternNames, frameResult);
        progress.BeginStep(ExecutionStep.Step105);
        // Automatic lateral loads use the authored pattern list, the written pattern names, and
        // the elevation-ordered level names built in BuildModel.
        LateralLoadTables.ApplyAutoLateralLoads(sapModel, seismicWind, authoredLoadPatterns, loadResult.WrittenPatternNames, orderedLevelNames, frameResult);
        progress.BeginStep(ExecutionStep.Step110);
        // Base restraint runs last, after all drawing, so the bottom-most joints it searches for
        // include those created by the frame and area steps.
        ApplyBaseRestraint(sapModel, baseRestraint, writeResult);
    }

    /// <summary>
    /// Restrains the lowest joints in the model with the six DOFs from BaseRestraintSettings and
    /// verifies each one by reading it back. Every outcome is written to
    /// writeResult.BaseRestraintLog for the report. Any problem, including missing settings,
    /// becomes an error in writeResult.Errors, which counts against Success. Exceptions inside the
    /// main pass are logged rather than rethrown.
    /// </summary>
    private static void ApplyBaseRestraint(object sapModel, BaseRestraintSettings? restraint, EtabsImportReport writeResult)
    {
        // The log list belongs to writeResult. FormatReport prints it as the base restraint
        // section, and an empty list prints a placeholder there.
        List<string> log = writeResult.BaseRestraintLog;
        // With no settings nothing is assigned. This is reported as an error rather than a
        // warning, so the run ends unsuccessful.
        if (restraint == null)
        {
            log.Add("NOT EXECUTED — no Builder BaseRestraintSettings were supplied to the writer.");
            writeResult.Errors.Add("Base restraint: no Builder BaseRestraintSettings supplied — nothing was assigned, so the ETABS base joints keep their program default (typically FIXED).");
            return;
        }

        // The DOFs come only from the six flags. SelectedPreset is logged for display and plays no
        // part in the array sent to ETABS.
        var intended = new BaseRestraintDof(restraint.UX, restraint.UY, restraint.UZ, restraint.RX, restraint.RY, restraint.RZ);
        bool[] dofs = BaseRestraintPresets.ToDofArray(intended);
        string intendedText = BaseRestraintPresets.Format(intended);
        log.Add("Base restraint intended: " + intendedText);
        log.Add("  preset label = '" + restraint.SelectedPreset + "'  (DISPLAY ONLY — never used to derive the DOFs)");
        log.Add("  bool[6] sent to SetRestraint (CSI U1,U2,U3,R1,R2,R3) = [" + string.Join(",", dofs) + "]");

        // The cast sits before the try. An object that is not a cSapModel throws out of this
        // method and is caught by the inner catch in BuildModel, with Step110 as the stop gate.
        var model = (cSapModel)sapModel;
        try
        {
            int count = 0;
            string[] names = Array.Empty<string>();
            // A non-zero return code, a null array or an empty list each end the pass with an
            // error. The count filled by the call is not used; names.Length is.
            int listRc = model.PointObj.GetNameList(ref count, ref names);
            if (listRc != 0 || names == null || names.Length == 0)
            {
                int found = names?.Length ?? 0;
                log.Add($"PointObj.GetNameList rc={listRc}, count={found} — no joints to restrain.");
                writeResult.Errors.Add($"Base restraint NOT APPLIED — PointObj.GetNameList rc={listRc}, count={found}. "
                    + $"Intended {intendedText}; the ETABS base joints keep their program default (typically FIXED).");
                return;
            }

            // baseZ starts at double.MaxValue and becomes the lowest Z among joints whose
            // coordinates read successfully. Joints whose read fails are left out of both the
            // minimum and the restraint loop.
            double baseZ = double.MaxValue;
            var elevations = new Dictionary<string, double>(names.Length);
            foreach (string name in names)
            {
                double x = 0;
                double y = 0;
                double z = 0;
                if (model.PointObj.GetCoordCartesian(name, ref x, ref y, ref z, "Global") == 0)
                {
                    elevations[name] = z;
                    if (z < baseZ)
                        baseZ = z;
                }
            }

            // elevations is empty only when every coordinate read failed. In that case baseZ is
            // still double.MaxValue and no base elevation exists.
            if (elevations.Count == 0)
            {
                log.Add($"0 of {names.Length} joint coordinate(s) readable — no base elevation could be resolved.");
                writeResult.Errors.Add("Base restraint NOT APPLIED — no joint coordinates were readable via PointObj.GetCoordCartesian. Intended " + intendedText + "; the ETABS base joints keep their program default (typically FIXED).");
                return;
            }

            int applied = 0;
            int failed = 0;
            int matched = 0;
            int mismatched = 0;
            string firstFailure = "";
            string firstMismatch = "";
            foreach (var joint in elevations)
            {
                // A joint counts as a base joint when it lies within 0.001 above baseZ, in the
                // model's present units. Example: with baseZ 0, joints at 0 and 0.0004 are
                // restrained, and one at 0.002 is not.
                if (joint.Value - baseZ > 0.001)
                    continue;

                // SetRestraint takes the array by ref, so each joint gets its own copy. dofs stays
                // untouched for the read-back comparison and for the next joint.
                bool[] jointDofs = (bool[])dofs.Clone();
                // eItemType.Objects applies the restraint to the named point object. A non-zero
                // return counts as a failure, only the first failure is kept for the log, and that
                // joint is not read back.
                int setRc = model.PointObj.SetRestraint(joint.Key, ref jointDofs, eItemType.Objects);
                if (setRc != 0)
                {
                    failed++;
                    if (firstFailure.Length == 0)
                        firstFailure = $"joint '{joint.Key}' SetRestraint rc={setRc}";
                    continue;
                }

                applied++;
                // The read-back must return code 0, six entries, and exactly the intended flags in
                // order; anything else counts as a mismatch. The first mismatch is described
                // either by its return code or by the DOFs actually read.
                bool[] readBack = new bool[6];
                int getRc = model.PointObj.GetRestraint(joint.Key, ref readBack);
                if (getRc == 0 && readBack != null && readBack.Length == 6 && readBack.SequenceEqual(dofs))
                {
                    matched++;
                }
                else
                {
                    mismatched++;
                    if (firstMismatch.Length == 0)
                    {
                        firstMismatch = getRc != 0
                            ? $"joint '{joint.Key}' GetRestraint rc={getRc}"
                            : "joint '" + joint.Key + "' read back " + BaseRestraintPresets.Format(BaseRestraintPresets.FromDofArray(readBack));
                    }
                }
            }

            // applied + failed is the number of joints inside the tolerance band, because every
            // such joint ends in exactly one of those two counters.
            log.Add($"Base elevation Z={baseZ:F3} (present units); {applied + failed} bottom-most joint(s) targeted.");
            log.Add($"SetRestraint: applied={applied}, failed={failed}.");
            log.Add($"GetRestraint read-back: {matched}/{applied} joint(s) match the intended {intendedText}; {mismatched} mismatched.");
            if (firstFailure.Length > 0)
                log.Add("  first SetRestraint failure : " + firstFailure);
            if (firstMismatch.Length > 0)
                log.Add("  first read-back mismatch   : " + firstMismatch);

            // The three checks are independent. With 4 base joints, 1 failing SetRestraint, and 2
            // of the 3 applied joints reading back correctly, both the PARTIALLY APPLIED and the
            // READ-BACK MISMATCH errors are added. With 0 applied, the mismatch check adds
            // nothing, because matched and applied are both 0.
            if (applied == 0)
            {
                writeResult.Errors.Add($"Base restraint NOT APPLIED — 0 of {applied + failed} base joint(s) accepted SetRestraint. Intended {intendedText}; the ETABS base joints keep their program default (typically FIXED)."
                    + (firstFailure.Length > 0 ? " First failure: " + firstFailure + "." : ""));
            }
            else if (failed > 0)
            {
                writeResult.Errors.Add($"Base restraint PARTIALLY APPLIED — {failed} base joint(s) failed SetRestraint "
                    + $"(first: {firstFailure}). Intended {intendedText}.");
            }

            if (matched < applied)
            {
                writeResult.Errors.Add($"Base restraint READ-BACK MISMATCH — only {matched}/{applied} base joint(s) read back as the "
                    + $"intended {intendedText} (first: {firstMismatch}). ETABS is NOT holding the Builder selection.");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the ETABS calls are logged and turned into an error here instead of
            // propagating. A throw during this pass therefore does not make Step110 the stop gate
            // in the report.
            log.Add("THREW: " + ex.GetType().Name + ": " + ex.Message);
            writeResult.Errors.Add($"Base restraint pass threw: {ex.GetType().Name}: {ex.Message} — intended {intendedText} is NOT confirmed in ETABS.");
        }
    }

    /// <summary>
    /// Writes the finished report to a new file in the folder given by Path.GetTempPath and, on
    /// success, appends a line with the path to ReportText. Any exception, whether from building
    /// the name or from the write, is swallowed. ReportText then stays as it was, and the build
    /// result is unaffected.
    /// </summary>
    private static void SaveReport(ReportResult result)
    {
        try
        {
            if (string.IsNullOrEmpty(result.ReportText))
                return;

            // The name combines looked-up fixed parts, the local time formatted with a looked-up
            // pattern, and the first eight characters of a new Guid string. Two reports saved in
            // the same second therefore get different names unless those Guid prefixes collide.
            string timestamp = DateTime.Now.ToString(StringLookup.Resolve(ConstantTables.DataTable182.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            string suffix = Guid.NewGuid().ToString(StringLookup.Resolve(ConstantTables.DataTable192.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Substring(0, 8);
            string fileName =
                $"{StringLookup.Resolve(ConstantTables.DataTable202.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{timestamp}"
                + $"{StringLookup.Resolve(ConstantTables.DataTable212.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{suffix}"
                + StringLookup.Resolve(ConstantTables.DataTable222.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            string path = Path.Combine(Path.GetTempPath(), fileName);
            File.WriteAllText(path, result.ReportText);
            // The path line is appended only after WriteAllText returns, so ReportText mentions a
            // file only when that file was written.
            result.ReportText = result.ReportText + Environment.NewLine + StringLookup.Resolve(ConstantTables.DataTable232.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + path + Environment.NewLine;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Renders the report as fixed sections in step order. Each section is either skipped (its step
    /// comes after the one that threw), given a stop note (its step is the one that threw), shown
    /// as missing (its result is null), shown as blocked (the three load sections only), or filled
    /// with counts and logs. All fixed text comes from StringLookup.Resolve. Counts, ids and log
    /// entries are inserted around that text.
    /// </summary>
    private static string FormatReport(
        ReportResult result,
        ModelReport? safety,
        EtabsImportReport? writeResult,
        BuildResult? frameResult,
        BuildReport? areaResult,
        LoadResult? loadResult,
        LineLoadAssignResult? lineLoadResult = null,
        TemperatureApplyStats? slabLoadResult = null,
        ApplicationReport? temperatureResult = null,
        EtabsVersionInfo? environment = null,
        StepTracker? stoppedBy = null)
    {
        var sb = new StringBuilder();
        // stopOrder is 0 when the run was not stopped or when the tracker has no gate.
        int stopOrder = stoppedBy?.Gate?.Order ?? 0;

        // Only steps strictly later than the gate count as after the stop, so the gate's own
        // section still prints its partial results under a stop note. Example: a throw during
        // Step70 prints Step10 through Step60 normally, Step70 with a note, and Step75 onward as
        // skipped.
        bool IsAfterStop(ExecutionStep step) => stoppedBy != null && step.Order > stopOrder;

        // Prints a note only when the gate's order lies in the range first..last, where last
        // defaults to first. A range section names the exact gate id and title, while a
        // single-step section uses fixed text. The tracker's call label is added when present.
        // stoppedBy! is non-null here because a gate was found on it.
        void AppendStopNote(ExecutionStep first, ExecutionStep? last)
        {
            ExecutionStep? stopGate = stoppedBy?.Gate;
            if (stopGate == null || stopGate.Order < first.Order || stopGate.Order > (last ?? first).Order)
                return;

            string stepText = last != null && !ReferenceEquals(last, first)
                ? $"{StringLookup.Resolve(ConstantTables.ByteTable48Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{stopGate.Id}{StringLookup.Resolve(ConstantTables.ByteTable49Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{stopGate.Title}{StringLookup.Resolve(ConstantTables.ByteTable50Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                : StringLookup.Resolve(ConstantTables.ByteTable51Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            string? callLabel = stoppedBy!.CallLabel;
            string callText = callLabel != null
                ? StringLookup.Resolve(ConstantTables.ByteTable53Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + callLabel
                : StringLookup.Resolve(ConstantTables.ByteTable52Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable54Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{stepText}{callText}{StringLookup.Resolve(ConstantTables.ByteTable55Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
        }

        // skippedLine is built once and reused by every section after the stop. Without a gate,
        // the stop label falls back to looked-up text.
        ExecutionStep? gate = stoppedBy?.Gate;
        string stopLabel = gate != null
            ? StringLookup.Resolve(ConstantTables.DataTable252.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + gate.Id
            : StringLookup.Resolve(ConstantTables.DataTable242.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        string skippedLine = StringLookup.Resolve(ConstantTables.DataTable262.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + stopLabel + StringLookup.Resolve(ConstantTables.DataTable272.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        // The opening block is fixed text and is the same for blocked, stopped and completed runs.
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable282.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable292.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable302.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable312.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable322.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));

        // Safety
        if (safety == null)
        {
            // safety is null for the connection-failure and outer-catch reports, which print a
            // placeholder here instead of preflight data.
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable332.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            string connectionText = safety.Connection.Success
                ? StringLookup.Resolve(ConstantTables.DataTable362.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : StringLookup.Resolve(ConstantTables.DataTable352.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable342.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{connectionText}");

            // The lock state is three-way: unknown when HasValue is false, otherwise locked or
            // unlocked.
            string lockedText = !safety.ModelIsLocked.HasValue
                ? StringLookup.Resolve(ConstantTables.DataTable382.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : safety.ModelIsLocked.Value
                    ? StringLookup.Resolve(ConstantTables.DataTable402.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    : StringLookup.Resolve(ConstantTables.DataTable392.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable372.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{lockedText}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable412.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{safety.FrameObjCount}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable422.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{safety.AreaObjCount}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable432.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{safety.PointObjCount}");
        }

        // SafetyStatus prints whether or not preflight data exists, so even a connection failure
        // shows its status text.
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable442.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{result.SafetyStatus}");
        if (environment != null)
        {
            // Environment lines appear only once a connection was made and its version was
            // resolved, which excludes the connection-failure and outer-catch reports.
            foreach (string line in environment.BuildSummaryLines(11, true))
                sb.AppendLine(line);
        }

        // Base model
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable452.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable462.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // The stop check comes before the null check, so a skipped step prints the skipped line
        // even when its result object exists. writeResult is null only in the early blocked
        // reports.
        if (IsAfterStop(ExecutionStep.Step10))
        {
            sb.AppendLine(skippedLine);
        }
        else if (writeResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable472.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step10, null);
            // UnitsBlocked is printed as a raw boolean. The grid total adds X and Y attempts, so 5
            // X grids and 4 Y grids show 9 attempted.
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable482.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.UnitLabel}{StringLookup.Resolve(ConstantTables.DataTable492.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.UnitsBlocked}{StringLookup.Resolve(ConstantTables.DataTable502.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable512.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.StoriesSucceeded}{StringLookup.Resolve(ConstantTables.DataTable522.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.StoriesAttempted}{StringLookup.Resolve(ConstantTables.DataTable532.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.StoriesFailed}{StringLookup.Resolve(ConstantTables.DataTable542.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable552.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable562.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridXAttempted + writeResult.GridYAttempted}{StringLookup.Resolve(ConstantTables.DataTable572.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridXAttempted}{StringLookup.Resolve(ConstantTables.DataTable58.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridYAttempted}{StringLookup.Resolve(ConstantTables.DataTable59.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridsFailed}{StringLookup.Resolve(ConstantTables.DataTable60.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.GridsSkipped}{StringLookup.Resolve(ConstantTables.DataTable61.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable62.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.MaterialsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable63.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.MaterialsAttempted}{StringLookup.Resolve(ConstantTables.DataTable64.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{writeResult.MaterialsFailed}{StringLookup.Resolve(ConstantTables.DataTable012.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable023.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            // Grid diagnostics, warnings and errors from the base write are listed with a prefix.
            // Log entries are left-trimmed so that the prefix sets the indent.
            foreach (string entry in writeResult.GridDiagLog)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable033.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
            foreach (string warning in writeResult.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable043.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{warning}");
            foreach (string error in writeResult.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable053.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{error}");
        }

        // Frames
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable063.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable073.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // The frame, area and load sections show counts and, for areas, the log. Their errors and
        // warnings appear in the combined lists near the end, because BuildModel merged them into
        // result.
        if (IsAfterStop(ExecutionStep.Step20))
        {
            sb.AppendLine(skippedLine);
        }
        else if (frameResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable083.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step20, null);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable093.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.SectionsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable103.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.SectionsSkipped}{StringLookup.Resolve(ConstantTables.DataTable113.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.SectionsFailed}{StringLookup.Resolve(ConstantTables.DataTable123.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.SectionsAttempted}{StringLookup.Resolve(ConstantTables.DataTable133.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable143.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.ColumnsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable153.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.ColumnsAttempted}{StringLookup.Resolve(ConstantTables.DataTable163.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.ColumnsFailed}{StringLookup.Resolve(ConstantTables.DataTable173.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable183.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.BeamsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable193.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.BeamsAttempted}{StringLookup.Resolve(ConstantTables.DataTable203.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.BeamsFailed}{StringLookup.Resolve(ConstantTables.DataTable213.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
        }

        // Areas
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable223.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable233.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (IsAfterStop(ExecutionStep.Step30))
        {
            sb.AppendLine(skippedLine);
        }
        else if (areaResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable243.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step30, null);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable253.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallSectionsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable263.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallSectionsSkipped}{StringLookup.Resolve(ConstantTables.DataTable273.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallSectionsFailed}{StringLookup.Resolve(ConstantTables.DataTable283.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallSectionsAttempted}{StringLookup.Resolve(ConstantTables.DataTable293.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable303.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabSectionsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable313.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabSectionsSkipped}{StringLookup.Resolve(ConstantTables.DataTable323.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabSectionsFailed}{StringLookup.Resolve(ConstantTables.DataTable333.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabSectionsAttempted}{StringLookup.Resolve(ConstantTables.DataTable343.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable353.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable363.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallsAttempted}{StringLookup.Resolve(ConstantTables.DataTable373.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallsFailed}{StringLookup.Resolve(ConstantTables.DataTable383.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable393.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable403.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabsAttempted}{StringLookup.Resolve(ConstantTables.DataTable413.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabsFailed}{StringLookup.Resolve(ConstantTables.DataTable423.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable433.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallOpeningsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable443.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.WallOpeningsAttempted}{StringLookup.Resolve(ConstantTables.DataTable453.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable463.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabOpeningsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable473.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabOpeningsAttempted}{StringLookup.Resolve(ConstantTables.DataTable483.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.SlabOpeningsFailed}{StringLookup.Resolve(ConstantTables.DataTable493.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable503.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.PierLabelsAssigned}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable513.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{areaResult.PierOverwriteRowsAttempted}{StringLookup.Resolve(ConstantTables.DataTable523.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            // Area log entries are printed in full here, left-trimmed behind a prefix, after the
            // section, wall, slab, opening and pier counts.
            foreach (string entry in areaResult.LogEntries)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable533.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
        }

        // Load patterns and cases
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable543.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable553.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (IsAfterStop(ExecutionStep.Step40))
        {
            sb.AppendLine(skippedLine);
        }
        else if (loadResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable563.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step40, null);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable573.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.PatternsSucceeded}{StringLookup.Resolve(ConstantTables.DataTable582.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.PatternsSkipped}{StringLookup.Resolve(ConstantTables.DataTable592.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.PatternsFailed}{StringLookup.Resolve(ConstantTables.DataTable602.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.PatternsAttempted}{StringLookup.Resolve(ConstantTables.DataTable612.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataTable622.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.CasesSucceeded}{StringLookup.Resolve(ConstantTables.DataTable632.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.CasesSkipped}{StringLookup.Resolve(ConstantTables.DataTable642.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.CasesFailed}{StringLookup.Resolve(ConstantTables.DataTable65.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{loadResult.CasesAttempted}{StringLookup.Resolve(ConstantTables.DataTable66.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
        }

        // Line loads
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable67.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataTable68.Values, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // The three load sections add a Blocked branch. When the units check stopped the base
        // write, they print a fixed blocked line instead of counts, while the frame, area and load
        // sections above still print their counters.
        if (IsAfterStop(ExecutionStep.Step60))
        {
            sb.AppendLine(skippedLine);
        }
        else if (lineLoadResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock019.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else if (lineLoadResult.Blocked)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock0214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step60, null);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{lineLoadResult.Applied}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{lineLoadResult.Skipped}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0514.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{lineLoadResult.Failed}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0614.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{lineLoadResult.Attempted}");
            foreach (string entry in lineLoadResult.LogEntries)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0714.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
            foreach (string warning in lineLoadResult.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0814.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{warning}");
            // Line-load errors are listed only in this section, because BuildModel put them into
            // LoadAssignmentErrors rather than into result.Errors.
            foreach (string error in lineLoadResult.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock0914.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{error}");
        }

        // Slab loads
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock1014.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock1114.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (IsAfterStop(ExecutionStep.Step70))
        {
            sb.AppendLine(skippedLine);
        }
        else if (slabLoadResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock1214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else if (slabLoadResult.Blocked)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock1314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step70, null);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{slabLoadResult.Applied}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1514.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{slabLoadResult.Skipped}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1614.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{slabLoadResult.Failed}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1714.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{slabLoadResult.Attempted}");
            foreach (string entry in slabLoadResult.LogEntries)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1814.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
            foreach (string warning in slabLoadResult.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock1914.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{warning}");
            // Slab-load errors print here and again in the combined error list, because BuildModel
            // added them to both.
            foreach (string error in slabLoadResult.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock2014.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{error}");
        }

        // Temperature loads
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock2114.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock2214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (IsAfterStop(ExecutionStep.Step75))
        {
            sb.AppendLine(skippedLine);
        }
        else if (temperatureResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock2314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else if (temperatureResult.Blocked)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock2414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step75, null);
            // Temperature counts are reported per element kind (columns, beams, walls, slabs) and
            // as overall totals, each as applied, attempted, skipped and failed. The pattern line
            // shows attempted and skipped.
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock2514.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.PatternsAttempted}{StringLookup.Resolve(ConstantTables.DataBlock2614.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.PatternsSkipped}{StringLookup.Resolve(ConstantTables.DataBlock2714.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock2814.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Columns.Applied}{StringLookup.Resolve(ConstantTables.DataBlock2914.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Columns.Attempted}{StringLookup.Resolve(ConstantTables.DataBlock3014.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Columns.Skipped}{StringLookup.Resolve(ConstantTables.DataBlock3114.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Columns.Failed}{StringLookup.Resolve(ConstantTables.DataBlock3214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock3314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Beams.Applied}{StringLookup.Resolve(ConstantTables.DataBlock3414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Beams.Attempted}{StringLookup.Resolve(ConstantTables.DataBlock3514.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Beams.Skipped}{StringLookup.Resolve(ConstantTables.DataBlock3614.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Beams.Failed}{StringLookup.Resolve(ConstantTables.DataBlock3714.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock3814.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Walls.Applied}{StringLookup.Resolve(ConstantTables.DataBlock3914.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Walls.Attempted}{StringLookup.Resolve(ConstantTables.DataBlock4014.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Walls.Skipped}{StringLookup.Resolve(ConstantTables.DataBlock4114.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Walls.Failed}{StringLookup.Resolve(ConstantTables.DataBlock4214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock4314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Slabs.Applied}{StringLookup.Resolve(ConstantTables.DataBlock4414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Slabs.Attempted}{StringLookup.Resolve(ConstantTables.DataBlock4514.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Slabs.Skipped}{StringLookup.Resolve(ConstantTables.DataBlock4614.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Slabs.Failed}{StringLookup.Resolve(ConstantTables.DataBlock4714.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock4814.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Applied}{StringLookup.Resolve(ConstantTables.DataBlock4914.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Attempted}{StringLookup.Resolve(ConstantTables.DataBlock5014.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Skipped}{StringLookup.Resolve(ConstantTables.DataBlock5114.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{temperatureResult.Failed}{StringLookup.Resolve(ConstantTables.DataBlock5214.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock5314.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock5414.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock5513.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock5613.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock5712.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            foreach (string entry in temperatureResult.LogEntries)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock5811.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
            foreach (string warning in temperatureResult.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock5911.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{warning}");
            foreach (string error in temperatureResult.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.DataBlock6011.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{error}");
        }

        // Diaphragms, mass source and P-Delta
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock6110.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.DataBlock629.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // Unlike the other sections, this one checks frameResult for null before the stop, because
        // all three of its steps log into frameResult. After an earlier stop, the link summary
        // still prints next to the skipped line, since link counts are held in frameResult.
        if (frameResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable01Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else if (IsAfterStop(ExecutionStep.Step80))
        {
            sb.AppendLine(skippedLine);
            sb.AppendLine(FormatLinkSummary(frameResult));
        }
        else
        {
            // The stop note covers Step80 through Step100, so a throw in the diaphragm, mass
            // source or P-Delta step is reported here with its gate id and title.
            AppendStopNote(ExecutionStep.Step80, ExecutionStep.Step100);
            sb.AppendLine(FormatLinkSummary(frameResult));
            int behaviourLines = 0;
            // Entries are picked by four case-insensitive looked-up keywords. An entry that
            // matches several keywords prints once, and a fallback line appears when none match.
            foreach (string entry in frameResult.LogEntries)
            {
                if (entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable02Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0
                    || entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable03Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0
                    || entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable04Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0
                    || entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable05Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable06Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
                    behaviourLines++;
                }
            }
            if (behaviourLines == 0)
                sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable07Size96.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }

        // Automatic lateral loads
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable08Size64.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable09Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (IsAfterStop(ExecutionStep.Step105))
        {
            sb.AppendLine(skippedLine);
        }
        else if (frameResult == null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable10Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        else
        {
            AppendStopNote(ExecutionStep.Step105, null);
            int lateralLines = 0;
            foreach (string entry in frameResult.LogEntries)
            {
                // Lateral-load lines are filtered from the same frameResult.LogEntries with three
                // keywords. An entry can therefore appear both here and in the section above if it
                // matches keywords of both.
                if (entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable11Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0
                    || entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable12Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0
                    || entry.IndexOf(StringLookup.Resolve(ConstantTables.ByteTable13Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable14Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry.TrimStart()}");
                    lateralLines++;
                }
            }
            if (lateralLines == 0)
                sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable15Size112.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }

        // Base restraint
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable16Size64.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable17Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // With no stop, or with a stop at Step110, this prints every BaseRestraintLog entry. When
        // the log is empty, as after a units block or in the early blocked reports, it prints a
        // placeholder instead.
        if (IsAfterStop(ExecutionStep.Step110))
        {
            sb.AppendLine(skippedLine);
        }
        else
        {
            AppendStopNote(ExecutionStep.Step110, null);
            if (writeResult == null || writeResult.BaseRestraintLog.Count == 0)
            {
                sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable18Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            }
            else
            {
                foreach (string entry in writeResult.BaseRestraintLog)
                    sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable19Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{entry}");
            }
        }

        // These combined lists are result.Warnings and result.Errors as merged in BuildModel,
        // including planning warnings and the step error added by the inner catch.
        if (result.Warnings.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable20Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable21Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            foreach (string warning in result.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable22Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{warning}");
        }

        if (result.Errors.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable23Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable24Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            foreach (string error in result.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable25Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{error}");
        }

        // Database import logs from the area step come after the error list. Each log goes through
        // one looked-up replacement, is split on '\n', and is printed line by line with a prefix,
        // followed by a blank line. A null log is treated as empty.
        if (areaResult != null)
        {
            List<string> importLogs = areaResult.DatabaseImportLogs;
            if (importLogs != null && importLogs.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable26Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable27Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                foreach (string importLog in areaResult.DatabaseImportLogs)
                {
                    string normalized = (importLog ?? string.Empty).Replace(
                        StringLookup.Resolve(ConstantTables.ByteTable28Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01),
                        StringLookup.Resolve(ConstantTables.ByteTable29Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    foreach (string line in normalized.Split('\n', StringSplitOptions.None))
                        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable30Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + line);
                    sb.AppendLine();
                }
            }
        }

        // The closing block of fixed lines is the same for every report.
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable31Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable32Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable33Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable34Size64.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable35Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));

        // The final status follows a precedence: Blocked first, then a stop, then Success,
        // otherwise the failure text. A run stopped at a step shows the stop summary with the gate
        // id even when other errors exist.
        ExecutionStep? finalGate = stoppedBy?.Gate;
        string stopSummary = finalGate != null
            ? StringLookup.Resolve(ConstantTables.ByteTable37Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + finalGate.Id + StringLookup.Resolve(ConstantTables.ByteTable38Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
            : StringLookup.Resolve(ConstantTables.ByteTable36Size80.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable39Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(result.Blocked
            ? StringLookup.Resolve(ConstantTables.ByteTable42Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
            : stoppedBy != null
                ? stopSummary
                : result.Success
                    ? StringLookup.Resolve(ConstantTables.ByteTable41Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    : StringLookup.Resolve(ConstantTables.ByteTable40Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable43Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        return sb.ToString();
    }

    /// <summary>
    /// Link counts from frameResult are shown as succeeded, attempted and failed. The summary is
    /// shared by both branches of the diaphragm section that print it.
    /// </summary>
    private static string FormatLinkSummary(BuildResult frameResult) =>
        $"{StringLookup.Resolve(ConstantTables.ByteTable44Size32.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.LinksSucceeded}"
        + $"{StringLookup.Resolve(ConstantTables.ByteTable45Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.LinksAttempted}"
        + $"{StringLookup.Resolve(ConstantTables.ByteTable46Size16.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{frameResult.LinksFailed}"
        + StringLookup.Resolve(ConstantTables.ByteTable47Size48.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
}
