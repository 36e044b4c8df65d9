/*
 * Verifies a detached CMS signature over the data, then accepts it only if a signer's certificate,
 * as Base64 DER text, appears in a trusted-certificate string. The result holds true on a match;
 * with no match Data stays false and only an error is logged; decode or signature failures become
 * violations. The built-in string is used unless the caller supplies its own.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using BrineLia.Common.ExtendedResult;
using log4net;

namespace BrineLia.Common.Helper
{
  public static class FileSigningHelper
  {
    /// <summary>
    /// Several Base64 certificates joined by a line break and spaces; since matching is a substring
    /// search, each certificate's text must stay unbroken but the separators do not matter.
    /// </summary>
    private const string StrTrustedCerts = "MIIFlzCCBH+gAwIBAgIEQbnJlDANBgkqhkiG9w0BAQUFADByMQswCQYDVQQGEwJDWjEzMDEGA1UECh4qAQwAZQBzAGsA4QAgAHMAcABvAVkAaQB0AGUAbABuAGEAIABhAC4AcwAuMR0wGwYDVQQLHhQAUwBwAHIA4QB2AGEAIABQAEsASTEPMA0GA1UEAxMGQ0FJT0ZGMB4XDTA2MDkyMTEzNTkzOFoXDTExMDUyNTEwMzMxNFowgYoxCzAJBgNVBAYTAkNaMTMwMQYDVQQKHioBDABlAHMAawDhACAAcwBwAG8BWQBpAHQAZQBsAG4AYQAgAGEALgBzAC4xETAPBgNVBAsTCGNlbjI5NTIyMTMwMQYDVQQDHioBDABlAHMAawDhACAAcwBwAG8BWQBpAHQAZQBsAG4AYQAgAGEALgBzAC4wgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAJIcciuNa0Mv7J0rXj5SwB9aJadcjN2XpYXt3jobmS+Bb/O71OXgyk2+6dGsW286iDKCKmSS0p8CGLTjkC6B/7lV4w888XJLzrK0zdTHwuMQIVLAj9j/V4hrT6Qr4HtK8dOfGF3Nv9Qm8FI62FnKr3ocXJQnw3E+lOoGbuk1pG5lAgMBAAGjggKeMIICmjAMBgNVHRMBAf8EAjAAMDwGA1UdEQQ1MDOBD2xsb3JlbmNAY3Nhcy5jeqAgBgorBgEEAYI3FAIDoBIMEGNlbjI5NTIyQGNzaW4uY3owbgYDVR0gBGcwZTBjBgsrgRqVycJuq2cCBDBUMDEGCCsGAQUFBwICMCUaI1NlZSBodHRwOi8vd3d3LmNzaW4uY3ovIGZvciBkZXRhaWxzMB8GCCsGAQUFBwIBFhNodHRwOi8vd3d3LmNzaW4uY3ovMIG0BggrBgEFBQcBAQSBpzCBpDCBoQYIKwYBBQUHMAKGgZRsZGFwOi8vL0NOPUNBSU9GRixDTj1BSUEsQ049UHVibGljJTIwS2V5JTIwU2VydmljZXMsQ049U2VydmljZXMsQ049Q29uZmlndXJhdGlvbixEQz1jc2luLERDPWN6P2NBQ2VydGlmaWNhdGU/YmFzZT9vYmplY3RDbGFzcz1jZXJ0aWZpY2F0aW9uQXV0aG9yaXR5MA4GA1UdDwEB/wQEAwIHgDATBgNVHSUEDDAKBggrBgEFBQcDAzAfBgNVHSMEGDAWgBQzhbJoKuiN7BMW5ABCisKg9DZXKzCBvwYDVR0fBIG3MIG0MIGxoIGuoIGrhoGobGRhcDovLy9DTj1DQUlPRkYsQ049Q0FJT0ZGLENOPUNEUCxDTj1QdWJsaWMlMjBLZXklMjBTZXJ2aWNlcyxDTj1TZXJ2aWNlcyxDTj1Db25maWd1cmF0aW9uLERDPWNzaW4sREM9Y3o/Y2VydGlmaWNhdGVSZXZvY2F0aW9uTGlzdD9iYXNlP29iamVjdENsYXNzPWNSTERpc3RyaWJ1dGlvblBvaW50MB0GA1UdDgQWBBTYkNAVgOy8F+RCrLaMuRSgHYKEdjANBgkqhkiG9w0BAQUFAAOCAQEAV/nV+Jf3oax8rcyybhbRNq7kIG8OhfB0rZ8q8DRlGxDFQEO9+PpRjOpkDiSV4XiEKI3sD5n1QfhvGW3/VIfPujop/A3XVUhPnZtAj3HjTaOE+bFfKl8bK+9apG4UQc159nizZ6EThGFRIKk0uDRdhhFrR3ErJIfMI8oZ0+c9IZ/ti/hTx6zvdy5S0RGnLKAYP2N0YFAl3F3vI+aindpB4J5xNdkltaWCvSeCAlk8PEOzOEBJaOmSb7rbk6z7haebgtm9JPEtT1Wf3QXz6Cu6XJHZpxk7NcI73t2fEsKRprsKi6iv0BvBHN0niwIlU/f+g2266YMpqFwTTqAWO86MAw==\r\n                                                 MIIFIDCCBAigAwIBAgICB5MwDQYJKoZIhvcNAQELBQAwUzELMAkGA1UEBhMCQ1oxHjAcBgNVBAoTFUNlc2thIHNwb3JpdGVsbmEgYS5zLjETMBEGA1UECxMKU3ByYXZhIFBLSTEPMA0GA1UEAxMGQ1NFU0MxMB4XDTEyMTAxNTEzMDMyMloXDTE3MTAxNDEzMDMyMlowbDELMAkGA1UEBhMCQ1oxITAfBgNVBAoMGMSMZXNrw6Egc3BvxZlpdGVsbmEgYS5zLjEXMBUGA1UECwwOS0NQIFByb3N0xJtqb3YxITAfBgNVBAMMGMSMZXNrw6Egc3BvxZlpdGVsbmEgYS5zLjCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAKhblcmIcu0MHrfnCznjmcmm6QD75PwvAJ3trpW+CbmCmECeNrf51l9G/Ziq/ecGMB8yZhSvoHE0aSu6D49uoJMcIb+/kcPwgJUEMfwd4Or0I5mMjHyGHeF9KT9FJ/uMFBCwZoUliNRQArTqNmNnbPlTBzyVoDAWx4xwba1OxP5YunsDQH2Qgoq2PqVYyOgRTWFJnOiTTvVVHWsuluFjpwjHoEdrkbIdMnTYVVMnnH2UJj/g4Pf1neZAVynBZ7oo61u1eTkeNUuHdagVnvrcMzRgz3B9wlXN4XAXI+0ieNu9uzaHrU8eUeXuipTt9IZRdj1hRIv32Kz/5xtgLWGYls8CAwEAAaOCAeMwggHfMAwGA1UdEwEB/wQCMAAwNQYDVR0RBC4wLIEQc2VydmlzMjRAY3Nhcy5jeqAYBgorBgEEAYI3FAIDoAoMCGV4dDkxMDE2MHMGA1UdIARsMGowaAYMK4EalcnCbqtnAwMCMFgwMwYIKwYBBQUHAgIwJxolU2VlIGh0dHA6Ly93d3cuY3Nhcy5jei9jcCBmb3IgZGV0YWlsczAhBggrBgEFBQcCARYVaHR0cDovL3d3dy5jc2FzLmN6L2NwMDkGCCsGAQUFBwEBBC0wKzApBggrBgEFBQcwAoYdaHR0cDovL3d3dy5jc2FzLmN6L2NzZXNjMS5jZXIwDgYDVR0PAQH/BAQDAgeAMBMGA1UdJQQMMAoGCCsGAQUFBwMDMB8GA1UdIwQYMBaAFM7qrrupvDqPB91ohX0Cb5num00cMIGCBgNVHR8EezB5MCOgIaAfhh1odHRwOi8vd3d3LmNzYXMuY3ovY3Nlc2MxLmNybDAooCagJIYiaHR0cDovL3BraXd3d2UxLmNzYXMuY3ovY3Nlc2MxLmNybDAooCagJIYiaHR0cDovL3BraXd3d2UyLmNzYXMuY3ovY3Nlc2MxLmNybDAdBgNVHQ4EFgQUhTTzKXzAoggcXKSug/acBazj330wDQYJKoZIhvcNAQELBQADggEBALkZvKVwvJm2xR/QCpFNX3O6DkQo8/VvHZI6NbLdoH3O6B1MRXxg+LloaDMdS/Zxzl/gxyOUVV4KphXcPSX8RezibRPEFVxszXihZwhUVGaWim60b67P80EH7ff7JplDP8VIT0Oo7mrtF5G4ZOH0m7/Ort4L4TmVgbNU+EwSjPAvYp4lU4YAdTPrJ16sgMRCq7DgdoNIPGuH4yQaNhzsWHARavOllaFTD+PDEtqe4r2lIwfH7Q/ROOrzl3F+E0Hja0RGfUJ4C4m1mg2BvnGkD+DwGG2REevV62P8J/24MXOwXP2hKZG9oJRA2E5NiDgz06xvWEwBmIqrWaJJtX8w7hk=";

    public static IDataResult<bool> VerifySignature(byte[] dataToVerify, byte[] signatureData, string trustedCert = null)
    {
      IDataResult<bool> result = new DataResult<bool>();
      // The logger is fetched on each call.
      ILog log = LogManager.GetLogger(typeof(FileSigningHelper));
      try
      {
        log.Debug("Checking message signature");

        // true marks the signature as detached, so Decode pairs signatureData with the content
        // supplied here.
        SignedCms signedcms = new SignedCms(new ContentInfo(dataToVerify), true);
        signedcms.Decode(signatureData);
        // true checks the signatures only, skipping chain building and validity periods; trust
        // comes solely from the string match below. A bad signature throws and becomes a
        // violation.
        signedcms.CheckSignature(true);

        log.Debug("Message signature is OK");

        log.Debug("Checking message certificates");
        // The first signer whose certificate matches ends the search; signers without an embedded
        // certificate are skipped.
        foreach (SignerInfo signerInfo in signedcms.SignerInfos)
        {
          X509Certificate2 certificate = signerInfo.Certificate;
          if (certificate == null)
          {
            continue;
          }

          // The DER export is Base64-encoded so it can be matched as text against the trusted
          // string.
          string certificateString = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
          log.Debug($"Signature certificate: subject {certificate.SubjectName} / serial {certificate.GetSerialNumberString()} / issuer {certificate.IssuerName} / cert string {certificateString}");
          // Contains lets a single string hold several trusted certificates.
          if ((trustedCert ?? StrTrustedCerts).Contains(certificateString))
          {
            log.Debug("Certificate is OK");
            result.Data = true;
            return result;
          }
        }

        // No violation is added here, so callers must check Data, not only violations.
        log.Error("None of the certificates was verified");
      }
      catch (Exception exc)
      {
        result.AddViolation(exc, true);
      }

      return result;
    }
  }


}
