/*
 * Exposes external data as a string-keyed dictionary through a getter only.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.WfManagerExternalDataProvider
{
    public interface IWfManagerExternalDataProvider
    {
        Dictionary<string, object> ExternalData { get; }  
    }
}
