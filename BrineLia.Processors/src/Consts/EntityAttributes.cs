/*
 * Defines camelCase key strings for entity attributes covering signing start-up data, pad
 * information, the pad signature field and a signature count.
 */
namespace BrineLia.Processors.Consts
{
    public static class EntityAttributes
    {
        public const string WacomStartSigningInit = "wacomStartSigningInit";

        public const string WacomStartSigningPadInfo = "wacomStartSigningPadInfo";

        public const string WacomStartSigningPadSignatureField = "wacomStartSigningPadSignatureField";

        public const string SignatureCount = "signatureCount";
    }
}
