/*
 * Renders a signature captured on a pen tablet into a bitmap. ProcessDown reads the pad's metrics
 * from the JSON in SignatureResult.OriginalJson and maps the pad's on-screen signature field into
 * tablet coordinates. It then picks a point offset from Align, rescales the points with
 * SignatureRenderer, flips them for some device models, and draws them. The configured properties
 * must be set before ProcessDown runs; the drawing is written to SignatureImage, and the returned
 * Result gets nothing added here.
 */
using System;
using System.Drawing;
using System.Globalization;
using BrineLia.Common.Enum;
using BrineLia.Common.Helper;
using BrineLia.Pdf.Structure.Apperance;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Signing.Wacom.Helpers;
using BrineLia.Workflow;
using Newtonsoft.Json;
using log4net;
using log4net.Config;

namespace BrineLia.Processors.Signing.Wacom
{
    public class GenerateSignaturePictureProcessor : DranoTiaConfigurableProcessor
    {
        /// <summary>
        /// Set from PenColorName at the start of every ProcessDown call and only read by the render
        /// step of that same call.
        /// </summary>
        private Color _penColor;

        [ConfigAttribute("MaxPenThickness", true)]
        public float MaxPenThickness { get; set; }

        [ConfigAttribute("PenColorName", true)]
        public string PenColorName { get; set; }

        [ConfigAttribute("OutputDpi", true)]
        public int OutputDpi { get; set; }

        [ConfigAttribute("Align", true)]
        public string Align { get; set; }

        [ConfigAttribute("PadSignatureField", true)]
        public PadSignatureField PadSignatureField { get; set; }

        [ConfigAttribute("SignatureResult", true)]
        public ConfirmSignatureResult SignatureResult { get; set; }

        [ConfigAttribute("SignatureField", false)]
        public SignatureField SignatureField { get; set; }

        [ConfigAttribute("AppearanceImageElement", true)]
        public AppearanceImageElement AppearanceImageElement { get; set; }

        /// <summary>
        /// Output of the processor: replaced with a newly rendered bitmap on each ProcessDown call.
        /// </summary>
        [ConfigAttribute("SignatureImage", true)]
        public Bitmap SignatureImage { get; set; }

        protected override Common.ExtendedResult.IResult ProcessDown(Context context)
        {
            var result = new Common.ExtendedResult.Result();

            _penColor = Color.FromName(PenColorName);

            // The JSON is parsed as a dynamic object, so a missing padInfo member fails only at
            // run time, when it is first accessed below.
            dynamic signatureJson = JsonConvertHelper.ConvertFromJsonToExpandoObject(SignatureResult.OriginalJson);
            var signaturePoints = SignatureResult.Signature;

            // An empty maxPressure string falls back to 1024, which is then passed to the renderer
            // for pressure-based pen thickness.
            int maxPressure = signatureJson.padInfo.maxPressure != string.Empty ? Convert.ToInt32(signatureJson.padInfo.maxPressure) : 1024;
            int tabletMaxX = Convert.ToInt32(signatureJson.padInfo.tabletMaxXY.x);
            int tabletMaxY = Convert.ToInt32(signatureJson.padInfo.tabletMaxXY.y);
            int tabletScreenX = Convert.ToInt32(signatureJson.padInfo.tabletScreen.width);
            int tabletScreenY = Convert.ToInt32(signatureJson.padInfo.tabletScreen.height);
            
            // get device dpi
            double tabletDPI_X = double.Parse(signatureJson.padInfo.tabletDPI.x, System.Globalization.CultureInfo.InvariantCulture) / OutputDpi;
            double tabletDPI_Y = double.Parse(signatureJson.padInfo.tabletDPI.y, System.Globalization.CultureInfo.InvariantCulture) / OutputDpi; 

            string deviceModel = signatureJson.padInfo.type;

            # region CALCULATIONS

            Rectangle sigField;

            // The zero checks come before the divisions, and short-circuiting keeps them from
            // dividing by zero. The whole tablet area is used when SignatureField is unset or the
            // scaled pad field would be larger than the tablet.
            if (SignatureField == null || tabletScreenX == 0 || tabletScreenY == 0 || PadSignatureField.Width * tabletMaxX / tabletScreenX > tabletMaxX || PadSignatureField.Height * tabletMaxY / tabletScreenY > tabletMaxY)
            {
                sigField = new Rectangle
                {
                    X = 0,
                    Y = 0,
                    Width = tabletMaxX,
                    Height = tabletMaxY
                };
            }
            else
            {
                // Screen pixels are scaled to tablet units, multiplying before the integer
                // division. For example, Left 100 with tabletMaxX 10000 and tabletScreenX 800
                // gives 100 * 10000 / 800 = 1250.
                sigField = new Rectangle
                {
                    X = PadSignatureField.Left * tabletMaxX / tabletScreenX,
                    Y = PadSignatureField.Top * tabletMaxY / tabletScreenY,
                    Width = PadSignatureField.Width * tabletMaxX / tabletScreenX,
                    Height = PadSignatureField.Height * tabletMaxY / tabletScreenY
                };
            }

            # endregion
            
            // calculate position
            var ratioX = sigField.Width / tabletDPI_X;
            var ratioY = sigField.Height / tabletDPI_Y;

            // Enum.Parse is case-sensitive and throws on a name that is not an AlignType member.
            AlignType alignType = (AlignType)Enum.Parse(typeof(AlignType), Align);
            int newX =0, newY=0;

            switch (alignType)
            {
                // Only this case uses the field origin; every other case starts from the bounding
                // rectangle of the captured points.
                case AlignType.TopLeft:
                    newX = sigField.X;
                    newY = sigField.Y;
                    break;
                case AlignType.TopCenter:
                    var signatureRectangle = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle.Left;
                    newY = signatureRectangle.Top;
                    break;
                case AlignType.TopMiddle:
                    var signatureRectangle1 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle1.Left;
                    newY = signatureRectangle1.Top - sigField.Height / 2 + signatureRectangle1.Height / 2;
                    break;
                case AlignType.TopRight:
                    var signatureRectangle2 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle2.Left;
                    newY = signatureRectangle2.Top - sigField.Height + signatureRectangle2.Height;

                    break;
                case AlignType.MiddleLeft:
                    var signatureRectangle3 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle3.Left - sigField.Width / 2 + signatureRectangle3.Width / 2;
                    newY = signatureRectangle3.Top;
                    break;
                case AlignType.Middle:
                    var signatureRectangle4 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    // The point bounds' centre is moved by half the field size. For example, Left
                    // 3000, Width 2000 and a field width of 10000 give 3000 - 5000 + 1000 = -1000.
                    newX = signatureRectangle4.Left - sigField.Width / 2 + signatureRectangle4.Width / 2;
                    newY = signatureRectangle4.Top - sigField.Height / 2 + signatureRectangle4.Height / 2;
                    break;
                case AlignType.MiddleRight:
                    var signatureRectangle5 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle5.Left - sigField.Width / 2 + signatureRectangle5.Width / 2;
                    newY = signatureRectangle5.Top - sigField.Height + signatureRectangle5.Height;
                    break;
                case AlignType.BottomLeft:
                    var signatureRectangle6 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle6.Left - sigField.Width + signatureRectangle6.Width;
                    newY = signatureRectangle6.Top;
                    break;
                case AlignType.BottomMiddle:
                    var signatureRectangle7 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle7.Left - sigField.Width + signatureRectangle7.Width;
                    newY = signatureRectangle7.Top - sigField.Height / 2 + signatureRectangle7.Height / 2;
                    break;
                case AlignType.BottomRight:
                    var signatureRectangle8 = SignatureRenderer.GetSignatureRectangle(signaturePoints);
                    newX = signatureRectangle8.Left - sigField.Width + signatureRectangle8.Width;
                    newY = signatureRectangle8.Top - sigField.Height + signatureRectangle8.Height;
                    break;
                // Reached by a numeric Align string that parses to a value with no case above.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // The offset and the units-per-pixel factors are passed so the points match the output
            // image's pixel grid.
            var signaturePointsResize = SignatureRenderer.ResizeSignaturePoints(signaturePoints, tabletDPI_X, tabletDPI_Y, newX, newY);
            

            Logger.Debug("DeviceName: " + deviceModel);
            
            // These three model names are compared exactly, so any variation in spelling or case
            // skips the flip.
            if (deviceModel == "Intuos Creative Stylus 2" || deviceModel == "Bamboo Sketch" || deviceModel == "Bamboo Fineline" )
            {
                // The flip is given the output height truncated to an int, the same value that
                // ratioY carries to the renderer.
                signaturePointsResize = SignatureRenderer.FlipSignaturePoints(signaturePointsResize, (int)ratioY);              
            }

            
            // The same OutputDpi is passed for both axes, and ratioX and ratioY are narrowed to
            // float for the renderer.
            SignatureImage = SignatureRenderer.RenderSignatureImage(signaturePointsResize, _penColor, (float)ratioX, (float)ratioY, OutputDpi, OutputDpi, MaxPenThickness, maxPressure);

            return result;
        }
    }
}
