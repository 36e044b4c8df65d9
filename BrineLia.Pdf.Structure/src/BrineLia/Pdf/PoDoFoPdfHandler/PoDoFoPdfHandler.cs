/*
 * Reads a PDF's pages and form fields through the native PoDoFoBridge into the Document model, and
 * adds or signs signature fields. ConstructDocument parses the bridge's JSON dynamically and
 * builds Page objects first, then Field objects that point at those pages. Signing prepares the
 * signature image and a biometric cryptogram, then packs them after the PDF bytes in one buffer,
 * and describes each block's offset and length in a JSON string. The native calls call back into
 * SignPkcs7Data and GetPdfDataCallback, which share the instance fields _pkSignature,
 * _signingCertificateChain and _outputPdf. Those fields must be set before the native call and
 * read after it.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Dynamic;
using System.IO;
using BrineLia.Common;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Pdf.Structure;
using BrineLia.Pdf.Structure.Fields;
using BrineLia.Common.Enum;
using BrineLia.Common.Extensions;
using BrineLia.Pki;
using BrineLia.Pki.Cryptography;
using log4net;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;

namespace BrineLia.Pdf.PoDoFoPdfHandler
{
	public partial class PoDoFoPdfHandler : IPdfHandler
	{
		/// <summary>
		/// Property names looked up in each page's JSON; these four boxes are optional, while
		/// MediaBox is read without a check.
		/// </summary>
		private const string CropBox = "CropBox";
		private const string ArtBox = "ArtBox";
		private const string BleedBox = "BleedBox";
		private const string TrimBox = "TrimBox";

		private readonly ILog _logger;
		/// <summary>
		/// Nullable so the parameterless constructor can leave all four unset;
		/// ConstructInputPoDoFoJson adds TransparentColor and AlphaThreshold only when all four
		/// have values.
		/// </summary>
		private readonly int? _transparentBgPodofoColorRed;
		private readonly int? _transparentBgPodofoColorGreen;
		private readonly int? _transparentBgPodofoColorBlue;
		private readonly int? _alphaThreshold;

		/// <summary>
		/// Written only by GetPdfDataCallback while a native call runs; the signing and field
		/// methods read it afterwards as their output PDF.
		/// </summary>
		private byte[] _outputPdf;
		/// <summary>
		/// Built just before SignPdf and read by SignPkcs7Data when the native side asks for the
		/// PKCS#7 signature.
		/// </summary>
		private PrivateKeySignature _pkSignature;

		/// <summary>
		/// Sets all four color and threshold values, so the signing JSON from this instance carries
		/// the transparent-color output variant.
		/// </summary>
		public PoDoFoPdfHandler(int transparentBgPodofoColorRed, int transparentBgPodofoColorGreen, int transparentBgPodofoColorBlue, int alphaThreshold)
		{
			_transparentBgPodofoColorRed = transparentBgPodofoColorRed;
			_transparentBgPodofoColorGreen = transparentBgPodofoColorGreen;
			_transparentBgPodofoColorBlue = transparentBgPodofoColorBlue;
			_alphaThreshold = alphaThreshold;

			_logger = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// Leaves the color and threshold fields null, so the signing JSON omits TransparentColor
		/// and AlphaThreshold.
		/// </summary>
		public PoDoFoPdfHandler()
		{
			_logger = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// Returns at the first page or field that fails, with that violation and no Data. Any
		/// exception, including a duplicate field name, becomes a violation of the whole result.
		/// </summary>
		public IDataResult<Document> ConstructDocument(byte[] documentData)
        {
            DataResult<Document> result = new DataResult<Document>();
            List<Page> documentPages = new List<Page>();
            Dictionary<string, Field> documentFields = new Dictionary<string, Field>();
            try
            {
                var podofoJson = PoDoFoBridge.GetPdfInfo(documentData, documentData.Length);
                // Newlines are replaced so the JSON fits on one log line.
                _logger.Debug("PoDoFo.GetPdfInfo() json: " + podofoJson.Replace(Environment.NewLine, " "));
                // Deserialized as ExpandoObject, so nested objects stay ExpandoObject and arrays
                // become lists; CreateNewPage depends on this for its `as ExpandoObject` checks.
                dynamic documentInfo = JsonConvert.DeserializeObject<ExpandoObject>(podofoJson);
                // Page order is 1-based while the list index is 0-based; for three pages, orders
                // 1, 2 and 3 read Pages[0], Pages[1] and Pages[2].
                for (var i = 1; i <= documentInfo.Pages.Count; i++)
                {
                    var createdPage = CreateNewPage(i, documentInfo.Pages[i - 1]);
                    if (createdPage.HasViolations)
                    {
                        result.AddViolation(createdPage);
                        return result;
                    }
                    documentPages.Add(createdPage.Data);
                }

                // The bridge always sends Fields; it is empty when the PDF has no form fields.
                if (documentInfo.Fields != null)
                {
                    for (int i = 0; i < documentInfo.Fields.Count; i++)
                    {
                        // Pages are built first because each field looks up its page in
                        // documentPages by order.
                        var createdField = CreateNewField(documentInfo.Fields[i], documentPages);
                        // A field of type None or of a type the client doesn't know is left out.
                        if (createdField == null)
                        {
                            continue;
                        }
                        if (createdField.HasViolations)
                        {
                            result.AddViolation(createdField);
                            return result;
                        }
                        // Dictionary.Add throws on a repeated field name, and the outer catch
                        // turns that into a violation of the whole document.
                        documentFields.Add(documentInfo.Fields[i].Name, createdField.Data);
                    }
                }
                // Reached only when every page and every kept field was built without a violation.
                result.Data = new Document(documentData, documentPages, documentFields);
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// A missing MediaBox throws, and the exception becomes a violation. Each of the other four
        /// boxes stays null when its key is absent from the page JSON.
        /// </summary>
        private IDataResult<Page> CreateNewPage(int pageOrder, dynamic data)
        {
            DataResult<Page> result = new DataResult<Page>();
            try
            {
                var mediaBox = new Box(data.MediaBox.LLX, data.MediaBox.LLY, data.MediaBox.URX, data.MediaBox.URY);
                Box cropBox = null;
                // Checks the page's JSON keys, because reading an absent member of a dynamic
                // ExpandoObject would throw.
                if ((data as ExpandoObject).HasAttribute(CropBox))
                    cropBox = new Box(data.CropBox.LLX, data.CropBox.LLY, data.CropBox.URX, data.CropBox.URY);
                Box artBox = null;
                if ((data as ExpandoObject).HasAttribute(ArtBox))
                    artBox = new Box(data.ArtBox.LLX, data.ArtBox.LLY, data.ArtBox.URX, data.ArtBox.URY);
                Box bleedBox = null;
                if ((data as ExpandoObject).HasAttribute(BleedBox))
                    bleedBox = new Box(data.BleedBox.LLX, data.BleedBox.LLY, data.BleedBox.URX, data.BleedBox.URY);
                Box trimBox = null;
                if ((data as ExpandoObject).HasAttribute(TrimBox))
                    trimBox = new Box(data.TrimBox.LLX, data.TrimBox.LLY, data.TrimBox.URX, data.TrimBox.URY);
                // The Page constructor takes crop, bleed, trim, art in that order, which differs
                // from the order the boxes are read above.
                result.Data = new Page(pageOrder, mediaBox, cropBox, bleedBox, trimBox, artBox);
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns null for type None or an unlisted type, which ConstructDocument skips. The reads
        /// before the try are not caught here: a missing property or failed cast throws to
        /// ConstructDocument's catch.
        /// </summary>
        private IDataResult<Field> CreateNewField(dynamic fieldData, IList<Page> documentPages)
        {
            DataResult<Field> result = new DataResult<Field>();
            int page = (int)fieldData.Page.Order;
            string name = (string)fieldData.Name;
            // Explicit int casts of the JSON numbers; a fractional coordinate such as 72.9 becomes
            // 72.
            int left = (int)fieldData.Position.LLX;
            int top = (int)fieldData.Position.URY;
            int bottom = (int)fieldData.Position.LLY;
            int right = (int)fieldData.Position.URX;
            try
            {
                // ToString makes the switch work whatever .NET type the JSON value was
                // deserialized to.
                switch ((string)fieldData.Type.ToString())
                {
                    case "TextField":
                        // The page order is 1-based; an order outside the page list throws here
                        // and is returned as a violation.
                        result.Data = new TextField(name, documentPages[page - 1], PositionToBox(left, bottom, right, top));
                        break;
                    case "PushButton":
                        result.Data = new PushButtonField(name, documentPages[page - 1], PositionToBox(left, bottom, right, top));
                        break;
                    case "CheckBox":
                        result.Data = new CheckBoxField(name, documentPages[page - 1], PositionToBox(left, bottom, right, top));
                        break;
                    case "Combo":
                        result.Data = new ComboField(name, documentPages[page - 1], PositionToBox(left, bottom, right, top));
                        break;
                    case "Signature":
                        // IsSigned comes from the bridge JSON; an absent value makes the cast
                        // throw, which becomes a violation.
                        result.Data = new SignatureField(name, documentPages[page - 1],
                            PositionToBox(left, bottom, right, top), (bool)fieldData.IsSigned, "");
                        break;
                    case "None":
                    default:
                        return null;
                }
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Parameter order follows Box's lower-left then upper-right corners, so left/bottom map to
        /// LLX/LLY and right/top to URX/URY.
        /// </summary>
        private Box PositionToBox(int left, int bottom, int right, int top)
        {
            return new Box(left, bottom, right, top);
        }

        /// <summary>
        /// Turns the image into bytes, computes the cryptogram, packs everything into
        /// signingBuffer, builds the JSON and calls SignPdf. On success the input document and
        /// field are updated in place; each failure returns early with a violation.
        /// </summary>
        public IDataResult<Document> AddSignatureFieldAndSignDocument(Document document, SignatureField signatureField, Bitmap signatureImage, ImageFormat signatureImageFormat, 
													ColorProfile signatureImageColorProfile, string signatureDataFromSignpad, byte[] encryptionCertificate, 
													byte[] signCertificate, string signCertificatePassword, string signCertificateCaPath, byte[] signCertificateCrl,
													string contentSigningHashAlgorithm, int pkiSignatureVersion)
        {
            DataResult<Document> result = new DataResult<Document>();
            try
            {
                var documentData = document.DocumentData;
				// The returned Data is the caller's own Document object, so a successful sign
				// replaces its DocumentData.
				result.Data = document;

				byte[] signatureImageBytes;
				// Transparent pixels become white before resizing. Both intermediate bitmaps are
				// disposed once the encoded bytes are taken.
				using (Bitmap tempBitmap = BitmapHelper.TranslateTransparentColor(signatureImage, Color.White))
				{
					using (Bitmap resizedSigImage = BitmapHelper.ResizeImage(tempBitmap, signatureField.Width, signatureField.Height))
					{
						// The resized bitmap is encoded in the requested format, then converted to
						// the requested pixel format and color profile.
						var signatureImageResult = BitmapHelper.SetImagePixelFormat(BitmapHelper.ConvertToBytes(resizedSigImage, signatureImageFormat), signatureImageFormat, signatureImageColorProfile);
						if (signatureImageResult.HasViolations)
						{
							result.MergeViolations(signatureImageResult);
							return result;
						}

						signatureImageBytes = signatureImageResult.Data;
					}
				}

				// The cryptogram covers the unsigned document bytes together with the signpad data
				// and the final image bytes.
				var cryptogramResult = PkiHelper.ComputeBiometricCryptogram(documentData, signatureDataFromSignpad, signatureImageBytes, encryptionCertificate, signCertificate, signCertificatePassword, signCertificateCaPath, signCertificateCrl, contentSigningHashAlgorithm);
				if (cryptogramResult.HasViolations)
				{
					result.MergeViolations(cryptogramResult);
					return result;
				}

				var cryptogram = cryptogramResult.Data;

                // Text naming the whole original PDF as a byte range; a 1000-byte document gives
                // "0-999".
                var hashRangeBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("0-{0}", (document.DocumentData.Length - 1)));
				// Decimal text of the version; version 2 gives the single byte "2".
				var sigSignatureContentVersionBytes = System.Text.Encoding.UTF8.GetBytes(pkiSignatureVersion.ToString());

                // Sized exactly for the six blocks copied below, so no gap or overlap is left
                // between them.
                var signingBuffer = new byte[documentData.Length + signatureImageBytes.Length + hashRangeBytes.Length + cryptogram.EncryptedBioData.Length + cryptogram.BioDataSignature.Length + sigSignatureContentVersionBytes.Length];

				var poDoFoDateTimeResult = GetPoDoFoSignatureDateTimeFormat();
				if (poDoFoDateTimeResult.HasViolations)
				{
					result.AddViolation(poDoFoDateTimeResult.GetViolations(), true);
					return result;
				}

				var poDoFoDateTime = poDoFoDateTimeResult.Data;
                
                // The buffer layout is: PDF, image, content version, hash range, bio-data
                // signature, encrypted bio data. For a 1000-byte PDF, a 500-byte image, version
                // "2" and range "0-999", the offsets are 1500, 1501 and 1506. The encrypted data
                // starts at 1506 plus the signature length.
                Buffer.BlockCopy(document.DocumentData, 0, signingBuffer, 0, document.DocumentData.Length);
                Buffer.BlockCopy(signatureImageBytes, 0, signingBuffer, document.DocumentData.Length, signatureImageBytes.Length);
                var currentOffset = documentData.Length + signatureImageBytes.Length;
                Buffer.BlockCopy(sigSignatureContentVersionBytes, 0, signingBuffer, currentOffset, sigSignatureContentVersionBytes.Length);
                // The hash range string follows the content version bytes.
                var hashRangeOffset = currentOffset + sigSignatureContentVersionBytes.Length;
                Buffer.BlockCopy(hashRangeBytes, 0, signingBuffer, hashRangeOffset, hashRangeBytes.Length);
                var sigSignatureContentOffset = hashRangeOffset + hashRangeBytes.Length;
                Buffer.BlockCopy(cryptogram.BioDataSignature, 0, signingBuffer, sigSignatureContentOffset, cryptogram.BioDataSignature.Length);
                var sigSignatureContentDataOffset = sigSignatureContentOffset + cryptogram.BioDataSignature.Length;
                Buffer.BlockCopy(cryptogram.EncryptedBioData, 0, signingBuffer, sigSignatureContentDataOffset, cryptogram.EncryptedBioData.Length);

                var getPdfData = new PoDoFoBridge.GetPdfData(GetPdfDataCallback);
                var signPkcs7Data = new PoDoFoBridge.SignPKCS7Data(SignPkcs7Data);

                // Both values must be set before SignPdf, because SignPkcs7Data reads them from
                // within the native call.
                _signingCertificateChain = cryptogram.SigningCertificate.SignChain;
                _pkSignature = new PrivateKeySignature(cryptogram.SigningCertificate.PkParams, contentSigningHashAlgorithm);
                // currentOffset is passed as signatureTypeVersionOffset, and the image byte count
                // as signatureImageLength, which becomes ReservedSize.
                var jsonResult = ConstructInputPoDoFoJson(document, signatureField, poDoFoDateTime, currentOffset, sigSignatureContentVersionBytes.Length, sigSignatureContentOffset, sigSignatureContentDataOffset, cryptogram, hashRangeOffset, hashRangeBytes.Length, signatureImageBytes.Length);
                if (jsonResult.HasViolations)
	            {
					result.MergeViolations(jsonResult);
		            return result;
	            }

                // _outputPdf is filled by GetPdfDataCallback during SignPdf; it is null when the
                // callback failed.
                if (PoDoFoBridge.SignPdf(jsonResult.Data, signingBuffer, signingBuffer.Length, signPkcs7Data, getPdfData) && _outputPdf != null)
                {
                    // The caller's SignatureField is marked signed only on success.
                    signatureField.IsSigned = true;
                    result.Data.DocumentData = _outputPdf;
                }
                else
                {
                    result.AddViolation("An unknown error occurred during signing the document using PoDoFo. Check PoDoFo logs for more details", true);
                    return result;
                }
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Native callback: it signs the byte range handed over by the PDF library and writes a
        /// detached PKCS#7 blob into the caller's buffer. It returns false on any failure, and when
        /// the signature is longer than the incoming signatureLength, the size of the native buffer.
        /// </summary>
        private bool SignPkcs7Data(IntPtr data, int dataLength, IntPtr signature, ref int signatureLength)
        {
            try
            {
                byte[] dataBytes = new byte[dataLength];
                // The native bytes are copied into a managed array because the PKCS#7 helper reads
                // from a MemoryStream.
                Marshal.Copy(data, dataBytes, 0, dataLength);

                var result = PkiHelper.PrepareDetachedPKCS7(new MemoryStream(dataBytes), _pkSignature, _signingCertificateChain);
                if (result.HasViolations || result.Data.Length > signatureLength)
                {
                    return false;
                }
                // Copied only after the length check above, so no more than signatureLength bytes
                // are written to the native buffer.
                Marshal.Copy(result.Data, 0, signature, result.Data.Length);
                signatureLength = result.Data.Length;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Native callback that receives the written PDF, which starts at data_offset in outputData.
        /// Exceptions must not cross the native boundary, so a failure is logged and leaves
        /// _outputPdf null, which the callers report as an error.
        /// </summary>
        private void GetPdfDataCallback(string json, IntPtr outputData, int outputDataLength)
        {
            // The JSON's PDF.data_offset and PDF.data_length locate the written PDF; offset 16 and
            // length 2048 copy bytes 16 through 2063.
            try
            {
                dynamic retPdfJsonInfo = JsonConvert.DeserializeObject<ExpandoObject>(json);
                var pdfLength = (int)retPdfJsonInfo.PDF.data_length;
                var pdfOffset = (int)retPdfJsonInfo.PDF.data_offset;

                _outputPdf = new byte[pdfLength];
                Marshal.Copy(IntPtr.Add(outputData, pdfOffset), _outputPdf, 0, pdfLength);
            }
            catch (Exception exception)
            {
                _logger.Error("Reading the PDF written by PoDoFo failed", exception);
                _outputPdf = null;
            }
        }

        /// <summary>
        /// Adds an empty signature field and returns the PDF written by the bridge. This method has
        /// no try/catch, so exceptions reach the caller rather than becoming violations.
        /// </summary>
        public IDataResult<Document> AddSignatureField(Document document, SignatureField signatureField)
        {
            DataResult<Document> result = new DataResult<Document>();
            result.Data = document;
            // Page is sent 0-based. Position holds both corners here, whereas the signing JSON
            // sends lower-left plus width and height.
            var param = new
            {
                Document = new
                {
                    From = 0,
                    Length = document.DocumentData.Length
                },
                Field = new
                {
                    Page = signatureField.Page.Order - 1,
                    Position = new[] { (int)signatureField.Position.LLX, (int)signatureField.Position.LLY, (int)signatureField.Position.URX, (int)signatureField.Position.URY },
                    Name = signatureField.Name
                }
            };
            var getPdfData = new PoDoFoBridge.GetPdfData(GetPdfDataCallback);
            // The bridge hands back the new PDF through GetPdfDataCallback, which sets _outputPdf
            // before this check.
            if (PoDoFoBridge.AddEmptySignatureField(JsonConvert.SerializeObject(param), document.DocumentData, document.DocumentData.Length, getPdfData) && _outputPdf != null)
                result.Data.DocumentData = _outputPdf;
            else
            {
                result.AddViolation("Unknown error occurred during creating empty field using PoDoFo. Check PoDoFo logs for more details", true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Delegates to AddSignatureFieldAndSignDocument and copies its violations or Data into a
        /// new result, so the signed document is the same object passed in.
        /// </summary>
        public IDataResult<Document> SignSignatureField(Document document, SignatureField signatureField, Bitmap signatureImage,
			ImageFormat signatureImageFormat, ColorProfile signatureImageColorProfile, string signatureDataFromSignpad,
			byte[] encryptionCertificate, byte[] signCertificate, string signCertificatePassword, string signCertificateCaPath, byte[] signCertificateCrl,
			string contentSigningHashAlgorithm, int pkiSignatureVersion)
        {
            DataResult<Document> result = new DataResult<Document>();
            try
            {
                var signedDocument = AddSignatureFieldAndSignDocument(document, signatureField, signatureImage, signatureImageFormat, signatureImageColorProfile, signatureDataFromSignpad, encryptionCertificate, signCertificate, signCertificatePassword, signCertificateCaPath, signCertificateCrl, contentSigningHashAlgorithm, pkiSignatureVersion);
                if (signedDocument.HasViolations)
                {
                    result.MergeViolations(signedDocument);
                    return result;
                }

                result.Data = signedDocument.Data;
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Each part below 10 gets a leading zero, so month 3 becomes "03" while 11 stays "11". The
        /// year is not padded. The zone offset "+01:00" becomes "+01'00", and the format adds the
        /// closing quote.
        /// </summary>
        private IDataResult<string> GetPoDoFoSignatureDateTimeFormat()
        {
            DataResult<string> result = new DataResult<string>();
            try
            {
                // Builds a PDF date string such as D:20240305091502+01'00' for 5 March, 09:15:02 in
                // a zone one hour ahead of UTC; the offset is the local zone's. DateTime.Now is read
                // separately for each part, so a value can straddle a second or day boundary.
                result.Data = string.Format("D:{0}{1}{2}{3}{4}{5}{6}'",
                    DateTime.Now.Year,
                    DateTime.Now.Month.ToString().Length == 1
                        ? string.Format("0{0}", DateTime.Now.Month)
                        : DateTime.Now.Month.ToString(),
                    DateTime.Now.Day.ToString().Length == 1 ? string.Format("0{0}", DateTime.Now.Day) : DateTime.Now.Day.ToString(),
                    DateTime.Now.Hour.ToString().Length == 1 ? string.Format("0{0}", DateTime.Now.Hour) : DateTime.Now.Hour.ToString(),
                    DateTime.Now.Minute.ToString().Length == 1 ? string.Format("0{0}", DateTime.Now.Minute) : DateTime.Now.Minute.ToString(),
                    DateTime.Now.Second.ToString().Length == 1 ? string.Format("0{0}", DateTime.Now.Second) : DateTime.Now.Second.ToString(),
                    DateTime.Now.ToString("zzz").Replace(':', '\'')
                );
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Builds the JSON that SignPdf receives. Document and Output say how many leading bytes of
        /// signingBuffer are the PDF, and CustomValues point at the other blocks by offset and
        /// length.
        /// </summary>
        private IDataResult<string> ConstructInputPoDoFoJson(Document document, SignatureField signatureField, string poDoFoDateTime, 
                                                            int signatureTypeVersionOffset, int signatureTypeVersionLength, 
                                                            int sigSignatureContentOffset, int sigSignatureContentDataOffset,
                                                            BiometricCryptogram cryptogram, int hashRangeOffset, int hashRangeLength, int signatureImageLength)
        {
            DataResult<string> result = new DataResult<string>();
            try
            {
                dynamic output;
                // The transparent-color variant is used only when all four values are set, which
                // only the four-argument constructor does.
                if (_alphaThreshold != null && _transparentBgPodofoColorBlue != null && _transparentBgPodofoColorGreen != null && _transparentBgPodofoColorRed != null)
                    output = new
                    {
                        Rect = new[] { 0, 0, (int)signatureField.Width, (int)signatureField.Height },
                        TransparentColor = new[] {_transparentBgPodofoColorRed,
                                                  _transparentBgPodofoColorGreen,
                                                  _transparentBgPodofoColorBlue},
                        AlphaThreshold = _alphaThreshold,
                        DataLength = document.DocumentData.Length,
                        ReservedSize = signatureImageLength
                    };
                else
                    output = new
                    {
                        Rect = new[] { 0, 0, (int)signatureField.Width, (int)signatureField.Height },
                        DataLength = document.DocumentData.Length,
                        ReservedSize = signatureImageLength
                    };

                // Field.Position here is lower-left corner plus width and height, and Page is
                // 0-based.
                dynamic parameters = new
                {
                    Document = new
                    {
                        From = 0,
                        Length = document.DocumentData.Length
                    },
                    Field = new
                    {
                        Page = signatureField.Page.Order - 1,
                        Position = new[] { (int)signatureField.Position.LLX, (int)signatureField.Position.LLY, (int)signatureField.Width, (int)signatureField.Height },
                        Name = signatureField.Name,
                        Module = "PRIBENIA/DranoTiaClient",
                        Version = poDoFoDateTime,
                        ComplexXmp = 4096
                    },
                    CustomValues = new
                    {
                        Values = new[]
                        {
                            new {Name = "X_CONTENT_VERSION", Offset = signatureTypeVersionOffset, Length = signatureTypeVersionLength },
                            new {Name = "X_CONTENT_SIG_SIGNATURE", Offset = sigSignatureContentOffset, Length = cryptogram.BioDataSignature.Length },
                            new {Name = "X_HASH_RANGE", Offset = hashRangeOffset, Length = hashRangeLength },
                            new {Name = "X_CONTENT_SIG_SIGNATURE_DATA", Offset = sigSignatureContentDataOffset, Length = cryptogram.EncryptedBioData.Length }
                        }
                    },
                    Output = new[] { output }
                };
                // Any exception from building or serializing the parameters becomes a violation,
                // and SignPdf is never called.
                result.Data = JsonConvert.SerializeObject(parameters);
            }
            catch (Exception exception)
            {
                result.AddViolation(exception, true);
                return result;
            }
            return result;
        }
    }
}
