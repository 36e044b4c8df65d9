/*
 * Builds a SigningInit that shows one configured image with optional buttons, and stores it in the
 * context attribute "wacomStartSigningInit". No signature area is defined and the render window is
 * off.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Processors.Attributes;
using Newtonsoft.Json;

namespace BrineLia.Processors.Signing.Wacom.Presentation
{
    public class PrepareSlideFromConfigurationProcessor : DranoTiaProcessor
    {
        /// <summary>
        /// Config key "Path". The file is loaded as a Bitmap, and a missing or unreadable file
        /// makes the Bitmap constructor throw.
        /// </summary>
        [Attributes.ConfigAttribute("Path")]
        public string ImagePath { get; set; }

        /// <summary>
        /// JSON array of Button objects. When null or empty, the slide has no buttons.
        /// </summary>
        [Attributes.ConfigAttribute("Buttons", required: false)]
        public string ButtonsJson { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            Bitmap bmp = new Bitmap(ImagePath);
            List<Button> buttons = new List<Button>();
            if (!string.IsNullOrEmpty(ButtonsJson))
            {
                buttons = JsonConvert.DeserializeObject<List<Button>>(ButtonsJson);
            }

            SigningInit startSigningInit = new SigningInit
            {
                EntityId = context.WfEntity.EntityId,
                Picture = bmp,
                PadSignatureField = new PadSignatureField
                {
                    Left = 0,
                    Top = 0,
                    Width = 0,
                    Height = 0,
                },
                Buttons = buttons,
                ShowRenderWnd = false,
            };

            // Overwrites any SigningInit stored earlier in this context.
            context.ContextAttributes["wacomStartSigningInit"] = startSigningInit;

            return result;
        }
    }
}
