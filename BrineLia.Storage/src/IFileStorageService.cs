using System.Threading.Tasks;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Storage
{
    /// <summary>
    /// Thread safe file based storage service
    /// </summary>
    public interface IFileStorageService
    {
        /// <summary>
        /// Saves data to a file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        IResult SaveFile(string filePath, byte[] fileData);

        /// <summary>
        /// Saves file dat as an asyc operation
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        Task<IResult> SaveFileAsync(string filePath, byte[] fileData);

        /// <summary>
        /// Loads as file in a given file path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        IDataResult<byte[]> LoadFile(string filePath);

        /// <summary>
        /// Loads file data asynchronously
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        Task<IDataResult<byte[]>> LoadFileAsync(string filePath);

        /// <summary>
        /// Deletes file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        IResult DeleteFile(string filePath);

        /// <summary>
        /// Deletes file as a task
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        Task<IResult> DeleteFileAsync(string filePath);
    }
}
