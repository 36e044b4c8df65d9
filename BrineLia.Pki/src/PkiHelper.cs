using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using BrineLia.Common.ExtendedResult;
using BrineLia.Pki.Cryptography;
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace BrineLia.Pki
{
    /// <summary>
    /// Certificates, CRLs and CMS containers, all through BouncyCastle (Mono cannot read OpenSSL 3
    /// PFX files nor build chains to a private CA).
    /// </summary>
    public static class PkiHelper
    {
        private static readonly string[] CaCertificateExtensions = { ".crt", ".cer", ".pem" };

        /// <summary>
        /// EncryptedBioData is a CMS EnvelopedData (AES-256) of the UTF-8 pad data for the
        /// encryption certificate. BioDataSignature is a detached CMS signature over the
        /// concatenated hashes of the document, the pad data and the signature image. A signing
        /// certificate that the given CRL revokes gives a violation.
        /// </summary>
        public static IDataResult<BiometricCryptogram> ComputeBiometricCryptogram(byte[] documentData, string signatureDataFromSignpad, byte[] signatureImage,
            byte[] encryptionCertificate, byte[] signCertificate, string signCertificatePassword, string signCertificateCaPath, byte[] signCertificateCrl,
            string contentSigningHashAlgorithm)
        {
            var result = new DataResult<BiometricCryptogram>();
            try
            {
                // The chain and key must be loaded first, because both the revocation check and
                // the signature use its leaf and key.
                var signingCertificateResult = LoadSigningCertificate(signCertificate, signCertificatePassword, signCertificateCaPath);
                if (signingCertificateResult.HasViolations)
                {
                    result.MergeViolations(signingCertificateResult);
                    return result;
                }
                var signingCertificate = signingCertificateResult.Data;

                // Only the leaf, SignChain[0], is checked, and only when a CRL is given; a null
                // CRL skips revocation entirely.
                if (signCertificateCrl != null && new X509CrlParser().ReadCrl(signCertificateCrl).IsRevoked(signingCertificate.SignChain[0]))
                {
                    result.AddViolation("The signing certificate is revoked: " + signingCertificate.SignChain[0].SubjectDN);
                    return result;
                }

                // A null pad string throws here and ends as a violation through the catch below.
                var bioData = Encoding.UTF8.GetBytes(signatureDataFromSignpad);
                var envelopeGenerator = new CmsEnvelopedDataGenerator();
                // The envelope is made for the encryption certificate, not the signing one.
                envelopeGenerator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(encryptionCertificate));
                var encryptedBioData = envelopeGenerator.Generate(new CmsProcessableByteArray(bioData), CmsEnvelopedGenerator.Aes256Cbc).GetEncoded();

                // The order document, pad data, image is part of the signed bytes, so a verifier
                // must hash in the same order. With SHA-256 the result is 3 × 32 = 96 bytes. A
                // name DigestUtilities does not know throws and becomes a violation.
                var hashes = new[] { documentData, bioData, signatureImage }
                    .SelectMany(part => DigestUtilities.CalculateDigest(contentSigningHashAlgorithm, part)).ToArray();
                // The signature covers the concatenated hashes, not the raw data, and
                // PrivateKeySignature gets the same algorithm name.
                var bioDataSignatureResult = PrepareDetachedPKCS7(new MemoryStream(hashes),
                    new PrivateKeySignature(signingCertificate.PkParams, contentSigningHashAlgorithm), signingCertificate.SignChain);
                if (bioDataSignatureResult.HasViolations)
                {
                    result.MergeViolations(bioDataSignatureResult);
                    return result;
                }

                result.Data = new BiometricCryptogram(encryptedBioData, bioDataSignatureResult.Data, signingCertificate);
            }
            catch (Exception exception)
            {
                // Every failure, including parse errors, comes back as a violation; nothing is
                // thrown to the caller.
                result.AddViolation(exception);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Detached CMS SignedData (DER) over the stream, carrying the chain.
        /// </summary>
        public static IDataResult<byte[]> PrepareDetachedPKCS7(Stream data, PrivateKeySignature pkSignature, X509Certificate[] chain)
        {
            var result = new DataResult<byte[]>();
            try
            {
                var content = new MemoryStream();
                // Copies from the stream's current position to its end; the stream is neither
                // rewound nor disposed.
                data.CopyTo(content);

                var generator = new CmsSignedDataGenerator();
                generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder()
                    .Build(new Asn1SignatureFactory(pkSignature.SignatureAlgorithm, pkSignature.PrivateKey), chain[0]));
                generator.AddCertificates(CollectionUtilities.CreateStore(chain));
                // false leaves the content out of the SignedData, so a verifier must supply the
                // same bytes.
                result.Data = generator.Generate(new CmsProcessableByteArray(content.ToArray()), false).GetEncoded(Asn1Encodable.Der);
            }
            catch (Exception exception)
            {
                result.AddViolation(exception);
                return result;
            }
            return result;
        }

        /// <summary>
        /// The URIs of the certificate's CRL distribution points, in their order; none gives an
        /// empty list.
        /// </summary>
        public static IDataResult<List<string>> GetListCdpUrl(X509Certificate2 certificate)
        {
            var result = new DataResult<List<string>>();
            try
            {
                // Set before parsing, so a certificate without the extension gives an empty list,
                // not null.
                result.Data = new List<string>();
                var extension = new X509CertificateParser().ReadCertificate(certificate.RawData).GetExtensionValue(X509Extensions.CrlDistributionPoints);
                if (extension == null)
                    return result;

                foreach (var distributionPoint in CrlDistPoint.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension)).GetDistributionPoints())
                {
                    // Points without a name, or with a name relative to the CRL issuer, give no
                    // URL.
                    if (distributionPoint.DistributionPointName == null || distributionPoint.DistributionPointName.Type != DistributionPointName.FullName)
                        continue;
                    // Only URI names are kept; directory names and other kinds are dropped.
                    result.Data.AddRange(GeneralNames.GetInstance(distributionPoint.DistributionPointName.Name).GetNames()
                        .Where(name => name.TagNo == GeneralName.UniformResourceIdentifier)
                        .Select(name => DerIA5String.GetInstance(name.Name).GetString()));
                }
            }
            catch (Exception exception)
            {
                result.AddViolation(exception);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Downloads the CRL at the URL (http, https or file). Anything that does not parse as a
        /// CRL is a violation, so an error page never replaces a cached CRL. logViolations is
        /// false for the background refresh, whose caller logs the outcome itself.
        /// </summary>
        public static IDataResult<byte[]> GetCrl(string crlUrl, bool logViolations)
        {
            var result = new DataResult<byte[]>();
            try
            {
                byte[] crlData;
                // WebClient takes the scheme from the URL, so http, https and file all go through
                // DownloadData.
                using (var client = new WebClient())
                {
                    crlData = client.DownloadData(crlUrl);
                }

                // Bytes that give no CRL, whether as null here or as a parse exception, end as a
                // violation and leave Data null.
                if (new X509CrlParser().ReadCrl(crlData) == null)
                {
                    result.AddViolation("No CRL found at " + crlUrl, logViolations);
                    return result;
                }
                result.Data = crlData;
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, logViolations);
                return result;
            }
            return result;
        }

        /// <summary>
        /// The signer's certificate from a PKCS#12 file, for looking up its CRL.
        /// </summary>
        public static IDataResult<X509Certificate2> InitSignCertificateForCrl(byte[] signCertificate, string password)
        {
            var result = new DataResult<X509Certificate2>();
            try
            {
                var store = LoadPkcs12(signCertificate, password);
                // The certificate of the first key entry, the same entry LoadSigningCertificate
                // signs with.
                result.Data = new X509Certificate2(store.GetCertificate(GetKeyAlias(store)).Certificate.GetEncoded());
            }
            catch (Exception exception)
            {
                result.AddViolation(exception);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Loads the key and chain from the PKCS#12 file and completes the chain up to a
        /// self-issued certificate from the CA certificates (.crt, .cer, .pem) in caPath.
        /// </summary>
        private static IDataResult<SigningCertificate> LoadSigningCertificate(byte[] signCertificate, string password, string caPath)
        {
            var result = new DataResult<SigningCertificate>();
            try
            {
                var store = LoadPkcs12(signCertificate, password);
                var alias = GetKeyAlias(store);
                // The key entry's chain, leaf first; the loop below only appends to its end.
                var chain = store.GetCertificateChain(alias).Select(entry => entry.Certificate).ToList();

                var parser = new X509CertificateParser();
                // No path or a missing directory means no CA certificates. Only files directly in
                // the directory are read, their extension is matched case-insensitively, and one
                // file may hold several certificates.
                var caCertificates = !string.IsNullOrEmpty(caPath) && Directory.Exists(caPath)
                    ? Directory.GetFiles(caPath).Where(file => CaCertificateExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                        .SelectMany(file => parser.ReadCertificates(File.ReadAllBytes(file))).ToList()
                    : new List<X509Certificate>();

                // Stops at a self-issued certificate. The Contains check below adds each CA at
                // most once, so the loop ends even on a cycle among the CA files.
                while (!chain.Last().IssuerDN.Equivalent(chain.Last().SubjectDN))
                {
                    // Issuers are matched by subject name only; the first match in file listing
                    // order wins.
                    var issuer = caCertificates.FirstOrDefault(ca => ca.SubjectDN.Equivalent(chain.Last().IssuerDN) && !chain.Contains(ca));
                    if (issuer == null)
                    {
                        // A missing issuer leaves a partial chain with a warning, not a violation.
                        Log.Warn("Issuer not found for " + chain.Last().SubjectDN + " in " + caPath);
                        break;
                    }
                    chain.Add(issuer);
                }

                // The key and the chain come from the same alias.
                result.Data = new SigningCertificate(chain.ToArray(), store.GetKey(alias).Key);
            }
            catch (Exception exception)
            {
                result.AddViolation(exception);
                return result;
            }
            return result;
        }

        private static Pkcs12Store LoadPkcs12(byte[] data, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            // A null password is tried as an empty one.
            store.Load(new MemoryStream(data), (password ?? string.Empty).ToCharArray());
            return store;
        }

        private static string GetKeyAlias(Pkcs12Store store)
        {
            // The first alias that holds a key; a store without one throws
            // InvalidOperationException.
            return store.Aliases.First(store.IsKeyEntry);
        }

        #region Log

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
