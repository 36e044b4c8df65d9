/*
 * Queries the signing pad through the injected IWacomSigner and stores in SigningInit the
 * SigningInits entry that matches the detected device, with the pad info attached. A pad reported
 * as "Ms Ink Tablet" is configured and queried again before the selection. A pad whose info sets
 * RenderWnd takes the Tablet entry whatever its type. Otherwise the type must be one of the three
 * STU strings, or a violation is returned. Violations from either pad query are merged into the
 * result and stop processing.
 */
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class PrepareSigningInitProcessor: DranoTiaConfigurableProcessor
    {
        private const string Wacom530 = "STU-530";
        private const string Wacom430 = "STU-430";
        private const string Wacom300 = "STU-300";
        private const string Tablet = "Tablet";

        private readonly IWacomSigner _wacomSigner;

        public PrepareSigningInitProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        [ConfigAttribute("SigningInits", true)]
        public Dictionary<string, SigningInit> SigningInits { get; set; }

        [ConfigAttribute("SigningInit", true)]
        public SigningInit SigningInit { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Zkontrolovat signpad.
            var padInfoResult = _wacomSigner.GetPadInfo();

            // The method returns before Data is read whenever the query reports violations.
            if (padInfoResult.HasViolations)
            {
                result.MergeViolations(padInfoResult.Violations);
                return result;
            }

            // The comparison is exact and case-sensitive. For this type, Configure is called and
            // the pad is queried again, so all later checks use the data from the second query.
            if (padInfoResult.Data.Type == "Ms Ink Tablet")
            {
                _wacomSigner.Configure();

                padInfoResult = _wacomSigner.GetPadInfo();

                if (padInfoResult.HasViolations)
                {
                    // Unlike the first check, this passes the whole result object rather than its
                    // Violations list.
                    result.MergeViolations(padInfoResult);
                    return result;
                }
            }

            // Předpříprava SignInit.
            if(padInfoResult.Data.RenderWnd)
            {
                // The indexer throws KeyNotFoundException when the key is missing. SigningInit
                // refers to the same object as the dictionary entry, so setting PadInfo also
                // changes the entry inside SigningInits.
                SigningInit = SigningInits[Tablet];
                SigningInit.PadInfo = padInfoResult.Data;

                Logger.Info($"SignInit: {Tablet}");
            }
            else
            { 
                // For example, type STU-430 selects SigningInits["STU-430"]. Any other string goes
                // to the default branch, including a type that still reads "Ms Ink Tablet" after
                // reconfiguration while RenderWnd is false.
                switch (padInfoResult.Data.Type)
                {
                    case Wacom530:
                        SigningInit = SigningInits[Wacom530];
                        SigningInit.PadInfo = padInfoResult.Data;

                        Logger.Info($"SignInit: {Wacom530}");
                        break;

                    case Wacom430:
                        SigningInit = SigningInits[Wacom430];
                        SigningInit.PadInfo = padInfoResult.Data;

                        Logger.Info($"SignInit: {Wacom430}");
                        break;

                    case Wacom300:
                        SigningInit = SigningInits[Wacom300];
                        SigningInit.PadInfo = padInfoResult.Data;

                        Logger.Info($"SignInit: {Wacom300}");
                        break;

                    default:
                        // On this path SigningInit is left unchanged, keeping whatever value it
                        // had before the call.
                        result.AddViolation("Cannot determine SignPad device", true);
                        return result;
                }
            }

            return result;
        }
    }
}
