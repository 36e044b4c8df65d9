/*
 * Carries the packed ciphertext together with the recipient that holds the wrapped key for it.
 */
namespace BrineLia.Encryption.Dto
{
    public class EncryptedDataDto
    {
        public byte[] EncryptedData { get; set; }
        public Recipient Recipient { get; set; }
    }
}
