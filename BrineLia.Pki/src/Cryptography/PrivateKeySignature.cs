using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace BrineLia.Pki.Cryptography
{
    /// <summary>
    /// A private key with the hash algorithm to sign with, e.g. "SHA256" with an RSA key gives
    /// the BouncyCastle algorithm name "SHA256WITHRSA".
    /// </summary>
    public class PrivateKeySignature
    {
        public PrivateKeySignature(AsymmetricKeyParameter privateKey, string hashAlgorithm)
        {
            PrivateKey = privateKey;
            SignatureAlgorithm = hashAlgorithm.Replace("-", "") + "WITH" + (privateKey is ECPrivateKeyParameters ? "ECDSA" : "RSA");
        }

        public AsymmetricKeyParameter PrivateKey { get; private set; }

        public string SignatureAlgorithm { get; private set; }
    }
}
