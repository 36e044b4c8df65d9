namespace BrineLia.Common.Helper
{
    /// <summary>
    /// Callers must handle a null result for every key.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// resource lookup is not supported, always returns null
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <returns></returns>
        public static string GetResourceValue(string resourceKey)
        {
            return null;

        }
    }
}
