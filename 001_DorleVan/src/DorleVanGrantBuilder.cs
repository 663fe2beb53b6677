namespace DorleVan
{
    /// <summary>
    /// Rules for the ids that the DorleVan server issues for grants and usage runs.
    /// </summary>
    public static class DorleVanGrantBuilder
    {
        /// <summary>
        /// A run id or attempt key is safe to use (and to key a file by) only when it is exactly
        /// 32 lowercase hex characters, as a Guid formatted with "N" gives.
        /// </summary>
        public static bool IsSafeConsumeRunId(string value)
        {
            if (value == null || value.Length != 32) return false;
            foreach (char c in value)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))) return false;
            }
            return true;
        }
    }
}
