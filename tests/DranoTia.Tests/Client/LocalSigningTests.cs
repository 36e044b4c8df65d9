/*
 * End-to-end signing tests against one client that every test in the class shares through the
 * SigningClient fixture. Each test writes the pen script the pad replays, sends a HandleEvent
 * command built by SignCommand over the pipe, and reads SignState from the JSON reply. In these
 * tests 1 follows the Cancel tap, 3 follows a script with no button press, and 2 is given for the
 * other runs. Because the client and the pen file are shared, a test must rewrite the pen file
 * before each command it sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrineLia.Workflow.NotificationService;
using Minolin.DranoTia.WinClient.Business.Handlers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DranoTia.Tests.Client
{
    /// <summary>
    /// The client as started from the README, with the signing certificate's CRL served on
    /// loopback and the simulated pad reading a pen file that each test writes.
    /// </summary>
    public sealed class SigningClient : IDisposable
    {
        public static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        public readonly string PenFile = Path.Combine(Path.GetTempPath(), "dranotia-pen-" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly LoopbackFileServer _crlServer = new LoopbackFileServer("http://127.0.0.1:18099/");
        public readonly ClientHost Client;

        public SigningClient()
        {
            // The CA certificate and the served CRL are both in place before ClientHost.Start, so
            // they exist by the time the client signs.
            var caFolder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", "CA")).FullName;
            File.Copy(Path.Combine(Data, "Pki", "ca", "ca.crt"), Path.Combine(caFolder, "ca.crt"), true);
            _crlServer.Served["/testca.crl"] = File.ReadAllBytes(Path.Combine(Data, "Pki", "testca.crl"));

            // Environment variables are process-wide, so the client's domain sees this pen file
            // path; a three-second SigningTimeoutSec keeps the no-button case short.
            Environment.SetEnvironmentVariable("DRANOTIA_PEN_FILE", PenFile);
            Client = ClientHost.Start(new Dictionary<string, string> { ["SigningTimeoutSec"] = "3" });
        }

        public void Dispose()
        {
            Client.Dispose();
            _crlServer.Dispose();
        }
    }

    public class LocalSigningTests : IClassFixture<SigningClient>
    {
        // Forty samples in the signature field, then the pad's Confirm, Restart or Cancel button.
        internal const string Signature = "stroke " + "300,300 310,305 320,312 330,320 340,330 350,342 360,355 370,368 380,380 390,390 400,398 410,404 420,408 430,410 440,409 450,405 460,398 470,390 480,380 490,370\n"
            + "stroke 500,300 510,310 520,322 530,335 540,348 550,360 560,372 570,382 580,390 590,396 600,400 610,402 620,400 630,396 640,390 650,382 660,372 670,360 680,348 690,335\nwait 300\n";
        internal const string Confirm = "tap 114,298\n";
        internal const string Cancel = "tap 114,448\n";
        private readonly SigningClient _fixture;

        public LocalSigningTests(SigningClient fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// documentFile is a path relative to the Data folder; a null entityId gets a fresh GUID,
        /// so runs do not share an entity.
        /// </summary>
        private JObject Sign(string pen, string entityId = null, string documentFile = "form.pdf")
        {
            File.WriteAllText(_fixture.PenFile, pen);
            return JObject.Parse(_fixture.Client.Send(SignCommand(entityId ?? Guid.NewGuid().ToString(), documentFile)));
        }

        internal static string SignCommand(string entityId, string documentFile = "form.pdf")
        {
            // Joins the Data folder with the given parts and encodes the file's bytes; for example
            // ("Pki", "enc.cer") reads Data/Pki/enc.cer.
            string Base64(params string[] path) => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(new[] { SigningClient.Data }.Concat(path).ToArray())));
            return new JObject
            {
                ["CommandName"] = "HandleEvent",
                ["CommandParams"] = new JObject
                {
                    ["EntityId"] = entityId,
                    ["SignatureInfos"] = JArray.Parse(File.ReadAllText(Path.Combine(SigningClient.Data, "signature-infos.json"))),
                    ["PrivateKeyPassword"] = "test1234",
                    ["EncryptionKey"] = "",
                    ["EncryptionCertificate"] = Base64("Pki", "enc.cer"),
                    ["SignatureCertificate"] = Base64("Pki", "sign.pfx"),
                    ["DocumentBase"] = Base64(documentFile)
                }
            }.ToString();
        }

        [Fact]
        public void Device_state_reply_says_the_pad_is_ready()
        {
            // A ready pad gives an empty reply.
            var reply = _fixture.Client.Send("{\"CommandName\":\"GetDeviceReadyState\",\"CommandParams\":{\"EntityId\":\"" + Guid.NewGuid() + "\"}}");

            Assert.True(string.IsNullOrEmpty(reply));

            // A request the workflow manager refuses is answered at once with its violation.
            var refused = JObject.Parse(_fixture.Client.Send("{\"CommandName\":\"GetDeviceReadyState\",\"CommandParams\":{\"EntityId\":\"\"}}"));
            Assert.Contains("EntityId cannot be null or whitespace", (string)refused["Message"]);
        }

        [Fact]
        public void A_notification_published_while_the_event_is_raised_answers_the_command()
        {
            // The handler runs here without the pipe or the client. The Raised callback publishes
            // a notification named by the captured variable name, and because the lambda reads
            // name on each call, setting it to DeviceReadyState before the second command changes
            // what that command hears.
            var notifications = new NotificationService(null, null);
            var workflow = new RecordingWorkflowManager();
            var handler = new IxnezoClientCommandHandler(workflow, notifications);
            var name = "SigningCanceled";
            workflow.Raised = workflowEvent => notifications.Publish(new Notification(name) { Data = new Dictionary<string, object> { ["NotifyData"] = "" } });

            var signing = handler.ProcessCommand(SignCommand(Guid.NewGuid().ToString()));
            Assert.True(signing.Wait(TimeSpan.FromSeconds(10)), "no sign reply");
            Assert.Equal(1, (int)JObject.Parse(signing.Result)["SignState"]);

            name = "DeviceReadyState";
            var state = handler.ProcessCommand("{\"CommandName\":\"GetDeviceReadyState\",\"CommandParams\":{\"EntityId\":\"" + Guid.NewGuid() + "\"}}");
            Assert.True(state.Wait(TimeSpan.FromSeconds(10)), "no state reply");
            Assert.Equal("", state.Result);
        }

        [Fact]
        public void Signing_a_two_field_pdf_captures_on_the_pad_and_stops_at_the_wpf_image_step()
        {
            var reply = Sign(Signature + Confirm);

            // The confirmed capture reaches SignatureApproved, yet the reply is 2 with a Message
            // naming PresentationCore, the step where the run stops.
            Assert.Equal(2, (int)reply["SignState"]);
            Assert.Contains("PresentationCore", (string)reply["Message"]);
            var log = _fixture.Client.Log();
            Assert.Contains("Transition Event: ConfirmSignature | Actual State: EvaluatingSignature", log);
            Assert.Contains("Processing workflow event: WorkflowManagerId:n/a, EventId:SignatureApproved", log);
        }

        [Fact]
        public void Cancel_timeout_and_bad_requests_give_their_replies()
        {
            // The Cancel tap gives 1. A script with no button leaves the pad waiting until the
            // three-second timeout, which gives 3.
            Assert.Equal(1, (int)Sign(Signature + Cancel)["SignState"]);
            Assert.Equal(3, (int)Sign(Signature)["SignState"]);

            // An empty entity id, and a document that is not a PDF (the encryption certificate),
            // both give 2.
            var noEntity = Sign(Signature + Confirm, entityId: "");
            Assert.Equal(2, (int)noEntity["SignState"]);
            var notPdf = Sign(Signature + Confirm, documentFile: Path.Combine("Pki", "enc.cer"));
            Assert.Equal(2, (int)notPdf["SignState"]);
        }

        [Fact]
        public void A_signature_with_too_few_points_is_rejected_and_captured_again()
        {
            var entityId = Guid.NewGuid().ToString();
            // Sign runs on another task because its reply comes only after the rejected signature
            // has been captured a second time.
            var reply = Task.Run(() => Sign("stroke 300,300 310,305 320,312\nwait 300\n" + Confirm, entityId));

            // The rejection is shown to the signer; once it is closed the pad captures again.
            string[] boxes = null;
            Assert.True(SpinWait.SpinUntil(() => (boxes = _fixture.Client.CloseMessageBoxes()).Any(), 30000));
            // The second capture reads this rewritten script with forty samples and Confirm.
            File.WriteAllText(_fixture.PenFile, Signature + Confirm);

            Assert.Equal(2, (int)reply.Result["SignState"]);
            var log = _fixture.Client.Log();
            var rejected = log.IndexOf("EventId:SignatureRejected, EntityId:" + entityId, StringComparison.Ordinal);
            // The rejection must be logged before the approval for the same entity. If the
            // approval is missing, IndexOf gives -1 and the range 0 to -1 fails.
            Assert.InRange(rejected, 0, log.IndexOf("EventId:SignatureApproved, EntityId:" + entityId, StringComparison.Ordinal));
        }
    }
}
