/*
 * Result that carries a settable payload of type T alongside its violations.
 */
namespace BrineLia.Common.ExtendedResult
{
    public class DataResult<T> : Result, IDataResult<T>
    {
        public T Data { get; set; }
    }
}
