/*
 * Starts the injected SignalR service thread in the down step only when Online is true. Otherwise
 * it returns an empty result. Exceptions from the start call are not caught here.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.WinClient.Infrastructure.SignalR;
using BrineLia.Workflow;

namespace BrineLia.WinClient.Processors.AppInit
{
    public class StartSignalRServiceProcessor : DranoTiaConfigurableProcessor
    {
        private readonly ISignalRService _signalRService;

        public StartSignalRServiceProcessor(ISignalRService signalRService)
        {
            _signalRService = signalRService;
        }

        /// <summary>
        /// False by default for a bool property, which keeps SignalR off unless Online is
        /// configured.
        /// </summary>
        [ConfigAttribute("Online", false)]
        public bool Online { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            if (Online)
            {
                _signalRService.StartServiceThread();
            }

            return result;
        }
    }
}
