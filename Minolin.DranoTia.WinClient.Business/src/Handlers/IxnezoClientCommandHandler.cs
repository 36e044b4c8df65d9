/*
 * Turns JSON commands into workflow runs and sends back, as the command's reply, the outcome that
 * workflow notifications later report. ProcessCommand reads CommandName and dispatches to a
 * signing routine or a device-ready-state routine. Each routine sets up a TaskCompletionSource,
 * starts a workflow through the workflow manager and awaits that source. The constructor
 * subscribes notification handlers that complete the sources, so the two private completion fields
 * are shared between the request methods and the handlers. Signing replies are a serialized
 * SignDocumentResult, device-state replies are the notification's NotifyData text, and an unknown
 * command name gets an empty string.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using BrineLia.Common.Helper;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.WorkflowManager;
using Minolin.DranoTia.WinClient.Business.Dto;
using Minolin.DranoTia.WinClient.Business.Dto.Pdf;

namespace Minolin.DranoTia.WinClient.Business.Handlers
{
    public class IxnezoClientCommandHandler : IProcessCommandHandler
    {
        /// <summary>
        /// Constants rather than literals so they can serve as case labels in ProcessCommand's
        /// switch, which compares names case-sensitively.
        /// </summary>
        private const string HandleEvent = "HandleEvent";
        private const string GetDeviceReadyState = "GetDeviceReadyState";


        private readonly IWorkflowManager _workflowManager;
        /// <summary>
        /// Both fields stay null until the first request of their kind, which the notification
        /// handlers rely on to drop unrequested notifications.
        /// </summary>
        private TaskCompletionSource<SignDocumentResult> _handleEventCommandCompletionSource;
        private TaskCompletionSource<IDictionary<string, object>> _getDeviceReadyStateCompletionSource;


        public IxnezoClientCommandHandler(
            IWorkflowManager workflowManager,
            INotificationService notificationService)
        {
            _workflowManager = workflowManager;

            // The four signing outcomes share one handler, which tells them apart by
            // notification.Name, while DeviceReadyState gets its own handler.
            notificationService.Subscribe(
                HandleEventNotificationHandler,
                new SubscribeFilter { NotificationName = "DocumentSigned" }
                );

            notificationService.Subscribe(
                HandleEventNotificationHandler,
                new SubscribeFilter { NotificationName = "SigningCanceled" }
            );

            notificationService.Subscribe(
                HandleEventNotificationHandler,
                new SubscribeFilter { NotificationName = "SigningError" }
            );

            notificationService.Subscribe(
                HandleEventNotificationHandler,
                new SubscribeFilter { NotificationName = "SigningTimeout" }
            );

            notificationService.Subscribe(
                GetDeviceReadyStateNotificationHandler,
                new SubscribeFilter { NotificationName = "DeviceReadyState" }
            );
        }

        public async Task<string> ProcessCommand(string command)
        {
            // Only CommandName and CommandParams are read here; the routines read the rest of the
            // parameters dynamically.
            var commandDynamic = JsonConvertHelper.ConvertFromJsonToExpandoObject(command);
            string commandName = commandDynamic.CommandName;
            dynamic commandParams = commandDynamic.CommandParams;
            string resultJson;

            switch (commandName)
            {
                case HandleEvent:
                    resultJson = await ProcessHandleEventCommand(commandParams).ConfigureAwait(false);
                    break;
                case GetDeviceReadyState:
                    resultJson = await ProcessGetDeviceReadyStateCommand(commandParams).ConfigureAwait(false);
                    break;
                default:
                    // No workflow is started for an unrecognised name, and the caller receives an
                    // empty string rather than an error.
                    resultJson = "";
                    break;
            }

            return resultJson;
        }

        private async Task<string> ProcessHandleEventCommand(dynamic commandParams)
        {
            var signatureInfos = new List<SignatureDto>();

            // Each entry in SignatureInfos becomes one SignatureDto, and the list keeps the order
            // the command gave.
            foreach (dynamic signatureInfo in commandParams.SignatureInfos)
            {
                string messageToDisplay = signatureInfo.MessageToDisplay;
                string signatureFieldName = signatureInfo.SignatureFieldName;
                SignatureAppearanceDto appearance = new SignatureAppearanceDto
                {
                    Page = (int)signatureInfo.Appearance.Page,
                    Top = signatureInfo.Appearance.Top,
                    Left = signatureInfo.Appearance.Left,
                    Width = signatureInfo.Appearance.Width,
                    Height = signatureInfo.Appearance.Height,
                    Signer = signatureInfo.Appearance.Signer,
                    Reason = signatureInfo.Appearance.Reason,
                    Location = signatureInfo.Appearance.Location
                };
                SignatureDto signatureDto = new SignatureDto(messageToDisplay, signatureFieldName, appearance);

                signatureInfos.Add(signatureDto);
            }

            var privateKeyPassword = commandParams.PrivateKeyPassword;
            // The Base64 text is decoded here so the workflow receives byte arrays, for example
            // "AQID" becomes the bytes 1, 2, 3, and malformed text throws FormatException before
            // any workflow starts.
            var encryptionKey = Convert.FromBase64String(commandParams.EncryptionKey);
            var encryptionCertificate = Convert.FromBase64String(commandParams.EncryptionCertificate);
            var signatureCertificate = Convert.FromBase64String(commandParams.SignatureCertificate);
            var documentBase = Convert.FromBase64String(commandParams.DocumentBase);
            // The entity id does not go into the parameter dictionary; it is passed separately as
            // the first argument of WorkflowEventParams.
            var entityId = commandParams.EntityId;

            var commandParametersDict = new Dictionary<string, object>();
            commandParametersDict.Add("SignatureInfos", signatureInfos);
            commandParametersDict.Add("PrivateKeyPassword", privateKeyPassword);
            commandParametersDict.Add("EncryptionKey", encryptionKey);
            commandParametersDict.Add("EncryptionCertificate", encryptionCertificate);
            commandParametersDict.Add("SignatureCertificate", signatureCertificate);
            commandParametersDict.Add("DocumentBase", documentBase);

            // The key is added in both branches, with null when the command omits
            // SigningFormInfoBase, so the workflow always finds it in the dictionary.
            if (((IDictionary<string, object>)commandParams).ContainsKey("SigningFormInfoBase"))
            {
                var signingFormInfo = Convert.FromBase64String(commandParams.SigningFormInfoBase);
                commandParametersDict.Add("SigningFormInfoBase", signingFormInfo);
            }
            else
            {
                commandParametersDict.Add("SigningFormInfoBase", null);
            }

            var eventParams = new WorkflowEventParams(
                entityId,
                "Init",
                true,
                "IxnezoWinClient:LegacySignDocumentWorkflow",
                "Start",
                commandParametersDict);

            // The source replaces any earlier one, so the handler completes only the most recent
            // request. It exists before the workflow starts, so a fast notification finds it.
            _handleEventCommandCompletionSource = new TaskCompletionSource<SignDocumentResult>();

            // A request the workflow manager refuses (no entity id, say) starts no workflow, so
            // no notification will come: it gets the error reply at once.
            var handleEventResult = _workflowManager.HandleEvent(eventParams);
            if (handleEventResult.HasViolations)
            {
                // Completing the source here makes the await below return at once with Error and
                // the violation text, with Exception and Document empty.
                _handleEventCommandCompletionSource.SetResult(new SignDocumentResult { SignState = SignState.Error, Message = handleEventResult.GetViolations(), Exception = "", Document = "" });
            }

            // The wait ends only when the source is completed, either by the branch above or by
            // HandleEventNotificationHandler.
            var res = await _handleEventCommandCompletionSource.Task.ConfigureAwait(false);
            return JsonConvertHelper.ConvertToJson(res);
        }

        private async Task<string> ProcessGetDeviceReadyStateCommand(dynamic commandParams)
        {
            var entityId = (string)commandParams.EntityId;

            // Unlike the signing request, the raw command parameters are handed to the workflow
            // unchanged.
            var eventParams = new WorkflowEventParams(
                entityId,
                "Init",
                true,
                "IxnezoWinClient:LegacyGetDeviceReadyState",
                "Start",
                commandParams);

            // The source replaces any earlier one, so the handler completes only the most recent
            // request. It exists before the workflow starts, so a fast notification finds it.
            _getDeviceReadyStateCompletionSource = new TaskCompletionSource<IDictionary<string, object>>();

            // A refused request starts no workflow, so no notification will come: it gets at once
            // the NotifyData that the workflow's Failure chain publishes, its first violation.
            var handleEventResult = _workflowManager.HandleEvent(eventParams);
            if (handleEventResult.HasViolations)
            {
                // The first violation's JSON is returned as the reply text itself, with no
                // SignDocumentResult-style wrapper.
                return handleEventResult.Violations[0].ToJson();
            }

            var result = await _getDeviceReadyStateCompletionSource.Task.ConfigureAwait(false);
            // The handler stores the whole notification data dictionary, and only its NotifyData
            // entry, cast to string, is returned.
            return (string)result["NotifyData"];
        }

        private void HandleEventNotificationHandler(
            Notification notification,
            IDictionary<string, object> context = null)
        {
            // A signing notification with no HandleEvent command pending, or one that comes after
            // the outcome of the command was delivered, is dropped.
            if (_handleEventCommandCompletionSource != null)
            {
                var signDocumentResult = new SignDocumentResult();
                switch (notification.Name)
                {
                    case "DocumentSigned":
                        // NotifyData is expected to be the signed document as bytes, which are
                        // Base64-encoded for the JSON reply, so bytes 1, 2, 3 become "AQID".
                        var encodedDocument = Convert.ToBase64String((byte[])notification.Data["NotifyData"]);

                        signDocumentResult.SignState = SignState.Signed;
                        signDocumentResult.Message = "Signed";
                        signDocumentResult.Exception = "";
                        signDocumentResult.Document = encodedDocument;
                        break;

                    case "SigningCanceled":
                        signDocumentResult.SignState = SignState.Canceled;
                        signDocumentResult.Message = "Canceled";
                        signDocumentResult.Exception = "";
                        signDocumentResult.Document = "";
                        break;

                    case "SigningError":
                        var message = "";
                        var exception = "";

                        // NotifyData here is JSON text, and message and exception each stay empty
                        // when the parsed result is null or when the key is missing or null.
                        var resultDynamic = JsonConvertHelper.ConvertFromJsonToDynamicDict((string)notification.Data["NotifyData"]);
                        if (resultDynamic != null)
                        {
                            if (resultDynamic.ContainsKey("message") && resultDynamic["message"] != null)
                            {
                                message = resultDynamic["message"];
                                // Only this exact message is replaced with the device-not-ready
                                // text; any other message passes through unchanged.
                                if (message == "The manager is NOT configured!")
                                {
                                    message = "Signing device is not ready.";
                                }
                            }

                            if (resultDynamic.ContainsKey("exception") && resultDynamic["exception"] != null)
                            {
                                // The exception value is serialized again, so Exception carries
                                // JSON text, not a plain message.
                                exception = JsonConvertHelper.ConvertToJson(resultDynamic["exception"]);
                            }
                        }

                        signDocumentResult.SignState = SignState.Error;
                        signDocumentResult.Message = message;
                        signDocumentResult.Exception = exception;
                        signDocumentResult.Document = "";

                        break;

                    case "SigningTimeout":
                        signDocumentResult.SignState = SignState.Timeout;
                        signDocumentResult.Message = "Timeout";
                        signDocumentResult.Exception = "";
                        signDocumentResult.Document = "";
                        break;

                    default:
                        // Any other notification name still completes the pending command, as an
                        // Error with message "Undefined".
                        signDocumentResult.SignState = SignState.Error;
                        signDocumentResult.Message = "Undefined";
                        signDocumentResult.Exception = "";
                        signDocumentResult.Document = "";
                        break;
                }

                // TrySetResult leaves a completed source as it is, so only the first signing outcome
                // is delivered per HandleEvent command.
                _handleEventCommandCompletionSource.TrySetResult(signDocumentResult);
            }
        }

        private void GetDeviceReadyStateNotificationHandler(
            Notification notification,
            IDictionary<string, object> context = null)
        {
            // A notification with no request pending, or a second one for the same request, is
            // dropped.
            _getDeviceReadyStateCompletionSource?.TrySetResult(notification.Data);
        }
    }
}
