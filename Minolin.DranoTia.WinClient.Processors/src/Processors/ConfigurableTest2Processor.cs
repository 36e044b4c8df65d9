/*
 * Reads the vertical resolution of the Image bitmap into the ImageResolution property during
 * ProcessDown and returns an empty Result.
 */
using System.Drawing;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class ConfigurableTest2Processor : DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("Image", true)]
        public Bitmap Image { get; set; }

        [ConfigAttribute("ImageResolution", true)]
        public float ImageResolution { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Only the vertical value is taken, even when the horizontal resolution differs; a
            // null Image throws here.
            ImageResolution = Image.VerticalResolution;

            return result;
        }
    }
}
