/*
 * Shows violations to the user in a Windows Forms message box. The visualization and localization
 * managers can be passed with each call or set once as static defaults, and a passed argument
 * takes precedence over the default. Without any visualization manager nothing is shown. Otherwise
 * its IsPresentable filter chooses which violations to show, and when a localizer is available
 * each message is replaced by its localized text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrineLia.Common.Localization;

namespace BrineLia.Common.ExtendedResult
{
    public static class ViolationVisualizer
    {
        /// <summary>
        /// Static defaults shared by every caller for the whole process.
        /// </summary>
        static IViolationVisualizationManager _violationVisualizationManager;
        static ILocalizationManager _localizationManager;

        public static void SetDefaultViolationVisualizationManager(IViolationVisualizationManager violationVisualizationManager)
        {
            _violationVisualizationManager = violationVisualizationManager;
        }

        public static void SetDefaultLocalizationManager(ILocalizationManager localizationManager)
        {
            _localizationManager = localizationManager;
        }

        public static void ShowErrors(IList<Violation> violations,
            IViolationVisualizationManager violationVisualizationManager = null, 
            ILocalizationManager localizationManager = null)
        {
            var sb = new StringBuilder();
            var visualizationManager = violationVisualizationManager ?? _violationVisualizationManager;
            
            // Returns before any filtering, so no box appears at all.
            if (visualizationManager == null) return;

            foreach (var violation in violations.Where(visualizationManager.IsPresentable))
            {
                var message = violation.Message;
                // Resolved on every iteration, but the outcome is the same each time.
                var lManager = localizationManager ?? _localizationManager;

                if (lManager != null)
                {
                    // The localized text fully replaces the original message; null is passed as
                    // the second argument.
                    message = lManager.LocalizeViolation(violation, null);
                }

                sb.AppendLine(message);
            }

            var messageToDisplay = sb.ToString();

            // If nothing passed the filter, or only blank text remains, no box is shown.
            if (!string.IsNullOrWhiteSpace(messageToDisplay))
            {
                MessageBox.Show(messageToDisplay);
            }
        }
    }
}
