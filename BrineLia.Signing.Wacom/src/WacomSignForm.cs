/*
 * Shows a modal, topmost window that mirrors a signing session: the signpad background image,
 * clickable areas placed where the pad's buttons are, and the ink drawn so far. A caller stores
 * the session settings through the public StartSigning, which blocks in ShowDialog. OnShown then
 * sizes the window and builds the buttons from that stored state. While the dialog is open,
 * RenderSignature, NotifyOutside, RestartSigning and CloseForm pass their work to the UI thread
 * with Invoke. A click on a virtual button disables every button and hands its event string to the
 * stored callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrineLia.Common.WinForm.Controls;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Signing.Wacom.Helpers;
using Button = BrineLia.Signing.Wacom.Dto.Button;

namespace BrineLia.Signing.Wacom
{
    public partial class WacomSignForm : Form, ISignForm
    {
        private const int CpNoCloseButton = 0x200;
        private const int CpTopmostWindow = 8;
        /// <summary>
        /// Holds the list passed to RenderSignature itself, not a copy, so the Clear calls in
        /// RestartSigning and StartSigning also empty the caller's list. It stays null until the
        /// first RenderSignature, and until then the paint handler draws nothing.
        /// </summary>
        private IList<SignaturePoint> _actualSignature;
        /// <summary>
        /// Receives the event string of a clicked virtual button; this form never reads the result
        /// it returns.
        /// </summary>
        private Func<PressButton, Common.ExtendedResult.IDataResult<WacomResult>> _pressButtonCallback;
        private IList<Button> _signpadButtons;
        private Bitmap _signpadImage;
        private Bitmap _signingFormInfo;
        private string _messageToDisplay;
        private float _maxPenThickness;
        private int _maxPressureLevel;

        public WacomSignForm()
        {
            InitializeComponent();
            // A fixed border stops the user from resizing; SetBackground computes the window size
            // itself.
            FormBorderStyle = FormBorderStyle.FixedSingle;
        }

        /// <summary>
        /// Adds CpNoCloseButton to the base class style and sets the extended style to
        /// CpTopmostWindow alone, so any extended style bits from the base are not kept.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle = createParams.ClassStyle | CpNoCloseButton;
                createParams.ExStyle = CpTopmostWindow;
                return createParams;
            }
        }

        /// <summary>
        /// Begins a fresh signature: it empties the ink, clears the outside warning and re-enables
        /// the buttons that a click disabled. Unlike the other public methods it does not check
        /// IsHandleCreated, so the window handle must already exist.
        /// </summary>
        public void RestartSigning()
        {
            // The list is cleared on the UI thread, so a paint never enumerates it meanwhile.
            Invoke(new Action(() =>
            {
                if (_actualSignature != null)
                {
                    _actualSignature.Clear();
                }
                signatureCanvas.Refresh();
                outsideNotificationLabel.Text = string.Empty;
                EnableVirtualButtons();
            }));
        }

        /// <summary>
        /// Only the reference is stored here; the Refresh triggers signatureCanvas_Paint, which
        /// does the drawing. If the handle does not exist yet, the list is kept and drawn on the
        /// canvas's first paint.
        /// </summary>
        public void RenderSignature(IList<SignaturePoint> signature)
        {
            _actualSignature = signature;

            if (IsHandleCreated)
            {
                signatureCanvas.Invoke(new Action(signatureCanvas.Refresh));
            }
        }

        /// <summary>
        /// The warning stays on screen until RestartSigning or StartSigning clears the label.
        /// </summary>
        public void NotifyOutside()
        {
            if (IsHandleCreated)
            {
                Invoke(new Action(() =>
                {
                    outsideNotificationLabel.Text = Resources.Resources.UserLeftSignatureArea;
                    signatureCanvas.Refresh();
                }));
            }
        }

        /// <summary>
        /// Closing the form ends the ShowDialog call inside StartSigning, which then returns to its
        /// caller.
        /// </summary>
        public void CloseForm()
        {
            if (IsHandleCreated)
            {
                Invoke(new Action(Close));
            }
        }

        /// <summary>
        /// All settings must be stored before ShowDialog, because OnShown reads them to lay out the
        /// window, and ShowDialog blocks this call until the form closes. signpadImage and
        /// signpadButtons are used later without a null check.
        /// </summary>
        public void StartSigning(Bitmap signpadImage, IList<Button> signpadButtons, float maxPenThickness,
            int maxPressureLevel,
            Func<PressButton, Common.ExtendedResult.IDataResult<WacomResult>> pressButtonCallback,
            Bitmap signingFormInfo = null, string messageToDisplay = null)
        {
            _messageToDisplay = messageToDisplay;
            _signingFormInfo = signingFormInfo;
            _signpadImage = signpadImage;
            _signpadButtons = signpadButtons;
            _pressButtonCallback = pressButtonCallback;
            _maxPenThickness = maxPenThickness;
            _maxPressureLevel = maxPressureLevel;

            if (_actualSignature != null)
            {
                _actualSignature.Clear();
            }

            outsideNotificationLabel.Text = string.Empty;

            ShowDialog();
        }

        /// <summary>
        /// Draws in black with the pen and pressure limits given to StartSigning.
        /// </summary>
        private void signatureCanvas_Paint(object sender, PaintEventArgs e)
        {
            if (_actualSignature != null)
            {
                SignatureRenderer.RenderSignature(e.Graphics, _actualSignature, Color.Black,
                    _maxPenThickness,
                    _maxPressureLevel);
            }
        }

        /// <summary>
        /// Runs after the window exists, so the layout uses the real border sizes and the arguments
        /// stored by StartSigning.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            StartSigning();
        }

        private void StartSigning()
        {
            SetBackground();
            UpdateVirtualButtons();
        }

        private void SetBackground()
        {
            var internalMargin = 10;
            var internalToBottomOrTopMargin = 10;
            var messageLabelHeight = 30;
            // externalMargin is one side border and externalBottomMargin is the remaining
            // non-client height. For example, a window 236 wide with a client width of 220 gives
            // 8, and a height of 194 with a client height of 155 gives 194-155-16 = 23.
            var externalMargin = (Width - ClientSize.Width) / 2;
            var externalBottomMargin = Height - ClientSize.Height - 2 * externalMargin;
            int signingFormInfoImageWidth;

            signatureCanvas.Width = _signpadImage.Width;
            signatureCanvas.Height = _signpadImage.Height;

            if (_signingFormInfo == null)
            {
                signingFormInfoPictureBox.Width = 0;
                signingFormInfoPictureBox.Height = 0;
                signingFormInfoImageWidth = 0;
            }
            else
            {
                signingFormInfoPictureBox.Width = _signingFormInfo.Width;
                signingFormInfoPictureBox.Height = _signingFormInfo.Height;
                signingFormInfoImageWidth = _signingFormInfo.Width;

                signingFormInfoPictureBox.Image = _signingFormInfo;
            }

            if (string.IsNullOrEmpty(_messageToDisplay))
            {
                // A zero height collapses the label, so the canvas moves up to sit just below the
                // top margin and gap.
                messageToDisplayLabel.Height = 0;
            }
            else
            {
                messageToDisplayLabel.Height = messageLabelHeight;
            }

            // The client width is the wider image plus 10 on each side: 200+20 = 220, then 236
            // with 8-pixel borders. The client height is 10 + label + 10 + signpad + 10 + info +
            // 10, so it is 155 for a 115-high pad with no message and no info image.
            Width = Math.Max(_signpadImage.Width, signingFormInfoImageWidth) + 2 * internalMargin + 2 * externalMargin;
            Height = externalMargin + externalBottomMargin + internalMargin + messageToDisplayLabel.Height +
                     (internalToBottomOrTopMargin) + _signpadImage.Height +
                     (internalToBottomOrTopMargin) + signingFormInfoPictureBox.Height + internalMargin + externalMargin;

            Refresh();

            messageToDisplayLabel.Top = internalMargin;
            signatureCanvas.Top = internalMargin + messageToDisplayLabel.Height + internalToBottomOrTopMargin;
            signingFormInfoPictureBox.Top = internalMargin + messageToDisplayLabel.Height +
                                            internalToBottomOrTopMargin +
                                            signatureCanvas.Height +
                                            internalToBottomOrTopMargin;
            // Width minus 2*externalMargin is the client width, so each control is centred
            // horizontally: (220-200)/2 = 10 for a 200-wide canvas.
            messageToDisplayLabel.Left = (Width - 2 * externalMargin - messageToDisplayLabel.Width) / 2;
            signatureCanvas.Left = (Width - 2 * externalMargin - signatureCanvas.Width) / 2;
            signingFormInfoPictureBox.Left = (Width - 2 * externalMargin - signingFormInfoPictureBox.Width) / 2;
            signatureCanvas.BackgroundImage = _signpadImage;
            messageToDisplayLabel.Text = _messageToDisplay;
        }

        private void UpdateVirtualButtons()
        {
            // Disposing a child removes it from signatureCanvas.Controls, so ToList takes a
            // snapshot before the loop; this drops any buttons left from an earlier call.
            var buttonControls = signatureCanvas.Controls.OfType<TransparentButton>().ToList();

            for (var cntr = buttonControls.Count - 1; cntr >= 0; cntr--)
            {
                buttonControls[cntr].Dispose();
            }

            foreach (var button in _signpadButtons)
            {
                // Positions are relative to the canvas, which has the signpad image's size. Tag
                // carries the event string that is read back on click.
                var control = new TransparentButton
                {
                    Tag = button.Event,
                    Height = button.Height,
                    Width = button.Width,
                    Left = button.Left,
                    Top = button.Top
                };

                control.Click += VirtualButtonControlClick;

                signatureCanvas.Controls.Add(control);
            }
        }

        private void VirtualButtonControlClick(object sender, EventArgs e)
        {
            // Every button is disabled before the callback runs, so later clicks are ignored until
            // RestartSigning enables them again.
            Invoke(new Action(DisableVirtualButtons));

            var buttonControl = (TransparentButton) sender;
            var eventString = (string) buttonControl.Tag;

            _pressButtonCallback.Invoke(new PressButton {Event = eventString});
        }

        private void DisableVirtualButtons()
        {
            var buttonControls = signatureCanvas.Controls.OfType<TransparentButton>().ToList();

            for (var cntr = buttonControls.Count - 1; cntr >= 0; cntr--)
            {
                buttonControls[cntr].Enabled = false;
            }
        }

        private void EnableVirtualButtons()
        {
            var buttonControls = signatureCanvas.Controls.OfType<TransparentButton>().ToList();

            for (var cntr = buttonControls.Count - 1; cntr >= 0; cntr--)
            {
                buttonControls[cntr].Enabled = true;
            }
        }
    }
}
