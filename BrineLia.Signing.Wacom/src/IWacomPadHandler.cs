using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Signing.Wacom.Dto;
using static BrineLia.Signing.Wacom.WacomDriverBridge;

namespace BrineLia.Signing.Wacom
{
    /// <summary>
    /// WacomPadHandler has all the basic methods to connect and disconnect with the signature pad.
    /// </summary>
    public interface IWacomPadHandler
    {
        /// <param name="signingInitData">Initializes the signing</param>
        /// <param name="signingProgressCallback">Callback used by the signature pad to inform the signing progress</param>
        /// <returns>returns sync callback with jsonResult</returns>
        IDataResult<WacomResult> StartSigning(SigningInit signingInitData, SigningProgressCallback signingProgressCallback);

        /// <summary>
        /// Shows the image and buttons from signingInitData. Progress still arrives through the
        /// callback.
        /// </summary>
        IDataResult<WacomResult> ShowSlide(SigningInit signingInitData, SigningProgressCallback signingProgressCallback);

        /// <summary>
        /// Ends the signing session, all the data generated through the signing payment pad continual signature line are forwarded to the Signature (the core.dll) and are available for the user. 
        /// </summary>
        IDataResult<ConfirmSignatureResult> ConfirmSignature();

        /// <summary>
        /// Cancel the signing process.
        /// </summary>
        IDataResult<WacomResult> CancelSignature();

        /// <summary>
        /// The entry is cleared (all previously written data are removed from the signature pad screen and further). Restarts the signing.
        /// </summary>
        IDataResult<WacomResult> RestartSignature();

        /// <summary>
        /// changes the image on the screen of the signature pad
        /// </summary>
        IDataResult<WacomResult> SetImage(SetImage setImageData);

        /// <summary>
        /// Buttons are created manually. Feature used to realize some operations on payment pads - push the button and send information to the server. The server may return images that need to be displayed on the signature pad or a new context of buttons.
        /// Buttons have predefined IDs - A1, A2 … A5. 
        /// Example: to realize a cancellation operation, there should be a button with ID equal to “A1” or to validate the operation a button with ID “A2” should be created.
        /// List of available buttons with IDs and corresponding physical placing
        /// </summary>
        IDataResult<WacomResult> PressButton(PressButton pressButton);

        /// <summary>
        /// Get pad device info - Serial and resolution
        /// </summary>
        IDataResult<PadInfo> GetPadInfo();

        /// <summary>
        /// Gets current machine info, such as width of the screen, height of the screen, thickness of a signaturepad nib, max pressure etc.
        /// </summary>
        IDataResult<MachineInfo> GetMachineInfo();

        /// <summary>
        /// signing form info width and height parameters are correspondingly multiplied by 10 if the windows scale is 1000%. It is recommended to use signature pad width 500 px and height 170 px, for bigger sizes 2 or more Pads could be used depend from startegy.
        /// After this method is called , one doesn't have to call configure overload method
        /// </summary>
        IDataResult<WacomResult> Configure(PadConfiguration padConfiguration);
    }
}
