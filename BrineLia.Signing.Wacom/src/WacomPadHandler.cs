/*
 * Hands each signature-pad operation to the static WacomDriverBridge and turns the JSON text it
 * returns into a typed DataResult. Every public method follows the same path: it builds any
 * request JSON, calls the bridge, deserializes the reply, and copies the raw reply into
 * OriginalJson. It then turns a reply whose Result is "Error" into a violation and logs the
 * outcome. Failures inside the try block, whether from the driver or from .NET, come back as
 * violations on the result rather than as thrown exceptions. The class keeps no state but its
 * logger, and it enforces no order between calls.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Signing.Wacom.Dto;
using log4net;
using Newtonsoft.Json;

namespace BrineLia.Signing.Wacom
{
    /// <summary>
    /// The result handling is repeated in each method with small differences: Configure and
    /// GetPadInfo return early on a driver error and leave Data unset, while the other methods keep
    /// the error reply in Data.
    /// </summary>
    public class WacomPadHandler : IWacomPadHandler
    {
        /// <summary>
        /// The logger is named after the runtime type, so a subclass would log under its own name.
        /// </summary>
        private readonly ILog _logger;

        public WacomPadHandler()
        {
            _logger = LogManager.GetLogger(GetType());
        }

        #region Public Methods

        /// <summary>
        /// Starts the signing.
        /// </summary>
        /// <param name="signingInitData">The signing parameters.</param>
        /// <param name="signingProgressCallback">The signing progress callback.</param>
        public IDataResult<WacomResult> StartSigning(SigningInit signingInitData,
            WacomDriverBridge.SigningProgressCallback signingProgressCallback)
        {
            #region Logging

            // The request is logged before the try block, so signingInitData must not be null; a
            // null here throws to the caller instead of becoming a violation.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("START StartSigning");
            stringBuilder.AppendLine("PARAMETERS");
            stringBuilder.AppendLine(string.Format("Entity ID: {0}", signingInitData.EntityId));
            // The signature field is optional, so it is only logged when present.
            if (signingInitData.PadSignatureField != null)
            {
                stringBuilder.AppendLine(string.Format("Signature field: Top={0}; Left={1}; Width={2}; Height={3}",
                    signingInitData.PadSignatureField.Top,
                    signingInitData.PadSignatureField.Left,
                    signingInitData.PadSignatureField.Width,
                    signingInitData.PadSignatureField.Height));
            }
            // Buttons is null-checked only for logging; the JSON conversion below dereferences it
            // without a check.
            if (signingInitData.Buttons != null)
            {
                foreach (var btn in signingInitData.Buttons)
                {
                    stringBuilder.AppendLine(string.Format("Button: Top={0}; Left={1}; Width={2}; Height={3}; Event={4}",
                        btn.Top,
                        btn.Left,
                        btn.Width,
                        btn.Height,
                        btn.Event));
                }
            }
            _logger.Debug(stringBuilder.ToString());

            #endregion

            // This result is returned on every path; callers must check its violations, because
            // failures never throw from inside the try.
            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // The JSON is built inside the try, so an exception while serializing (for example
                // Buttons being null, which Select rejects) becomes a violation on the result.
                var signingInitJson = ConvertSigningInitDataToJson(signingInitData);
                // The bridge takes and returns plain JSON strings, and the progress callback is
                // handed straight through to it.
                var result = WacomDriverBridge.StartSigning(signingInitJson, signingProgressCallback);
                // Newtonsoft returns null for an empty reply, so the next line would throw a
                // NullReferenceException, which the catch turns into a violation.
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                // The raw reply is kept so callers can read fields that WacomResult does not map.
                wacomResult.OriginalJson = result;

                // A pad that is not configured is raised at Alarm level; any other "Error" reply
                // uses the overload without a level. A reply with Result "Error" and ErrCode
                // "err_not_configured" takes this branch, not the next one.
                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                // Data is set even when a violation was added, so a caller can read Text and
                // ErrCode from the error reply.
                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                // When an exception is caught, Data stays unset, and the method returns before the
                // Info log, which would otherwise dereference the null Data.
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            // This line is reached only when deserialization succeeded, so Data is not null here,
            // though Result may still be "Error".
            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END StartSigning");
            return pdsResult;
        }

        /// <summary>
        /// Shows slide.
        /// </summary>
        /// <param name="signingInitData">The signing initialize data.</param>
        /// <param name="signingProgressCallback">The signing progress callback.</param>
        public IDataResult<WacomResult> ShowSlide(SigningInit signingInitData, WacomDriverBridge.SigningProgressCallback signingProgressCallback)
        {
            #region Logging

            // Like StartSigning, the log is built outside the try, so a null signingInitData
            // throws to the caller. Unlike StartSigning, the signature field is not logged.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("START ShowSlide");
            stringBuilder.AppendLine("PARAMETERS");
            stringBuilder.AppendLine(string.Format("Entity ID: {0}", signingInitData.EntityId));
            if (signingInitData.Buttons != null)
            {
                foreach (var btn in signingInitData.Buttons)
                {
                    stringBuilder.AppendLine(string.Format("Button: Top={0}; Left={1}; Width={2}; Height={3}; Event={4}",
                        btn.Top,
                        btn.Left,
                        btn.Width,
                        btn.Height,
                        btn.Event));
                }
            }
            _logger.Debug(stringBuilder.ToString());

            #endregion

            var pdsResult = new DataResult<WacomResult>();
            try
            {
                var signingInitJson = ConvertSigningInitDataToJson(signingInitData);
                // ShowSlide sends the same JSON shape as StartSigning, including the signature
                // field and pictures; only the bridge entry point differs.
                var result = WacomDriverBridge.ShowSlide(signingInitJson, signingProgressCallback);
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                // The error mapping is the same as in StartSigning: a missing configuration is
                // raised at Alarm level, and other errors use the default overload.
                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                // As in StartSigning, the error reply is still stored in Data.
                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END ShowSlide");
            return pdsResult;
        }


        /// <summary>
        /// Cancels the signature.
        /// </summary>
        public IDataResult<WacomResult> CancelSignature()
        {
            _logger.Debug("START CancelSignature");

            // This call takes no input, so the only failures are a bridge exception, an unreadable
            // reply, or an "Error" result.
            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // The log calls this step STOP rather than END; the behaviour is the same as in
                // the other methods.
                var result = WacomDriverBridge.CancelSignature();
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("STOP CancelSignature");
            return pdsResult;
        }

        /// <summary>
        /// Confirms the signature.
        /// </summary>
        public IDataResult<ConfirmSignatureResult> ConfirmSignature()
        {
            _logger.Debug("START ConfirmSignature");

            // This uses the same flow as the WacomResult methods, but the reply is deserialized
            // into ConfirmSignatureResult, which must expose Result, ErrCode, Text and
            // OriginalJson just as WacomResult does.
            var pdsResult = new DataResult<ConfirmSignatureResult>();
            try
            {
                var result = WacomDriverBridge.ConfirmSignature();
                // Only the target type changes here; any extra fields of ConfirmSignatureResult
                // come from the same reply text.
                var wacomResult = JsonConvert.DeserializeObject<ConfirmSignatureResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END ConfirmSignature");
            return pdsResult;
        }

        /// <summary>
        /// Gets the machine information.
        /// </summary>
        public IDataResult<MachineInfo> GetMachineInfo()
        {
            _logger.Debug("START GetMachineInfo");

            // Machine information goes through the same error mapping, so a pad that is not
            // configured also yields an Alarm-level violation here.
            var pdsResult = new DataResult<MachineInfo>();
            try
            {
                var result = WacomDriverBridge.GetMachineInfo();
                // The reply is deserialized straight into MachineInfo, which carries its own
                // Result and ErrCode fields.
                var wacomResult = JsonConvert.DeserializeObject<MachineInfo>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END GetMachineInfo");
            return pdsResult;
        }

        /// <summary>
        /// Configures the pad.
        /// </summary>
        /// <param name="padConfiguration">The pad configuration.</param>
        public IDataResult<WacomResult> Configure(PadConfiguration padConfiguration)
        {
            _logger.Debug("START Configure");

            // Configure is the only method whose two error branches both return at once, so on any
            // driver error Data stays null and nothing is logged at Info.
            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // The configuration object is serialized with the shared JsonConvertHelper, not
                // the anonymous-object mapping used for signing, so its JSON property names come
                // from PadConfiguration itself.
                var result = WacomDriverBridge.Configure(JsonConvertHelper.ConvertToJson(padConfiguration));
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                    // The early return skips both the Data assignment and the Info log below.
                    return pdsResult;
                }
                if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                    // For other driver errors, Data is likewise left unset, so callers must check
                    // violations before reading Data.
                    return pdsResult;
                }

                // Data is set only on a reply that is not an error.
                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            // A successful Configure is the only case that reaches this log.
            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END Configure");
            return pdsResult;
        }

        /// <summary>
        /// Gets the type of the pad.
        /// </summary>
        public IDataResult<PadInfo> GetPadInfo()
        {
            _logger.Debug("START GetPadInfo");

            // GetPadInfo does not look at ErrCode: every "Error" reply becomes an Alarm-level
            // violation, whether or not the pad is configured.
            var pdsResult = new DataResult<PadInfo>();
            try
            {
                var result = WacomDriverBridge.GetPadInfo();
                var wacomResult = JsonConvert.DeserializeObject<PadInfo>(result);
                wacomResult.OriginalJson = result;

                // For example, a reply with Result "Error" and ErrCode "err_not_configured" and
                // one with any other ErrCode are both raised at Alarm level and both return with
                // Data null.
                if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                    return pdsResult;
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            // The pad type is logged instead of Result, because only successful replies reach this
            // line.
            _logger.Info(string.Format("SignPad Type: {0}", pdsResult.Data.Type));
            _logger.Debug("END GetPadInfo");
            return pdsResult;
        }

        /// <summary>
        /// Restarts the signature.
        /// </summary>
        public IDataResult<WacomResult> RestartSignature()
        {
            _logger.Debug("START RestartSignature");

            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // Restart takes no input and maps errors the same way as CancelSignature.
                var result = WacomDriverBridge.RestartSignature();
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END RestartSignature");
            return pdsResult;
        }

        /// <summary>
        /// Presses the button.
        /// </summary>
        /// <param name="pressButton">The press button parameters.</param>
        public IDataResult<WacomResult> PressButton(PressButton pressButton)
        {
            #region Logging

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("START PressButton");

            // Only Event is sent to the driver; any other members of PressButton are left out. The
            // JSON is built outside the try, so a null pressButton throws to the caller.
            var pressButtonJson = JsonConvertHelper.ConvertToJson(new
            {
                Event = pressButton.Event
            });

            stringBuilder.AppendLine(string.Format("pressButtonJson: {0}", pressButtonJson));
            _logger.Debug(stringBuilder.ToString());

            #endregion

            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // The JSON logged above is the exact string passed to the bridge.
                var result = WacomDriverBridge.PressButton(pressButtonJson);
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }

                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END PressButton");
            return pdsResult;
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="setImageData">The set image data.</param>
        public IDataResult<WacomResult> SetImage(SetImage setImageData)
        {
            _logger.Debug("START SetImage");

            // Unlike StartSigning, the request JSON is built inside the try, so a null
            // setImageData becomes a violation on the result.
            var pdsResult = new DataResult<WacomResult>();
            try
            {
                // The picture is sent to the bridge as PNG base64 text.
                var setImageJson = ConvertSetImageDataToJson(setImageData);
                var result = WacomDriverBridge.SetImage(setImageJson);
                var wacomResult = JsonConvert.DeserializeObject<WacomResult>(result);
                wacomResult.OriginalJson = result;

                if (wacomResult.Result == "Error" && wacomResult.ErrCode == "err_not_configured")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, ViolationLevel.Alarm, true);
                }
                else if (wacomResult.Result == "Error")
                {
                    pdsResult.AddViolation(wacomResult.Text, wacomResult.ErrCode, true);
                }
                
                pdsResult.Data = wacomResult;
            }
            catch (Exception ex)
            {
                pdsResult.AddViolation(ex, true);
                return pdsResult;
            }

            _logger.Info(string.Format("Result: {0}", pdsResult.Data.Result));
            _logger.Debug("END SetImage");
            return pdsResult;
        }


        #endregion
        #region Private Methods
        /// <summary>
        /// Converts the SigningInit data to JSON.
        /// </summary>
        /// <param name="signingInitData">The signing initialize data.</param>
        private static string ConvertSigningInitDataToJson(SigningInit signingInitData)
        {
            // The anonymous object fixes the JSON property names the driver receives. Picture and
            // WaitingImage are encoded as PNG base64, and a missing one is passed as null. Buttons
            // is projected with Select and enumerated during serialization, where each Event is
            // sent as its string form. WaitingImage also carries the bitmap's own Width and Height
            // in pixels, for example 320 and 200 for a 320×200 image.
            return JsonConvertHelper.ConvertToJson(new
            {
                Picture = signingInitData.Picture != null
                    ? BitmapHelper.ConvertToBase64(signingInitData.Picture, ImageFormat.Png)
                    : null,
                PadSignatureField = signingInitData.PadSignatureField != null
                    ? new
                    {
                        Left = signingInitData.PadSignatureField.Left,
                        Top = signingInitData.PadSignatureField.Top,
                        Width = signingInitData.PadSignatureField.Width,
                        Height = signingInitData.PadSignatureField.Height
                    }
                    : null,
                Buttons = signingInitData.Buttons.Select(btn => new
                {
                    Event = btn.Event.ToString(),
                    Left = btn.Left,
                    Top = btn.Top,
                    Width = btn.Width,
                    Height = btn.Height
                }),
                WaitingImage = signingInitData.WaitingImage != null ? new
                {
                    Base64 = BitmapHelper.ConvertToBase64(signingInitData.WaitingImage, ImageFormat.Png),
                    Width = signingInitData.WaitingImage.Width,
                    Height = signingInitData.WaitingImage.Height
                } : null,
            });
        }

        /// <summary>
        /// Converts the set image data to JSON.
        /// </summary>
        /// <param name="setImageData">The set image data.</param>
        private static string ConvertSetImageDataToJson(SetImage setImageData)
        {
            // Only the picture is sent, and it is always PNG-encoded whatever its source format;
            // it is not null-checked here.
            return JsonConvertHelper.ConvertToJson(new
            {
                Picture = BitmapHelper.ConvertToBase64(setImageData.Picture, ImageFormat.Png)
            });
        }
        #endregion
    }
}
