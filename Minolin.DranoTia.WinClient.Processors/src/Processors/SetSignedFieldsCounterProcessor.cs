/*
 * Adds one to the configured SignatureFieldIndex property on this processor instance, so 0 becomes
 * 1, and returns an empty result with no violations.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.Processors {
    public class SetSignedFieldsCounterProcessor : DranoTiaConfigurableProcessor {
        #region Config attributes

        [ConfigAttribute("SignatureFieldIndex", true)]
        public int SignatureFieldIndex { get; set; }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            IResult result = new Result();

            SignatureFieldIndex += 1;

            return result;
        }

        #endregion
    }
}
