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
                    // Split at the first delimiter only, so a value may hold it (e.g. padded Base64);
                    // a parameter without it has a null value.
                    var keyAndValue = text.Split(new[] { config.EventParameterKeyValueDelimiter }, 2);
                    result.Add(keyAndValue[0], keyAndValue.Length > 1 ? keyAndValue[1] : null);
                }
            });

            return result;
        }
    }
}
