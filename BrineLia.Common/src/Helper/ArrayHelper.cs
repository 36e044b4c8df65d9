using System;
using System.Linq;

namespace BrineLia.Common.Helper
{
    public static class ArrayHelper
    {
        /// <summary>
        /// Concatenates in argument order, so {1,2} and {3} give {1,2,3}.
        /// </summary>
        public static byte[] ConcatArrays(params byte[][] arrays)
        {
            return arrays.SelectMany(a => a).ToArray();
        }

        /// <summary>
        /// A length of -1 takes everything from index to the end.
        /// </summary>
        public static byte[] SubArray(this byte[] data, int index, int length = -1)
        {
            // For example, 10 bytes with index 4 gives 6 bytes. An out-of-range index or length
            // makes Array.Copy throw.
            if (length == -1)
            {
                length = data.Length - index;
            }
            var result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static bool EqualContent(byte[] a, byte[] b)
        {
            // Lengths must match as well as contents. A null argument throws.
            return a.SequenceEqual(b);
        }
    }
}
