/*
 * Asks the injected Wacom signer to restart signing and passes on any violations from that call as
 * this processor's result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Signing.Wacom;
using BrineLia.Workflow;
using log4net;

namespace BrineLia.Processors.Signing.Wacom
{
    public class RestartSigningProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        public RestartSigningProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();
            var restartResult = _wacomSigner.RestartSigning();
            // Violations are merged, not checked, so the step still returns normally when the
            // restart fails.
            result.MergeViolations(restartResult);
            return result;
        }
    }
}
