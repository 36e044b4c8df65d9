/*
 * Converts the configured PDF Document to PDF/A and replaces the Document property with the
 * converted version. The bytes first go through PdfHelper.ToPdfA with the chosen color profile and
 * working directory. The converted bytes are then parsed back into a Document by the PDF handler.
 * The signature fields found in that document are added again one after another, and the final
 * bytes are parsed once more. Any violation at a step ends processing, leaving Document at
 * whatever that step had last assigned.
 */
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Pdf;
using BrineLia.Pdf.Helper;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.Pdf
{
    public class ConvertToPdfaProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IPdfHandler _pdfHandler;

        /// <summary>
        /// Nullable on purpose: only an explicit false skips conversion, while null or true
        /// converts.
        /// </summary>
        [ConfigAttribute("ConversionEnabled", false)]
        public bool? ConversionEnabled { get; set; }


        /// <summary>
        /// Enum member name parsed with EnumHelper. When blank, McoreRgb is used.
        /// </summary>
        [ConfigAttribute("ColorProfile", false)]
        public string ColorProfile { get; set; }

        /// <summary>
        /// Input to the conversion, and overwritten with the converted document when processing
        /// succeeds.
        /// </summary>
        [ConfigAttribute("Document", true)]
        public Document Document { get; set; }

        [ConfigAttribute("PdfWorkingDirectoryPath", true)]
        public string PdfWorkingDirectoryPath { get; set; }

        public ConvertToPdfaProcessor(IPdfHandler pdfHandler)
        {
            _pdfHandler = pdfHandler;
        }


        protected override IResult ProcessDown(Context context)
        {
            Result result = new Result();

            if (ConversionEnabled.HasValue)
            {
                if (!ConversionEnabled.Value)
                {
                    Logger.Info("ConvertToPdfaProcessor - conversion to PDF-A: DISABLED (skipped)");
                    return result;
                }
            }


            Logger.Info("ConvertToPdfaProcessor - conversion to PDF-A: ENABLED");
            var colorProfile = Common.Enum.ColorProfile.McoreRgb;

            if (!string.IsNullOrWhiteSpace(ColorProfile))
            {
                // The text must name a member of Common.Enum.ColorProfile, for example "McoreRgb".
                colorProfile = EnumHelper.ParseEnum<Common.Enum.ColorProfile>(ColorProfile);
            }


            // Converts the raw bytes of the current Document using the working directory path.
            var convertToPdfaResult = PdfHelper.ToPdfA(Document.DocumentData, colorProfile, PdfWorkingDirectoryPath);
            if (convertToPdfaResult.HasViolations)
            {
                result.MergeViolations(convertToPdfaResult);
                return result;
            }

            var convertedDocumentData = convertToPdfaResult.Data;

            // Parses the converted bytes into a Document object so its Fields can be examined
            // below.
            var documentResult = _pdfHandler.ConstructDocument(convertedDocumentData);
            if (documentResult.HasViolations)
            {
                result.MergeViolations(documentResult);
                return result;
            }
            // Assigned before the signature pass, so a later failure still leaves the converted
            // document in place.
            Document = documentResult.Data;

            // The first signature field is added to the converted document and each further one
            // to the document the previous loop pass returned, so the last pass holds them all.
            var signatureFields = Document.Fields.Where(f => f.Value.Type == "Signature");
            Document newDocument = null;
            foreach (var signatureField in signatureFields)
            {
                // The "as" cast gives null for a field whose Type is "Signature" but whose object
                // is not a SignatureField.
                var addSignaturefieldResult = _pdfHandler.AddSignatureField(newDocument ?? documentResult.Data, signatureField.Value as SignatureField);
                if (addSignaturefieldResult.HasViolations)
                {
                    result.MergeViolations(addSignaturefieldResult);
                    return result;
                }
                newDocument = addSignaturefieldResult.Data;
            }

            // With no signature fields, newDocument stays null and Document keeps the value
            // assigned above.
            if (newDocument != null)
            {
                // Parses the bytes of the last returned document so the stored Document is freshly
                // constructed from them.
                var reConstructDocumentResult = _pdfHandler.ConstructDocument(newDocument.DocumentData);
                if (reConstructDocumentResult.HasViolations)
                {
                    result.MergeViolations(reConstructDocumentResult);
                    return result;
                }
                Document = reConstructDocumentResult.Data;
            }


            return result;
        }
    }
}
