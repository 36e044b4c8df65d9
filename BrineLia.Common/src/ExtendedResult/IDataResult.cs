/*
 * Result contract extended with a readable and writable payload of type T.
 */
namespace BrineLia.Common.ExtendedResult
{
    public interface IDataResult<T> : IResult
    {
        T Data { get; set; }
    }
}
