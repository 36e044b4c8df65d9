/*
 * Defines key strings for context entries holding signature-pad results and images, a document,
 * protocol images and appearance elements.
 */
namespace BrineLia.Processors.Consts
{
    public static class ContextAttributes
    {
        public const string WacomConfirmSignatureResult = "wacomConfirmSignatureResult";

        public const string WacomRenderedSignatureImage = "wacomRenderedSignatureImage";

        public const string WacomSignatureField = "wacomSignatureField";

        public const string WacomSetImage = "wacomSetImage";

        /// <summary>
        /// PdfToPngDocument and DocumentToConvert share the value "document", so both names address
        /// the same context entry.
        /// </summary>
        public const string PdfToPngDocument = "document";

        public const string DocumentToConvert = "document";

        public const string ProtocolImage = "protocolImage";

        public const string ProtocolImagesCollection = "protocolImagesCollection";

        public const string AppearanceElements = "appearanceElements";
    }
}
