using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.AppInit
{
    /// <summary>
    /// Records the configured major, minor and build parts as the application version.
    /// </summary>
    public class SetApplicationVersionProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        /// The major version.
        ///     Type: string.
        /// </summary>
        [ConfigAttribute("Major")]
        public string Major { get; set; }

        /// <summary>
        /// The minor version.
        ///     Type: string.
        /// </summary>
        [ConfigAttribute("Minor")]
        public string Minor { get; set; }

        /// <summary>
        /// The build version.
        ///     Type: string.
        /// </summary>
        [ConfigAttribute("Build")]
        public string Build { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // The version must be set before FullVersion is read, or the log shows the earlier
            // value.
            ApplicationVersionHelper.SetVersion(Major, Minor, Build);

            Logger.Info(string.Format("Application version: {0}", ApplicationVersionHelper.FullVersion));

            return result;
        }
    }
}
