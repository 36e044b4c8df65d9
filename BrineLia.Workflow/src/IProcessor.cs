using BrineLia.Common.ExtendedResult;

using System.Collections.Generic;

namespace BrineLia.Workflow
{
    public interface IProcessor
    {
        /// <summary>
        /// Runs one step against the shared context and reports success or failure through the
        /// result.
        /// </summary>
        IResult Process(Context context);

        /// <summary>
        /// It is expected that implementing processors have their configuration set after construction but before execution.
        /// </summary>
        Dictionary<string, string> Config { get; set; }
    }
}
