using BrineLia.Common.ExtendedResult;
using BrineLia.Signing.Wacom.Dto;
using System.Drawing;

namespace BrineLia.Signing.Wacom
{
    /// <summary>
    /// Wraps the pad handler and keeps the configuration and idle image in one shared instance.
    /// </summary>
    public interface IWacomSigner
    {
        /// <summary>
        /// Current pad configuration. PadConfiguration properties shuold be determined as pad dificultity levels
        /// <seealso cref="PadConfiguration"/>
        /// </summary>
        PadConfiguration PadConfiguration { get; }

        /// <summary>
        /// This image is kept as the default idle image for the pad.
        /// </summary>
        void SetDefaultPadIdleImage(Bitmap idleImage);

        /// <summary>
        /// Start signing process. Must be called before ShowSlide method is called. It cancels any current ongoing signing.
        /// Applies configuration passed as parameter.
        /// </summary>
        /// <param name="signingInitData"></param>
        IDataResult<WacomResult> StartSigning(SigningInit signingInitData);


        /// <summary>
        /// Calls ShowSlide method internally. Method should be used only to show slide and respond to SigningProgressCallbackResult and undestand the state of a pad and react appropriately.
        /// Applies configuration passed as parameter.
        /// </summary>
        /// <param name="signingInitData"></param>
        IDataResult<WacomResult> ShowSlide(SigningInit signingInitData);

        /// <summary>
        /// Cancels ongoing signing process. Before calling this method StartSigning must be called.
        /// </summary>
        IDataResult<WacomResult> CancelSigning();

        /// <summary>
        /// Restarts ongoing signing process. Before calling this method StartSigning must be called.
        /// </summary>
        IDataResult<WacomResult> RestartSigning();

        /// <summary>
        /// Confirms signature.
        /// <remarks>Returns data about captured signature data</remarks>
        /// </summary>
        IDataResult<ConfirmSignatureResult> ConfirmSignature();

        /// <summary>
        /// Changes the image on the screen of the signature pad
        /// </summary>
        /// <param name="setImageData"></param>
        IDataResult<WacomResult> SetImage(SetImage setImageData);

        /// <summary>
        /// Simulates button press on a tablet connected to the system
        /// </summary>
        /// <param name="pressButtonData"></param>
        IDataResult<WacomResult> PressButton(PressButton pressButtonData);

        /// <summary>
        /// Replaces the current PadConfiguration with the one given.
        /// </summary>
        IDataResult<WacomResult> Configure(PadConfiguration padConfiguration);

        /// <summary>
        /// Applies the current or default configuration without a new one being passed.
        /// </summary>
        IDataResult<WacomResult> Configure();

        /// <summary>
        /// Gets information about tablet device
        /// </summary>
        IDataResult<PadInfo> GetPadInfo();
    }
}
