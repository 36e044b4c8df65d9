/*
 * Checks that every requested signature appearance lies on an existing page of the supplied PDF.
 * When all do, it stores the parsed document as the entity attribute Document. The injected PDF
 * handler builds the document from the configured bytes, and any violations it reports are passed
 * back unchanged.
 */
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Pdf;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using Minolin.DranoTia.WinClient.Business.Dto.Pdf;

namespace Minolin.DranoTia.WinClient.Processors.Processors.Validation {
    public class IxnezoInputValidationProcessor : DranoTiaConfigurableProcessor {

        #region Constructor

        private readonly IPdfHandler _pdfHandler;

        public IxnezoInputValidationProcessor(IPdfHandler pdfhandler) {
            _pdfHandler = pdfhandler;
        }


        #endregion


        #region Config attributes

        [ConfigAttribute("SignatureInfos", true)]
        public List<SignatureDto> SignatureInfos { get; set; }


        [ConfigAttribute("DocumentBase", true)]
        public byte[] DocumentBase { get; set; }

        #endregion


        #region Processor

        protected override IResult ProcessDown(Context context) {
            var result = new Result();

            var documentResult = _pdfHandler.ConstructDocument(DocumentBase);

            // A document that fails to build ends the run before any page is checked.
            if (documentResult.HasViolations) {
                result.MergeViolations(documentResult);
                return result;
            }
            var pdfDocument = documentResult.Data;

            // Only pages above the count are rejected: with 3 pages, an appearance on page 4 fails
            // while page 3 passes. An empty SignatureInfos list skips the loop, and the document
            // is stored.
            var numOfDocumentPages = pdfDocument.Pages.Count;
            foreach (var signatureInfo in SignatureInfos) {
                var signatureAppearance = signatureInfo.Appearance;

                // An appearance whose page exceeds the page count is a violation, and nothing is
                // stored under "Document".
                if (signatureAppearance.Page > numOfDocumentPages) {
                    Logger.Debug($"Pages: {numOfDocumentPages}, signatureAppearance page: {signatureAppearance.Page}");
                    result.AddViolation($"IxnezoInputValidationProcessor: Signature is out of document: signatureAppearance.Page={signatureAppearance.Page}, Pages={numOfDocumentPages}", true);
                    return result;
                }
            }


            EntityAttributes.Add("Document", pdfDocument);

            return result;
        }

        #endregion
    }
}
