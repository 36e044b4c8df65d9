/*
 * Loads four logo bitmaps from the configured file paths and publishes them in SetImages, keyed by
 * the three STU model strings and Tablet. ProcessDown fills a local dictionary first and assigns
 * SetImages only after all four loads succeed, so a failure leaves SetImages as it was. On any
 * exception, the bitmaps loaded so far are disposed and the exception is recorded as a violation
 * on the returned Result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class PrepareLogoForSetImageProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        /// PrepareSigningInitProcessor declares the same four key strings and uses them to select
        /// from its own SigningInits dictionary by device type.
        /// </summary>
        private const string Wacom530 = "STU-530";
        private const string Wacom430 = "STU-430";
        private const string Wacom300 = "STU-300";
        private const string Tablet = "Tablet";

        private readonly IWacomSigner _wacomSigner;

        public PrepareLogoForSetImageProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        [ConfigAttribute("LogoFilePath530", false)]
        public string LogoFilePath530 { get; set; }

        [ConfigAttribute("LogoFilePath430", false)]
        public string LogoFilePath430 { get; set; }


        [ConfigAttribute("LogoFilePath300", false)]
        public string LogoFilePath300 { get; set; }

        [ConfigAttribute("LogoFilePathTablet", false)]
        public string LogoFilePathTablet { get; set; }

        [ConfigAttribute("SetImages", true)]
        public Dictionary<string, SetImage> SetImages { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Because this dictionary is local until the end, a partial set of logos never reaches
            // the SetImages property.
            var setImages = new Dictionary<string, SetImage>();

            // A missing or unreadable file makes the Bitmap constructor throw, and the exception
            // is turned into a violation; the bitmaps already loaded are released.
            try
            {
                    setImages.Add(Tablet, new SetImage
                    {
                        Picture = new Bitmap(LogoFilePathTablet)
                    });


                setImages.Add(Wacom530, new SetImage
                {
                    Picture = new Bitmap(LogoFilePath530)
                });


                setImages.Add(Wacom430, new SetImage
                {
                    Picture = new Bitmap(LogoFilePath430)
                });


                setImages.Add(Wacom300, new SetImage
                {
                    Picture = new Bitmap(LogoFilePath300)
                });

                // This line is reached only when all four Bitmap constructors and Add calls
                // succeeded.
                SetImages = setImages;
            }
            catch (Exception ex)
            {
                // An entry is added only after its Bitmap has been constructed, so every Picture
                // here is non-null; the bitmap that failed never entered the dictionary.
                foreach (var setImage in setImages.Values)
                {
                    setImage.Picture.Dispose();
                }
                result.AddViolation(ex, true);
                // Returning here skips the assignment to SetImages, which keeps whatever value it
                // held before this call.
                return result;
            }

            return result;
        }
    }
}
