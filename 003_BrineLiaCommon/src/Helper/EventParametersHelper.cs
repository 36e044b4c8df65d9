using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineLia.Common.Helper
{
    public static class EventParametersHelper
    {
        public struct EventParametersConfig
        {
            public char EventParameterDelimiter { get; set; }
            public char EventParameterKeyValueDelimiter { get; set; }
        }

        public static IDictionary<string, object> GetEventParameters(string eventParameters, EventParametersConfig config)
        {
            IDictionary<string, object> result = new Dictionary<string, object>();

            var eventParamsList = eventParameters.Split(config.EventParameterDelimiter).ToList();
            eventParamsList.ForEach(text =>
            {
                if (!String.IsNullOrEmpty(text))
                {
                    result.Add(text.Split(config.EventParameterKeyValueDelimiter)[0],
                        text.Split(config.EventParameterKeyValueDelimiter)[1]);
                }
            });

            return result;
        }
    }
}
