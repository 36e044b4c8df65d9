/*
 * Contract for encrypting bytes into a DTO and recovering the bytes from that same DTO.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Encryption.Dto;

namespace BrineLia.Encryption.Services
{
    public interface IEncryptionService
    {
        IDataResult<EncryptedDataDto> Encrypt(byte[] plainData);
        IDataResult<byte[]> Decrypt(EncryptedDataDto encryptedData);
    }
}
