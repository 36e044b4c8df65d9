/*
 * Declares saving, loading and deleting encrypted byte arrays by file path, with each outcome
 * reported through a result.
 */
using System.Threading.Tasks;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Storage
{
    /// <summary>
    /// A repository service for persisting encrypted data to disk
    /// </summary>
    public interface ISecurePersistenceService
    {
        /// <summary>
        /// Suffix that marks metadata companion files, so that directory listings can skip them.
        /// </summary>
        string CryptoMetadataFileSuffix { get; }

        IResult Save(byte[] dataToSave, string filePath);
        Task<IResult> SaveAsync(byte[] dataToSave, string filePath);
        IDataResult<byte[]> Load(string filePath);
        IDataResult<byte[]> LoadAsync(string filePath);
        IResult Delete(string filePath);
        Task<IResult> DeleteAsync(string filePath);
    }
}
