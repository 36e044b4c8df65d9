/*
 * Coordinates file access by path: each path gets its own reader-writer lock, created on first use
 * and kept in a concurrent dictionary shared by all calls. Loads take the lock in shared mode, so
 * reads of one path can run together, while saves and deletes take it exclusively.
 * FileStorageHelper does the disk work, and any exception it throws is caught and returned as a
 * violation. The asynchronous methods run the synchronous ones on the thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;

namespace BrineLia.Storage
{
    /// <summary>
    /// A service for managing file storage with thread safe access
    /// </summary>
    public class FileStorageService : IFileStorageService
    {
        /// <summary>
        /// Keyed by the path string exactly as given, so two different spellings of one file get
        /// separate locks.
        /// </summary>
        private readonly ConcurrentDictionary<string, ReaderWriterLockSlim> _fileLocks;

        public FileStorageService()
        {
            _fileLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();
        }

        /// <summary>
        /// Saves an object at a given file path thread safe
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public IResult SaveFile(string filePath, byte[] fileData)
        {
            var result = new Result();

            // Under contention the factory may build a lock that is then discarded, but every
            // caller gets back the one stored for the path.
            var fileLock = _fileLocks.GetOrAdd(filePath, key => new ReaderWriterLockSlim());

            fileLock.EnterWriteLock();
            try
            {
                var saveResult = FileStorageHelper.Save(filePath, fileData);
                result.MergeViolations(saveResult);
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }
            finally
            {
                // Released in finally, so a save that throws cannot leave the path locked.
                fileLock.ExitWriteLock();
            }

            return result;
        }

        public Task<IResult> SaveFileAsync(string filePath, byte[] fileData)
        {
            return Task.Run(() => SaveFile(filePath, fileData));
        }


        /// <summary>
        /// Loads an object from a given file path thread safe
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public IDataResult<byte[]> LoadFile(string filePath)
        {
            var result = new DataResult<byte[]>();

            var fileLock = _fileLocks.GetOrAdd(filePath, key => new ReaderWriterLockSlim());


            fileLock.EnterReadLock();
            try
            {
                var readResult = FileStorageHelper.Load(filePath);
                result.MergeViolations(readResult);
                result.Data = readResult.Data;
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }
            finally
            {
                fileLock.ExitReadLock();
            }

            return result;
        }

        public Task<IDataResult<byte[]>> LoadFileAsync(string filePath)
        {
            return Task.Run(() => LoadFile(filePath));
        }

        public IResult DeleteFile(string filePath)
        {
            var result = new Result();

            var fileLock = _fileLocks.GetOrAdd(filePath, key => new ReaderWriterLockSlim());

            fileLock.EnterWriteLock();
            try
            {
                var deleteResult = FileStorageHelper.Delete(filePath);
                result.MergeViolations(deleteResult);
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }
            finally
            {
                fileLock.ExitWriteLock();
            }

            // The lock is dropped after the delete whether or not it succeeded, and the next call
            // on this path creates a fresh one.
            if (_fileLocks.TryRemove(filePath, out var removedLocks))
            {
                removedLocks.Dispose();
            }

            return result;
        }

        public Task<IResult> DeleteFileAsync(string filePath)
        {
            return Task.Run(() => DeleteFile(filePath));
        }
    }
}
