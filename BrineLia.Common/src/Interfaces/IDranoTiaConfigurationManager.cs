/*
 * Declares a read-only indexer that returns a value of type T for a string key name.
 */
namespace BrineLia.Common.Interfaces
{
	public interface IDranoTiaConfigurationManager<T>
	{
		T this[string keyName] { get; }
	}
}
