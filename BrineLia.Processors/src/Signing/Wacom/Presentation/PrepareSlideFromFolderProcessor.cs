/*
 * Advances through the slide list that LoadSlideFolderMetadataProcessor stored, one image per run,
 * wrapping back to the first. It remembers the current slide under the entity attribute
 * "actualSlidePath". It builds a SigningInit showing that image with one full-screen button and
 * stores it in the context attribute "wacomStartSigningInit".
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;
using System;
using System.Drawing;
using System.Collections.Generic;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Processors.Attributes;
using Newtonsoft.Json;
using System.Linq;

namespace BrineLia.Processors.Signing.Wacom.Presentation
{
    public class PrepareSlideFromFolderProcessor : DranoTiaProcessor
    {
        /// <summary>
        /// The remembered slide path lives on the workflow entity, so the position persists between
        /// runs.
        /// </summary>
        private const string ActualSlidepath = "actualSlidePath";

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // The "as" cast gives null if the attribute is not a List<string>. First() below
            // throws on an empty list.
            var paths = context.WfEntity.EntityAttributes["slidePaths"] as List<string>;

            string imagePath;
            if (!context.WfEntity.EntityAttributes.ContainsKey(ActualSlidepath))
            {
                imagePath = paths.First();
            }
            else
            {
                var currentImagepath = context.WfEntity.EntityAttributes[ActualSlidepath] as String;
                // IndexOf returns -1 when the remembered path is no longer in the list, and adding
                // one then selects paths[0].
                var indexOfCurrentItem = paths.IndexOf(currentImagepath);

                // With three paths and the current one at index 2, 2 + 1 equals Count, so the list
                // wraps to the first path.
                if (indexOfCurrentItem + 1 == paths.Count)
                {
                    imagePath = paths.First();
                }   
                else
                {
                    imagePath = paths[indexOfCurrentItem + 1];
                }
            }

            context.WfEntity.EntityAttributes[ActualSlidepath] = imagePath;

            var bmp = new Bitmap(imagePath);

            // One 800 by 480 button at the origin, raising "clickAny" for a touch anywhere in that
            // area.
            Button button = new Button
            {
                Event = "clickAny",
                Height = 480,
                Width = 800,
                Top = 0,
                Left = 0,
            };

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
                Buttons = new List<Button> { button },
                ShowRenderWnd = false,
            };

            // Overwrites any SigningInit stored earlier in this context.
            context.ContextAttributes["wacomStartSigningInit"] = startSigningInit;

            return result;
        }
    }
}
