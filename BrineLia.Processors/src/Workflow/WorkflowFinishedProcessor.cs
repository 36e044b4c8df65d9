/*
 * Marks the current workflow entity as finished by setting WorkflowFinished on the context's
 * entity, and returns an empty result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;

namespace BrineLia.Processors.Workflow
{
    public class WorkflowFinishedProcessor : DranoTiaConfigurableProcessor
    {
        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            context.WfEntity.WorkflowFinished = true;

            return result;
        }
    }
}
