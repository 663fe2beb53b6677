namespace DorleVan.Builder.Services.EtabsDirect;

internal static class PlanWarningExtensions
{
    /// <summary>Appends the given warnings to the plan's warnings and returns the same plan.</summary>
    public static LineLoadPlan WithPlanWarnings(
        this LineLoadPlan plan, List<string> extraWarnings)
    {
        // Mutates and returns the same instance so it can chain after an object initializer.
        plan.PlanWarnings.AddRange(extraWarnings);
        return plan;
    }
}
