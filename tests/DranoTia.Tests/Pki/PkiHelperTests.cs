/*
 * Tests PkiHelper with fixture files in Data/Pki, then checks its output with BouncyCastle. It
 * computes a biometric cryptogram from PDF bytes, signature pad JSON, an encryption certificate, a
 * password-protected signing PFX, a CA folder and a CRL. Compute fixes every input but the CRL
 * file, so two tests differ only in whether that CRL revokes the signer. The last test signs bytes
 * with the key and chain that Compute returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BrineLia.Pki;
using BrineLia.Pki.Cryptography;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto;
using Xunit;

namespace DranoTia.Tests.Pki
{
    public class PkiHelperTests
    {
        /// <summary>
        /// The signature pad output; the test expects exactly these bytes back after decryption.
        /// </summary>
        private const string PadJson = "{\"Result\":\"OK\",\"Signature\":[{\"Index\":0,\"Pressure\":512,\"Time\":0,\"X\":100,\"Y\":200}]}";
        private static readonly string PkiData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Pki");

        /// <summary>
        /// Also used by CrlManagerTests to load the same fixtures.
        /// </summary>
        internal static byte[] Read(string name) => File.ReadAllBytes(Path.Combine(PkiData, name));

        private static BrineLia.Common.ExtendedResult.IDataResult<BiometricCryptogram> Compute(string crl) =>
            PkiHelper.ComputeBiometricCryptogram(Encoding.ASCII.GetBytes("%PDF"), PadJson, new byte[] { 1, 2, 3 }, Read("enc.cer"),
                Read("sign.pfx"), "test1234", Path.Combine(PkiData, "ca"), Read(crl), "SHA256");

        [Fact]
        public void ComputeBiometricCryptogram_EncryptsPadDataForTheEncryptionKey_AndCompletesTheChainFromCaPath()
        {
            var result = Compute("testca.crl");

            Assert.False(result.HasViolations, result.GetViolations());
            // enc.key is the private key for enc.cer, read from PEM, so the content of the single
            // recipient can be decrypted.
            var encryptionKey = (AsymmetricKeyParameter)new PemReader(new StreamReader(Path.Combine(PkiData, "enc.key"))).ReadObject();
            var recipient = new CmsEnvelopedData(result.Data.EncryptedBioData).GetRecipientInfos().GetRecipients().Single();
            Assert.Equal(PadJson, Encoding.UTF8.GetString(recipient.GetContent(encryptionKey)));
            // The chain runs from the signer to the root, which the test expects to come from the
            // ca folder.
            Assert.Equal(new[] { "CN=Test sign", "CN=Test Root CA" }, result.Data.SigningCertificate.SignChain.Select(c => c.SubjectDN.ToString()));
        }

        [Fact]
        public void ComputeBiometricCryptogram_RefusesASignerTheCrlRevokes()
        {
            var result = Compute("revoked.crl");

            Assert.True(result.HasViolations);
            Assert.Contains("revoked", result.GetViolations());
        }

        [Fact]
        public void PrepareDetachedPKCS7_VerifiesAgainstTheSigningCertificate()
        {
            var signing = Compute("testca.crl").Data.SigningCertificate;
            var range = Encoding.ASCII.GetBytes("byte range of the PDF");

            // The signature is detached and holds no content, so verifying it needs the same range
            // bytes passed in again.
            var result = PkiHelper.PrepareDetachedPKCS7(new MemoryStream(range), new PrivateKeySignature(signing.PkParams, "SHA256"), signing.SignChain);

            Assert.False(result.HasViolations, result.GetViolations());
            var signer = new CmsSignedData(new CmsProcessableByteArray(range), result.Data).GetSignerInfos().GetSigners().Single();
            Assert.True(signer.Verify(signing.SignChain[0]));
            // The same signature over other bytes fails verification with a CmsException.
            var tampered = new CmsSignedData(new CmsProcessableByteArray(Encoding.ASCII.GetBytes("other bytes")), result.Data).GetSignerInfos().GetSigners().Single();
            Assert.Throws<CmsException>(() => tampered.Verify(signing.SignChain[0]));
        }
    }
}
