using System.Drawing;
using System.Drawing.Imaging;
using BrineLia.Common.Enum;
using BrineLia.Common.ExtendedResult;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Fields;

namespace BrineLia.Pdf
{
    public interface IPdfHandler
    {
        IDataResult<Document> ConstructDocument(byte[] documentData);

        IDataResult<Document> AddSignatureField(Document document, SignatureField signatureField);

        /// <summary>
        /// The pad data, certificate, password, CA path, CRL and hash algorithm parameters have the
        /// names and types of PkiHelper.ComputeBiometricCryptogram's.
        /// </summary>
        IDataResult<Document> AddSignatureFieldAndSignDocument(Document document, SignatureField signatureField, Bitmap signatureImage, ImageFormat signatureImageFormat,
            ColorProfile signatureImageColorProfile, string signatureDataFromSignpad, byte[] encryptionCertificate,
            byte[] signCertificate, string signCertificatePassword, string signCertificateCaPath, byte[] signCertificateCrl,
            string contentSigningHashAlgorithm, int pkiSignatureVersion);
    }
}
