/*
 * Adds a signature field to a PDF and signs it in one handler call, using configured certificates,
 * the pad capture and its image. The down pass runs a fixed chain. It initialises the signing
 * certificate from its bytes and password, fetches its CRL through ICrlManager, and parses the
 * colour profile and image format. It then passes everything, with the CRL data, to IPdfHandler.
 * Any failure returns at once with the violations gathered so far, so later steps don't run. On
 * success, the signed bytes and the field's page order are written back to properties for later
 * workflow steps.
 */
using BrineLia.Common.Const;
using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Common.Extensions;
using BrineLia.Pdf;
using BrineLia.Pdf.Helper;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Apperance;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Pki;
using BrineLia.Pki.CrlManager;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using log4net;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;

namespace BrineLia.Processors.Pdf
{
    /// <summary>
    /// Signs the document with the captured pad signature. The certificate is initialised first and
    /// its CRL is fetched before the PDF is touched, so a revocation lookup that fails stops the
    /// step before any signing.
    /// </summary>
    public class AddSignatureFieldToPdfProcessor : DranoTiaConfigurableProcessor
    {
        private readonly ICrlManager _crlManager;
        private readonly IPdfHandler _pdfHandler;

        /// <summary>
        /// Both dependencies are injected and stored. _crlManager serves only the revocation fetch,
        /// and _pdfHandler serves only the signing call.
        /// </summary>
        public AddSignatureFieldToPdfProcessor(ICrlManager crlmanager, IPdfHandler pdfHandler)
        {
            _crlManager = crlmanager;
            _pdfHandler = pdfHandler;
        }

        [ConfigAttribute("AppearanceImageElement")]
        public AppearanceImageElement AppearanceImageElement { get; set; }

        [ConfigAttribute("SignatureField")]
        public SignatureField SignatureField { get; set; }

        [ConfigAttribute("Document")]
        public Document Document { get; set; }

        [ConfigAttribute("SignatureData")]
        public ConfirmSignatureResult SignatureData { get; set; }

        [ConfigAttribute("SignatureImage")]
        public Bitmap SignatureImage { get; set; }

        [ConfigAttribute("SignatureCertificate")]
        public byte[] SignatureCertificate { get; set; }

        [ConfigAttribute("EncryptionCertificate")]
        public byte[] EncryptionCertificate { get; set; }

        [ConfigAttribute("PrivateKeyPassword")]
        public string PrivateKeyPassword { get; set; }

        /// <summary>
        /// PageIndex and SignedDocumentData are outputs that ProcessDown assigns after a successful
        /// signing. The method does not read them as input.
        /// </summary>
        [ConfigAttribute("PageIndex")]
        public int PageIndex { get; set; }

        [ConfigAttribute("SignedDocumentData")]
        public byte[] SignedDocumentData { get; set; }

        [ConfigAttribute("CaPath", true)]
        public string CaPath { get; set; }

        [ConfigAttribute("ColorProfile", true)]
        public string ColorProfile { get; set; }

        [ConfigAttribute("SigningHashAlgorithm", true)]
        public string SigningHashAlgorithm { get; set; }

        [ConfigAttribute("PkiSignatureVersion", true)]
        public int PkiSignatureVersion { get; set; }

        [ConfigAttribute("SignatureImageFormat", true)]
        public string SignatureImageFormat { get; set; }

        #region Methods

        protected override IResult ProcessDown(Context context)
        {
            Result result = new Result();

            Logger.Info("START Inserting signature to document - entityId=" + context.WfEntity.EntityId);

            // The certificate object built here is used only to look up its CRL. The handler later
            // receives the raw SignatureCertificate bytes and the password again.
            var initSignCertificateResult = PkiHelper.InitSignCertificateForCrl(SignatureCertificate, PrivateKeyPassword);
            if (initSignCertificateResult.HasViolations)
            {
                result.MergeViolations(initSignCertificateResult);
                return result;
            }

            var crlGetResult = _crlManager.GetCrl(initSignCertificateResult.Data);
            if (crlGetResult.HasViolations)
            {
                // CRL violations are added as one violation through GetViolations(). Other
                // failures are merged one by one.
                result.AddViolation(crlGetResult.GetViolations());
                return result;
            }

            // ColorProfile is required configuration and is parsed with no default, unlike the
            // PDF/A conversion step, which falls back to McoreRgb.
            var colorProfile = EnumHelper.ParseEnum<ColorProfile>(ColorProfile);

            ImageFormatConverter converter = new ImageFormatConverter();
            // SignatureImageFormat has to be a name that ImageFormatConverter recognises, such as
            // "Png". Any other value makes the conversion throw.
            ImageFormat signatureImageFormat = (ImageFormat)converter.ConvertFromString(SignatureImageFormat);

            // SignatureData must be set, because its OriginalJson is dereferenced here. The pad
            // capture JSON and the rendered SignatureImage are both handed to the handler.
            // crlGetResult.Data is the CRL fetched above for the same certificate.
            var signDocumentResult = _pdfHandler.AddSignatureFieldAndSignDocument(
                Document, 
                SignatureField, 
                SignatureImage,
                signatureImageFormat,
                colorProfile, 
                SignatureData.OriginalJson, 
                EncryptionCertificate, 
                SignatureCertificate, 
                PrivateKeyPassword, 
                CaPath, 
                crlGetResult.Data,
                SigningHashAlgorithm,
                PkiSignatureVersion);

            if (signDocumentResult.HasViolations)
            {
                result.MergeViolations(signDocumentResult);
                return result;
            }

            // These outputs are set only when signing succeeds. On failure they keep the values
            // they had before.
            SignedDocumentData = signDocumentResult.Data.DocumentData;
            // The page order comes from the configured SignatureField, not from the signed result,
            // so it reflects where the field was requested.
            PageIndex = SignatureField.Page.Order;

            Logger.Info("FINISHED Inserting signature to document - entityId=" + context.WfEntity.EntityId);

            return result;
        }

        #endregion
    }
}
