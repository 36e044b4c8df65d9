/*
 * Contract for a string-keyed object cache: read, store, test for presence, drop one entry or
 * clear all entries.
 */
namespace BrineLia.Common.Caching
{
    public interface ICacheProvider
    {
        object Get(string key);
        void Set(string key, object data);
        bool IsSet(string key);
        void Invalidate(string key);
        void ClearCache();
    }
}
