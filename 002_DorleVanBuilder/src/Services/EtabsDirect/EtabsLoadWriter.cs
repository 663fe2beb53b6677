/*
 * Turns a list of named load-pattern definitions into a plan and writes it into a live ETABS model
 * through its COM interface. ApplyLoadPlanToModel connects and runs a preflight probe, and it
 * stops early if there is no session, the model is locked or the probe is unverified. Only after
 * those checks does it call BuildLoadPlan and then ExecuteLoad. ExecuteLoad reads the existing
 * pattern and case names, then adds each missing pattern and a static-linear case of the same
 * name, recording counts, return codes and errors on the shared LoadResult. Every return path
 * renders that LoadResult through FormatResult into a text report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

public static class EtabsLoadWriter
{
    /// <summary>
    /// Maps each definition's type string (trimmed, compared in lowercase) to a type code, a
    /// self-weight multiplier and a quake flag, and pairs each pattern with one case of the same
    /// name at scale 1.0. For example, " Roof Live " becomes "roof live" and gives code 3 with
    /// multiplier 0.0. "dead" is the only type with multiplier 1.0, and any unrecognised type gets
    /// code 8.
    /// </summary>
    public static LoadPlan BuildLoadPlan(
        IEnumerable<LoadPatternDefinition>? definitions)
    {
        List<string> planWarnings = new();
        List<string> planErrors = new();
        List<PatternPlan> patterns = new();
        List<CasePlan> cases = new();

        // Null becomes an empty list, so the default set below covers both null and empty input,
        // and the plan never has zero patterns.
        List<LoadPatternDefinition> list = definitions?.ToList() ?? new List<LoadPatternDefinition>();

        if (list.Count == 0)
        {
            list = new List<LoadPatternDefinition>
            {
                new() { Name = "DEAD", Type = "Dead" },
                new() { Name = "LIVE", Type = "Live" }
            };
        }

        foreach (LoadPatternDefinition def in list)
        {
            (int typeCode, double swtMult, bool isQuake) = def.Type.Trim().ToLowerInvariant() switch
            {
                "dead" => (1, 1.0, false),
                "super dead" => (2, 0.0, false),
                "live" => (3, 0.0, false),
                "roof live" => (3, 0.0, false),
                "wind" => (6, 0.0, false),
                "quake" => (5, 0.0, true),
                "eq" => (5, 0.0, true),
                "seismic" => (5, 0.0, true),
                "earthquake" => (5, 0.0, true),
                "temperature" => (10, 0.0, false),
                _ => (8, 0.0, false)
            };

            // Quake patterns add a plan warning, which ApplyLoadPlanToModel copies into
            // result.Warnings and FormatResult prints.
            if (isQuake)
            {
                planWarnings.Add(
                    $"Pattern '{def.Name}': EQ type ({def.Type}); seismic join configured automatically.");
            }

            patterns.Add(new PatternPlan(
                def.Name, typeCode, swtMult, isQuake));

            cases.Add(new CasePlan(
                def.Name, def.Name, 1.0));
        }

        LoadPlan plan = new()
        {
            Patterns = patterns,
            Cases = cases
        };

        plan.PlanWarnings.AddRange(planWarnings);
        plan.PlanErrors.AddRange(planErrors);

        return plan;
    }

    /// <summary>
    /// Failures are recorded on the returned LoadResult instead of being thrown. Blocked means
    /// nothing was written, because the method returned before ExecuteLoad ran.
    /// </summary>
    public static LoadResult ApplyLoadPlanToModel(
        IEnumerable<LoadPatternDefinition>? definitions)
    {
        LoadResult result = new();

        try
        {
            EtabsConnection conn = EtabsConnector.ConnectInternal();

            // The report for this case has no plan section, because null is passed for the plan.
            if (!conn.ConnectionResult.Success || conn.SapModel == null)
            {
                result.Blocked = true;
                result.SafetyStatus = "BLOCKED";
                result.Errors.Add("No active ETABS session.");
                result.ReportText = FormatResult(result, null);
                return result;
            }

            ModelReport probe = EtabsPreflight.RunPreflight();

            result.SafetyStatus = EtabsPreflight.DescribeStatus(
                probe.ModelIsLocked,
                probe.FrameObjCount,
                probe.AreaObjCount,
                probe.PointObjCount,
                probe.StatusVerified);

            // The lock state is compared with true, so an unknown (null) lock state does not block
            // here; the StatusVerified check below still applies.
            if (probe.ModelIsLocked == true)
            {
                result.Blocked = true;
                result.Errors.Add("Blocked: model is locked.");
                result.ReportText = FormatResult(result, null);
                return result;
            }

            if (!probe.StatusVerified)
            {
                result.Blocked = true;
                result.Errors.Add("Blocked: model probe not verified.");
                result.ReportText = FormatResult(result, null);
                return result;
            }

            // The plan is built only after every gate passes, so blocked results carry no plan
            // warnings.
            LoadPlan plan = BuildLoadPlan(definitions);
            result.Warnings.AddRange(plan.PlanWarnings);

            foreach (string pe in plan.PlanErrors)
            {
                result.Errors.Add("Plan: " + pe);
            }

            // The inner catch keeps an exception from ExecuteLoad from setting Blocked. Counters
            // already updated before the throw stay, and the report still includes the plan.
            try
            {
                ExecuteLoad(conn.SapModel, plan, result);
            }
            catch (Exception ex)
            {
                result.Errors.Add("Load step: " + ex.GetType().Name + " - " + ex.Message);
                result.LogEntries.Add("  TYPED EXCEPTION " + ex.GetType().FullName + ": " + ex.Message);
            }

            // Any error, from the plan or from a nonzero return code, clears Success. Skipped
            // patterns and cases are not errors, so a rerun on a model that already has everything
            // still succeeds.
            result.Success = !result.Blocked && result.Errors.Count == 0;
            result.ReportText = FormatResult(result, plan);
            return result;
        }
        catch (Exception ex)
        {
            // The outer catch covers failures in connecting, preflight or planning; these all
            // count as blocked.
            result.Blocked = true;
            result.Errors.Add("Exception: " + ex.GetType().Name + " - " + ex.Message);
            result.ReportText = FormatResult(result, null);
            return result;
        }
    }

    /// <summary>
    /// NoInlining keeps this body, with its ETABSv1 casts, as a separate JIT unit. The interop
    /// types are therefore resolved when it is first called, which happens inside the caller's try.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ExecuteLoad(object sapModel, LoadPlan plan, LoadResult result)
    {
        ETABSv1.cSapModel sm = (ETABSv1.cSapModel)sapModel;
        List<string> log = result.LogEntries;

        // The comparison ignores case, so a model pattern "dead" matches a planned "DEAD" and is
        // skipped.
        HashSet<string> existing = new(StringComparer.OrdinalIgnoreCase);

        // If reading the name list fails, the failure is only logged, the set stays empty, and
        // every planned pattern goes to Add.
        try
        {
            int count = 0;
            string[] names = Array.Empty<string>();
            int rc = sm.LoadPatterns.GetNameList(ref count, ref names!);
            log.Add($"  LoadPatterns.GetNameList: rc={rc}, count={count}");

            // Names are trusted only when the call returns rc 0.
            if (rc == 0 && names != null)
                foreach (string n in names)
                    existing.Add(n);
        }
        catch (Exception gEx)
        {
            log.Add("  LoadPatterns.GetNameList failed: " + gEx.Message);
        }

        foreach (PatternPlan p in plan.Patterns)
        {
            result.PatternsAttempted++;

            // An existing pattern counts as skipped but is still added to WrittenPatternNames.
            // That list therefore names each planned pattern present after this step, not only the
            // new ones.
            if (existing.Contains(p.Name))
            {
                result.PatternsSkipped++;
                result.WrittenPatternNames.Add(p.Name);
                log.Add("  Pattern '" + p.Name + "': exists — skipped.");
                continue;
            }

            // The plan's integer code is cast straight to the enum, and the return code 0 is
            // treated as success.
            int rc = sm.LoadPatterns.Add(p.Name, (ETABSv1.eLoadPatternType)p.EtabsTypeCode, p.SelfWtMult, false);
            log.Add($"  Pattern '{p.Name}': Add(type={p.EtabsTypeCode}, swt={p.SelfWtMult:G4}) rc={rc}");

            if (rc != 0)
            {
                result.PatternsFailed++;
                result.Errors.Add($"Load pattern '{p.Name}': Add rc={rc}.");
                continue;
            }

            result.PatternsSucceeded++;
            // Recording the new name makes a later duplicate in the same plan count as skipped
            // instead of calling Add again.
            existing.Add(p.Name);
            result.WrittenPatternNames.Add(p.Name);

            if (p.IsQuake)
            {
                log.Add("  Pattern '" + p.Name +
                    "' (Quake): no auto seismic parameters assigned by this step — see Gate 10b (Auto Seismic) in the Full Model report.");
            }
        }

        // Case names are tracked separately from pattern names, though the plan gives a case the
        // same name as its pattern.
        HashSet<string> existingCases = new(StringComparer.OrdinalIgnoreCase);

        try
        {
            int count = 0;
            string[] names = Array.Empty<string>();
            int rc = sm.LoadCases.GetNameList(ref count, ref names!,
                default(ETABSv1.eLoadCaseType));
            log.Add($"  LoadCases.GetNameList: rc={rc}, count={count}");

            if (rc == 0 && names != null)
                foreach (string n in names)
                    existingCases.Add(n);
        }
        catch (Exception lcEx)
        {
            log.Add("  LoadCases.GetNameList failed: " + lcEx.Message);
        }

        foreach (CasePlan c in plan.Cases)
        {
            result.CasesAttempted++;

            // An existing case is left untouched, with no SetLoads call. Its loads stay as they
            // were even if it does not reference the pattern.
            if (existingCases.Contains(c.CaseName))
            {
                result.CasesSkipped++;
                log.Add("  Case '" + c.CaseName + "': exists — skipped to avoid reset.");
                continue;
            }

            // SetCase must return 0 before loads are assigned; on failure the case counts as
            // failed and SetLoads is not called.
            int setCaseRc = sm.LoadCases.StaticLinear.SetCase(c.CaseName);
            log.Add($"  Case '{c.CaseName}': StaticLinear.SetCase rc={setCaseRc}");

            if (setCaseRc != 0)
            {
                result.CasesFailed++;
                result.Errors.Add($"Load case '{c.CaseName}': SetCase rc={setCaseRc}.");
                continue;
            }

            // Single-element parallel arrays with a count of 1 give the case one load of type
            // "Load": for example, case DEAD = 1.0 × pattern DEAD.
            string[] loadTypes = { "Load" };
            string[] loadNames = { c.PatternName };
            double[] scales = { c.ScaleFactor };

            int setLoadsRc = sm.LoadCases.StaticLinear.SetLoads(
                c.CaseName, 1, ref loadTypes!, ref loadNames!, ref scales);
            log.Add($"  Case '{c.CaseName}': SetLoads(pat='{c.PatternName}', sf={c.ScaleFactor:G4}) rc={setLoadsRc}");

            if (setLoadsRc != 0)
            {
                result.CasesFailed++;
                result.Errors.Add($"Load case '{c.CaseName}': SetLoads rc={setLoadsRc}.");
                continue;
            }

            // Only a case that passed both SetCase and SetLoads counts as succeeded and is added
            // to the set.
            result.CasesSucceeded++;
            existingCases.Add(c.CaseName);
        }
    }

    /// <summary>
    /// Builds the report from the result. The plan section appears only when a plan is passed in,
    /// and the log, warnings and errors sections appear only when they are non-empty.
    /// </summary>
    private static string FormatResult(LoadResult result, LoadPlan? plan)
    {
        StringBuilder sb = new();
        sb.AppendLine("=== LOAD DEFINITION - REPORT ===");
        sb.AppendLine("Author: report.author@mail.example");
        sb.AppendLine("----------------------------------------");

        if (plan != null)
        {
            sb.AppendLine();
            sb.AppendLine("PLAN:");
            sb.AppendLine(
                "Each load pattern gets its own load case (1:1 mapping). " +
                "Self-weight multipliers follow ETABS nature conventions: Dead = 1.0, " +
                "all other types = 0.0. EQ types include a planning warning reminding " +
                "the user to configure seismic joins manually.");

            foreach (PatternPlan pp in plan.Patterns)
            {
                sb.AppendLine($"  Pattern '{pp.Name}': type={pp.EtabsTypeCode}, SWt={pp.SelfWtMult:G4}{(pp.IsQuake ? ", QUAKE" : ", non-quake")}");
            }

            foreach (string pw in plan.PlanWarnings)
            {
                sb.AppendLine($"  WARNING: {pw}");
            }
        }

        sb.AppendLine();
        sb.AppendLine("EXECUTION:");
        sb.AppendLine(
            "FORWARD direction only: pattern creation and 1:1 case creation. " +
            "Existing patterns and cases are skipped to avoid reset.");
        // Created, skipped and failed add up to attempted, unless an exception cut ExecuteLoad
        // short partway through a pattern or case.
        sb.AppendLine($"Patterns: {result.PatternsSucceeded} created, {result.PatternsSkipped} skipped, {result.PatternsFailed} failed, {result.PatternsAttempted} attempted.");
        sb.AppendLine($"Cases: {result.CasesSucceeded} created, {result.CasesSkipped} skipped, {result.CasesFailed} failed, {result.CasesAttempted} attempted.");
        sb.AppendLine($"Safety Status: {result.SafetyStatus}");

        if (result.LogEntries.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("LOG:");
            sb.AppendLine(
                "Per-pattern/per-case rc values retained as a mutation debug trail.");

            foreach (string logEntry in result.LogEntries)
            {
                sb.AppendLine(logEntry);
            }
        }

        if (result.Warnings.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("WARNINGS:");
            sb.AppendLine("Non-blocking notes from planning and execution.");

            foreach (string w in result.Warnings)
            {
                sb.AppendLine($"  {w}");
            }
        }

        if (result.Errors.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("ERRORS:");
            sb.AppendLine("Failures that prevented a complete write.");

            foreach (string e in result.Errors)
            {
                sb.AppendLine($"  {e}");
            }
        }

        sb.AppendLine();
        sb.AppendLine("=== END OF REPORT ===");
        sb.AppendLine("Author: report.author@mail.example");
        sb.AppendLine("----------------------------------------");
        sb.AppendLine();
        sb.AppendLine("----------------------------------------");
        // Blocked takes priority over the other outcomes. Otherwise the Success flag chooses
        // between SUCCESS and PARTIAL_SUCCESS; for example, one failed SetLoads with everything
        // else created gives PARTIAL_SUCCESS.
        sb.AppendLine(result.Blocked ? "RESULT: BLOCKED" : result.Success ? "RESULT: SUCCESS" : "RESULT: PARTIAL_SUCCESS");
        sb.AppendLine("Author: report.author@mail.example");

        return sb.ToString();
    }
}
