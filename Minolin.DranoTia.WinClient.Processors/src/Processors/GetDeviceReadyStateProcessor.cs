using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors {
		/// <summary>
		/// Asks the pad for its state and stores the first error code it finds in ErrorCode;
		/// ErrorCode is left unchanged when the pad reports no violations.
		/// </summary>
		public class GetDeviceReadyStateProcessor: DranoTiaConfigurableProcessor {
		private readonly IWacomSigner _wacomSigner;

		public GetDeviceReadyStateProcessor(IWacomSigner wacomSigner) {
			_wacomSigner = wacomSigner;
		}

		[ConfigAttribute("ErrorCode", true)]
		public string ErrorCode { get; set; }

		protected override IResult ProcessDown(Context context) {
			var result = new Result();

			// Zkontrolovat signpad.
			var padInfoResult = _wacomSigner.GetPadInfo();

			// The result itself never carries a violation, so the workflow goes on and later steps
			// decide by ErrorCode.
			if (padInfoResult.HasViolations) {
				// Bylo vygenrováno několik chybových hlášek
				// s několika chybovými kódy. Zajímá mă pouze první, objevivší se.
				// proto je pouzito filtrování.
				var violation = padInfoResult.Violations.FirstOrDefault(v => !string.IsNullOrEmpty(v.Code));

				// The first violation that has a non-empty code wins; if every code is empty, the
				// generic "err_general" is used instead.
				if (violation != null) {
					ErrorCode = violation.Code;
					return result;
				}

				ErrorCode = "err_general";
			}

			return result;
		}
	}
}
