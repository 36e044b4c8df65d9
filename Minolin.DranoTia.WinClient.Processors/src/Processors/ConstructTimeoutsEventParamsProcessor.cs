/*
 * Adds a parameter dictionary under the SigningTimeoutEventParams key of ContextAttributes, whose
 * TimeoutMessage entry holds a fixed text, and returns an empty Result.
 */
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors {
	public class ConstructTimeoutsEventParamsProcessor : DranoTiaConfigurableProcessor {
		protected override IResult ProcessDown(Context context) {
			var result = new Result();
			ContextAttributes.Add("SigningTimeoutEventParams", new Dictionary<string, object>{{"TimeoutMessage", "Signing timeout."}});
			return result;
		}
	}
}
