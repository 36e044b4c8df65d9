/*
 * Picks the next signature field to capture, or ends the signing loop. When every field is signed,
 * it raises Finalize on the current entity. Otherwise it fills the config properties with the
 * first unsigned field's appearance element, pad field and message, then raises CaptureSignature.
 */
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Pdf.Structure.Apperance;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;
using Minolin.DranoTia.WinClient.Business.Dto.Pdf;

namespace Minolin.DranoTia.WinClient.Processors.Processors {
    public class SignFieldSigningControlProcessor : DranoTiaConfigurableProcessor {

        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public SignFieldSigningControlProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion


        #region Config attributes

        [ConfigAttribute("SignatureInfos", true)]
        public List<SignatureDto> SignatureInfos { get; set; }

        [ConfigAttribute("SignatureFields", true)]
        public List<SignatureField> SignatureFields { get; set; }

        [ConfigAttribute("SigningInit", true)]
        public SigningInit SigningInit { get; set; }

        [ConfigAttribute("AppearanceImageElements", true)]
        public List<AppearanceImageElement> AppearanceImageElements { get; set; }

        [ConfigAttribute("SignatureField", true)]
        public SignatureField SignatureField { get; set; }

        [ConfigAttribute("AppearanceImageElement", true)]
        public AppearanceImageElement AppearanceImageElement { get; set; }

        [ConfigAttribute("PadSignatureField", true)]
        public PadSignatureField PadSignatureField { get; set; }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            IResult result = new Result();

            // The first field in list order with IsSigned false is taken. An empty list counts as
            // all signed and leads straight to Finalize.
            var unsignedSignatureField = SignatureFields.FirstOrDefault(d => d.IsSigned == false);
            if (unsignedSignatureField == null) {
                var lastTransitionParams = new WorkflowEventParams(context.WfEntity.EntityId, "Finalize", false);
                // The result of HandleEvent is not merged, so this processor returns an empty
                // result on both paths.
                _workflowManager.HandleEvent(lastTransitionParams);
                return result;
            }

            // SignatureFields, AppearanceImageElements and SignatureInfos are read by the same
            // index, so they must be parallel. For example, fields [signed, signed, unsigned] give
            // index 2, which selects the third appearance element and the third message. A shorter
            // list throws ArgumentOutOfRangeException.
            int unsignedSignatureFieldIdx = SignatureFields.IndexOf(unsignedSignatureField);

            AppearanceImageElement = AppearanceImageElements.ElementAt(unsignedSignatureFieldIdx);
            SignatureField = unsignedSignatureField;
            PadSignatureField = SigningInit.PadSignatureField;
            // This writes into the shared SigningInit object, so the new message stays in place
            // for anything that reads SigningInit afterwards.
            SigningInit.MessageToDisplay = SignatureInfos[unsignedSignatureFieldIdx].MessageToDisplay;

            var captureSignatureParams = new WorkflowEventParams(context.WfEntity.EntityId, "CaptureSignature", false);
            _workflowManager.HandleEvent(captureSignatureParams);

            return result;
        }
        #endregion
    }
}
