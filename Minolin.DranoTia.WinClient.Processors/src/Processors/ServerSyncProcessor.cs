/*
 * Announces to the server workflow that this client has synced for a transaction. It sends a
 * WinClientSynced event to the configured batch entity, signed with the entity's ECDSA private
 * key. The event carries the transaction token, this client's own workflow manager id and its key
 * id. Only the violations reported by HandleEvent are copied into a fresh result; its other result
 * data is not passed on.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using BrineLia.Auth.Jwt;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;

namespace Minolin.DranoTia.WinClient.Processors.Processors {
    public class ServerSyncProcessor : DranoTiaConfigurableProcessor {

        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public ServerSyncProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion


        #region Config attributes

        [ConfigAttribute("TransactionToken", true)]
        public string TransactionToken { get; set; }

        [ConfigAttribute("ServerWorkflowManagerId", true)]
        public string ServerWorkflowManagerId { get; set; }

        [ConfigAttribute("ProcessBatchWfEntityId", true)]
        public string ProcessBatchWfEntityId { get; set; }

        [ConfigAttribute("EntityEcdsaKey", true)]
        public string EntityEcdsaKey { get; set; }

        [ConfigAttribute("EntityKid", true)]
        public string EntityKid { get; set; }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            // Malformed Base64 or an unusable key blob throws here, before any event exists, and
            // nothing catches the exception.
            EcdsaKey entityEccPrivateKey = EccHelper.ImportEphemeralPrivateBlob(Convert.FromBase64String(EntityEcdsaKey));

            // WinClientWorkflowManagerId is read from the injected manager, the same manager that
            // dispatches the event below.
            Dictionary<string, object> eventParams = new Dictionary<string, object> {
                { "TransactionToken", TransactionToken},
                { "WinClientWorkflowManagerId", _workflowManager.WorkflowManagerId},
                { "WinClientKid", EntityKid}
            };

            JwtAuthorizedWorkflowEvent notificationEvent = new JwtAuthorizedWorkflowEvent(
                new WorkflowEvent {
                    WorkflowManagerId = ServerWorkflowManagerId,
                    Callback = null,
                    OnFailureTransition = null,
                    Params = new WorkflowEventParams(
                        ProcessBatchWfEntityId,
                        "WinClientSynced",
                        false,
                        null,
                        null,
                        eventParams
                    )
                },
                "dranotia-workflow-event",
                "winclient-entity",
                entityEccPrivateKey
            );

            IResult handleEventResult = _workflowManager.HandleEvent(notificationEvent);
            // A failed notification returns a result holding those violations, and a successful
            // one returns an empty result.
            if (handleEventResult.HasViolations) {
                result.MergeViolations(handleEventResult.Violations);
                return result;
            }

            return result;
        }

        #endregion
    }
}
