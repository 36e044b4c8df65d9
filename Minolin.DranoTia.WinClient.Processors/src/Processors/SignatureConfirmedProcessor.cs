/*
 * Declares a pad-info property tagged as an entity attribute and a confirm-signature result tagged
 * as a context attribute. ProcessDown reads neither and returns an empty result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.Processors {
    public class SignatureConfirmedProcessor : DranoTiaProcessor {

        #region Attributes

        [EntityAttribute("wacomStartSigningPadInfo", true)]
        public PadInfo PadInfo { get; set; }

        [ContextAttribute("wacomConfirmSignatureResult", true)]
        public ConfirmSignatureResult ConfirmSignatureResult { get; set; }

        #endregion

        #region Processor

        protected override IResult ProcessDown(Context context) {
            IResult result = new Result();


            return result;
        }

        #endregion
    }
}
