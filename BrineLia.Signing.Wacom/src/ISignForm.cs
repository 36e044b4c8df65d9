/*
 * Contract for a signing window. StartSigning supplies the pad image, buttons, pen thickness and
 * pressure limits, and a button callback. RenderSignature then draws the incoming points, while
 * RestartSigning and CloseForm restart or end the session.
 */
using System.Collections.Generic;
using System.Drawing;
using BrineLia.Common.ExtendedResult;
using BrineLia.Signing.Wacom.Dto;

namespace BrineLia.Signing.Wacom
{
    public interface ISignForm
    {
        void StartSigning(
            Bitmap signpadImage, 
            IList<Button> signpadButtons, 
            float maxPenThickness,
            int maxPressureLevel,
            System.Func<PressButton, IDataResult<WacomResult>> pressButtonCallback, 
            Bitmap signingFormInfo = null, 
            string messageToDisplay = null);

        void RenderSignature(IList<SignaturePoint> signature);
        void RestartSigning();

        /// <summary>
        /// Notify signing form that device is not working
        /// </summary>
        void NotifyOutside();

        void CloseForm();
    }
}
