/*
 * Holds the suffix that names a data file's metadata companion file.
 */
namespace BrineLia.Storage
{
    public static class Consts
    {
        public const string CryptoMetadataFileSuffix = "_crypto";
    }
}
