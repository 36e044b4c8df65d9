/*
 * Turns the configured Violations list into a JSON string through JsonConvertHelper and assigns it
 * to SerializedViolations, then returns an empty Result. Both properties are required
 * ConfigAttribute properties, and the step never reads or writes the context.
 */
using System;
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using Newtonsoft.Json;

namespace BrineLia.Processors.ErrorHandling
{
    public class ViolationsSerializationProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        ///     List of violations.
        ///     Type: <see cref="List{Violation}" />.
        /// </summary>
        [ConfigAttribute("Violations", required: true)]
        public List<Violation> Violations { get; set; }

        /// <summary>
        ///     Serialized violations.
        ///     Type: <see cref="string" />.
        /// </summary>
        [ConfigAttribute("SerializedViolations", required: true)]
        public string SerializedViolations { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // The whole list is serialized in one call, and any earlier SerializedViolations value
            // is overwritten.
            SerializedViolations = JsonConvertHelper.ConvertToJson(Violations);

            return result;
        }
    }
}
