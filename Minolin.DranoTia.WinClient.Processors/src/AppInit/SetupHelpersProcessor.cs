/*
 * Copies the configured third-party tools path into the static PdfHelper default, so PDF helper
 * code that reads that default later in the process sees this value. A null or empty setting is
 * stored as it is.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Pdf.Helper;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.AppInit {
    public class SetupHelpersProcessor : DranoTiaConfigurableProcessor {

        #region Config attributes

        [ConfigAttribute("ThirdPartyToolsPath", true)]
        public string ThirdPartyToolsPath { get; set; }

        #endregion

        #region Processor

        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            PdfHelper.DefaultThirdPartyToolsPath = ThirdPartyToolsPath;

            return result;
        }

        #endregion
    }
}
