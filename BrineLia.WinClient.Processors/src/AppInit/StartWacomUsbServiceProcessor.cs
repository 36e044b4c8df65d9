/*
 * Starts the Wacom USB service thread on every down step, with no configuration flag. Any
 * exception from the start call is turned into a violation on the returned result instead of
 * propagating.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Signing.Wacom;
using BrineLia.Workflow;
using System;

namespace BrineLia.WinClient.Processors.AppInit
{
    public class StartWacomUsbServiceProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomUsbService _wacomUsbService;

        public StartWacomUsbServiceProcessor(IWacomUsbService wacomUsbService)
        {
            _wacomUsbService = wacomUsbService;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            try
            {
                _wacomUsbService.StartServiceThread();
            }
            catch (Exception ex)
            {
                // The exception is kept on the result, so the workflow caller sees the failure
                // there.
                result.AddViolation(ex, true);
                return result;
            }

            return result;
        }
    }
}
