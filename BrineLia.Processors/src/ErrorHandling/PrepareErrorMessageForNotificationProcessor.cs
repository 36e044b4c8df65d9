/*
 * Takes the failed-transition list from the event parameters, serializes its first entry to JSON
 * and stores the text in NotifyData. When that parameter is not a List<object>, NotifyData keeps
 * its previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.ErrorHandling
{
    public class PrepareErrorMessageForNotificationProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        ///     Serialized failed wf entity attribute. Type: string.
        /// </summary>
        [ConfigAttribute("NotifyData")]
        public string NotifyData { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            var failedTransitionViolations = context.EventParams["FailedTransitionResult"] as List<object>;
            // The as-cast gives null for a null value or any other type, which skips
            // serialization.
            if (failedTransitionViolations != null)
            {
                // Only the first entry is serialized; any later entries are ignored.
                NotifyData = JsonConvertHelper.ConvertToJson(failedTransitionViolations.First());
            }

            return result;
        }
    }
}
