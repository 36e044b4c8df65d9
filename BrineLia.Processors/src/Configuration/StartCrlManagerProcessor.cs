/*
 * Starts the CRL manager passed into the constructor when the step runs, then returns an empty
 * Result; the same manager instance is kept for the processor's whole lifetime.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Pki.CrlManager;
using BrineLia.Workflow;

namespace BrineLia.Processors.Configuration
{
    public class StartCrlManagerProcessor : DranoTiaConfigurableProcessor
    {
        private readonly ICrlManager _crlManager;

        public StartCrlManagerProcessor(ICrlManager crlManager)
        {
            _crlManager = crlManager;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            _crlManager.Start();

            return result;
        }
    }
}
