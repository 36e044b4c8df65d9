/*
 * Display snapshot of a workflow event's parameters: event id, whether it starts a new flow, the
 * initial workflow and state, and extra parameters.
 */
using System.Collections.Generic;

namespace BrineLia.WinClient.WinCore.DeveloperTools.ViewModels
{
    public class WorkflowEventParamsViewModel : BaseViewModel
    {
        public string EventId { get; set; }

        public bool StartNewFlow { get; set; }

        public string InitWorkflowId { get; set; }

        public string InitState { get; set; }

        public IDictionary<string, object> Parameters { get; set; }
    }
}
