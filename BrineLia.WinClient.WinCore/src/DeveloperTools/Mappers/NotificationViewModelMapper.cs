/*
 * Turns a workflow notification into a developer-tool view model, filling the supplied instance or
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.Mappers;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;
using BrineLia.Workflow.NotificationService;

namespace BrineLia.WinClient.WinCore.DeveloperTools.Mappers
{
    public class NotificationViewModelMapper : IMapper<Notification, NotificationViewModel>
    {
        public NotificationViewModel MapTo(Notification inputObject, NotificationViewModel outputObject = null)
        {
            var outObj = outputObject ?? new NotificationViewModel();
            outObj.Date = DateTime.Now;
            // Copies the entries into a new dictionary, so later changes to the source collection
            // do not show here.
            outObj.Data = inputObject.Data == null ? null : new Dictionary<string, object>(inputObject.Data);
            outObj.EntityId = inputObject.EntityId;
            outObj.Name = inputObject.Name;
            // Example: tags a and b become "a, b", and null tags become an empty string.
            outObj.Tags = inputObject.Tags != null ? string.Join(", ", inputObject.Tags) : string.Empty;
            outObj.HashCode = inputObject.GetHashCode();
            return outObj;
        }
    }
}
