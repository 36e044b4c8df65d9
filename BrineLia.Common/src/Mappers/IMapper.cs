/*
 * Declares mapping between two class types, with an optional output object that defaults to null.
 */
namespace BrineLia.Common.Mappers
{
	public interface IMapper<T1, T2> where T1 : class where T2 : class
	{
		T2 MapTo(T1 inputObject, T2 outputObject = null);
	}
}
