/*
 * Copies a workflow entity's state, attributes and identifiers into a view model, reusing a
 * passed-in instance when there is one. The HashCode and ActualState it sets are the values
 * WfEntityViewModelComparer compares.
 */
using System;
using System.Collections.Generic;
using BrineLia.Common.Mappers;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;
using BrineLia.Workflow;

namespace BrineLia.WinClient.WinCore.DeveloperTools.Mappers
{
    public class WfEntityViewModelMapper : IMapper<WfEntity, WfEntityViewModel>
    {
        public WfEntityViewModel MapTo(WfEntity inputObject, WfEntityViewModel outputObject = null)
        {
            var outObj = outputObject ?? new WfEntityViewModel();
            outObj.Date = DateTime.Now;
            outObj.EntityId = inputObject.EntityId;
            outObj.ActualState = inputObject.ActualState;
            // A fresh dictionary holds the attribute entries, so the view model keeps the entries
            // as they were at mapping time.
            outObj.EntityAttributes = inputObject.EntityAttributes == null ? null : new Dictionary<string, object>(inputObject.EntityAttributes);
            outObj.LastEvent = inputObject.LastEvent;
            outObj.PreviousState = inputObject.PreviousState;
            outObj.WorkflowFinished = inputObject.WorkflowFinished;
            outObj.WorkflowId = inputObject.WorkflowId;
            outObj.HashCode = inputObject.GetHashCode();
            return outObj;
        }
    }
}
