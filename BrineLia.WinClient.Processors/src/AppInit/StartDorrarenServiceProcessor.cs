/*
 * Starts the injected Dorraren service thread during the down step. Any exception from the start
 * call is caught and recorded as a violation on the returned result, so it does not propagate to
 * the caller.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.WinClient.Infrastructure.Dorraren;
using BrineLia.Workflow;

using System;

namespace BrineLia.WinClient.Processors.AppInit
{
    /// <summary>
    /// Unlike the other start-up steps, this one derives from DranoTiaProcessor and reads no
    /// configuration.
    /// </summary>
    public class StartDorrarenServiceProcessor : DranoTiaProcessor
    {
        private readonly IDorrarenService dorrarenService;

        public StartDorrarenServiceProcessor(IDorrarenService dorrarenService)
        {
            this.dorrarenService = dorrarenService;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            try
            {
                this.dorrarenService.StartServiceThread();
            }
            catch (Exception ex)
            {
                result.AddViolation(ex, true);
                // This returns the same result object as the normal path, which now carries the
                // recorded violation.
                return result;
            }

            return result;
        }
    }
}
