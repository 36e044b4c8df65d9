/*
 * Runs each signing processor through ProcessorHarness with the param mappings a workflow gives
 * it. Each test checks the notifications the processor causes and the entity attributes it leaves.
 * A test builds a harness for one or two processors, calls Go with entity attributes or event
 * parameters, then reads notifications with Expect in publication order: Processed from the Go
 * chain first, then any event the processor raised. The signature evaluation test also runs
 * DismissMessageBoxes, because a rejection opens a box. The last test runs a processor directly in
 * a Context, to show that one configured instance handles two entities in turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Apperance;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Signing.Wacom.Dto;
using Minolin.DranoTia.WinClient.Business.Dto.Pdf;
using Xunit;
using static DranoTia.Tests.Processors.ProcessorHarness;

namespace DranoTia.Tests.Processors
{
    /// <summary>
    /// The signing processors of the LegacySignDocument flow, run by the workflow engine with the
    /// params that Workflows/LegacySignDocumentWorkflow.config gives them.
    /// </summary>
    public class SigningProcessorTests
    {
        /// <summary>
        /// {0} takes the class name, with a namespace prefix such as Validation. where the class
        /// needs one.
        /// </summary>
        private const string Dranotia = "Minolin.DranoTia.WinClient.Processors.Processors.{0}, Minolin.DranoTia.WinClient.Processors";

        /// <summary>
        /// MinSignaturePoints is 5 in the harness's external data. Five pen-down points pass and
        /// four fail, and the two extra points change neither result.
        /// </summary>
        [Theory]
        [InlineData(5, "SignatureApproved")] // exactly MinSignaturePoints
        [InlineData(4, "SignatureRejected")]
        public void SignatureEvaluation_CountsTheDrawnPointsAgainstTheMinimum(int drawnPoints, string expectedEvent)
        {
            using var harness = new ProcessorHarness(Processor(string.Format(Dranotia, "SignatureEvaluationProcessor"),
                ("ConfirmSignatureResult", "EntityAttributes->ConfirmSignatureResult"),
                ("MinimalCountOfSignaturePoints", "ExternalAttributes->MinSignaturePoints"),
                ("Culture", "EntityAttributes->ApplicationCulture")));
            // Pen-up (zero pressure) and empty (negative) points do not count.
            var points = Enumerable.Range(0, drawnPoints).Select(i => new SignaturePoint { X = 100 + i, Y = 100, Pressure = 500 })
                .Concat(new[] { new SignaturePoint { X = 200, Y = 100, Pressure = 0 }, new SignaturePoint { X = -1, Y = -1, Pressure = 500 } });
            // The dismisser must already be running before Go, since a rejection opens a modal box
            // that stays open until something closes it.
            using var stop = new CancellationTokenSource();
            var messageBoxes = DismissMessageBoxes(stop.Token);

            // ApplicationCulture is set because the Culture param reads it from the entity.
            harness.Go(new Dictionary<string, object>
            {
                ["ConfirmSignatureResult"] = new ConfirmSignatureResult { Signature = points.ToList() },
                ["ApplicationCulture"] = "en"
            });

            // Processed comes first, as the Go chain's last step; the approval or rejection event
            // follows it.
            harness.Expect("Processed");
            harness.Expect(expectedEvent);
            // Cancelled only after the event has arrived, so any box has already been closed.
            // Reading messageBoxes.Result then waits for the polling loop to end.
            stop.Cancel();
            // Only a rejection asks the user, and the event follows the closed box.
            Assert.Equal(expectedEvent == "SignatureRejected" ? new[] { "Signature rejected" } : new string[0], messageBoxes.Result);
        }

        [Fact]
        public void SignFieldSigningControl_CapturesTheFirstUnsignedField_ThenFinalizes()
        {
            // One page shared by all three fields.
            var page = new Page(1, new Box(0, 0, 595, 842), null, null, null, null);
            // Three fields, Sig1 to Sig3, stacked 100 apart. Only Sig1 is signed (i == 1), so Sig2
            // is the first unsigned field.
            var fields = Enumerable.Range(1, 3).Select(i => new SignatureField("Sig" + i, page, new Box(100, 100 * i, 300, 100 * i + 50), i == 1)).ToList();
            // One appearance image per field, in the same order and sized like its field. The
            // processor is expected to pick the image at the field's index.
            var images = fields.Select(f => new AppearanceImageElement { Width = (float)f.Width, Height = (float)f.Height }).ToList();
            var signingInit = new SigningInit { PadSignatureField = new PadSignatureField { Left = 230, Top = 254, Width = 550, Height = 220 } };
            var attributes = new Dictionary<string, object>
            {
                ["SignatureInfos"] = fields.Select(f => new SignatureDto("Please sign " + f.Name, f.Name, null)).ToList(),
                ["SignatureFields"] = fields,
                ["SigningInit"] = signingInit,
                ["AppearanceImageElements"] = images
            };
            // Each run builds a new harness over the same attributes dictionary. The second run
            // therefore sees the IsSigned changes made on the shared field objects.
            ProcessorHarness Run()
            {
                // The first four params read the inputs from the entity; the last three write the
                // chosen field, image and pad field back into it.
                var harness = new ProcessorHarness(Processor(string.Format(Dranotia, "SignFieldSigningControlProcessor"),
                    ("SignatureInfos", "EntityAttributes->SignatureInfos"), ("SignatureFields", "EntityAttributes->SignatureFields"),
                    ("SigningInit", "EntityAttributes->SigningInit"), ("AppearanceImageElements", "EntityAttributes->AppearanceImageElements"),
                    ("SignatureField", "SignatureField->EntityAttributes"), ("AppearanceImageElement", "AppearanceImageElement->EntityAttributes"),
                    ("PadSignatureField", "PadSignatureField->EntityAttributes")));
                harness.Go(attributes);
                harness.Expect("Processed");
                return harness;
            }

            using (var harness = Run())
            {
                // CaptureSignature is raised because an unsigned field remains.
                harness.Expect("CaptureSignature");
                var entity = harness.Entity.EntityAttributes;
                // Index 1 is Sig2. The entity must hold that very object, not a copy, and the same
                // goes for the image and pad field below.
                Assert.Same(fields[1], entity["SignatureField"]);
                Assert.Same(images[1], entity["AppearanceImageElement"]);
                Assert.Same(signingInit.PadSignatureField, entity["PadSignatureField"]);
                // The processor sets MessageToDisplay on the SigningInit object itself, using the
                // SignatureDto text of the chosen field.
                Assert.Equal("Please sign Sig2", signingInit.MessageToDisplay);
            }

            // With every field signed nothing is left to capture, so the same processor raises
            // Finalize instead.
            fields.ForEach(f => f.IsSigned = true);
            using (var harness = Run())
                harness.Expect("Finalize");
        }

        /// <summary>
        /// Worked numbers from padInfo. The field's 550 of 800 px is 6600 of the 9600 tablet units,
        /// and 6600 / 2540 × 300 ≈ 779. Likewise 220 of 480 px is 2750 of 6000 units, giving ≈ 324.
        /// The whole tablet gives 9600 → 1133 and 6000 → 708. The stroke's centre (3500, 3500)
        /// minus the field start (2760, 3175) is (740, 325) units, which at 300 dpi is about (87,
        /// 38); from the tablet origin it is about (413, 413).
        /// </summary>
        [Theory]
        // The pad's signature field (550×220 px of its 800×480 screen) drawn at 300 dpi from a
        // tablet of 2540 dpi.
        [InlineData("TopLeft", true, 779, 324, 87, 38)]
        // Centred: the strokes' middle lands in the image's middle.
        [InlineData("Middle", true, 779, 324, 389, 162)]
        // Without a document field the whole tablet is drawn.
        [InlineData("TopLeft", false, 1133, 708, 413, 413)]
        public void GenerateSignaturePicture_SizesTheImageAndAlignsTheStrokes(string align, bool withField, int width, int height, int inkCentreX, int inkCentreY)
        {
            // The image goes into the context attributes, so the test reads it from the Processed
            // notification rather than from the entity.
            using var harness = new ProcessorHarness(Processor("BrineLia.Processors.Signing.Wacom.GenerateSignaturePictureProcessor, BrineLia.Processors",
                ("MaxPenThickness", "ExternalAttributes->MaxPenThicknessFloat"), ("PenColorName", "Black"), ("OutputDpi", "300"), ("Align", align),
                ("PadSignatureField", "EntityAttributes->PadSignatureField"), ("SignatureField", "EntityAttributes->SignatureField"),
                ("AppearanceImageElement", "EntityAttributes->AppearanceImageElement"), ("SignatureResult", "EntityAttributes->ConfirmSignatureResult"),
                ("SignatureImage", "SignatureImage->ContextAttributes")));
            // The expected image sizes follow from this tablet size (9600 × 6000 units), screen
            // size (800 × 480 px) and 2540 dpi.
            const string padInfo = "\"padInfo\":{\"maxPressure\":\"1023\",\"tabletMaxXY\":{\"x\":9600,\"y\":6000},\"tabletScreen\":{\"width\":800,\"height\":480},\"tabletDPI\":{\"x\":\"2540\",\"y\":\"2540\"},\"type\":\"STU-530\"}";
            // One stroke in tablet units, inside the pad field (which starts at 2760, 3175).
            var stroke = new[] { (3000, 3400), (3500, 3500), (4000, 3600) }
                .Select((p, i) => new SignaturePoint { Index = i, X = p.Item1, Y = p.Item2, Pressure = 1023, Time = i }).ToList();

            // A null SignatureField is what switches the third case from the pad field to the
            // whole tablet.
            harness.Go(new Dictionary<string, object>
            {
                ["PadSignatureField"] = new PadSignatureField { Left = 230, Top = 254, Width = 550, Height = 220 },
                ["SignatureField"] = withField ? new SignatureField("Sig1", null, new Box(100, 100, 300, 160), false) : null,
                ["AppearanceImageElement"] = new AppearanceImageElement { Width = 200, Height = 60 },
                ["ConfirmSignatureResult"] = new ConfirmSignatureResult { Result = "OK", Signature = stroke, OriginalJson = "{\"Result\":\"OK\"," + padInfo + "}" }
            });

            var image = (Bitmap)harness.Expect("Processed")["SignatureImage"];
            Assert.Equal(new Size(width, height), image.Size);
            // Every pixel with non-zero alpha counts as ink, so the background must come out
            // transparent. The ink's bounding box then gives its centre.
            var ink = Enumerable.Range(0, width * height).Where(i => image.GetPixel(i % width, i / width).A > 0)
                .Select(i => new Point(i % width, i / width)).ToList();
            // The ±2 px allows for rounding and for the pen's width at the stroke ends.
            Assert.InRange((ink.Min(p => p.X) + ink.Max(p => p.X)) / 2, inkCentreX - 2, inkCentreX + 2);
            Assert.InRange((ink.Min(p => p.Y) + ink.Max(p => p.Y)) / 2, inkCentreY - 2, inkCentreY + 2);
        }

        [Fact]
        public void InputValidation_RefusesAPageBeyondTheDocument()
        {
            // Both inputs come from the event parameters, which is why Go gets an empty entity
            // dictionary.
            using var harness = new ProcessorHarness(Processor(string.Format(Dranotia, "Validation.IxnezoInputValidationProcessor"),
                ("SignatureInfos", "EventParams->SignatureInfos"), ("DocumentBase", "EventParams->DocumentBase")));

            // form.pdf has two pages.
            harness.Go(new Dictionary<string, object>(), new Dictionary<string, object>
            {
                ["SignatureInfos"] = new List<SignatureDto> { new SignatureDto("Sign here", "Customer", new SignatureAppearanceDto { Page = 3, Left = 100, Top = 100, Width = 200, Height = 50 }) },
                ["DocumentBase"] = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "form.pdf"))
            });

            // Failure is the very next notification, with no Processed before it, so the chain
            // stops at the violation before its closing notification.
            harness.Expect("Failure");
            // A failed validation leaves no Document in the entity.
            Assert.False(harness.Entity.EntityAttributes.ContainsKey("Document"));
        }

        [Fact]
        public void ProcessInitInput_BuildsFieldsAndAppearanceFromTheSignatureInfos()
        {
            // Three-part mappings such as EventParams->SignatureInfos->EntityAttributes read from
            // the first source and also store into the last one, as the asserts on
            // PrivateKeyPassword and ApplicationCulture below show.
            using var harness = new ProcessorHarness(Processor(string.Format(Dranotia, "ProcessInitInputProcessor"),
                ("SignatureInfos", "EventParams->SignatureInfos->EntityAttributes"), ("PrivateKeyPassword", "EventParams->PrivateKeyPassword->EntityAttributes"),
                ("EncryptionKey", "EventParams->EncryptionKey->EntityAttributes"), ("EncryptionCertificate", "EventParams->EncryptionCertificate->EntityAttributes"),
                ("SignatureCertificate", "EventParams->SignatureCertificate->EntityAttributes"), ("SigningFormInfoBase", "EventParams->SigningFormInfoBase"),
                ("Document", "EntityAttributes->Document"), ("SignatureFields", "SignatureFields->EntityAttributes"),
                ("AppearanceImageElements", "AppearanceImageElements->EntityAttributes"), ("HashAlg", "HashAlg->EntityAttributes"),
                ("SigningFormInfo", "SigningFormInfo->EntityAttributes"), ("AppearanceTextElements", "AppearanceTextElements->ContextAttributes"),
                ("Culture", "ExternalAttributes->ApplicationCulture->EntityAttributes")));
            var formPdf = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "form.pdf"));
            // The document is parsed from form.pdf with a handler built outside the container.
            var document = new BrineLia.Pdf.PoDoFoPdfHandler.PoDoFoPdfHandler().ConstructDocument(formPdf).Data;
            byte[] formInfo;
            // A blank 40 × 30 PNG goes in as SigningFormInfoBase; the processor must turn these
            // bytes into the Bitmap checked below.
            using (var bitmap = new Bitmap(40, 30))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                formInfo = stream.ToArray();
            }

            harness.Go(new Dictionary<string, object> { ["Document"] = document }, new Dictionary<string, object>
            {
                // A new field, placed from the top of page 1 (842 high), and the form's own unsigned Sig1.
                ["SignatureInfos"] = new List<SignatureDto>
                {
                    new SignatureDto("Sign here", "Customer", new SignatureAppearanceDto { Page = 1, Left = 100, Top = 100, Width = 200, Height = 50, Signer = "Jan" }),
                    new SignatureDto("And here", "Sig1", new SignatureAppearanceDto { Page = 1, Left = 10, Top = 10, Width = 120, Height = 40 })
                },
                ["PrivateKeyPassword"] = "test1234",
                ["EncryptionKey"] = new byte[] { 1 },
                ["EncryptionCertificate"] = new byte[] { 2 },
                ["SignatureCertificate"] = new byte[] { 3 },
                ["SigningFormInfoBase"] = formInfo
            });

            harness.Expect("Processed");
            var entity = harness.Entity.EntityAttributes;
            var fields = (List<SignatureField>)entity["SignatureFields"];
            // A top of 100 on a page 842 high, with height 50, gives y from 842 − 100 − 50 = 692
            // to 742. Left 100 and width 200 give x from 100 to 300, and signer Jan is kept.
            Assert.Equal("T:Signature\tN:Customer\tP:1\t[100 692 300 742]\tBlank\tJan", fields[0].ToString());
            // An unsigned field of the same name keeps its page and position.
            Assert.Equal("T:Signature\tN:Sig1\tP:2\t[100 100 300 160]\tBlank\ttest", fields[1].ToString());
            // Each appearance image starts at offset 0,0 and takes the size of its SignatureDto.
            // Sig1's image is 120 × 40 even though its field keeps the form's 200 × 60.
            Assert.Equal(new[] { "0 0 200 50", "0 0 120 40" },
                ((List<AppearanceImageElement>)entity["AppearanceImageElements"]).Select(a => $"{a.LeftOffsetX} {a.TopOffsetY} {a.Width} {a.Height}"));
            // SHA256 appears although no param supplies a value for it.
            Assert.Equal("SHA256", entity["HashAlg"]);
            // The PNG bytes come back as a Bitmap of the same size.
            Assert.Equal(new Size(40, 30), ((Bitmap)entity["SigningFormInfo"]).Size);
            Assert.Equal("en", entity["ApplicationCulture"]);
            Assert.Equal("test1234", entity["PrivateKeyPassword"]);
        }

        [Fact]
        public void ConvertToPdfa_TakesAnUnsetConversionSettingAsEnabled()
        {
            // ConversionEnabled reads an attribute that Go sets to null, and Document is read from
            // the entity and written back to it. The processor works in the temp directory.
            using var harness = new ProcessorHarness(Processor("BrineLia.Processors.Pdf.ConvertToPdfaProcessor, BrineLia.Processors",
                ("ConversionEnabled", "EntityAttributes->PdfAConversionEnabled"), ("Document", "EntityAttributes->Document->EntityAttributes"),
                ("PdfWorkingDirectoryPath", Path.GetTempPath())));
            var formPdf = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "form.pdf"));

            harness.Go(new Dictionary<string, object>
            {
                ["Document"] = new BrineLia.Pdf.PoDoFoPdfHandler.PoDoFoPdfHandler().ConstructDocument(formPdf).Data,
                ["PdfAConversionEnabled"] = null
            });

            harness.Expect("Processed");
            // The PDF/A part 2 identification in the stored bytes shows the conversion ran even
            // though the setting was null.
            Assert.Contains("pdfaid:part='2'", System.Text.Encoding.ASCII.GetString(((Document)harness.Entity.EntityAttributes["Document"]).DocumentData));
        }

        private const string NotificationClass = "BrineLia.Processors.Notification.NotificationProcessor, BrineLia.Processors";

        [Fact]
        public void Notification_UpPublishesAfterTheRestOfTheChain()
        {
            // Up is the first step of the chain, yet the test expects it after Processed, because
            // direction up publishes once the rest of the chain has run.
            using var harness = new ProcessorHarness(Processor(NotificationClass, ("Name", "Up"), ("Direction", "up")));
            harness.Go(new Dictionary<string, object>());

            harness.Expect("Processed");
            harness.Expect("Up");
        }

        [Fact]
        public void ContinueOnViolation_KeepsTheViolationOfALaterStep()
        {
            // The second step lacks its required Name.
            using var harness = new ProcessorHarness(Processor(NotificationClass, ("Name", "Before"), ("ContinueOnViolation", "true")), Processor(NotificationClass));
            harness.Go(new Dictionary<string, object>());

            // ContinueOnViolation on the first step does not excuse the second step's missing
            // Name, so Failure follows Before with no Processed between them.
            harness.Expect("Before");
            harness.Expect("Failure");
        }

        [Fact]
        public void ConfigurableProcessor_ProcessesASecondEventOnTheSameInstance()
        {
            // Runs without the harness: one processor instance, given its Config mapping directly,
            // serves two transitions in turn.
            var processor = new BrineLia.Processors.Jwt.GenerateEntityEcdsaKeyProcessor
            {
                Config = new Dictionary<string, string> { ["EntityEcdsaKey"] = "EntityEcdsaKey->EntityAttributes", ["EntityKid"] = "EntityKid->EntityAttributes" }
            };
            foreach (var entityId in new[] { "first", "second" })
            {
                // A new entity and chain are built on each pass while the processor is reused, so
                // anything it keeps from the first entity must not break the second.
                var entity = new BrineLia.Workflow.WfEntity { EntityId = entityId };
                var chain = new BrineLia.Workflow.Chains.TransitionChain("Test", "Start", "Go", new List<BrineLia.Workflow.IProcessor> { processor });
                // Process runs the chain and returns its result, which is checked right away.
                var result = new BrineLia.Workflow.Context(new BrineLia.Workflow.Transition { TransitionChain = chain }) { WfEntity = entity }.Process();

                Assert.False(result.HasViolations, result.GetViolations());
                // EntityKid must be written for both entities, not just the first.
                Assert.True(entity.EntityAttributes.ContainsKey("EntityKid"));
            }
        }
    }
}
