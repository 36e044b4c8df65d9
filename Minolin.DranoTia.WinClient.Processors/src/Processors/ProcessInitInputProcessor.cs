/*
 * Turns the incoming signature descriptions into PDF signature fields and matching appearance
 * image elements for Document, then records a backup of the prepared state. For each
 * SignatureInfos entry it checks the page number and converts the top coordinate into PDF space.
 * It then either copies an existing unsigned field with the same name or builds a new field from
 * the given rectangle. Results are gathered in local lists and published only after every entry
 * passes; one out-of-range page ends processing with a violation. It also fills a default culture,
 * decodes the optional form-info image and fixes the hash algorithm name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Apperance;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using Minolin.DranoTia.WinClient.Business.Dto.Pdf;


namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class ProcessInitInputProcessor : DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("SignatureInfos", true)]
        public List<SignatureDto> SignatureInfos { get; set; }

        [ConfigAttribute("PrivateKeyPassword", true)]
        public string PrivateKeyPassword { get; set; }

        [ConfigAttribute("EncryptionKey", true)]
        public byte[] EncryptionKey { get; set; }

        [ConfigAttribute("EncryptionCertificate", true)]
        public byte[] EncryptionCertificate { get; set; }

        [ConfigAttribute("SignatureCertificate", true)]
        public byte[] SignatureCertificate { get; set; }

        [ConfigAttribute("SigningFormInfoBase", false)]
        public byte[] SigningFormInfoBase { get; set; }

        [ConfigAttribute("TransactionToken", false)]
        public string TransactionToken { get; set; }

        [ConfigAttribute("MasterBatchTransactionId", false)]
        public string MasterBatchTransactionId { get; set; }


        [ConfigAttribute("WinClientWorkflowManagerId", false)]
        public string WinClientWorkflowManagerId { get; set; }

        [ConfigAttribute("WinClientEntityId", false)]
        public string WinClientEntityId { get; set; }

        [ConfigAttribute("WebSignerWorkflowManagerId", false)]
        public string WebSignerWorkflowManagerId { get; set; }

        [ConfigAttribute("Document", true)]
        public Document Document { get; set; }

        [ConfigAttribute("SignatureFields", true)]
        public List<SignatureField> SignatureFields { get; set; }

        [ConfigAttribute("AppearanceImageElements", true)]
        public List<AppearanceImageElement> AppearanceImageElements { get; set; }

        [ConfigAttribute("AppearanceTextElements", true)]
        public List<AppearanceTextElement> AppearanceTextElements { get; set; }

        [ConfigAttribute("HashAlg", true)]
        public string HashAlg { get; set; }

        [ConfigAttribute("SigningFormInfo", false)]
        public Bitmap SigningFormInfo { get; set; }

        [ConfigAttribute("InitTransactionBackupData", false)]
        public Dictionary<string, object> InitTransactionBackupData { get; set; }

        [ConfigAttribute("Culture", true)]
        public string Culture { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // An empty or whitespace value falls back to the two-letter language of the current UI
            // culture; for example, a UI culture of cs-CZ gives "cs".
            if (string.IsNullOrWhiteSpace(Culture))
            {
                Culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            }

            var signatureFields = new List<SignatureField>();
            var appearanceImageElements = new List<AppearanceImageElement>();

            // A null SignatureInfos throws here, while an empty list produces empty field and
            // element lists.
            foreach (var signatureInfo in SignatureInfos)
            {
                // Pages are numbered from 1, so page 0 or below is out of the document as well.
                if (signatureInfo.Appearance.Page < 1 || signatureInfo.Appearance.Page > Document.Pages.Count)
                {
                    var msg = $"ProcessInitInputProcessor: Signature is out of document: signatureInfo.Appearance.Page={signatureInfo.Appearance.Page}, Document.Pages.Count={Document.Pages.Count}";
                    result.AddViolation(msg, true);
                    Logger.Error(msg);
                    return result;
                }
                // Page numbers are 1-based, so Page 1 maps to Pages[0].
                var page = Document.Pages[signatureInfo.Appearance.Page - 1];

                // Input Top is measured down from the top of the page, while PDF y grows upward,
                // so it is subtracted from the MediaBox upper y. For example, URY 842 and Top 100
                // give 742. The input object is overwritten, so processing the same SignatureDto
                // twice would convert it twice.
                signatureInfo.Appearance.Top = page.MediaBox.URY - signatureInfo.Appearance.Top;

                double ll_x = signatureInfo.Appearance.Left;
                // For example, Left 50, Top 742, Width 200 and Height 60 give a box from (50, 682)
                // to (250, 742).
                double ll_y = signatureInfo.Appearance.Top - signatureInfo.Appearance.Height;
                double ur_x = signatureInfo.Appearance.Left + signatureInfo.Appearance.Width;
                double ur_y = signatureInfo.Appearance.Top;

                // A field qualifies only if it is a SignatureField, carries the requested name and
                // is unsigned, and the first match wins. A signed field with the same name is
                // ignored, so a new field with that name is built instead.
                var preparedSignatureField = Document.Fields.Select(f => f.Value as SignatureField).FirstOrDefault(s => s != null && s.Name == signatureInfo.SignatureFieldName && s.IsSigned == false);

                SignatureField signatureField;
                if (preparedSignatureField != null)
                {
                    // A prepared field keeps its own page and rectangle, so the box computed above
                    // is discarded for it. The result is a new SignatureField with a copied Box,
                    // not the instance held by the document.
                    signatureField = new SignatureField(name: preparedSignatureField.Name, page: preparedSignatureField.Page,
                        position: new Box(preparedSignatureField.Position.LLX, preparedSignatureField.Position.LLY,
                            preparedSignatureField.Position.URX, preparedSignatureField.Position.URY), isSigned: false, signer: "test");
                }
                else
                {
                    // A new field takes the converted box and the signer from the appearance data.
                    signatureField = new SignatureField(name: signatureInfo.SignatureFieldName, page: page, position: new Box(ll_x, ll_y, ur_x, ur_y), isSigned: false, signer: signatureInfo.Appearance.Signer);
                }

                signatureFields.Add(signatureField);

                // The image is anchored at the field's top-left corner with the appearance size,
                // narrowed from double to float, even when a prepared field with its own size is
                // reused. Elements are added in the same order as fields, so index i of
                // AppearanceImageElements belongs to index i of SignatureFields.
                var image = new AppearanceImageElement
                {
                    LeftOffsetX = 0,
                    TopOffsetY = 0,
                    Width = (float)signatureInfo.Appearance.Width,
                    Height = (float)signatureInfo.Appearance.Height
                };

                appearanceImageElements.Add(image);
            }

            // This line is reached only after every entry has passed the page check, so these
            // properties never hold a partial list.
            SignatureFields = signatureFields;
            AppearanceImageElements = appearanceImageElements;

            // When the bytes are null, SigningFormInfo keeps whatever value it held before.
            if (SigningFormInfoBase != null)
            {
                SigningFormInfo = BitmapHelper.ConvertToBitmap(SigningFormInfoBase);
            }

            // The value is set unconditionally and overrides anything supplied for HashAlg.
            HashAlg = "SHA256";

            // A new dictionary is created on each run, but it holds references to the same
            // Document and lists, so later changes to them also appear in the backup.
            InitTransactionBackupData = new Dictionary<string, object>();
            InitTransactionBackupData.Add("Document", Document);
            InitTransactionBackupData.Add("SignatureFields", SignatureFields);
            InitTransactionBackupData.Add("AppearanceImageElements", AppearanceImageElements);

            return result;
        }
    }
}
