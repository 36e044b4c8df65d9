/*
 * Stores objects of one type as encrypted files in a single directory, one file per object id.
 * Each call serializes or deserializes through SerializationHelper and hands the bytes, plus a
 * path built from the store directory and the id, to the secure persistence service, which writes
 * the ciphertext and its metadata companion. A method returns at its first failing step, with that
 * step's violations merged into the result it gives back. LoadAll lists the directory itself,
 * skips companion files by their suffix and loads the rest in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;


namespace BrineLia.Storage
{
    /// <summary>
    /// An object persistance that stores objects serialized on disk
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public class DiskObjectPersistenceService<TObject> : IObjectPersistenceService<TObject>
    {
        /// <summary>
        /// Does the encryption and the file writes; this class only serializes and builds paths.
        /// </summary>
        private readonly ISecurePersistenceService _securePersistenceService;
        /// <summary>
        /// Directory holding one file per object, named by its id, with each file's metadata
        /// companion beside it.
        /// </summary>
        private readonly string _objectStorePath;
        private readonly log4net.ILog _logger;

        public DiskObjectPersistenceService(ISecurePersistenceService securePersistenceService, string objectStorePath)
        {
            _securePersistenceService = securePersistenceService;
            _objectStorePath = objectStorePath;
            _logger = log4net.LogManager.GetLogger(GetType());
        }


        public IResult SaveObject(string objectId, TObject objectToStore)
        {
            var result = new Result();

            _logger.Debug($"Saving object {objectId}");

            // Serialization happens before any disk access, so an object that cannot be serialized
            // leaves the existing files for that id untouched.
            var serializationResult = SerializationHelper.Serialize(objectToStore);
            if (serializationResult.HasViolations)
            {
                result.MergeViolations(serializationResult);
                return result;
            }
            var serializedObject = serializationResult.Data;

            // With store path "objects" and id "a1" the data file is objects/a1, and the secure
            // service writes objects/a1_crypto beside it.
            var filePath = Path.Combine(_objectStorePath, objectId);
            // A failed encryption or write comes back as the violations of the secure save.
            var persistenceResult = _securePersistenceService.Save(serializedObject, filePath);
            if (persistenceResult.HasViolations)
            {
                result.MergeViolations(persistenceResult);
                return result;
            }

            _logger.Debug($"Object saved {objectId}");
            
            return result;
        }

        public IDataResult<TObject> LoadObject(string objectId)
        {
            var result = new DataResult<TObject>();

            _logger.Debug($"Loading object {objectId}");

            var filePath = Path.Combine(_objectStorePath, objectId);
            // LoadAsync blocks until both the data file and its metadata have been read, so its
            // result is complete when it returns here.
            var loadResult = _securePersistenceService.LoadAsync(filePath);

            if (loadResult.HasViolations)
            {
                result.MergeViolations(loadResult);
                return result;
            }

            var deserializationResult = SerializationHelper.Deserialize(loadResult.Data);
            if (deserializationResult.HasViolations)
            {
                result.MergeViolations(deserializationResult);
                return result;
            }
            // The cast throws if the stored object is of another type, and that exception is not
            // turned into a violation.
            result.Data = (TObject)deserializationResult.Data;
            
            _logger.Debug($"Object loaded {objectId}");

            return result;
        }

        public IResult DeleteObject(string objectId)
        {
            var result = new Result();

            _logger.Debug($"Deleting object {objectId}");

            var filePath = Path.Combine(_objectStorePath, objectId);
            // The deletion runs to its end before this method returns, and its failure is returned.
            var deleteResult = _securePersistenceService.Delete(filePath);
            if (deleteResult.HasViolations)
            {
                result.MergeViolations(deleteResult);
                return result;
            }

            _logger.Debug($"Object deleted {objectId}");

            return result;
        }

        public IDataResult<IList<TObject>> LoadAll()
        {
            var result = new DataResult<IList<TObject>>();

            _logger.Debug("Loading all objects");

            // A missing directory returns at once, without setting Data, rather than giving an
            // empty list.
            if (!Directory.Exists(_objectStorePath))
            {
                return result;
            }

            // Metadata companions are skipped by the suffix their names end with.
            var files = Directory.GetFiles(_objectStorePath).Where(f => !f.EndsWith(_securePersistenceService.CryptoMetadataFileSuffix)).ToArray();
            // Because the filter goes by name alone, an object whose id ends with the suffix can
            // be saved but is never listed here.
            var arrLength = files.Length;
            var loadObjectsTaskArray = new Task[arrLength];
            // A concurrent bag collects the objects from the worker tasks, so the order of the
            // returned list does not follow the order of the files.
            var loadedObjects = new ConcurrentBag<TObject>();


            for (var i = 0; i < arrLength; i++)
            {
                var file = files[i];
                // One task per file, each using the secure service's synchronous Load.
                var loadObjectTask = Task.Run(() =>
                {
                    var loadDataResult = _securePersistenceService.Load(file);
                    if (loadDataResult.HasViolations)
                    {
                        result.MergeViolations(loadDataResult);
                        return;
                    }

                    // A file that fails to load or to deserialize adds its violations and no
                    // object to the list.
                    var deserializationResult = SerializationHelper.Deserialize(loadDataResult.Data);
                    if (deserializationResult.HasViolations)
                    {
                        result.MergeViolations(deserializationResult.Violations);
                        return;
                    }

                    var loadedObject = (TObject)deserializationResult.Data;

                    loadedObjects.Add(loadedObject);
                });

                loadObjectsTaskArray[i] = loadObjectTask;
            }

            // WaitAll blocks until every task ends; an exception thrown inside a task, such as a
            // failed cast, surfaces here wrapped in an AggregateException.
            Task.WaitAll(loadObjectsTaskArray);

            // Data is set even when violations were merged, and it then holds only the objects
            // that loaded.
            result.Data = loadedObjects.ToList();

            _logger.Debug("All objects loaded");

            return result;
        }
    }
}
