/*
 * Adapts a remote workflow manager id and a callback into an IWorkflowManagerProxy. HandleEvent
 * only invokes the callback. DranoTiaServerHubProxy passes HandleEventOnDranoTiaServer as that
 * callback, so events the local manager sends to this proxy are forwarded to the server.
 */
using System;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow.WorkflowManager;

namespace BrineLia.WinClient.Infrastructure.SignalR
{
  public class SignalrWorkflowManagerProxy : IWorkflowManagerProxy
  {
    private readonly Func<WorkflowEvent, IResult> _handleEventCallback;
    public string WorkflowManagerId { get; private set; }

    public SignalrWorkflowManagerProxy(string workflowManagerId, Func<WorkflowEvent, IResult> handleEventCallback)
    {
      WorkflowManagerId = workflowManagerId;
      _handleEventCallback = handleEventCallback;
    }

    public IResult HandleEvent(WorkflowEvent workflowEvent)
    {
      return _handleEventCallback.Invoke(workflowEvent);
    }
  }
}
