/*
 * ProcessDown creates and returns an empty Result without reading or changing the context, so this
 * step never reports violations.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;

namespace BrineLia.Processors.Templating
{
    public class CreateBitmapForSignPadProcessor : DranoTiaProcessor
    {
        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();
           
            return result;
        }
    }
}
