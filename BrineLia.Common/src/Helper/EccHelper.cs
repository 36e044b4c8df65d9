/*
 * Converts P-256 ECDSA keys between EcdsaKey objects, the prefixed blob layouts described below,
 * the 65-byte uncompressed form and base64 x/y pairs, and derives a Base58Check id from the public
 * key. Public data flows key → blob (ExportPublicBlob) → uncompressed (PublicBlob2Uncompressed) →
 * id or x/y. Imports run the reverse path and all pass through the checks in
 * ImportEphemeralPublicBlob. The named-key methods instead work on keys persisted in the
 * platform's CNG key storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace BrineLia.Common.Helper
{
    /// <summary>
    /// export EcdsaKey (the CNG stand-in) blobs in either uncompressed standard or MS formats
    /// and import EcdsaKeys from MS private or public blobs
    /// 
    /// note: the public blob is CngKey.Export(CngKeyBlobFormat.EccPublicBlob)'s MS format with a prefix of
    ///       Magic = BCRYPT_ECDSA_PUBLIC_P256_MAGIC (0x31534345)
    ///       cbKey = 0x00000020 (always 32)
    ///       and then the contatenation of the curve parameters X and Y
    ///
    /// references:
    ///  o http://tools.ietf.org/html/rfc5480#section-2.2
    ///  o http://en.wikipedia.org/wiki/Base58#Base58Check_encoding
    /// </summary>
    public static class EccHelper
    {
        /// <summary>
        /// Version byte placed ahead of the hash in UncompressedToId before Base58Check encoding.
        /// </summary>
        private static readonly byte[] IdVersion           = { 0x00 };
        private static readonly byte[] MsPrefix            = { 0x45, 0x43, 0x53, 0x31, 0x20, 0, 0, 0 };   // BCRYPT_ECDSA_PUBLIC_P256_MAGIC + 0x20
        private static readonly byte[] MsPrivatePrefix     = { 0x45, 0x43, 0x53, 0x32, 0x20, 0, 0, 0 };   // BCRYPT_ECDSA_PRIVATE_P256_MAGIC + 0x20, then X, Y and D

        /// <summary>
        /// Base58Check encoded RIPEMD160(SHA256(pub)) with a version prefix
        /// </summary>
        /// <param name="pub"></param>
        /// <returns></returns>
        public static string UncompressedToId(byte[] pub)
        {
            // Takes SHA-256 of the public key, then RIPEMD-160 of that digest, which yields 20
            // bytes; with the version byte the encoder receives 21 bytes.
            var ripemd = System.Security.Cryptography.RIPEMD160.Create();
            var sha256 = System.Security.Cryptography.SHA256.Create();
            var ripemd160 = ripemd.ComputeHash(sha256.ComputeHash(pub));
            return Base58ConvertHelper.EncodeWithCheckSum(ArrayHelper.ConcatArrays(IdVersion, ripemd160));
        }

        /// <summary>
        /// Returns x and y as base64 strings: bytes 1–32 and 33–64 of the 65-byte uncompressed key,
        /// skipping its leading format byte.
        /// </summary>
        public static Dictionary<string, object> KeyToXy(EcdsaKey key)
        {
            var uncompressed = ExportPublicStandardUncompressed(key);
            return new Dictionary<string, object> {
                { "x", Convert.ToBase64String(uncompressed.SubArray(1, 32)) },
                { "y", Convert.ToBase64String(uncompressed.SubArray(33,32)) }
            };
        }

        public static string PublicBlobToId(byte[] pubBlob)
        {
            return UncompressedToId(PublicBlob2Uncompressed(pubBlob));
        }

        public static string KeyToId(EcdsaKey key)
        {
            return PublicBlobToId(ExportPublicBlob(key));
        }


        public static EcdsaKey ImportEphemeralPrivateBlob(byte[] privateBlob)
        {
            // Length 104 is the 8-byte prefix plus three 32-byte values; any other length or
            // prefix throws.
            if (privateBlob.Length != 104 || !ArrayHelper.EqualContent(privateBlob.SubArray(0, 8), MsPrivatePrefix))
            {
                throw new CryptographicException("unexpected private blob");
            }
            return new EcdsaKey(privateBlob.SubArray(8, 32), privateBlob.SubArray(40, 32), privateBlob.SubArray(72, 32));
        }

        public static EcdsaKey ImportEphemeralPublicBlob(byte[] publicBlob)
        {
            // 72 bytes is the 8-byte prefix plus two 32-byte values, so imported x and y must
            // decode to exactly 32 bytes each.
            if (publicBlob.Length != 72 || !ArrayHelper.EqualContent(publicBlob.SubArray(0, 8), MsPrefix))
            {
                throw new CryptographicException("unexpected public blob");
            }
            return new EcdsaKey(publicBlob.SubArray(8, 32), publicBlob.SubArray(40, 32));
        }

        public static EcdsaKey ImportEphemeralPublicXy(Dictionary<string, object> jwk)
        {
            return ImportEphemeralPublicXy((string)jwk["x"], (string)jwk["y"]);
        }
        public static EcdsaKey ImportEphemeralPublicXy(string x, string y)
        {
            var publicUncompressed = ArrayHelper.ConcatArrays(new byte[] { 4 },
                Convert.FromBase64String(x),
                Convert.FromBase64String(y));
            return ImportEphemeralPublicUncompressed(publicUncompressed);
        }

        /// <summary>
        /// Drops the first byte of the 65-byte uncompressed form and puts the 8-byte prefix in its
        /// place, turning 65 bytes into the 72-byte blob that ImportEphemeralPublicBlob checks.
        /// </summary>
        public static EcdsaKey ImportEphemeralPublicUncompressed(byte[] publicUncompressed)
        {
            return ImportEphemeralPublicBlob(
                ArrayHelper.ConcatArrays(MsPrefix, 
                    ArrayHelper.SubArray(publicUncompressed, 1)));
        }

        ///<summary>
        ///Generate an ephemeral key pair using P256 elliptic curve cryptography.
        ///</summary>
        public static EcdsaKey GenerateEphemeralKey()
        {
            return new EcdsaKey();
        }

        /// <summary>
        /// Creates a P-256 key under the given name in CNG key storage; when exportable is false,
        /// the default export policy applies.
        /// </summary>
        public static ECDsaCng GenerateNamedKey(string name, bool exportable)
        {
            var parameters = new CngKeyCreationParameters();
            if (exportable)
            {
                parameters.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
            }
            return new ECDsaCng(CngKey.Create(CngAlgorithm.ECDsaP256, name, parameters));
        }

        /// <summary>
        /// Returns null when no key has that name.
        /// </summary>
        public static ECDsaCng GetKeyByName(string name)
        {
            if (CngKey.Exists(name))
            {
                var key = CngKey.Open(name);
                return new ECDsaCng(key);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the stored key; a name that does not exist is a no-op.
        /// </summary>
        public static void RemoveNamedKey(string name)
        {
            if (CngKey.Exists(name))
            {
                var key = CngKey.Open(name);
                key.Delete();
            }
        }

        /// <summary>
        /// Only the 8-byte prefix is checked here, not the length. The rest of the blob is copied
        /// after the 0x04 byte, so a 72-byte blob becomes 65 bytes.
        /// </summary>
        public static byte[] PublicBlob2Uncompressed(byte[] publicBlob)
        {
            var exportByte = new byte[] { 0x04 };   // export byte
            //confirm the prefix matches the expected MS_KEY_STORAGE_PROVIDER type
            if (!ArrayHelper.EqualContent(publicBlob.SubArray(0, 8), MsPrefix))
            {
                throw new CryptographicUnexpectedOperationException("unexpected prefix in public blob");
            }
            return ArrayHelper.ConcatArrays(exportByte, publicBlob.SubArray(8));
        }

        public static byte[] ExportPublicStandardUncompressed(EcdsaKey key)
        {
            return PublicBlob2Uncompressed(ExportPublicBlob(key));
        }

        /// <summary>
        /// Builds the 72-byte layout that PublicBlob2Uncompressed and ImportEphemeralPublicBlob
        /// expect, assuming key.X and key.Y are 32 bytes each.
        /// </summary>
        public static byte[] ExportPublicBlob(EcdsaKey key)
        {
            return ArrayHelper.ConcatArrays(MsPrefix, key.X, key.Y);
        }

        /// <summary>
        /// Same layout that ImportEphemeralPrivateBlob reads: the prefix, then key.X, key.Y and
        /// key.D at offsets 8, 40 and 72.
        /// </summary>
        public static byte[] ExportPrivateBlob(EcdsaKey key)
        {
            return ArrayHelper.ConcatArrays(MsPrivatePrefix, key.X, key.Y, key.D);
        }

    }
}
