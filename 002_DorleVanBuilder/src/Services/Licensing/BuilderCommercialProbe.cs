/*
 * Holds a process-wide static integer counter that Reset sets back to zero.
 */
namespace DorleVan.Builder.Services.Licensing
{
    public static class BuilderCommercialProbe
    {
        public static int ProtectedFlowEntries;

        public static void Reset() => ProtectedFlowEntries = 0;
    }
}
