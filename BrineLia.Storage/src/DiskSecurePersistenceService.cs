/*
 * Encrypts byte arrays and stores each one as two files: the ciphertext at the given path, and the
 * serialized Recipient returned by the encryption at that path plus the metadata suffix. Loading
 * reads both files back, rebuilds the EncryptedDataDto from them and decrypts it, so a data file
 * cannot be decrypted without its companion. Every operation except DeleteAsync stops at its first
 * failing step and merges that step's violations into the result it returns. The asynchronous
 * variants start both file operations before waiting on either.
 */
using System.Threading.Tasks;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Encryption;
using BrineLia.Encryption.Dto;
using BrineLia.Encryption.Services;

namespace BrineLia.Storage
{
    /// <summary>
    /// A service for storing secure information to disk
    /// </summary>
    public class DiskSecurePersistenceService : ISecurePersistenceService
    {
        private readonly IEncryptionService _encryptionService;
        private readonly IFileStorageService _fileStorageService;
        private readonly log4net.ILog _logger;

        public DiskSecurePersistenceService(IEncryptionService encryptionService, IFileStorageService fileStorageService)
        {
            _encryptionService = encryptionService;
            _fileStorageService = fileStorageService;
            _logger = log4net.LogManager.GetLogger(GetType());
            // Exposes the shared suffix so callers that list a directory can tell companion files
            // from data files.
            CryptoMetadataFileSuffix = Consts.CryptoMetadataFileSuffix;
        }

        public string CryptoMetadataFileSuffix { get; private set; }

        public IResult Save(byte[] dataToSave, string filePath)
        {
            var result = new Result();

            // Encryption returns the ciphertext together with the Recipient that is needed later
            // to decrypt it.
            var encryptGetResult = _encryptionService.Encrypt(dataToSave);
            if (encryptGetResult.HasViolations)
            {
                result.MergeViolations(encryptGetResult.Violations);
                return result;
            }
            var encryptedDataDto = encryptGetResult.Data;

            var encryptedData = encryptedDataDto.EncryptedData;
            // The data file is written before the companion, so if a later step fails the new data
            // file stays on disk without matching metadata.
            var saveDataResult = _fileStorageService.SaveFile(filePath, encryptedData);
            if (saveDataResult.HasViolations)
            {
                result.MergeViolations(saveDataResult.Violations);
                return result;
            }

            // The Recipient is only serialized; the companion file does not pass through the
            // encryption service.
            var recipientSerializationResult = SerializationHelper.Serialize(encryptedDataDto.Recipient);
            if (recipientSerializationResult.HasViolations)
            {
                result.MergeViolations(recipientSerializationResult.Violations);
                return result;
            }
            var encryptedRecipientData = recipientSerializationResult.Data;
            var saveRecipientResult = _fileStorageService.SaveFile(CryptoMetadataFilePath(filePath), encryptedRecipientData);
            if (saveRecipientResult.HasViolations)
            {
                result.MergeViolations(saveRecipientResult.Violations);
                return result;
            }

            return result;
        }

        public async Task<IResult> SaveAsync(byte[] dataToSave, string filePath)
        {
            var result = new Result();

            var encryptGetResult = _encryptionService.Encrypt(dataToSave);
            if (encryptGetResult.HasViolations)
            {
                result.MergeViolations(encryptGetResult.Violations);
                return result;
            }
            var encryptedDataDto = encryptGetResult.Data;

            var encryptedData = encryptedDataDto.EncryptedData;
            // The data write starts here and keeps running while the Recipient is serialized. If
            // that serialization fails, the method returns without awaiting this write, which
            // still runs to its end.
            var saveDataTask = _fileStorageService.SaveFileAsync(filePath, encryptedData);

            var recipientSerializationResult = SerializationHelper.Serialize(encryptedDataDto.Recipient);
            if (recipientSerializationResult.HasViolations)
            {
                result.MergeViolations(recipientSerializationResult.Violations);
                return result;
            }

            var encryptedRecipientData = recipientSerializationResult.Data;
            var saveRecipientTask = _fileStorageService.SaveFileAsync(CryptoMetadataFilePath(filePath), encryptedRecipientData);

            // Results are checked in order: a failed data write returns before the companion
            // write's result is examined, although that write still completes.
            var saveDataResult = await saveDataTask;
            if (saveDataResult.HasViolations)
            {
                result.MergeViolations(saveDataResult.Violations);
                return result;
            }

            var saveRecipientResult = await saveRecipientTask;
            if (saveRecipientResult.HasViolations)
            {
                result.MergeViolations(saveRecipientResult.Violations);
                return result;
            }

            return result;
        }

        public IDataResult<byte[]> Load(string filePath)
        {
            var result = new DataResult<byte[]>();

            var loadDataResult = _fileStorageService.LoadFile(filePath);
            if (loadDataResult.HasViolations)
            {
                result.MergeViolations(loadDataResult.Violations);
                return result;
            }

            // A read that reports no violations but yields null data counts as missing, and in
            // that case the companion is never read.
            if (loadDataResult.Data == null)
            {
                result.AddViolation($"No data found on path: {filePath}");
                return result;
            }

            var loadRecipientDataResult = _fileStorageService.LoadFile(CryptoMetadataFilePath(filePath));
            if (loadRecipientDataResult.HasViolations)
            {
                result.MergeViolations(loadRecipientDataResult.Violations);
                return result;
            }

            // The companion bytes must deserialize to a Recipient, because any other type makes
            // the cast below throw.
            var deserializationResult = SerializationHelper.Deserialize(loadRecipientDataResult.Data);
            if (deserializationResult.HasViolations)
            {
                result.MergeViolations(deserializationResult.Violations);
                return result;
            }

            var recipient = (Recipient) deserializationResult.Data;

            // Decryption needs both pieces together, rebuilt into the same shape that Encrypt
            // returned.
            var decryptionResult = _encryptionService.Decrypt(new EncryptedDataDto()
            {
                EncryptedData = loadDataResult.Data,
                Recipient = recipient
            });

            if (decryptionResult.HasViolations)
            {
                result.MergeViolations(decryptionResult.Violations);
                return result;
            }

            result.Data = decryptionResult.Data;

            return result;
        }

        /// <summary>
        /// Starts both reads at once but blocks the caller on each task's Result, and returns a
        /// plain result rather than a task.
        /// </summary>
        public IDataResult<byte[]> LoadAsync(string filePath)
        {
            var result = new DataResult<byte[]>();

            var loadRecipientDataTask = _fileStorageService.LoadFileAsync(CryptoMetadataFilePath(filePath));
            var loadDataTask = _fileStorageService.LoadFileAsync(filePath);

            // The companion is checked first here, the reverse of Load, so a failing metadata read
            // is reported before anything about the data file.
            var loadRecipientDataResult = loadRecipientDataTask.Result;
            if (loadRecipientDataResult.HasViolations)
            {
                result.MergeViolations(loadRecipientDataResult.Violations);
                return result;
            }

            var deserializationResult = SerializationHelper.Deserialize(loadRecipientDataResult.Data);
            if (deserializationResult.HasViolations)
            {
                result.MergeViolations(deserializationResult.Violations);
                return result;
            }

            // The data read has been running alongside the companion read and deserialization, so
            // the two reads overlap.
            var loadDataResult = loadDataTask.Result;
            if (loadDataResult.HasViolations)
            {
                result.MergeViolations(loadDataResult.Violations);
                return result;
            }

            if (loadDataResult.Data == null)
            {
                result.AddViolation($"No data found on path: {filePath}");
                return result;
            }

            var encryptedData = loadDataResult.Data;

            var decryptionResult = _encryptionService.Decrypt(new EncryptedDataDto()
            {
                EncryptedData = encryptedData,
                Recipient = (Recipient)deserializationResult.Data
            });

            if (decryptionResult.HasViolations)
            {
                result.MergeViolations(decryptionResult.Violations);
                return result;
            }

            result.Data = decryptionResult.Data;

            _logger.Debug("Hotovo");
            return result;
        }

        public IResult Delete(string filePath)
        {
            var result = new Result();

            // Deletion stops at the first failure, so if the data file cannot be deleted, its
            // companion remains.
            var deleteDataResult = _fileStorageService.DeleteFile(filePath);
            if (deleteDataResult.HasViolations)
            {
                result.MergeViolations(deleteDataResult);
                return result;
            }

            var deleteRecipientResult = _fileStorageService.DeleteFile(CryptoMetadataFilePath(filePath));
            if (deleteRecipientResult.HasViolations)
            {
                result.MergeViolations(deleteRecipientResult);
                return result;
            }

            return result;
        }

        public async Task<IResult> DeleteAsync(string filePath)
        {
            var result = new Result();

            // Both deletions start at once, and both are awaited before either result is checked,
            // so the violations of both are merged and neither failure hides the other.
            var dataDeleteTask = _fileStorageService.DeleteFileAsync(filePath);
            var recipientDeleteTask = _fileStorageService.DeleteFileAsync(CryptoMetadataFilePath(filePath));

            var dataDeleteResult = await dataDeleteTask;
            var deleteRecipientResult = await recipientDeleteTask;

            if (dataDeleteResult.HasViolations)
            {
                result.MergeViolations(dataDeleteResult);
            }

            if (deleteRecipientResult.HasViolations)
            {
                result.MergeViolations(deleteRecipientResult);
            }

            return result;
        }

        private string CryptoMetadataFilePath(string filePath)
        {
            // For example, "store/a1" becomes "store/a1_crypto" with the suffix taken from Consts.
            return $"{filePath}{CryptoMetadataFileSuffix}";
        }
    }
}
