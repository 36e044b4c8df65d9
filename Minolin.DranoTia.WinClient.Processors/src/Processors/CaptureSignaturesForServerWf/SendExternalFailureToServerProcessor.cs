/*
 * Reports a failed client transition to the server and then warns the user. The server manager id
 * and batch entity id come from entity attributes stored earlier, and the failed entity id comes
 * from the current context. These go into an ExternalFailure event signed with the entity's ECDSA
 * key. If that notification reports violations, they are returned and no warning appears. Any
 * exception becomes a violation in the result.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrineLia.Auth.Jwt;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;

namespace Minolin.DranoTia.WinClient.Processors.Processors.CaptureSignaturesForServerWf {
    public class SendExternalFailureToServerProcessor : DranoTiaConfigurableProcessor {

        #region Constructor

        private readonly IWorkflowManager _workflowManager;

        public SendExternalFailureToServerProcessor(IWorkflowManager workflowManager) {
            _workflowManager = workflowManager;
        }

        #endregion

        #region Config attributes

        [ConfigAttribute("EntityEcdsaKey", true)]
        public string EntityEcdsaKey { get; set; }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            try {
                // The as casts give null instead of throwing when the stored value is not a
                // string, so a value of the wrong type reaches the event as a null id.
                string serverWorkflowManagerId = EntityAttributes["ServerWorkflowManagerId"] as string;
                string processBatchWfEntityId = EntityAttributes["ProcessBatchWfEntityId"] as string;

                EcdsaKey entityEccPrivateKey = EccHelper.ImportEphemeralPrivateBlob(Convert.FromBase64String(EntityEcdsaKey));

                // Carries the id of the local workflow entity this step runs for, sent under the
                // key FailedTransitionEntityId.
                var eventParams = new Dictionary<string, object> {
                    {"FailedTransitionEntityId", context.WfEntity.EntityId }
                };

                JwtAuthorizedWorkflowEvent notificationEvent = new JwtAuthorizedWorkflowEvent(
                    new WorkflowEvent {
                        WorkflowManagerId = serverWorkflowManagerId,
                        Callback = null,
                        OnFailureTransition = null,
                        Params = new WorkflowEventParams(
                            processBatchWfEntityId,
                            "ExternalFailure",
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
                // Returning here means the user is warned only after HandleEvent reported no
                // violations.
                if (handleEventResult.HasViolations) {
                    result.MergeViolations(handleEventResult);
                    return result;
                }


                string message = "Nastala chyba v průběhu podpisové transakce\nZkontrolujte USB připojení signpadu a síťové připojení k serveru a transakci zopakujte";

                // Example: a list holding Timeout and 5 joins to Timeout; 5 and is appended on a
                // new line in brackets. A value that is not a List<object> casts to null,
                // String.Join then throws, and the catch turns that into a violation after the
                // server was already notified.
                if (EventParams.ContainsKey("FailedTransitionResult")) {
                    List<object> failedTransitionResult = EventParams["FailedTransitionResult"] as List<object>;
                    var failedTransitionMessage = String.Join("; ", failedTransitionResult);
                    message += $"\n[Detail chyby: {failedTransitionMessage}]";
                }

                // Task.Run is not awaited, so the processor returns while the box is still open.
                // DefaultDesktopOnly shows the box on the active desktop without an owner window.
                Task.Run(() => {
                    return MessageBox.Show(
                        message,
                        "DranoTia WinClient",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);
                });

            }
            catch (Exception e) {
                result.AddViolation(e, true);
                return result;
            }

            return result;
        }
        #endregion
    }
}
