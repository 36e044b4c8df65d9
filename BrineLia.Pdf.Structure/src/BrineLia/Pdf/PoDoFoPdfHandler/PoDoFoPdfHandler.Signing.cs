using Org.BouncyCastle.X509;

namespace BrineLia.Pdf.PoDoFoPdfHandler
{
    public partial class PoDoFoPdfHandler
    {
        /// <summary>
        /// The signer's chain, signer first, read by SignPkcs7Data while the bridge signs.
        /// </summary>
        private X509Certificate[] _signingCertificateChain;
    }
}
