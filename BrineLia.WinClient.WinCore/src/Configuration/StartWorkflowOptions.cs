/*
 * A plain property bag with no logic or validation: workflow identifiers and URL, a new-flow flag,
 * an initial state, a parameter dictionary and application settings, each of which may be left
 * null.
 */
using System.Collections.Generic;
using BrineLia.WinClient.WinCore.AppSettings;

namespace BrineLia.WinClient.WinCore.Configuration
{
    public class StartWorkflowOptions
    {
        public string EntityId { get; set; }
        public string EventId { get; set; }
        public string InstanceId { get; set; }
        public string InstanceUrl { get; set; }
        public bool StartNewFlow { get; set; }
        public string InitWorkflowId { get; set; }
        public string InitState { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
        public ApplicationSettings Settings { get; set; }
    }
}
