/*
 * Checks a captured signature against a minimum point count and steers the workflow accordingly.
 * An approved signature raises SignatureApproved on the current entity. A rejected one first shows
 * a localized modal message and then raises SignatureRejected.
 */
using System.Globalization;
using System.Windows.Forms;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;
using Minolin.DranoTia.WinClient.Business;
using Minolin.DranoTia.WinClient.Business.Resources;

namespace Minolin.DranoTia.WinClient.Processors.Processors {
    public class SignatureEvaluationProcessor : DranoTiaConfigurableProcessor {

        #region Config attributes

        [ConfigAttribute("ConfirmSignatureResult", true)]
        public ConfirmSignatureResult ConfirmSignatureResult { get; set; }

        [ConfigAttribute("MinimalCountOfSignaturePoints", true)]
        public int MinimalCountOfSignaturePoints { get; set; }

        [ConfigAttribute("Culture", true)]
        public string Culture { get; set; }

        #endregion


        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public SignatureEvaluationProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            IResult result = new Result();

            // A new auditor is built on every run with the configured minimum, so a changed
            // MinimalCountOfSignaturePoints applies from the next signature on.
            var signatureQualityAuditor = new SignatureQualityAuditor(MinimalCountOfSignaturePoints);

            if (signatureQualityAuditor.SignatureQualityApproved(ConfirmSignatureResult)) {
                _workflowManager.HandleEvent(new WorkflowEventParams(context.WfEntity.EntityId, "SignatureApproved", false));
                return result;
            }

            // Culture must be a valid culture name. An unknown name throws
            // CultureNotFoundException and null throws ArgumentNullException, both before any
            // event is raised.
            var message = Resources.ResourceManager.GetString("SignatureRejectedMessage", new CultureInfo(Culture));
            var title = Resources.ResourceManager.GetString("SignatureRejectedTitle", new CultureInfo(Culture));
            // MessageBox.Show blocks until the user closes it, so SignatureRejected is raised only
            // after the message is dismissed.
            MessageBox.Show(message, title, MessageBoxButtons.OK);

            _workflowManager.HandleEvent(new WorkflowEventParams(context.WfEntity.EntityId, "SignatureRejected", false));

            return result;
        }

        #endregion
    }
}
