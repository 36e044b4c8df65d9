/*
 * Display snapshot of a workflow entity: its workflow, current and previous state, last event,
 * finished flag and attribute dictionary, plus a string-to-string Transitions map.
 */
using System.Collections.Generic;

namespace BrineLia.WinClient.WinCore.DeveloperTools.ViewModels
{
    public class WfEntityViewModel : BaseViewModel
    {
        public string WorkflowId { get; set; }
        public string ActualState { get; set; }
        public string PreviousState { get; set; }
        public string LastEvent { get; set; }
        public bool WorkflowFinished { get; set; }
        public IDictionary<string, object> EntityAttributes { get; set; }
        public IDictionary<string, string> Transitions { get; set; }
    }
}
