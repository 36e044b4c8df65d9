/*
 * Connects the client's workflow manager to a SignalR hub on the DranoTia server in both
 * directions. Server calls to HandleEvent, Notify and RegisterWorkflowManager arrive as JSON
 * strings. They are decoded and passed to the local workflow manager or the notification service.
 * Outgoing calls go through HubInvoke, which converts each argument with ConvertToJson. The
 * constructor builds the connection, creates the hub proxy and subscribes the client methods;
 * ConnectionStart then opens the connection, and state changes are raised again through
 * ConnectionStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrineLia.WinClient.Infrastructure.SignalR.Consts;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using BrineLia.Auth.Jwt;
using BrineLia.Common;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Extensions;
using BrineLia.Common.Helper;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.WorkflowManager;
using System.Web.Script.Serialization;

namespace BrineLia.WinClient.Infrastructure.SignalR
{
  /// <summary>
  /// Proxy for one hub connection to the DranoTia server. It forwards workflow events both ways,
  /// registers workflow managers on each side, publishes server notifications locally and fetches
  /// stored data.
  /// </summary>
  public class DranoTiaServerHubProxy : IDranoTiaServerHubProxy
  {
    private readonly HubConnection _dranoTiaHubConnection;
    private readonly IHubProxy _dranoTiaServerHubProxy;
    private readonly List<IDisposable> _methodHandlers = new List<IDisposable>();
    private readonly ILog _logger;
    private readonly INotificationService _notificationService;
    private readonly IWorkflowManager _workflowManager;
    /// <summary>
    /// Set by a start that fails with an AggregateException and cleared by a successful start, so a
    /// run of such failures is reported only once.
    /// </summary>
    private bool _connectionErrorOccurred;
    public event EventHandler<StateChange> ConnectionStateChanged;

    public DranoTiaServerHubProxy(IWorkflowManager workflowManager, INotificationService notificationService, string dranoTiaServerUrl, string dranoTiaServerHubName)
    {
      _logger = LogManager.GetLogger(GetType());
      _workflowManager = workflowManager;
      _notificationService = notificationService;
      // The connection's query string carries the local workflow manager id as clientId.
      _dranoTiaHubConnection = new HubConnection(dranoTiaServerUrl, string.Format("clientId={0}", _workflowManager.WorkflowManagerId));
      _dranoTiaHubConnection.StateChanged += OnConnectionStateChanged;
      // The hub proxy and the client method subscriptions are set up here, so they exist before
      // ConnectionStart runs; the .NET SignalR client does not allow a hub proxy to be created
      // once the connection has started.
      _dranoTiaServerHubProxy = _dranoTiaHubConnection.CreateHubProxy(dranoTiaServerHubName);
      RegisterClientMethods();
    }

    protected virtual void OnConnectionStateChanged(StateChange e)
    {
      // Copying the delegate to a local first means a subscriber that detaches between the null
      // check and the call cannot cause a NullReferenceException.
      var handler = ConnectionStateChanged;
      if (handler != null)
      {
        handler(this, e);
      }
    }

    public IResult ConnectionStart()
    {
      var result = new Result();
      try
      {
        var httpClient = new DefaultHttpClient();
        // AutoTransport tries the listed transports in order, long polling first and then
        // server-sent events. Wait blocks the calling thread until the start completes and wraps
        // any failure in an AggregateException.
        _dranoTiaHubConnection.Start(new AutoTransport(httpClient, new IClientTransport[]
                                                                  {
                                                                    new LongPollingTransport(httpClient),
                                                                    new ServerSentEventsTransport(httpClient)
                                                                  })).Wait();
        _connectionErrorOccurred = false;
      }
      catch (AggregateException ex)
      {
        // Starts that fail, fail, succeed and fail return a violation, no violation, no violation
        // and then a violation again. Exceptions of other types are reported every time and do not
        // touch the flag.
        if (!_connectionErrorOccurred)
        {
          result.AddViolation(ex, true);
          _connectionErrorOccurred = true;
        }

        return result;
      }
      catch (Exception ex)
      {
        result.AddViolation(ex, true);
        return result;
      }

      return result;
    }

    #region Client methods

    public void HandleEvent(string workflowEventJson)
    {
      try
      {
        var js = new JavaScriptSerializer();
        // The JSON payload becomes a string-keyed dictionary, from which the JWT-authorized event
        // is built and then handled by the local manager.
        var dict = js.Deserialize<Dictionary<string, object>>(workflowEventJson);
        var evnt = new JwtAuthorizedWorkflowEvent(dict);
        _workflowManager.HandleEvent(evnt);
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed, so the caller never sees them.
        _logger.Error(ex.ToStringDebug());
      }
    }

    public void RegisterServerWorkflowManager(string workflowManagerIdJson)
    {
      try
      {
        // The id arrives JSON-encoded, matching the way HubInvoke sends arguments. It must decode
        // to a string, or the cast throws and the error is logged below.
        var remoteWorkflowManagerId = (string) workflowManagerIdJson.ConvertFromJson();

        // Events the local manager sends to this proxy are passed back to the server through
        // HandleEventOnDranoTiaServer.
        var workflowManagerProxy = new SignalrWorkflowManagerProxy(remoteWorkflowManagerId, HandleEventOnDranoTiaServer);
        _workflowManager.RegisterWorkflowManagerProxy(workflowManagerProxy);
      }
      catch (Exception ex)
      {
        _logger.Error(ex.ToStringDebug());
      }
    }

    #endregion

    #region Server hub methods

    public IResult RegisterWorkflowManagerOnDranoTiaServer()
    {
      return HubInvoke(DranoTiaServerHubActions.RegisterClientWorkflowManager, _workflowManager.WorkflowManagerId);
    }

    public IResult HandleEventOnDranoTiaServer(WorkflowEvent workflowEvent)
    {
      // A JWT-authorized event is sent as its Jwt value alone; any other event is sent whole. Both
      // go to the same server HandleEvent action.
      if (workflowEvent is JwtAuthorizedWorkflowEvent)
      {
        var authEvent = workflowEvent as JwtAuthorizedWorkflowEvent;
        return HubInvoke(DranoTiaServerHubActions.HandleEvent, authEvent.Jwt);
      }
      else
      {
        return HubInvoke(DranoTiaServerHubActions.HandleEvent, workflowEvent);
      }
    }

    public IDataResult<object> OpenStoreGetData(string key)
    {
      var result = new DataResult<object>();
      // The generic HubInvoke waits for the server's reply. Its data is copied into a new result,
      // or its violations are merged if it has any.
      var hubResult = HubInvoke<object>(DranoTiaServerHubActions.OpenStoreGetData, key);
      if (hubResult.HasViolations)
      {
        result.MergeViolations(hubResult.Violations);
        return result;
      }
      else
      {
        result.Data = hubResult.Data;
        return result;
      }
    }

    #endregion

    private void Reconnect()
    {
    }

    private void RegisterClientMethods()
    {
      // Each server call carries one string argument and is dispatched to the matching local
      // method; the server's RegisterWorkflowManager maps to RegisterServerWorkflowManager. The
      // returned subscriptions are kept in _methodHandlers.
      _methodHandlers.Add(_dranoTiaServerHubProxy.On<string>("HandleEvent", HandleEvent));
      _methodHandlers.Add(_dranoTiaServerHubProxy.On<string>("Notify", Notify));
      _methodHandlers.Add(_dranoTiaServerHubProxy.On<string>("RegisterWorkflowManager", RegisterServerWorkflowManager));
    }

    /// <summary>
    /// Invokes a hub action on the DranoTiaServer
    /// </summary>
    private IResult HubInvoke(string action, object args)
    {
      var result = new Result();
      try
      {
        // The argument is converted with ConvertToJson and sent as the only parameter of the
        // action.
        var json = args.ConvertToJson();
        _dranoTiaServerHubProxy.Invoke<object>(action, json);
      }
      catch (Exception ex)
      {
        result.AddViolation(ex, true);
        return result;
      }

      return result;
    }

    private IDataResult<TResult> HubInvoke<TResult>(string action, object args)
    {
      var result = new DataResult<TResult>();
      var json = args.ConvertToJson();
      // Reading Result blocks until the server replies. Nothing here catches errors, so a failed
      // invocation throws out to the caller instead of becoming a violation.
      var response = _dranoTiaServerHubProxy.Invoke<TResult>(action, json);
      result.Data = response.Result;
      return result;
    }

    public void Notify(string notificationJson)
    {
      var js = new JavaScriptSerializer();
      // The notification JSON must contain Name, WorkflowManagerId, WorkflowId, EntityId, Tags and
      // Data. A missing key or a value of another shape throws, and unlike HandleEvent nothing
      // here catches it.
      var dict = js.Deserialize<Dictionary<string, object>>(notificationJson);

      // Tags is expected to arrive as an ArrayList of strings, which ToArray turns into a string
      // array. Data must already be a string-keyed object dictionary.
      var notification = new Notification((string) dict["Name"])
      {
        WorkflowManagerId = (string) dict["WorkflowManagerId"],
        WorkflowId = (string) dict["WorkflowId"],
        EntityId = (string) dict["EntityId"],
        Tags = (string[]) (((ArrayList) dict["Tags"]).ToArray(typeof (string))),
        Data = (IDictionary<string, object>) dict["Data"]
      };

      _notificationService.Publish(notification);
    }
  }
}
