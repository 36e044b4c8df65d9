using System;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow.WorkflowManager;
using Microsoft.AspNet.SignalR.Client;

namespace BrineLia.WinClient.Infrastructure.SignalR
{
  /// <summary>
  ///   This interface represents a Proxy to a DranoTia server and provides convenience methods to allow local and remote DranoTia users to work within the same
  ///   workflows.
  /// </summary>
  public interface IDranoTiaServerHubProxy
  {
    /// <summary>
    /// Raised on every connection state transition of the underlying hub connection.
    /// </summary>
    event EventHandler<StateChange> ConnectionStateChanged;
    /// <summary>
    /// Blocks until the start attempt ends, and reports failure as violations instead of throwing.
    /// </summary>
    IResult ConnectionStart();
    /// <summary>
    /// Takes a JSON object describing the event.
    /// </summary>
    void HandleEvent(string workflowEvent);
    void RegisterServerWorkflowManager(string workflowManagerId);
    IDataResult<object> OpenStoreGetData(string key);
    IResult RegisterWorkflowManagerOnDranoTiaServer();
    IResult HandleEventOnDranoTiaServer(WorkflowEvent workflowEvent);
  }
}
