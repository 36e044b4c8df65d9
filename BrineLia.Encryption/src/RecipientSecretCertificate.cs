/*
 * Holds the certificate that unwraps a certificate recipient's key, and rejects any certificate
 * without a private key.
 */
using System.Security.Cryptography.X509Certificates;

namespace BrineLia.Encryption
{
    public class RecipientSecretCertificate : RecipientSecret
    {
        public RecipientSecretCertificate(X509Certificate2 cert)
        {
            // Assigned before the check, but the throw still keeps the caller from getting the
            // object.
            Certificate = cert;
            if (!cert.HasPrivateKey)
            {
                throw new EncryptionException("certificate must have private key to be used as secret");
            }
        }

        /// <summary>
        /// Gets of sets the certificate
        /// </summary>
        public X509Certificate2 Certificate { get; set; }
    }
}
