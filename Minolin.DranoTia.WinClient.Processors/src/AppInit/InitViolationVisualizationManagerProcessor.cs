/*
 * Registers a fresh client violation visualization manager as the default on ViolationVisualizer
 * and returns an empty result. Each run replaces the previous default with a new instance.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using Minolin.DranoTia.WinClient.Business;

namespace Minolin.DranoTia.WinClient.Processors.AppInit {
    public class InitViolationVisualizationManagerProcessor : DranoTiaConfigurableProcessor {

        #region Processor

        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            ViolationVisualizer.SetDefaultViolationVisualizationManager(new MinolinDranoTiaWinClientViolationVisualizationManager());

            return result;
        }

        #endregion
    }
}
