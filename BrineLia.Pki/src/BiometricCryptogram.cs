/*
 * Holds encrypted biometric bytes, a signature byte array and a SigningCertificate together,
 * assigned only through the constructor.
 */
using System.Security.Cryptography.X509Certificates;


namespace BrineLia.Pki
{
    public class BiometricCryptogram
    {
        public byte[] EncryptedBioData { get; private set; }

        public byte[] BioDataSignature { get; private set; }

        public SigningCertificate SigningCertificate { get; private set; }

        /// <summary>
        /// Keeps the caller's array references without checks or copies, so later edits to those
        /// arrays show through these properties.
        /// </summary>
        public BiometricCryptogram(byte[] encryptedBioData, byte[] bioDataSignature, SigningCertificate signingCertificate)
        {
            EncryptedBioData = encryptedBioData;
            BioDataSignature = bioDataSignature;
            SigningCertificate = signingCertificate;
        }
    }
}
