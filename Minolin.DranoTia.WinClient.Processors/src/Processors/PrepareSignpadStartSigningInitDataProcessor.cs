/*
 * Loads a localized screen image for each of four pad models and packs it, together with fixed
 * pixel layouts, into SigningInits keyed by model name. ProcessDown handles tablet, 530, 430 and
 * 300 in that order; each step localizes its path through GetCultureFileName, which reads Culture,
 * loads the bitmap, builds the SigningInit, copies the optional SigningFormInfo and adds the
 * entry. Nothing is caught, so a file that fails to load throws out of ProcessDown and leaves
 * SigningInits holding only the entries added before it. The localized paths are written back to
 * the path properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    /// <summary>
    /// Builds one SigningInit for each pad model and for the tablet, holding a localized screen
    /// image, the signature field and the button rectangles in pad pixel coordinates.
    /// </summary>
    public class PrepareSignpadStartSigningInitDataProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        /// These four strings are the dictionary keys and match those used by
        /// PrepareLogoForSetImageProcessor, so an entry here and a logo there can be looked up with
        /// the same model name.
        /// </summary>
        private const string Wacom530 = "STU-530";
        private const string Wacom430 = "STU-430";
        private const string Wacom300 = "STU-300";
        private const string Tablet = "Tablet";

        /// <summary>
        /// The constructor takes no dependencies; everything the processor reads arrives through
        /// the config-bound properties.
        /// </summary>
        public PrepareSignpadStartSigningInitDataProcessor()
        {
        }

        /// <summary>
        /// Although these paths are marked false, ProcessDown loads each of the four PadSign paths
        /// unconditionally, so a null path ends in an exception either in GetCultureFileName or in
        /// the Bitmap constructor.
        /// </summary>
        [ConfigAttribute("PadSign530ImagePath", false)]
        public string PadSign530ImagePath { get; set; }

        [ConfigAttribute("PadSign430ImagePath", false)]
        public string PadSign430ImagePath { get; set; }

        [ConfigAttribute("PadSign300ImagePath", false)]
        public string PadSign300ImagePath { get; set; }

        [ConfigAttribute("PadSignTabletImagePath", false)]
        public string PadSignTabletImagePath { get; set; }

        [ConfigAttribute("Pad530WaitImagePath", false)]
        public string Pad530WaitImagePath { get; set; }

        [ConfigAttribute("Pad430WaitImagePath", false)]
        public string Pad430WaitImagePath { get; set; }

        /// <summary>
        /// The same Bitmap instance is assigned to every SigningInit, so all four entries share one
        /// object rather than holding copies.
        /// </summary>
        [ConfigAttribute("SigningFormInfo", false)]
        public Bitmap SigningFormInfo { get; set; }

        /// <summary>
        /// All models use these same three event strings, so the Event value identifies the action
        /// whichever pad is in use.
        /// </summary>
        [ConfigAttribute("ConfirmSignatureEvent", true)]
        public string ConfirmSignatureEvent { get; set; }

        [ConfigAttribute("RestartSigningEvent", true)]
        public string RestartSigningEvent { get; set; }

        [ConfigAttribute("CancelSignatureEvent", true)]
        public string CancelSignatureEvent { get; set; }

        [ConfigAttribute("SigningInits", true)]
        public Dictionary<string, SigningInit> SigningInits { get; set; }

        /// <summary>
        /// Compared case-insensitively but inserted into the file name as written, so a Culture of
        /// "CS" turns "sign.png" into "sign.CS.png".
        /// </summary>
        [ConfigAttribute("Culture", true)]
        public string Culture { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // A new map is built on every run, so entries from an earlier run are discarded.
            SigningInits = new Dictionary<string, SigningInit>();

            // The localized name is written back to the property, so a second run on the same
            // instance would add the culture suffix twice.
            PadSignTabletImagePath = GetCultureFileName(PadSignTabletImagePath);
            // The Bitmap constructor reads the file here; a missing file throws at this point,
            // before any entry has been added.
            var signTablet = new Bitmap(PadSignTabletImagePath);
            // The tablet field spans x 230 to 780 and y 254 to 474, and the buttons form a column
            // at x 14 to 214: Confirm 253 to 343, Restart 358 to 408 and Cancel 423 to 473.
            var signingInitPadTablet = new SigningInit
            {
                EntityId = context.WfEntity.EntityId,
                Picture = signTablet,
                PadSignatureField = new PadSignatureField
                {
                    Left = 230,
                    Top = 254,
                    Width = 550,
                    Height = 220
                },
                Buttons = new List<Button>
                {
                    new Button
                    {
                        // The list order is Confirm, Restart, Cancel here and on the 530 and 430,
                        // but Confirm, Cancel, Restart on the 300.
                        Event = ConfirmSignatureEvent,
                        Left = 14,
                        Top = 253,
                        Width = 200,
                        Height = 90
                    },
                    new Button
                    {
                        Event = RestartSigningEvent,
                        Left = 14,
                        Top = 358,
                        Width = 200,
                        Height = 50
                    },
                    new Button
                    {
                        Event = CancelSignatureEvent,
                        Left = 14,
                        Top = 423,
                        Width = 200,
                        Height = 50
                    }
                }
            };

            // SigningFormInfo is optional; when it is null the SigningInit keeps its own default.
            if (SigningFormInfo != null)
            {
                signingInitPadTablet.SigningFormInfo = SigningFormInfo;
            }

            // Each key is added once into the fresh dictionary, so Add never meets a duplicate
            // key.
            SigningInits.Add(Tablet, signingInitPadTablet);


            // Only the 530 and 430 models load a waiting image; the 300 and tablet entries leave
            // WaitingImage unset.
            PadSign530ImagePath = GetCultureFileName(PadSign530ImagePath);
            // The sign image and the wait image are localized separately, so both follow the same
            // culture suffix rule and both localized files must exist.
            var sign530 = new Bitmap(PadSign530ImagePath);
            Pad530WaitImagePath = GetCultureFileName(Pad530WaitImagePath);
            var wait530 = new Bitmap(Pad530WaitImagePath);
            // The 530 repeats the tablet coordinates in its own object literals, so changing one
            // layout does not change the other.
            var signingInitPad530 = new SigningInit
            {
                EntityId = context.WfEntity.EntityId,
                Picture = sign530,
                PadSignatureField = new PadSignatureField
                {
                    Left = 230,
                    Top = 254,
                    Width = 550,
                    Height = 220
                },
                Buttons = new List<Button>
                {
                    new Button
                    {
                        Event = ConfirmSignatureEvent,
                        Left = 14,
                        Top = 253,
                        Width = 200,
                        Height = 90
                    },
                    new Button
                    {
                        Event = RestartSigningEvent,
                        Left = 14,
                        Top = 358,
                        Width = 200,
                        Height = 50
                    },
                    new Button
                    {
                        Event = CancelSignatureEvent,
                        Left = 14,
                        Top = 423,
                        Width = 200,
                        Height = 50
                    }
                },                
                WaitingImage = wait530
            };

            if (SigningFormInfo != null)
            {
                signingInitPad530.SigningFormInfo = SigningFormInfo;
            }

            SigningInits.Add(Wacom530, signingInitPad530);


            PadSign430ImagePath = GetCultureFileName(PadSign430ImagePath);
            var sign430 = new Bitmap(PadSign430ImagePath);
            Pad430WaitImagePath = GetCultureFileName(Pad430WaitImagePath);
            var wait430 = new Bitmap(Pad430WaitImagePath);
            // The 430 layout puts the buttons in one row below the field, all 33 high at Top 161:
            // Cancel from 4 to 76, Confirm from 80 to 237 and Restart from 241 to 315.
            var signingInitPad430 = new SigningInit
            {
                EntityId = context.WfEntity.EntityId,
                Picture = sign430,
                PadSignatureField = new PadSignatureField
                {
                    Left = 4,
                    Top = 39,
                    Width = 312,
                    Height = 117
                },
                Buttons = new List<Button>
                {
                    new Button
                    {
                        // The buttons start at Top 161, five pixels below the field's bottom edge
                        // at 39 + 117 = 156, and end at 194.
                        Event = ConfirmSignatureEvent,
                        Left = 80,
                        Top = 161,
                        Width = 157,
                        Height = 33
                    },
                    new Button
                    {
                        Event = RestartSigningEvent,
                        Left = 241,
                        Top = 161,
                        Width = 74,
                        Height = 33
                    },
                    new Button
                    {
                        Event = CancelSignatureEvent,
                        Left = 4,
                        Top = 161,
                        Width = 72,
                        Height = 33
                    }
                },
                WaitingImage = wait430
            };

            if (SigningFormInfo != null)
            {
                signingInitPad430.SigningFormInfo = SigningFormInfo;
            }

            SigningInits.Add(Wacom430, signingInitPad430);


            PadSign300ImagePath = GetCultureFileName(PadSign300ImagePath);
            // No wait image is loaded for the 300, so only its sign image file has to exist.
            var sign300 = new Bitmap(PadSign300ImagePath);
            // On the 300 the field fills the left 304x100 area and the buttons form a column to
            // its right: Confirm is 90 high at Left 308, and Cancel and Restart split the 352..396
            // strip from Top 5 to 50 and from 50 to 95.
            var signingInitPad300 = new SigningInit
            {
                EntityId = context.WfEntity.EntityId,
                Picture = sign300,
                PadSignatureField = new PadSignatureField
                {
                    Left = 0,
                    Top = 0,
                    Width = 304,
                    Height = 100
                },
                Buttons = new List<Button>
                {
                    new Button
                    {
                        // Confirm covers Top 5 to 95, the same height as Cancel and Restart
                        // stacked, and its right edge at 308 + 44 = 352 meets their column.
                        Event = ConfirmSignatureEvent,
                        Left = 308,
                        Top = 5,
                        Width = 44,
                        Height = 90
                    },
                    new Button
                    {
                        Event = CancelSignatureEvent,
                        Left = 352,
                        Top = 5,
                        Width = 44,
                        Height = 45
                    },
                    new Button
                    {
                        Event = RestartSigningEvent,
                        Left = 352,
                        Top = 50,
                        Width = 44,
                        Height = 45
                    }
                }
            };

            if (SigningFormInfo != null)
            {
                signingInitPad300.SigningFormInfo = SigningFormInfo;
            }

            SigningInits.Add(Wacom300, signingInitPad300);

            // The result never carries a violation; every failure in this method surfaces as an
            // exception instead.
            return result;
        }

        /// <summary>
        /// For "cs" or "sk" the culture is inserted before the extension, so "img/sign.png" becomes
        /// "img/sign.cs.png". Every other culture keeps the path as it is, and a null Culture
        /// throws.
        /// </summary>
        private string GetCultureFileName(string filePath)
        {
            // A null Culture throws here on the Equals call; any value other than cs or sk, such
            // as "en", takes the else branch.
            if(Culture.Equals("cs", StringComparison.InvariantCultureIgnoreCase) || Culture.Equals("sk", StringComparison.InvariantCultureIgnoreCase))
            {
                // A bare name such as "sign.png" has an empty directory, and Combine with an empty
                // first part returns the file name alone, giving "sign.cs.png".
                string directoryPath = System.IO.Path.GetDirectoryName(filePath);
                string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filePath);
                // For a path without extension the extension is empty, so "logo" becomes
                // "logo.cs".
                string extensionFile = System.IO.Path.GetExtension(filePath);

                // Applied to an already localized name, another suffix is appended: "sign.cs.png"
                // becomes "sign.cs.cs.png".
                string cultureFileName = $"{fileNameWithoutExtension}.{Culture}{extensionFile}";

                return System.IO.Path.Combine(directoryPath, cultureFileName);
            }
            else
            {
                // The path is returned unchanged, including null, so the caller's Bitmap
                // constructor sees exactly the configured value.
                return filePath;
            }            
        }
    }
}
