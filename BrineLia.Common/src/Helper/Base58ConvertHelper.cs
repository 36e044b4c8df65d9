using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace BrineLia.Common.Helper
{
    public static class Base58ConvertHelper
    {
        private const string Alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        /// <summary>
        /// Base58Check: the data followed by the first four bytes of SHA256(SHA256(data)).
        /// </summary>
        public static string EncodeWithCheckSum(byte[] data)
        {
            byte[] checkSum;
            using (var sha256 = SHA256.Create())
            {
                checkSum = sha256.ComputeHash(sha256.ComputeHash(data)).SubArray(0, 4);
            }
            return Encode(ArrayHelper.ConcatArrays(data, checkSum));
        }

        public static string Encode(byte[] data)
        {
            // BigInteger reads little-endian bytes, so the data is reversed. The appended zero
            // byte keeps a high top bit from reading as negative.
            var value = new BigInteger(data.Reverse().Concat(new byte[] { 0 }).ToArray());
            var result = new StringBuilder();
            while (value > 0)
            {
                result.Insert(0, Alphabet[(int)(value % 58)]);
                value /= 58;
            }
            // Leading zero bytes vanish from the number, so each is restored as one leading
            // first-alphabet character.
            foreach (var b in data.TakeWhile(b => b == 0))
            {
                result.Insert(0, Alphabet[0]);
            }
            return result.ToString();
        }
    }
}
