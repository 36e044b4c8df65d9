using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Common.Helper
{
    /// <summary>
    /// Binary serialization: stored types must be [Serializable].
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Never throws. Any exception, such as a type not marked [Serializable], becomes a
        /// violation, and Data is not set.
        /// </summary>
        public static IDataResult<byte[]> Serialize(object obj)
        {
            var result = new DataResult<byte[]>();
            try
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, obj);
                    result.Data = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
            }
            return result;
        }

        /// <summary>
        /// Never throws. A failure becomes a violation, and the caller must cast a successful Data
        /// to the expected type.
        /// </summary>
        public static IDataResult<object> Deserialize(byte[] data)
        {
            var result = new DataResult<object>();
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    result.Data = new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
            }
            return result;
        }
    }
}
