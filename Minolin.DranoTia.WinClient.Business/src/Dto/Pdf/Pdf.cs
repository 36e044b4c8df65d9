// ReSharper disable InconsistentNaming
using System;
using System.Collections.Generic;

namespace Minolin.DranoTia.WinClient.Business.Dto.Pdf;

/// <summary>
/// Pdf - class exposes parameters related to signing PDF documents.
/// </summary>
[Serializable]
public class SigningTransactionDto
{
    /// <summary>
    /// Each document carries its own bytes and the signature fields to fill, while the certificates
    /// and password below apply to the whole transaction.
    /// </summary>
    public List<DocumentDto> Documents;
    public byte[] EncryptionCertificate;
    public string PrivateKeyPassword;
    public byte[] SignatureCertificate;
    public string SigningTransactionId;
    public byte[] SigningFormInfo;
}

[Serializable]
public class DocumentDto
{
    public string DocumentId;
    public byte[] Document;
    public List<SignatureDto> Signatures;
    public bool IsSigned;
}

[Serializable]
public class SignatureDto
{
    public string MessageToDisplay = "";
    public SignatureAppearanceDto Appearance;
    public string SignatureFieldName = "";

    /// <summary>
    /// Delegates to the full constructor, so a default instance has an empty message and field name
    /// but a null Appearance.
    /// </summary>
    public SignatureDto()
        : this("", "", null)
    {
    }

    public SignatureDto(string messageToDisplay, string signatureFieldName, SignatureAppearanceDto appearance)
    {
        MessageToDisplay = messageToDisplay;
        SignatureFieldName = signatureFieldName;
        Appearance = appearance;
    }
}

[Serializable]
public class SignatureAppearanceDto
{
    public double Height;
    public string Location = "";
    public double Left;
    /// <summary>
    /// The page defaults to 1 and the string fields to empty rather than null; the position and
    /// size doubles default to zero.
    /// </summary>
    public int Page = 1;
    public string Reason = "";
    public string Signer = "";
    public double Top;
    public double Width;
}
