/*
 * Starts the injected process polling thread during the down step, but only when the Online
 * setting is true. When it is false, nothing is started and an empty result is returned.
 * Exceptions from the start call are not caught here and leave the method.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.WinClient.Infrastructure.ProcessPolling;
using BrineLia.Workflow;

namespace BrineLia.WinClient.Processors.AppInit
{
    public class StartProcessPollingServiceProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IProcessPollingService _processPollingService;

        public StartProcessPollingServiceProcessor(IProcessPollingService processPollingService)
        {
            _processPollingService = processPollingService;
        }

        /// <summary>
        /// Defaults to false when not set, so polling starts only when Online is explicitly
        /// configured true.
        /// </summary>
        [ConfigAttribute("Online", false)]
        public bool Online { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            if (Online)
            {
                _processPollingService.StartServiceThread();
            }

            return result;
        }


    }
}
