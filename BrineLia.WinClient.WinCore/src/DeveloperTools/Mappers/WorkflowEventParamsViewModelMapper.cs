/*
 * Captures workflow event parameters as a view model stamped with the local time of mapping,
 * filling the supplied object or a new one.
 */
using System;
using System.Collections.Generic;
using BrineLia.Common.Mappers;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;
using BrineLia.Workflow.WorkflowManager;

namespace BrineLia.WinClient.WinCore.DeveloperTools.Mappers
{
    public class WorkflowEventParamsViewModelMapper : IMapper<WorkflowEventParams, WorkflowEventParamsViewModel>
    {
        public WorkflowEventParamsViewModel MapTo(WorkflowEventParams inputObject, WorkflowEventParamsViewModel outputObject = null)
        {
            var outObj = outputObject ?? new WorkflowEventParamsViewModel();
            outObj.Date = DateTime.Now;
            // Parameters are copied entry by entry into a new dictionary, and a null source stays
            // null.
            outObj.Parameters = inputObject.Parameters == null ? null : new Dictionary<string, object>(inputObject.Parameters);
            outObj.EntityId = inputObject.EntityId;
            outObj.EventId = inputObject.EventId;
            outObj.InitState = inputObject.InitState;
            outObj.InitWorkflowId = inputObject.InitWorkflowId;
            outObj.StartNewFlow = inputObject.StartNewFlow;
            // Stores the source object's hash so that the comparers can match later snapshots of
            // it.
            outObj.HashCode = inputObject.GetHashCode();
            return outObj;
        }
    }
}
