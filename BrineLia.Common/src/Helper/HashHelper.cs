/*
 * Hashes a string or byte array with MD5 or SHA-1 and returns the digest as lowercase hex.
 */
using BrineLia.Common.Enum;
using BrineLia.Common.Extensions;
using System.Security.Cryptography;
using System.Text;

namespace BrineLia.Common.Helper
{
    public static class HashHelper
    {
        /// <summary>
        /// The string is turned into bytes by the GetBytes extension before hashing.
        /// </summary>
        public static string ComputeHash(HashFunction hashFunction, string hashData)
        {
            var data = hashData.GetBytes();
            return ComputeHash(hashFunction, data);
        }
        public static string ComputeHash(HashFunction hashFunction, byte[] hashData)
        {
            byte[] computedHash = null;

            //MD5
            if (hashFunction == HashFunction.Md5)
            {
                using (var md5 = MD5.Create())
                {
                    computedHash = md5.ComputeHash(hashData);
                }
            }

            //SHA1
            if (hashFunction == HashFunction.Sha1)
            {
                using (var sha1 = SHA1.Create())
                {
                    computedHash = sha1.ComputeHash(hashData);
                }
            }

            // computedHash stays null for any HashFunction other than Md5 and Sha1, so the method
            // returns null for them.
            if (computedHash != null)
            {
                var hex = new StringBuilder();

                for (var i = 0; i < computedHash.Length; i++)
                {
                    // Two lowercase hex digits per byte: MD5's 16 bytes give 32 characters, and
                    // SHA-1's 20 bytes give 40.
                    hex.Append(computedHash[i].ToString("x2"));
                }

                return hex.ToString();
            }

            return null;
        }
    }
}
