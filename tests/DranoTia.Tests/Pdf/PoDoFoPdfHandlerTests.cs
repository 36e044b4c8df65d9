/*
 * Tests the PDF handler and helpers against a sample form in the output Data folder: reading
 * pages, boxes and fields, rejecting input that is not a PDF, appending a signature field by
 * incremental update, padding an image to a field's aspect ratio, and converting to PDF/A. The
 * result asserts pass the violations as the message, so a failure shows why.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using BrineLia.Common.Enum;
using BrineLia.Common.Helper;
using BrineLia.Pdf.Helper;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Fields;
using Xunit;
using Handler = BrineLia.Pdf.PoDoFoPdfHandler.PoDoFoPdfHandler;

namespace DranoTia.Tests.Pdf
{
    public class PoDoFoPdfHandlerTests
    {
        private static readonly byte[] FormPdf = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "form.pdf"));

        [Fact]
        public void ConstructDocument_ReadsPageBoxesAndTheKnownFieldTypes()
        {
            var result = new Handler().ConstructDocument(FormPdf);

            Assert.False(result.HasViolations, result.GetViolations());
            var document = result.Data;
            // Pages keep their 1-based order.
            Assert.Equal(new[] { 1, 2 }, document.Pages.Select(p => p.Order));
            // Boxes print as four numbers in brackets; page 2 has a media box but no crop box, so
            // its CropBox is null.
            Assert.Equal("[10 10 585 832]", document.Pages[0].CropBox.ToString());
            Assert.Equal("[0 0 612 792]", document.Pages[1].MediaBox.ToString());
            Assert.Null(document.Pages[1].CropBox);
            // The radio group is of no type the client knows and is left out.
            Assert.Equal(new[] { "Agree", "Name", "Print", "Sig1" }, document.Fields.Keys.OrderBy(k => k));
            // A field's string is tab-separated type, name, page order and box.
            Assert.Equal("T:Text\tN:Name\tP:1\t[50 700 250 720]", document.Fields["Name"].ToString());
            var signature = Assert.IsType<SignatureField>(document.Fields["Sig1"]);
            Assert.Equal(2, signature.Page.Order);
            Assert.False(signature.IsSigned);
        }

        [Fact]
        public void ConstructDocument_OfNoPdf_GivesViolation()
        {
            Assert.True(new Handler().ConstructDocument(Encoding.ASCII.GetBytes("no pdf")).HasViolations);
        }

        [Fact]
        public void AddSignatureField_AppendsAnUnsignedFieldOnItsPage()
        {
            var handler = new Handler();
            var document = handler.ConstructDocument(FormPdf).Data;

            // The new field goes on page 2, with false as its last argument.
            var result = handler.AddSignatureField(document, new SignatureField("Sig2", document.Pages[1], new Box(300, 300, 500, 360), false));

            Assert.False(result.HasViolations, result.GetViolations());
            // An incremental update keeps the original bytes.
            Assert.Equal(FormPdf, result.Data.DocumentData.Take(FormPdf.Length));
            var reread = handler.ConstructDocument(result.Data.DocumentData).Data;
            // The four fields read before plus Sig2 make 5.
            Assert.Equal(5, reread.Fields.Count);
            // A signature field's string also carries its state, Blank, followed by a trailing
            // tab.
            Assert.Equal("T:Signature\tN:Sig2\tP:2\t[300 300 500 360]\tBlank\t", reread.Fields["Sig2"].ToString());
        }

        [Fact]
        public void ResizeImage_PadsAnImageWiderThanTheFieldWithoutCroppingIt()
        {
            using (var wide = new Bitmap(200, 50))
            using (var padded = BitmapHelper.ResizeImage(wide, 4, 3))
            {
                Assert.Equal(new Size(200, 150), padded.Size);
            }
        }

        [Fact]
        public void ToPdfA_ConvertsWithGhostscript_AndReportsItsFailure()
        {
            var workingDirectory = Path.Combine(Path.GetTempPath(), "pdfa-" + Guid.NewGuid());
            try
            {
                var result = PdfHelper.ToPdfA(FormPdf, ColorProfile.Rgb, workingDirectory);
                Assert.False(result.HasViolations, result.GetViolations());
                // The marker pdfaid:part='2' in the output shows PDF/A-2 metadata.
                Assert.Contains("pdfaid:part='2'", Encoding.ASCII.GetString(result.Data));

                Assert.True(PdfHelper.ToPdfA(Encoding.ASCII.GetBytes("no pdf"), ColorProfile.Rgb, workingDirectory).HasViolations);
                // Even after the failed conversion, no files are left in the working directory.
                Assert.Empty(Directory.GetFiles(workingDirectory));
            }
            finally
            {
                Directory.Delete(workingDirectory, true);
            }
        }
    }
}
