using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>Cleans up the tags of a plan: a tag whose element is gone is deleted, the others are kept and counted.</summary>
public class TagService
{
    private readonly Document _doc;

    public TagService(Document doc) { _doc = doc; }

    public class CleanResult
    {
        /// <summary>Tags that still tag an element.</summary>
        public int Host;
        public int Deleted;
        /// <summary>Of those, tags of a slab.</summary>
        public int HostSlabs;
        /// <summary>Kept tags whose head lies outside the plan's crop.</summary>
        public int OutsideCutTags;
        public int KeptTags;
        public bool TransactionError;
        public List<string> Errors = new List<string>();
    }

    public CleanResult RemoveExtraTags(ViewPlan plan)
    {
        var result = new CleanResult();
        List<IndependentTag> tags = new FilteredElementCollector(_doc).OwnedByView(plan.Id)
            .OfClass(typeof(IndependentTag)).Cast<IndependentTag>().ToList();
        foreach (IndependentTag tag in tags)
        {
            List<Element> hosts = tag.GetTaggedLocalElementIds().Select(_doc.GetElement).Where(e => e != null).ToList();
            if (hosts.Count == 0)
            {
                try
                {
                    _doc.Delete(tag.Id);
                    result.Deleted++;
                }
                catch (Exception ex)
                {
                    result.TransactionError = true;
                    result.Errors.Add($"{plan.Name}: tag {tag.Id} could not be deleted: {ex.Message}");
                }
                continue;
            }

            result.Host++;
            if (hosts.Any(h => h is Floor)) result.HostSlabs++;
            if (!PlanExtent.Shows(plan, tag.TagHeadPosition)) result.OutsideCutTags++;
            result.KeptTags++;
        }
        return result;
    }
}
