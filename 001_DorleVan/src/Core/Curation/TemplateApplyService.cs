/*
 * Carries out the ticked, actionable rows of an audit against the document and tallies the results
 * on the report. ApplyApprovedLibrary sends each row to Carry, which returns null on success or a
 * reason for the skip. CleanupUnused handles the Delete rows separately. Both change the model, so
 * they must run inside an open Revit transaction. In a dry run neither one touches the document,
 * but both still count the rows as done.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan.Core.Curation;

/// <summary>
/// Carries out the ticked rows of an audit inside the caller's transaction: loads missing
/// families from the library folder, creates missing materials and view templates, renames old
/// names; cleanup deletes unused items, sparing protected materials. A dry-run library only
/// counts what would be done.
/// </summary>
public sealed class TemplateApplyService
{
    private readonly Document _doc;
    private readonly TemplateManifest _manifest;

    public TemplateApplyService(Document doc, TemplateManifest manifest)
    {
        _doc = doc;
        _manifest = manifest;
    }

    /// <summary>
    /// Path.Combine returns the second part alone when it is rooted, so an absolute folder in the
    /// manifest overrides TemplateLoader.Root.
    /// </summary>
    private string FamiliesFolder => Path.Combine(TemplateLoader.Root, _manifest.FamiliesFolder ?? TemplateLoader.FamiliesRoot);

    public void ApplyApprovedLibrary(List<CurationItem> items, CurationReport report)
    {
        report.WasDryRun = _manifest.DryRun;
        foreach (CurationItem item in items.Where(i => i.Apply && i.IsActionable))
        {
            // In a dry run Carry is never called, so every selected row counts as imported or
            // replaced without any check that it could succeed.
            string skip = report.WasDryRun ? null : Carry(item);
            if (skip != null)
            {
                report.AddSkip(skip, item.Category);
                report.Warnings.Add($"{item.Category}: {item.Name} — {skip}");
            }
            else if (item.PlannedAction == CuratorAction.Rename)
                report.ReplacedCount++;
            else
                report.ImportedCount++;
        }
        // The count is added with +=, so calling this twice on the same report makes the unchanged
        // count accumulate.
        report.LeftUnchangedCount += items.Count(i => !i.Apply || !i.IsActionable);
    }

    /// <summary>Does one row's action; null when done, else why it was skipped.</summary>
    private string Carry(CurationItem item)
    {
        switch (item.PlannedAction)
        {
            case CuratorAction.LoadFamily:
                string path = Path.Combine(FamiliesFolder, item.Name + ".rfa");
                if (!File.Exists(path)) return "family file not found in the library";
                return _doc.LoadFamily(path, out Family _) ? null : "the family could not be loaded";
            case CuratorAction.CreateMaterial:
                Material.Create(_doc, item.Name);
                return null;
            case CuratorAction.CreateViewTemplate:
                // The template is made from the first non-template plan view the collector yields,
                // so its settings depend on which plan that is.
                View source = new FilteredElementCollector(_doc).OfClass(typeof(ViewPlan)).Cast<View>().FirstOrDefault(v => !v.IsTemplate);
                if (source == null) return "no plan view to make the template from";
                source.CreateViewTemplate().Name = item.Name;
                return null;
            case CuratorAction.Rename:
                // The name must match exactly here, case included.
                Element element = ProjectAuditor.ProjectItems(_doc, item.Category).FirstOrDefault(e => e.Name == item.Name);
                if (element == null) return "not found in the project";
                element.Name = item.TargetName;
                return null;
            default:
                return "no action for this row";
        }
    }

    public void CleanupUnused(List<CurationItem> items, CurationReport report)
    {
        report.WasDryRun = _manifest.DryRun;
        foreach (CurationItem item in items.Where(i => i.Apply && i.PlannedAction == CuratorAction.Delete))
        {
            Element element = ProjectAuditor.ProjectItems(_doc, item.Category).FirstOrDefault(e => e.Name == item.Name);
            // Only materials are protected at this stage. A name that contains "ByLayer" in any
            // case, such as "Wall-bylayer", is skipped, and so is a name in the manifest's
            // Protected list. Families and view templates are deleted whatever their names.
            string skip = element == null ? "not found in the project"
                : item.Category == TemplateManifest.Materials && element.Name.IndexOf("ByLayer", System.StringComparison.OrdinalIgnoreCase) >= 0 ? "protected material (ByLayer)"
                : item.Category == TemplateManifest.Materials && _manifest.Protected.Contains(element.Name) ? "protected material"
                : null;
            if (skip != null)
            {
                report.AddSkip(skip, item.Category);
                continue;
            }
            // A dry run leaves the element in place but still counts it as deleted.
            if (!report.WasDryRun) _doc.Delete(element.Id);
            report.AddDeleted(item.Category);
        }
    }
}
