/*
 * Picks the SetImage that matches the connected signature pad and stores it in the SetImage
 * property. The pad info is read from the Wacom signer. A render-window pad uses the "Tablet"
 * entry, and otherwise the pad type string selects the entry keyed by that same type name from the
 * configured SetImages dictionary.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Common.Extensions;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using log4net;
using System.Collections.Generic;

namespace BrineLia.Processors.Signing.Wacom
{
    public class PrepareSetImageProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        /// <summary>
        /// These strings are compared with the pad type and also used as keys into SetImages, so
        /// the dictionary must use exactly these keys.
        /// </summary>
        private const string Wacom530 = "STU-530";
        private const string Wacom430 = "STU-430";
        private const string Wacom300 = "STU-300";
        private const string Tablet = "Tablet";

        [ConfigAttribute("SetImages", required: true)]
        public Dictionary<string, SetImage> SetImages { get; set; }


        /// <summary>
        /// Overwritten by ProcessDown with the entry chosen from SetImages.
        /// </summary>
        [ConfigAttribute("SetImage", required: true)]
        public SetImage SetImage { get; set; }


        public PrepareSetImageProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            var getPadInfoResult = _wacomSigner.GetPadInfo();

            if (getPadInfoResult.HasViolations)
            {
                result.MergeViolations(getPadInfoResult.Violations);
                return result;
            }

            // A render window takes the "Tablet" entry whatever the pad type is.
            if (getPadInfoResult.Data.RenderWnd)
            {
                SetImage = SetImages[Tablet];
            }
            else
            {
                // For example, a type of "STU-430" selects SetImages["STU-430"]. If that key is
                // absent from the dictionary, the indexer throws KeyNotFoundException.
                switch (getPadInfoResult.Data.Type)
                {
                    case Wacom530:
                        SetImage = SetImages[Wacom530];
                        break;
                    case Wacom430:
                        SetImage = SetImages[Wacom430];
                        break;
                    case Wacom300:
                        SetImage = SetImages[Wacom300];
                        break;
                    default:
                        // An unrecognised type leaves SetImage unchanged and reports a violation.
                        result.AddViolation("Cannot determine SignPad device");
                        return result;
                }
            }

            

            return result;
        }
    }
}
