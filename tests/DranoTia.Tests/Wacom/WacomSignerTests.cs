/*
 * Drives signings end to end through a container-built WacomSigner on a simulated pad, which is
 * scripted by a temporary pen file named in DRANOTIA_PEN_FILE. Each test writes stroke, tap and
 * wait lines and starts a signing with fixed buttons and a signature field. It then waits for the
 * sign form's Shown event and reads the workflow events that the recording manager collected
 * before it confirms, restarts or cancels. xUnit builds a new instance per test, so each test gets
 * its own container, pen file and recorder, and Dispose deletes that file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autofac;
using Autofac.Core;
using BrineLia.Common.WinForm.Controls;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Signing.Wacom.Helpers;
using BrineLia.Workflow.WorkflowManager;
using Xunit;
using Button = BrineLia.Signing.Wacom.Dto.Button;

namespace DranoTia.Tests.Wacom
{
    /// <summary>
    /// Signings through WacomSigner, built as the program builds it, on the simulated STU-530 pad
    /// with the STU-530 layout; the pad does not draw itself, so WacomSignForm opens each time.
    /// </summary>
    public class WacomSignerTests : IDisposable
    {
        private const string EntityId = "entity-1";
        private readonly string _penFile = Path.GetTempFileName();
        private readonly RecordingWorkflowManager _workflow = new RecordingWorkflowManager();
        /// <summary>
        /// Set from the form's Shown handler and waited on in Sign, so a test goes on only once the
        /// form is open.
        /// </summary>
        private readonly ManualResetEventSlim _formShown = new ManualResetEventSlim();
        private readonly WacomSignForm _form;
        private readonly IWacomSigner _signer;

        public WacomSignerTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_workflow).As<IWorkflowManager>();
            builder.RegisterType<WacomPadHandler>().As<IWacomPadHandler>().SingleInstance();
            // The error event id reaches the WacomSigner constructor by parameter name; the form
            // is a singleton, so the instance resolved below is the one the container hands out.
            builder.RegisterType<WacomSigner>().As<IWacomSigner>()
                .WithParameters(new List<Parameter> { new NamedParameter("errorWfEventId", "Failure") })
                .SingleInstance();
            builder.RegisterType<WacomSignForm>().As<ISignForm>().SingleInstance();
            var container = builder.Build();
            _signer = container.Resolve<IWacomSigner>();
            _form = (WacomSignForm)container.Resolve<ISignForm>();
            _form.Shown += (sender, e) => _formShown.Set();
            // Set before Configure and before any signing, so the path is in place whichever call
            // reads it.
            Environment.SetEnvironmentVariable("DRANOTIA_PEN_FILE", _penFile);
            Assert.False(_signer.Configure(new PadConfiguration { manager = new List<string> { "Wacom" } }).HasViolations);
        }

        public void Dispose()
        {
            File.Delete(_penFile);
        }

        [Fact]
        public void ConfirmedPenFileGivesItsPointsInTheResultAndTheConfirmEvent()
        {
            // The stroke lies inside the signature field (x 230 to 780, y 254 to 474); the tap at
            // 100,300 falls in the confirm button (x 14 to 214, y 253 to 343).
            Sign("stroke 300,300 320,310 340,330", "tap 100,300");

            var confirmEvent = _workflow.Next().Params;
            Assert.Equal(new[] { EntityId, "ConfirmSignature" }, new[] { confirmEvent.EntityId, confirmEvent.EventId });
            // Pad points come back scaled: 300,300 is expected as 3600,3750 (X times 12, Y times
            // 12.5).
            Assert.Equal(new[] { (3600, 3750), (3840, 3875), (4080, 4125) }, InkedPoints(Confirm()));
        }

        [Fact]
        public void RestartClearsWhatWasSignedBefore()
        {
            // The tap at 100,370 hits the restart button (y 358 to 408); only the second stroke,
            // 400,400 and 420,420, is expected in the confirmed result.
            Sign("stroke 300,300 320,310", "tap 100,370", "wait 2000", "stroke 400,400 420,420", "tap 100,300");

            Assert.Equal("RestartSigning", _workflow.Next().Params.EventId);
            Assert.False(_signer.RestartSigning().HasViolations);
            Assert.Equal("ConfirmSignature", _workflow.Next().Params.EventId);
            Assert.Equal(new[] { (4800, 5000), (5040, 5250) }, InkedPoints(Confirm()));
        }

        [Fact]
        public void TapOnCancelButtonRaisesTheCancelEvent()
        {
            // 100,440 lies in the cancel button (y 423 to 473).
            Sign("stroke 300,300 320,310", "tap 100,440");

            Assert.Equal("CancelSigning", _workflow.Next().Params.EventId);
            Assert.False(_signer.CancelSigning().HasViolations);
        }

        [Fact]
        public void CancelButtonOfTheSignFormRaisesTheCancelEvent()
        {
            Sign();

            // On the form's thread, after it has laid out its virtual buttons.
            var cancelBounds = (Rectangle)_form.Invoke(new Func<Rectangle>(() =>
            {
                // Virtual buttons are TransparentButtons inside the form's PictureBox, tagged with
                // their event id; Single fails if the cancel tag is missing or repeated.
                var cancelButton = _form.Controls.OfType<PictureBox>().SelectMany(box => box.Controls.OfType<TransparentButton>())
                    .Single(button => (string)button.Tag == "CancelSigning");
                cancelButton.PerformClick();
                return cancelButton.Bounds;
            }));
            // The bounds equal the cancel button in Sign's layout, so for this 800 by 480 picture
            // the form places it at pad coordinates as given.
            Assert.Equal(new Rectangle(14, 423, 200, 50), cancelBounds);
            Assert.Equal("CancelSigning", _workflow.Next().Params.EventId);
            Assert.False(_signer.CancelSigning().HasViolations);
        }

        [Fact]
        public void SignatureRendererDrawsTheConfirmedPoints()
        {
            Sign("stroke 300,300 400,300 500,300", "tap 100,300");
            Assert.Equal("ConfirmSignature", _workflow.Next().Params.EventId);
            var signature = Confirm().Signature;

            var padInfo = _signer.GetPadInfo().Data;
            // The pad ratios with zero offsets map the confirmed points back to pixels, so the
            // stroke from x 300 to 500 at y 300 lands in the 800 by 480 image.
            var onScreen = SignatureRenderer.ResizeSignaturePoints(signature, padInfo.RatioX, padInfo.RatioY, 0, 0);
            using (var image = SignatureRenderer.RenderSignatureImage(onScreen, Color.Black, 800, 480, 96, 96, 2f, 1023))
            {
                // Pixel 450,300 lies on the stroke and must be opaque; 450,320 is 20 pixels below
                // and must stay transparent.
                Assert.Equal(255, image.GetPixel(450, 300).A);
                Assert.Equal(0, image.GetPixel(450, 320).A);
            }
        }

        [Fact]
        public void SigningOrSlideWithoutButtonsGivesAViolation()
        {
            // Unlike Sign, this init has neither buttons nor a signature field, so both calls must
            // report a violation.
            var signingInit = new SigningInit { EntityId = EntityId, Picture = new Bitmap(800, 480) };

            Assert.True(_signer.StartSigning(signingInit).HasViolations);
            Assert.True(_signer.ShowSlide(signingInit).HasViolations);
        }

        [Fact]
        public void UsbServiceStartsAgainWithoutThrowing()
        {
            var handler = new Minolin.DranoTia.WinClient.Business.Handlers.WacomUsbServiceHandler();
            var service = new WacomUsbService(handler);
            service.StartServiceThread();
            // The pad is found on the first poll, after the service thread has ended.
            Assert.True(SpinWait.SpinUntil(() => handler.IsConnected, 5000));

            service.StartServiceThread();
        }

        /// <summary>
        /// Writes the pen file, starts the signing as the program's STU-530 set-up does and waits
        /// for the sign form to open.
        /// </summary>
        private void Sign(params string[] penFileLines)
        {
            // WriteAllLines replaces the whole file, so no lines from an earlier signing remain.
            File.WriteAllLines(_penFile, penFileLines);
            var signingInit = new SigningInit
            {
                EntityId = EntityId,
                Picture = new Bitmap(800, 480),
                PadSignatureField = new PadSignatureField { Left = 230, Top = 254, Width = 550, Height = 220 },
                Buttons = new List<Button>
                {
                    new Button { Event = "ConfirmSignature", Left = 14, Top = 253, Width = 200, Height = 90 },
                    new Button { Event = "RestartSigning", Left = 14, Top = 358, Width = 200, Height = 50 },
                    new Button { Event = "CancelSigning", Left = 14, Top = 423, Width = 200, Height = 50 }
                }
            };
            Assert.False(_signer.StartSigning(signingInit).HasViolations);
            Assert.True(_formShown.Wait(TimeSpan.FromSeconds(10)), "the sign form did not open");
        }

        private ConfirmSignatureResult Confirm()
        {
            var confirm = _signer.ConfirmSignature();
            Assert.False(confirm.HasViolations);
            return confirm.Data;
        }

        private static (int, int)[] InkedPoints(ConfirmSignatureResult result)
        {
            // Only non-empty visible points are kept; X and Y are read with Value, so each kept
            // point must have both set.
            return result.Signature.Where(point => !point.IsEmpty && point.IsVisible)
                .Select(point => (point.X.Value, point.Y.Value)).ToArray();
        }
    }
}
