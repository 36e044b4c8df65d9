/*
 * Each constant's value is its own identifier, produced by nameof, so renaming a constant also
 * changes the string it yields and any key that has to match it. The names are grouped by topic:
 * workflow file, inter-process communication, templates and server addresses, local file
 * locations, the PDF process, certificate and signing options, signature image rendering, and
 * pressure.
 */
namespace BrineLia.Common.Const
{
    public static class Config
    {
        public const string WorkflowConfigurationFilePath = nameof(WorkflowConfigurationFilePath);

        /// <summary>
        /// Six names for the inter-process settings: a shared memory size, three file names and two
        /// event names.
        /// </summary>
        public const string IpcMaxSharedMemorySize = nameof(IpcMaxSharedMemorySize);
        public const string IpcInputFileName = nameof(IpcInputFileName);
        public const string IpcOutputFileName = nameof(IpcOutputFileName);
        public const string IpcIamHereFileName = nameof(IpcIamHereFileName);
        public const string IpcInputReadyEventName = nameof(IpcInputReadyEventName);
        public const string IpcOutputReadyEventName = nameof(IpcOutputReadyEventName);

        /// <summary>
        /// Names for the templates directory, the server address with its templates zip and config
        /// file addresses, and a local debug switch.
        /// </summary>
        public const string TemplatesRootDir = nameof(TemplatesRootDir);
        public const string DranoTiaServerUrl = nameof(DranoTiaServerUrl);
        public const string DranoTiaServerTemplatesZipFileUrl = nameof(DranoTiaServerTemplatesZipFileUrl);
        public const string DranoTiaServerConfigFileUrl = nameof(DranoTiaServerConfigFileUrl);
        public const string DebugLocalServerOn = nameof(DebugLocalServerOn);

        /// <summary>
        /// Names for local directories, file names and a full config path.
        /// </summary>
        public const string ConfigFileDir = nameof(ConfigFileDir);
        public const string ConfigFileName = nameof(ConfigFileName);
        public const string LastModifiedTemplatesFileName = nameof(LastModifiedTemplatesFileName);
        public const string TemplatesFileDir = nameof(TemplatesFileDir);
        public const string ConfigFileFullPath = nameof(ConfigFileFullPath); 

        public const string PdfProcessPath = nameof(PdfProcessPath);

        /// <summary>
        /// Names for the certificate, hash, signing and revocation settings.
        /// </summary>
        public const string BioEncryptionCertificate = nameof(BioEncryptionCertificate);
        public const string ContentSigningHashAlg = nameof(ContentSigningHashAlg);
        public const string BioUseFakeSignCert = nameof(BioUseFakeSignCert);
        public const string DranoTiaExtKeyUsageOID = nameof(DranoTiaExtKeyUsageOID);
        public const string BioPDFSignVersion = nameof(BioPDFSignVersion);
        public const string BioGraceCRLPeriodMinutes = nameof(BioGraceCRLPeriodMinutes);

        /// <summary>
        /// Names for pen, image size, input and output resolution, pen color and alignment
        /// settings.
        /// </summary>
        public const string MaxPenThickness = nameof(MaxPenThickness);
        public const string FitSignatureSize = nameof(FitSignatureSize);
        public const string ImageWidth = nameof(ImageWidth);
        public const string ImageHeight = nameof(ImageHeight);
        public const string InputXPpi = nameof(InputXPpi);
        public const string InputYPpi = nameof(InputYPpi);
        public const string OutputXPpi = nameof(OutputXPpi);
        public const string OutputYPpi = nameof(OutputYPpi);
        public const string PenColor = nameof(PenColor);
        public const string AlignType = nameof(AlignType);

        public const string MaxPressureLevel = nameof(MaxPressureLevel);
    }
}
