/*
 * Exposes, as is, the external data dictionary given to the constructor; the same instance is
 * held, so changes made by either side are visible to both.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.WfManagerExternalDataProvider
{
    public class WfManagerExternalDataProvider : IWfManagerExternalDataProvider
    {
        public Dictionary<string, object> ExternalData { get; private set; }

        public WfManagerExternalDataProvider(Dictionary<string, object> externalData)
        {
            ExternalData = externalData;
        }
    }
}
