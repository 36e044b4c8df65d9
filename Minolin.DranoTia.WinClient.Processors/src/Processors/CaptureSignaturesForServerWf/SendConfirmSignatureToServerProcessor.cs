/*
 * Sends the confirmed signature to the server workflow. It imports the entity's ECDSA private key
 * and builds a ConfirmSignature event for the configured server entity. The event carries the
 * signature result and the pad signature field taken from SigningInit. It is wrapped as a
 * JWT-authorized event signed with that key, and whatever HandleEvent returns is returned
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using BrineLia.Auth.Jwt;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;

namespace Minolin.DranoTia.WinClient.Processors.Processors.CaptureSignaturesForServerWf {
    public class SendConfirmSignatureToServerProcessor : DranoTiaConfigurableProcessor {

        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public SendConfirmSignatureToServerProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion


        #region Config attributes

        [ConfigAttribute("ServerWorkflowManagerId", true)]
        public string ServerWorkflowManagerId { get; set; }

        [ConfigAttribute("ServerWorkflowEntityId", true)]
        public string ServerWorkflowEntityId { get; set; }

        [ConfigAttribute("SigningInit", true)]
        public SigningInit SigningInit { get; set; }

        [ConfigAttribute("ConfirmSignatureResult", true)]
        public ConfirmSignatureResult ConfirmSignatureResult { get; set; }

        [ConfigAttribute("EntityEcdsaKey", true)]
        public string EntityEcdsaKey { get; set; }

        #endregion

        #region Processor

        protected override IResult ProcessDown(Context context) {

            // The key is decoded and imported before anything else is built, so a bad key ends the
            // run with an exception and no event is sent.
            EcdsaKey entityEccPrivateKey = EccHelper.ImportEphemeralPrivateBlob(Convert.FromBase64String(EntityEcdsaKey));


            // The server receives exactly two parameter entries. SigningInit must be set, because
            // reading PadSignatureField from a null SigningInit throws NullReferenceException, and
            // no try block catches it.
            var eccEvent = new WorkflowEvent {
                WorkflowManagerId = ServerWorkflowManagerId,
                Callback = null,
                OnFailureTransition = null,
                Params = new WorkflowEventParams(
                    ServerWorkflowEntityId,
                    "ConfirmSignature",
                    false
                ) {
                    Parameters = new Dictionary<string, object> {
                        {"SignatureResult", ConfirmSignatureResult},
                        {"PadSignatureField", SigningInit.PadSignatureField}
                    }
                }
            };


            // Wrapping the event with the key attaches the same JWT authorization, with the same
            // two fixed strings, that the other server-bound processors use.
            JwtAuthorizedWorkflowEvent notificationEvent = new JwtAuthorizedWorkflowEvent(eccEvent,
                "dranotia-workflow-event",
                "winclient-entity",
                entityEccPrivateKey
            );

            return  _workflowManager.HandleEvent(notificationEvent);
        }


        #endregion
    }
}
