using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace BrineLia.Pki
{
    /// <summary>
    /// The signer's private key and its chain, signer first.
    /// </summary>
    public class SigningCertificate
    {
        public X509Certificate[] SignChain { get; private set; }

        public AsymmetricKeyParameter PkParams { get; private set; }

        public SigningCertificate(X509Certificate[] signChain, AsymmetricKeyParameter pkParams)
        {
            SignChain = signChain;
            PkParams = pkParams;
        }
    }
}
