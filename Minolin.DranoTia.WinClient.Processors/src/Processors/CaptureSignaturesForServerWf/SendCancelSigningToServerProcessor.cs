/*
 * Tells the server workflow that signing was cancelled on this client. It builds a
 * CancelSigningByWinClient event for the configured server entity and wraps it as a JWT-authorized
 * event signed with the entity's ECDSA private key. It then hands the event to the injected
 * workflow manager and returns that manager's result as its own.
 */
using System;
using System.Windows.Forms;
using BrineLia.Auth.Jwt;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;

namespace Minolin.DranoTia.WinClient.Processors.Processors.CaptureSignaturesForServerWf {
    public class SendCancelSigningToServerProcessor : DranoTiaConfigurableProcessor {

        #region Config attributes

        [ConfigAttribute("ServerWorkflowManagerId", true)]
        public string ServerWorkflowManagerId { get; set; }

        [ConfigAttribute("ServerWorkflowEntityId", true)]
        public string ServerWorkflowEntityId { get; set; }

        [ConfigAttribute("EntityEcdsaKey", true)]
        public string EntityEcdsaKey { get; set; }

        #endregion

        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public SendCancelSigningToServerProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion



        #region Processor

        protected override IResult ProcessDown(Context context) {

            // EntityEcdsaKey holds a Base64 private key blob. Malformed Base64 makes Convert throw
            // FormatException, and the exception propagates because nothing here catches it.
            EcdsaKey entityEccPrivateKey = EccHelper.ImportEphemeralPrivateBlob(Convert.FromBase64String(EntityEcdsaKey));

            // The two fixed strings passed with the key are the same ones used by the confirm,
            // external-failure and sync processors.
            JwtAuthorizedWorkflowEvent notificationEvent = new JwtAuthorizedWorkflowEvent(
                new WorkflowEvent {
                    WorkflowManagerId = ServerWorkflowManagerId,
                    Callback = null,
                    OnFailureTransition = null,
                    Params = new WorkflowEventParams(
                        ServerWorkflowEntityId,
                        "CancelSigningByWinClient",
                        false
                    )
                },
                "dranotia-workflow-event",
                "winclient-entity",
                entityEccPrivateKey
            );

            return _workflowManager.HandleEvent(notificationEvent);
        }
        #endregion
    }
}
