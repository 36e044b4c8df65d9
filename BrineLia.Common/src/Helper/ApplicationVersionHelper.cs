namespace BrineLia.Common.Helper
{
    public static class ApplicationVersionHelper
    {
        /// <summary>
        /// Null until SetVersion runs. For example, "1", "2", "30" gives "1.2.30".
        /// </summary>
        public static string FullVersion { get; private set; }

        public static void SetVersion(string major, string minor, string build)
        {
            FullVersion = string.Format("{0}.{1}.{2}", major, minor, build);
        }
    }
}
