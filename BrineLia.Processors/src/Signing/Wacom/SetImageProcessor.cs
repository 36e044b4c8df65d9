/*
 * Sends the configured SetImage to the Wacom signer and returns the signer's violations, if any,
 * as this processor's result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using BrineLia.Processors.Attributes;

namespace BrineLia.Processors.Signing.Wacom
{
    public class SetImageProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        public SetImageProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        /// <summary>
        /// Required, and passed to the signer unchanged. PrepareSetImageProcessor fills a property
        /// of the same config name.
        /// </summary>
        [ConfigAttribute("SetImage", required: true)]
        public SetImage SetImage { get; set; }


        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Any violation from the signer is merged into the returned result. With no violation,
            // an empty result is returned.
            var setImageResult = _wacomSigner.SetImage(SetImage);
            if (setImageResult.HasViolations)
            {
                result.MergeViolations(setImageResult);
                return result;
            }
                
            return result;
        }
    }
}
