using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrineLia.Signing.Wacom.Dto
{
    /// <summary>
    /// Settings for one signing session, passed to StartSigning or ShowSlide.
    /// </summary>
    [Serializable]
    public class SigningInit
    {
        /// <summary>
        /// Identification token of the session. Returned on every callback from the signature pad.
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Image with a decoded PNG to be displayed on the signature pad
        /// </summary>
        public Bitmap Picture { get; set; }

        /// <summary>
        /// The signature pad location of the signature field
        /// </summary>
        public PadSignatureField PadSignatureField { get; set; }

        /// <summary>
        /// Collection of buttons available on the pad
        /// </summary>
        public IList<Button> Buttons { get; set; }

        /// <summary>
        /// Image with the message displayed when the object is outside the area of the screen
        /// </summary>
        public Bitmap WaitingImage { get; set; }

        /// <summary>
        /// Image with the message (signing form info) displayed on PC after pad is connected via usb, so the user can see what is the purpose of the pad
        /// </summary>
        public Bitmap SigningFormInfo { get; set; }


        /// <summary>
        /// Optional text passed on to the signing window with the pad image.
        /// </summary>
        public string MessageToDisplay { get; set; }

        /// <summary>
        /// Information about Pad
        /// </summary>
        public PadInfo PadInfo { get; set; }

        /// <summary>
        /// When Pad is not available - simulate Pad connection.
        /// </summary>
        public bool FakeMode { get; set; }

        /// <summary>
        /// Send or not the first and the last SignaturePoint of the whole continual signature line with Pressure value equal to 0 (The sign idnetifies whether a pen-down or a pen-up).
        /// </summary>
        public bool SendZeroPressure { get; set; }

        /// <summary>
        /// Show render window with signature right on screen together with pad
        /// </summary>
        public bool? ShowRenderWnd { get; set; }
    }

    /// <summary>
    /// A signature field on the screen of the signature pad
    /// </summary>
    public class PadSignatureField
    {
        /// <summary>
        /// Left coordinate
        /// </summary>
        public int Left { get; set; }
        /// <summary>
        /// Top coordinate
        /// </summary>
        public int Top { get; set; }
        /// <summary>
        /// Width of the signature field
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Height of the signature field
        /// </summary>
        public int Height { get; set; }
    }
}
