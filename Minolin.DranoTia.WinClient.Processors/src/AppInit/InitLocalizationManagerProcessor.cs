/*
 * Picks the culture for localized violation messages and installs a new localization manager using
 * that culture as the process-wide default on ViolationVisualizer. A blank configured culture
 * falls back to the current UI culture.
 */
using System.Globalization;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using Minolin.DranoTia.WinClient.Business;

namespace Minolin.DranoTia.WinClient.Processors.AppInit {
    public class InitLocalizationManagerProcessor : DranoTiaConfigurableProcessor {

        #region Config attributes

        [ConfigAttribute("ApplicationCulture", true)]
        public string ApplicationCulture { get; set; }

        #endregion

        #region Processor

        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            CultureInfo newCulture;
            // Null, empty or whitespace-only settings all take the fallback, so the setting can be
            // left blank to follow the thread's current UI culture.
            if (string.IsNullOrWhiteSpace(ApplicationCulture)) {
                newCulture = CultureInfo.CurrentUICulture;
                Logger.DebugFormat("Culture info: {0}", newCulture);
            }
            else {
                // An unknown culture name makes the CultureInfo constructor throw
                // CultureNotFoundException, and nothing here catches it.
                newCulture = new CultureInfo(ApplicationCulture);
            }

            var localizationManager = new MinolinDranoTiaWinLocalizationManager();
            localizationManager.SetDefaultCulture(newCulture);

            ViolationVisualizer.SetDefaultLocalizationManager(localizationManager);

            return result;
        }

        #endregion
    }
}
