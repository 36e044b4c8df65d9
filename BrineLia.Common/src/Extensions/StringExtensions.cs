using System.Text;

namespace BrineLia.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Always UTF-8. A null string throws ArgumentNullException.
        /// </summary>
        public static byte[] GetBytes(this string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
