/*
 * Runs a background STA thread that answers JSON requests arriving through an IPC handler,
 * dispatching each by its "command" field to start a workflow, send a workflow event, or report a
 * workflow's current state. Notification data is queued under a lock as it arrives and is handed
 * out, then cleared, in the next getCurrentState reply. The constructor only builds the thread, so
 * StartServiceThread must be called before any request is served. Each loop pass waits for input,
 * reads, deserializes, processes, writes camel-cased JSON back and then signals output ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Dynamic;
using System.Threading;
using BrineLia.WinClient.Infrastructure.Dorraren.Ipc;
using Newtonsoft.Json;
using BrineLia.Workflow.WorkflowManager;
using BrineLia.Common.Extensions;
using BrineLia.Common.ExtendedResult;
using Newtonsoft.Json.Serialization;
using BrineLia.Workflow.NotificationService;
using log4net;

namespace BrineLia.WinClient.Infrastructure.Dorraren
{
	public class DorrarenService: IDorrarenService
	{

        private readonly IIpcHandler ipcHandler;
        private readonly IWorkflowManager workflowManager;
        private readonly INotificationService notificationService;
        private readonly Thread serviceThread;

        /// <summary>
        /// Holds notification data between getCurrentState polls; notification callbacks and the
        /// service thread both touch it, so every access locks on the list itself.
        /// </summary>
        private readonly List<dynamic> eventQueue;

        private readonly ILog logger;

        public DorrarenService(
            IIpcHandler ipcHandler,
            IWorkflowManager workflowManager,
            INotificationService notificationService
            )
		{

            this.ipcHandler = ipcHandler;
            this.workflowManager = workflowManager;
            this.notificationService = notificationService;

            this.logger = LogManager.GetLogger(GetType());

            eventQueue = new List<dynamic>();

            // Subscribing here, before the thread is started, means notifications are queued from
            // construction on, even before any request is served.
            notificationService.Subscribe(NotificationHandler, null, null);

            // Background, so the endless loop in Main does not keep the process alive; the
            // apartment state has to be set before Start, which happens in StartServiceThread.
            serviceThread = new Thread(Main);
            serviceThread.IsBackground = true;
            serviceThread.SetApartmentState(ApartmentState.STA);

			logger.Debug("Starting DORRAREN service...");

            logger.Debug("DORRAREN service started successfully.");
		}

        private void NotificationHandler(Notification notification, IDictionary<string, object> context = null)
        {
            logger.Debug($"Notification received:{Environment.NewLine}{notification}");
            // A null Data is queued as null; Data of a type other than a string-keyed dictionary
            // throws InvalidCastException here.
            QueueEvent((IDictionary<string, object>)notification.Data);
        }

        private void Main()
        {
            // The loop never exits; an exception in any step is logged and the next pass starts,
            // and that pass writes no output and sets no output-ready signal.
            while (true)
            {
                try
                {
                    ipcHandler.WaitInputReady();
                    var data = ipcHandler.ReadFromInputFile();
                    var inputString = Encoding.UTF8.GetString(data);
                    // ExpandoObject implements IDictionary<string, object>, which lets it go
                    // straight to ProcessInput; nested JSON objects also become ExpandoObjects,
                    // which the "parameters" casts rely on.
                    var input = JsonConvert.DeserializeObject<ExpandoObject>(inputString);
                    logger.Debug($"Recieved input{Environment.NewLine}{input.ToStringHierarchical(250)}");

                    var result = ProcessInput(input);
                    var serializerSettings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    };
                    var resultBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, Formatting.Indented, serializerSettings));
                    ipcHandler.WriteToOutputFile(resultBytes);

                    // Signalled only after the write, so whoever waits on the output reads a
                    // complete reply.
                    ipcHandler.SetOutputReady();
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToStringDebug());
                }
            }
        }

        /// <summary>
        /// Returns a bare string when the command is missing or unknown, and otherwise an object
        /// whose "result" is "ok" or an error message. For {"command":"foo"} the reply is the JSON
        /// string "Incorrect command definition 'foo'"; a non-string command becomes null through
        /// the as cast and reaches the default case.
        /// </summary>
        private dynamic ProcessInput(IDictionary<string, object> input)
        {
            if (!input.ContainsKey("command"))
            {
                var message = $"Received input doesn't contain definition for command";
                logger.Error(message);
                return message;
            }

            var command = input["command"] as string;

            switch (command)
            {
                case "getCurrentState":
                    return GetCurrentState(input);
                case "sendCommand":
                    return SendCommand(input);
                case "startSigning":
                    return StartSigning(input);
                default:
                    var message = $"Incorrect command definition '{command}'";
                    logger.Error(message);
                    return message;
            }
        }


        /// <summary>
        /// Keys are checked in order profile, correlationId, parameters, and the first missing one
        /// ends the call with its message in result. Only presence is checked: a value of the wrong
        /// type becomes null. The new flow uses profile as workflow id, "Start" as initial state
        /// and "_init" as event, keyed by correlationId.
        /// </summary>
        private dynamic StartSigning(IDictionary<string, object> inputData)
        {
            dynamic result = new ExpandoObject();
            result.result = "ok";

            if (!inputData.ContainsKey("profile"))
            {
                var message = $"Received input doesn't contain definition for profile";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var profile = inputData["profile"] as string;

            if (!inputData.ContainsKey("correlationId"))
            {
                var message = $"Received input doesn't contain definition for correlationId";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var correlationId = inputData["correlationId"] as string;

            if (!inputData.ContainsKey("parameters"))
            {
                var message = $"Received input doesn't contain parameters with data";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var parameters = inputData["parameters"] as ExpandoObject;

            workflowManager.HandleEvent(new WorkflowEventParams(
                entityId: correlationId,
                eventId: "_init",
                startNewFlow: true,
                initWorkflowId: profile,
                initState: "Start",
                parameters: parameters));

            return result;
        }

        /// <summary>
        /// Same key checks as StartSigning, but sends the evnt event to the entity keyed by
        /// correlationId without starting a new flow.
        /// </summary>
        private dynamic SendCommand(IDictionary<string, object> inputData)
        {
            dynamic result = new ExpandoObject();
            result.result = "ok";

            if (!inputData.ContainsKey("evnt"))
            {
                var message = $"Received input doesn't contain definition for evnt";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var evnt = inputData["evnt"] as string;

            if (!inputData.ContainsKey("correlationId"))
            {
                var message = $"Received input doesn't contain definition for correlationId";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var correlationId = inputData["correlationId"] as string;

            if (!inputData.ContainsKey("parameters"))
            {
                var message = $"Received input doesn't contain parameters with data";
                logger.Error(message);
                result.result = message;
                return result;
            }
            var parameters = inputData["parameters"] as ExpandoObject;

            workflowManager.HandleEvent(new WorkflowEventParams(
                entityId: correlationId,
                eventId: evnt)
            {
                Parameters = parameters
            });

            return result;
        }

        /// <summary>
        /// A missing correlationId returns early without state or events, so queued events stay for
        /// a later call.
        /// </summary>
        private dynamic GetCurrentState(IDictionary<string, object> inputData)
        {
            dynamic result = new ExpandoObject();

            result.result = "ok";
            string state = "idle";
            try
            {
                if (!inputData.ContainsKey("correlationId"))
                {
                    var message = $"Received input doesn't contain definition for correlationId";
                    logger.Error(message);
                    result.result = message;
                    return result;
                }
                var correlationId = inputData["correlationId"] as string;

                // Any exception while loading, such as an unknown correlationId, is swallowed and
                // the state stays "idle".
                state = workflowManager.WfEntityRepository.LoadObject(correlationId).Data.ActualState;
            }
            catch
            {
            }

            result.state = state;
            result.progress = "-";

            // Drains the whole queue, so queued events go to the first getCurrentState caller
            // whatever its correlationId.
            result.events = CollectEvents();

            return result;
        }

        private void QueueEvent(dynamic eventData)
        {
            // Notifications arrive on other threads than the service thread that collects them.
            lock (eventQueue)
            {
                eventQueue.Add(eventData);
            }
        }

        private object[] CollectEvents()
        {
            logger.Debug(string.Format("Collecting events"));
            lock (eventQueue)
            {
                // Copying before Clear inside one lock means each queued event is returned exactly
                // once and none added in between is lost.
                var result = eventQueue.ToArray();
                logger.Debug(string.Format($"{eventQueue.Count} events collected."));

                eventQueue.Clear();

                return result;
            }
        }

        /// <summary>
        /// Call once only; starting the same Thread a second time throws ThreadStateException.
        /// </summary>
        public void StartServiceThread()
        {
            serviceThread.Start();
        }
    }
}
