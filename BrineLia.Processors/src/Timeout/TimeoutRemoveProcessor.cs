/*
 * Kills the timeout registered under the configured TimeoutId for an entity, the counterpart of
 * TimeoutRegisterProcessor, and always returns an empty result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.TimeoutManager;

namespace BrineLia.Processors.Timeout
{
    public class TimeoutRemoveProcessor : DranoTiaConfigurableProcessor
    {
        private readonly ITimeoutManager timeoutManager;
        [ConfigAttribute("TimeoutId", true)]
        public string TimeoutId { get; set; }

        [ConfigAttribute("TimeoutEntityId")]
        public string TimeoutEntityId { get; set; }

        public TimeoutRemoveProcessor(ITimeoutManager timeoutManager)
        {
            this.timeoutManager = timeoutManager;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Entity id resolution mirrors registration: only a null TimeoutEntityId falls back to
            // context.WfEntity.EntityId, so both steps must resolve the same id for the timeout to
            // be found.
            timeoutManager.KillTimeout(TimeoutEntityId ?? context.WfEntity.EntityId, TimeoutId);

            return result;
        }
    }
}
