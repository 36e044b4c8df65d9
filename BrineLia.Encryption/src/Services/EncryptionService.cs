/*
 * Encrypt encrypts bytes under a fresh random key and wraps that key for one recipient made by the
 * factory. Decrypt unwraps the key with a secret the factory creates again. The DTO must keep both
 * the packed data and that recipient, because the wrapped key is stored only on the recipient.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Encryption.Dto;

namespace BrineLia.Encryption.Services
{
    public class EncryptionService : IEncryptionService
    {
        private readonly IRecipientFactory _recipientFactory;

        public EncryptionService(IRecipientFactory recipientFactory)
        {
            _recipientFactory = recipientFactory;
        }

        public IDataResult<EncryptedDataDto> Encrypt(byte[] plainData)
        {
            var result = new DataResult<EncryptedDataDto> { Data = new EncryptedDataDto() };
            result.Data.Recipient = _recipientFactory.CreateRecipient();
            var encryptedData = new EncryptedDataBsgne(plainData, result.Data.Recipient, _recipientFactory.CreateRecipientSecret());

            result.Data.EncryptedData = encryptedData.EncryptedData;
            return result;
        }

        public IDataResult<byte[]> Decrypt(EncryptedDataDto encryptedData)
        {
            var result = new DataResult<byte[]>();
            // Checks magic, version, length field and hash before any key work, so a malformed
            // blob throws EncryptionException here.
            var encryptedDataBsgne = new EncryptedDataBsgne(encryptedData.EncryptedData, new[] { encryptedData.Recipient });
            result.Data =  encryptedDataBsgne.DecryptData(encryptedData.Recipient.Id, _recipientFactory.CreateRecipientSecret());
            return result;
        }
    }
}
