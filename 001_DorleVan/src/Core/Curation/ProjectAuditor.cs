/*
 * Builds a CurationReport in which each project item of every manifest category gets a status and
 * a planned action. Run reads a category's items through ProjectItems and first walks the required
 * names: each is found, a rename candidate, or missing with the add action from AddAction. It then
 * walks the project items left over, which become manual review, not required, cannot delete, or
 * delete candidate. ProjectItems is public and static, and TemplateApplyService uses it to find
 * elements again by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan.Core.Curation;

/// <summary>
/// Compares a project with the template library, category by category: each required item is
/// found, missing (to add) or present under an old name (to rename); each other item is offered
/// for deletion when the library allows a delete scan, unless it is in use or protected.
/// </summary>
public sealed class ProjectAuditor
{
    private readonly Document _doc;
    private readonly TemplateManifest _manifest;

    public ProjectAuditor(Document doc, TemplateManifest manifest)
    {
        _doc = doc;
        _manifest = manifest;
    }

    /// <summary>The project's items of a category, by name.</summary>
    public static List<Element> ProjectItems(Document doc, string category) =>
        category == TemplateManifest.Families ? new FilteredElementCollector(doc).OfClass(typeof(Family)).ToList()
        : category == TemplateManifest.Materials ? new FilteredElementCollector(doc).OfClass(typeof(Material)).ToList()
        : category == TemplateManifest.Views ? new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => v.IsTemplate).Cast<Element>().ToList()
        : new List<Element>();

    /// <summary>
    /// An unknown category maps to Skip, and ProjectItems returns no items for it, so each required
    /// name there is reported missing with nothing to do.
    /// </summary>
    public static CuratorAction AddAction(string category) =>
        category == TemplateManifest.Families ? CuratorAction.LoadFamily
        : category == TemplateManifest.Materials ? CuratorAction.CreateMaterial
        : category == TemplateManifest.Views ? CuratorAction.CreateViewTemplate
        : CuratorAction.Skip;

    public CurationReport Run()
    {
        var report = new CurationReport();
        foreach (string category in _manifest.Categories.Keys)
        {
            List<Element> present = ProjectItems(_doc, category);
            // Both sets ignore case, so a project material "concrete" satisfies a required
            // "Concrete"; two project items that differ only in case collapse into one name here.
            var presentNames = new HashSet<string>(present.Select(e => e.Name), StringComparer.OrdinalIgnoreCase);
            var required = new HashSet<string>(_manifest.Required(category), StringComparer.OrdinalIgnoreCase);

            foreach (string name in required)
            {
                if (presentNames.Contains(name))
                {
                    report.Items.Add(Item(category, name, CuratorStatus.RequiredFound, CuratorAction.None));
                    continue;
                }
                // A rename applies only when its new name (the value) is the missing required name
                // and its old name (the key) is in the project. Example: "Slab 200" is required
                // and missing, Renames holds "Slab200" → "Slab 200", and the project has
                // "Slab200"; this gives a RenameCandidate row named "Slab200" with target "Slab
                // 200". The first matching entry wins.
                string oldName = _manifest.Renames.FirstOrDefault(r => string.Equals(r.Value, name, StringComparison.OrdinalIgnoreCase)
                                                                      && presentNames.Contains(r.Key)).Key;
                report.Items.Add(oldName != null
                    ? Item(category, oldName, CuratorStatus.RenameCandidate, CuratorAction.Rename, name)
                    : Item(category, name, CuratorStatus.RequiredMissing, AddAction(category)));
            }

            // Names that are required (ignoring case) or are rename keys were handled above and
            // are left out here. Protected is tested before DeleteScan, so protected items show as
            // manual review even when no delete scan runs.
            foreach (Element element in present.Where(e => !required.Contains(e.Name) && !_manifest.Renames.ContainsKey(e.Name)))
            {
                if (_manifest.Protected.Contains(element.Name, StringComparer.OrdinalIgnoreCase))
                    report.Items.Add(Item(category, element.Name, CuratorStatus.ManualReview, CuratorAction.Skip));
                else if (!_manifest.DeleteScan)
                    report.Items.Add(Item(category, element.Name, CuratorStatus.NotRequired, CuratorAction.None));
                else if (InUse(element))
                    report.Items.Add(Item(category, element.Name, CuratorStatus.CannotSafelyDelete, CuratorAction.Skip));
                else
                    report.Items.Add(Item(category, element.Name, CuratorStatus.DeleteCandidate, CuratorAction.Delete));
            }
        }
        return report;
    }

    /// <summary>A family is in use while instances of its types stand in the project.</summary>
    private bool InUse(Element element) =>
        element is Family family && new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance))
            .Cast<FamilyInstance>().Any(i => i.Symbol.Family?.Id == family.Id);

    private static CurationItem Item(string category, string name, CuratorStatus status, CuratorAction action, string target = null) =>
        new CurationItem { Category = category, Name = name, Status = status, PlannedAction = action, TargetName = target };
}
