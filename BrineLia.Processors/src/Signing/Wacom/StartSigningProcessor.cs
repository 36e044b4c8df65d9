/*
 * Starts a signing session on the Wacom signer with the configured SigningInit and returns the
 * signer's violations as this processor's result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using log4net;

namespace BrineLia.Processors.Signing.Wacom
{
    public class StartSigningProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;
 
        public StartSigningProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        /// <summary>
        /// Required, and describes the picture, buttons and signature field for the session, as the
        /// slide processors build it.
        /// </summary>
        [ConfigAttribute("SigningInit", required: true)]
        public SigningInit SigningInit { get; set; }


        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();
                
            // Violations are merged without a check, so a failed start still returns normally with
            // those violations.
            var startResult = _wacomSigner.StartSigning(SigningInit);
            result.MergeViolations(startResult);
            return result;
        }
    }
}
