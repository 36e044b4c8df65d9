/*
 * Registers a timeout with the timeout manager that raises the configured event after a number of
 * seconds, keyed by timeout id and entity id. TimeoutRemoveProcessor kills a timeout through the
 * same pair.
 */
using System;
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.TimeoutManager;

namespace BrineLia.Processors.Timeout
{
    public class TimeoutRegisterProcessor : DranoTiaConfigurableProcessor
    {
        private readonly ITimeoutManager timeoutManager;

        [ConfigAttribute("TimeoutId", true)]
        public string TimeoutId { get; set; }

        [ConfigAttribute("TimeoutExpirationSec", true)]
        public int TimeoutExpirationSec { get; set; }

        [ConfigAttribute("TimeoutEvent", true)]
        public string TimeoutEvent { get; set; }

        [ConfigAttribute("TimeoutEntityId")]
        public string TimeoutEntityId { get; set; }

        [ConfigAttribute("TimeoutParams")]
        public object TimeoutParams { get; set; }

        public TimeoutRegisterProcessor(ITimeoutManager timeoutManager)
        {
            this.timeoutManager = timeoutManager;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Expiry is local time now plus TimeoutExpirationSec; for example, 30 gives now plus
            // 30 seconds. Only a null TimeoutEntityId falls back to the context entity's id, while
            // an empty string is passed as it is. A TimeoutParams value that is not an
            // IDictionary<string, object> becomes null.
            timeoutManager.RegisterTimeout(TimeoutEvent, DateTime.Now.AddSeconds(TimeoutExpirationSec), TimeoutId, TimeoutEntityId ?? context.WfEntity.EntityId, TimeoutParams as IDictionary<string, object>);
        
            return result;
        }
    }
}
