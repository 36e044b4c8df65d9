/*
 * Holds startup settings for a Windows client: a name and id given at construction, plus opt-in
 * flags and a starting workflow event set through methods. Each method only switches its flag on
 * or assigns its value, and nothing resets a flag once it is set.
 */
using System;
using BrineLia.Workflow.WorkflowManager;

namespace BrineLia.WinClient.WinCore.AppSettings
{
    public class ApplicationSettings
    {
        public string ApplicationName { get; private set; }
        /// <summary>
        /// Unlike the name, the id can still be set publicly after construction.
        /// </summary>
        public Guid ApplicationId { get; set; }
        public bool SingleInstancePerUser { get; private set; }
        public WorkflowEvent OnApplicationStartingTransition { get; private set; }
        public bool DeveloperMode { get; private set; }

        public DranoTiaWinAppParams AppParams { get; set; }

        public ApplicationSettings(string applicationName, Guid applicationId)
        {
            ApplicationName = applicationName;
            ApplicationId = applicationId;
        }

        public void SetSingleInstancePerUser()
        {
            SingleInstancePerUser = true;
        }

        public void RegisterOnApplicationStartingWorkflow(WorkflowEvent onApplicationStartingWorkflow)
        {
            OnApplicationStartingTransition = onApplicationStartingWorkflow;
        }

        public void RunInDeveloperMode()
        {
            DeveloperMode = true;
        }
    }
}
