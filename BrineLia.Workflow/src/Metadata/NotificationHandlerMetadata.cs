/*
 * Names a notification handler type to resolve from the container, plus string key/value pairs
 * that are copied into its Config. The type is required; the pairs are not checked.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class NotificationHandlerMetadata
    {
        public NotificationHandlerMetadata(Type notificationHandlerType, IEnumerable<Tuple<string, string>> @params)
        {
            if (notificationHandlerType == null)
            {
                throw new ArgumentNullException("notificationHandlerType");
            }

            NotificationHandlerType = notificationHandlerType;
            Params = @params;
        }

        public Type NotificationHandlerType { get; private set; }
        public IEnumerable<Tuple<string, string>> Params { get; private set; }
    }
}
