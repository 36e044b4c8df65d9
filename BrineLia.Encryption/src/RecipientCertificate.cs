using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace BrineLia.Encryption
{
    /// <summary>
    /// Recipient
    /// </summary>
    [Serializable]
    public class RecipientCertificate : Recipient
    {
        /// <summary>
        /// Only the public certificate is needed for wrapping. Unwrapping uses the certificate in
        /// the secret instead.
        /// </summary>
        private readonly X509Certificate2 _certificate;
        private readonly string _issuerDn;
        private readonly string _serial;
        private readonly string _subjectKeyIdentifier;

        /// <summary>
        /// Construct from id and cert
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="certificate">Certificate</param>
        public RecipientCertificate(string id, X509Certificate2 certificate) : base(id, RecipientType.Certificate)
        {
            _certificate = certificate;
            // Issuer, serial and SKI are captured once so this recipient can be identified without
            // parsing the certificate again.
            _issuerDn = certificate.IssuerName.Name;
            _serial = certificate.SerialNumber;
            //get SKI
            _subjectKeyIdentifier = ExtractSubjectKeyIdentifier(certificate);
        }

        /// <summary>
        /// Construct with id set to random uuid
        /// </summary>
        /// <param name="certificate">Certificate</param>
        public RecipientCertificate(X509Certificate2 certificate)
            : base(Guid.NewGuid().ToString(), RecipientType.Certificate)
        {
            _certificate = certificate;
            _issuerDn = certificate.IssuerName.Name;
            _serial = certificate.SerialNumber;
            //get SKI
            _subjectKeyIdentifier = ExtractSubjectKeyIdentifier(certificate);
        }

        /// <summary>
        /// construct with id and cert
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="certificate">Certificate</param>
        /// <param name="encryptedKey">Certificate key</param>
        public RecipientCertificate(string id, X509Certificate2 certificate, byte[] encryptedKey)
            : this(id, certificate)
        {
            //set given key
            EncryptedKey = encryptedKey;
        }

        /// <summary>
        /// Construct with id set to random uuid
        /// </summary>
        /// <param name="certificate">Cert</param>
        /// <param name="encryptedKey">Key</param>
        public RecipientCertificate(X509Certificate2 certificate, byte[] encryptedKey)
            : this(Guid.NewGuid().ToString(), certificate)
        {
            EncryptedKey = encryptedKey;
        }

        public X509Certificate2 Certificate
        {
            get
            {
                return _certificate;
            }
        }

        public string IssuerDn
        {
            get
            {
                return _issuerDn;
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
        }

        public string SubjectKeyIdentifier
        {
            get
            {
                return _subjectKeyIdentifier;
            }
        }


        /// <summary>
        /// Returns the first SKI extension's value, or null when the certificate has none.
        /// </summary>
        private string ExtractSubjectKeyIdentifier(X509Certificate2 cert)
        {
            var enumerator = cert.Extensions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var extension = enumerator.Current;
                if (extension is X509SubjectKeyIdentifierExtension)
                {
                    return (extension as X509SubjectKeyIdentifierExtension).SubjectKeyIdentifier;
                }
            }
            return null;
        }

        /// <summary>
        /// Decrypt key with certificate
        /// </summary>
        /// <param name="secret">Certificate and matching RSA private key</param>
        /// <returns>Decrypted key</returns>
        public override byte[] DecryptKey(RecipientSecret secret)
        {
            // With a non-certificate secret this is null, and the Certificate access below throws
            // NullReferenceException.
            var secretCert = secret as RecipientSecretCertificate;

            var envelopedCms = new EnvelopedCms();
            envelopedCms.Decode(EncryptedKey);
            // Only the given certificate is searched for the private key, and the secret type
            // requires that it has one.
            envelopedCms.Decrypt(new X509Certificate2Collection(secretCert.Certificate));
            // After Decrypt, Content holds the plain master key.
            return envelopedCms.ContentInfo.Content;
        }

        /// <summary>
        /// Encrypt given key
        /// </summary>
        /// <param name="secret">Certificate and matching RSA public key</param>
        /// <param name="key">Key to be encrypted</param>
        public override void EncryptKey(RecipientSecret secret, byte[] key)
        {
            // The master key is placed in a CMS envelope whose content key is wrapped for this
            // recipient's certificate.
            var contentInfo = new ContentInfo(key);
            var aesAlg = new AlgorithmIdentifier(
              new Oid("2.16.840.1.101.3.4.1.42")); //aes-256-cbc
            var encryptedCms = new EnvelopedCms(contentInfo, aesAlg);
            var certificateRecipient = new CmsRecipient(_certificate);
            encryptedCms.Encrypt(certificateRecipient);
            // DER-encoded CMS bytes; DecryptKey decodes exactly this form.
            EncryptedKey = encryptedCms.Encode();
        }

    }
}
