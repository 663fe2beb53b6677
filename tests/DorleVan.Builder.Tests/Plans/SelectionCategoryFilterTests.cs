/*
 * Plain strings serve as their own types. Summarize groups them into categories with counts,
 * ordered by label, pluralising known types and keeping "Custom" as is. Apply keeps the chosen
 * types in input order, and CountSelected adds the chosen categories' counts: 2 Beams plus 1
 * Custom gives 3.
 */
using DorleVan.Builder.Services.Selection;
using Xunit;

namespace DorleVan.Builder.Tests.Plans;

public class SelectionCategoryFilterTests
{
    [Fact]
    public void SelectionFilter_SummarizesByLabel_AndKeepsOnlyTheChosenTypes()
    {
        var items = new[] { "Wall", "Beam", "Column", "Beam", "Custom" };

        var categories = SelectionCategoryFilter.Summarize(items, t => t);
        var keep = new HashSet<string> { "Beam", "Custom" };

        Assert.Equal(new[] { "Beams", "Columns", "Custom", "Walls" }, categories.Select(c => c.Label));
        Assert.Equal(2, categories.Single(c => c.ObjectType == "Beam").Count);
        Assert.Equal(new[] { "Beam", "Beam", "Custom" }, SelectionCategoryFilter.Apply(items, t => t, keep));
        Assert.Equal(3, SelectionCategoryFilter.CountSelected(categories, keep));
    }
}
