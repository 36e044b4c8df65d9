using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace BrineLia.Common.Helper
{
    /// <summary>
    /// export CngKey blobs in either uncompressed standard or MS formats
    /// and import CngKeys from MS private or public blobs
    /// 
    /// note: CngKey.Export(CngKeyBlobFormat.EccPublicBlob) returns a byte[] in MS format with a prefix of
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
        private static readonly byte[] IdVersion           = { 0x00 };
        private static readonly byte[] MsPrefix            = { 0x45, 0x43, 0x53, 0x31, 0x20, 0, 0, 0 };   // BCRYPT_ECDSA_PUBLIC_P256_MAGIC + 0x20

        /// <summary>
        /// Base58Check encoded RIPEMD160(SHA256(pub)) with a version prefix
        /// </summary>
        /// <param name="pub"></param>
        /// <returns></returns>
        public static string UncompressedToId(byte[] pub)
        {
            var ripemd = System.Security.Cryptography.RIPEMD160.Create();
            var sha256 = System.Security.Cryptography.SHA256.Create();
            var ripemd160 = ripemd.ComputeHash(sha256.ComputeHash(pub));
            return Base58ConvertHelper.EncodeWithCheckSum(ArrayHelper.ConcatArrays(IdVersion, ripemd160));
        }

        public static Dictionary<string, object> KeyToXy(ECDsaCng key)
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

        public static string KeyToId(ECDsaCng key)
        {
            return PublicBlobToId(ExportPublicBlob(key));
        }


        public static ECDsaCng ImportEmpemeralPrivateBlob(byte[] privateBlob)
        {
            return new ECDsaCng(CngKey.Import(privateBlob, CngKeyBlobFormat.EccPrivateBlob));
        }

        public static ECDsaCng ImportEmpemeralPublicBlob(byte[] publicBlob)
        {
            return new ECDsaCng(CngKey.Import(publicBlob, CngKeyBlobFormat.EccPublicBlob));
        }

        public static ECDsaCng ImportEmpemeralPublicXy(Dictionary<string, object> jwk)
        {
            return ImportEmpemeralPublicXy((string)jwk["x"], (string)jwk["y"]);
        }
        public static ECDsaCng ImportEmpemeralPublicXy(string x, string y)
        {
            var publicUncompressed = ArrayHelper.ConcatArrays(new byte[] { 4 },
                Convert.FromBase64String(x),
                Convert.FromBase64String(y));
            return ImportEmpemeralPublicUncompressed(publicUncompressed);
        }

        public static ECDsaCng ImportEmpemeralPublicUncompressed(byte[] publicUncompressed)
        {
            return ImportEmpemeralPublicBlob(
                ArrayHelper.ConcatArrays(MsPrefix, 
                    ArrayHelper.SubArray(publicUncompressed, 1)));
        }

        ///<summary>
        ///Generate an ephemeral key pair using P256 elliptic curve cryptography.
        ///https://docs.microsoft.com/en-us/windows/desktop/SecCNG/cng-key-storage-providers
        ///MS_KEY_STORAGE_PROVIDER implementes NIST P-curves
        ///https://github.com/dotnet/corefx/blob/master/src/Common/src/Interop/Windows/NCrypt/Interop.NCryptConstants.cs
        ///https://referencesource.microsoft.com/#System.Security/System/Security/Cryptography/Cng.cs,09e3224e49d91a02
        ///</summary>
        public static ECDsaCng GenerateEphemeralKey()
        {
            var parameters = new CngKeyCreationParameters();
            parameters.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
            return new ECDsaCng(CngKey.Create(CngAlgorithm.ECDsaP256, null, parameters));
        }

        public static ECDsaCng GenerateNamedKey(string name, bool exportable)
        {
            var parameters = new CngKeyCreationParameters();
            if (exportable)
            {
                parameters.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
            }
            return new ECDsaCng(CngKey.Create(CngAlgorithm.ECDsaP256, name, parameters));
        }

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

        public static void RemoveNamedKey(string name)
        {
            if (CngKey.Exists(name))
            {
                var key = CngKey.Open(name);
                key.Delete();
            }
        }

        public static byte[] PublicBlob2Uncompressed(byte[] publicBlob)
        {
            var af = new byte[] { 0x04 };   // export byte
            //confirm the prefix matches the expected MS_KEY_STORAGE_PROVIDER type
            if (!ArrayHelper.EqualContent(publicBlob.SubArray(0, 8), MsPrefix))
            {
                throw new CryptographicUnexpectedOperationException("unexpected prefix in public blob");
            }
            return ArrayHelper.ConcatArrays(af, publicBlob.SubArray(8));
        }

        public static byte[] ExportPublicStandardUncompressed(ECDsaCng key)
        {
            return PublicBlob2Uncompressed(ExportPublicBlob(key));
        }

        public static byte[] ExportPublicBlob(ECDsaCng key)
        {
            return key.Key.Export(CngKeyBlobFormat.EccPublicBlob);
        }

        public static byte[] ExportPrivateBlob(ECDsaCng key)
        {
            return key.Key.Export(CngKeyBlobFormat.EccPrivateBlob);
        }

    }
}
