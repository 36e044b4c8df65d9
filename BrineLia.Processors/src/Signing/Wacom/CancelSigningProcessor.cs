/*
 * Asks the Wacom signer to cancel signing and turns its outcome into this step's result, treating
 * a signer that is not configured as a warning instead of a failure.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom;
using BrineLia.Workflow;
using System.Linq;

namespace BrineLia.Processors.Signing.Wacom
{
    public class CancelSigningProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        public CancelSigningProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            var opResult = _wacomSigner.CancelSigning();

            if (opResult.HasViolations)
            {
                // Only the first violation's code is checked. When it is "err_not_configured", the
                // message is logged and the result stays free of violations, even if more
                // violations follow it.
                if (opResult.Violations.First().Code == "err_not_configured")
                {
                    Logger.Warn(opResult.Violations.First().Message);
                }
                else
                {
                    result.MergeViolations(opResult);
                }
            }

            return result;
        }
    }
}
