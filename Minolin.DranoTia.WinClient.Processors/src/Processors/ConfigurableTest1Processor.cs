/*
 * Copies the bitmap held by the SetImageDto property into the Image property during ProcessDown
 * and returns an empty Result.
 */
using System.Drawing;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class ConfigurableTest1Processor : DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("TestStringFromConfig", false)]
        public string TestStringFromConfig { get; set; }

        [ConfigAttribute("SetImageDto", true)]
        public SetImage SetImageDto { get; set; }

        public string TestStringNotInConfig { get; set; }

        [ConfigAttribute("Image", true)]
        public Bitmap Image { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Only the Bitmap reference is assigned, so Image and SetImageDto.Picture are the same
            // object and disposing one disposes both; a null SetImageDto throws here.
            Image = SetImageDto.Picture;

            return result;
        }
    }
}
