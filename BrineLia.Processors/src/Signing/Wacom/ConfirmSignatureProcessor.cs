/*
 * Asks the Wacom signer to confirm the signature and, when no violations come back, stores the
 * returned data on the ConfirmSignatureResult property.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;

namespace BrineLia.Processors.Signing.Wacom
{
    public class ConfirmSignatureProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        public ConfirmSignatureProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        [ConfigAttribute("ConfirmSignatureResult", true)]
        public ConfirmSignatureResult ConfirmSignatureResult { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            var opResult = _wacomSigner.ConfirmSignature();

            if (opResult.HasViolations)
            {
                result.MergeViolations(opResult);
                // Returning here leaves ConfirmSignatureResult with whatever value it held before,
                // so the property only changes after a confirmation without violations.
                return result;
            }

            ConfirmSignatureResult = opResult.Data;

            return result;
        }
    }
}
