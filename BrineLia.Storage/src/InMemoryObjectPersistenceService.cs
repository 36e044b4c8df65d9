/*
 * Keeps objects in a thread-safe dictionary keyed by id, offering the same result-based contract
 * as the disk store without serialization or files. Reference-type objects are stored as given,
 * not copied, so changes made to a saved object show up in later loads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Storage
{
    /// <summary>
    /// An implementation for persistance of objects in memory
    /// Mostly for testing and as an example
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public class InMemoryObjectPersistenceService<TObject> : IObjectPersistenceService<TObject>
    {
        private readonly ConcurrentDictionary<string, TObject> _objectCache;

        public InMemoryObjectPersistenceService()
        {
            _objectCache = new ConcurrentDictionary<string, TObject>();
        }

        public IResult SaveObject(string objectId, TObject @object)
        {
            var result = new Result();
            try
            {
                // Saving an id that already exists replaces the stored object; a null id makes the
                // dictionary throw, and that is returned as a violation.
                _objectCache.AddOrUpdate(objectId, @object, (key, oldValue) => @object);
            }
            catch (Exception e)
            {
                result.AddViolation(e);
                return result;
            }

            return result;
        }

        public IDataResult<TObject> LoadObject(string objectId)
        {
            var result = new DataResult<TObject>();
            try
            {
                if (_objectCache.TryGetValue(objectId, out var cachedObject))
                {
                    result.Data = cachedObject;
                    return result;
                }

                // A missing id yields a violation, not a null or default Data.
                result.AddViolation("Object record missing in cache.");
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }

            return result;
        }

        public IResult DeleteObject(string objectId)
        {
            var result = new Result();
            try
            {
                // Deleting an id that is not stored is reported as a failure.
                if (!_objectCache.TryRemove(objectId, out var tempObj))
                {
                    result.AddViolation("Object removal failure.");
                }
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }

            return result;
        }

        public IDataResult<IList<TObject>> LoadAll()
        {
            var result = new DataResult<IList<TObject>>();
            // Takes a snapshot of the values at this moment, in no particular order; this method
            // never adds violations.
            result.Data = _objectCache.Select(o => o.Value).ToList();
            return result;
        }
    }
}
