/*
 * Defines constant strings that name application settings, grouped by area: culture, workflow
 * persistence paths and server polling, PDF working directory, signature pad limits, CRL caching,
 * logging, and the transparent-background options for PDF conversion.
 */
namespace Minolin.DranoTia.WinClient.Configuration
{
    /// <summary>
    /// Because these are const fields, C# copies their values into any assembly that uses them at
    /// compile time, so changing a value requires rebuilding those assemblies.
    /// </summary>
    public static class ConfigurationKeys
    {
        public const string ApplicationCulture = "ApplicationCulture";

        #region Workflow Related
        public const string WfEntityPersistPath = "WfEntityPersistPath";
        public const string TimeOutQueuePersistPath = "TimeOutQueuePersistPath";
        public const string ClientConfigPersistPath = "ClientConfigPersistPath";
        public const string ThirdPartyToolsPath = "ThirdPartyToolsPath";
        public const string DranoTiaServerUrl = "DranoTiaServerUrl";
        public const string PollingServiceRegexFilter = "PollingServiceRegexFilter";
        public const string PollingInterval = "PollingInterval";
        #endregion

        #region PDF Processing Related
        public const string PdfWorkingDirectoryPath = "PdfWorkingDirectoryPath";
        #endregion

        #region Signature Pad Related
        public const string MinSignaturePoints = "MinSignaturePoints";
        /// <summary>
        /// The setting name is "MaxPenThickness", without the Float suffix the constant carries, so
        /// configuration entries must use that shorter name.
        /// </summary>
        public const string MaxPenThicknessFloat = "MaxPenThickness";
        #endregion

        #region Ixnezo CRL Caching
        public const string EnableCrlCaching = "EnableCrlCaching";
        public const string UpdateCrlPeriodSec = "UpdateCrlPeriodSec";
        public const string IxnezoCertificateStorePath = "IxnezoCertificateStorePath";
        public const string IxnezoSigningDefaultCrlsFolder = "IxnezoSigningDefaultCrlsFolder";
        /// <summary>
        /// Here too the setting name differs from the constant name: entries must be keyed
        /// "CrlToCdpMappingFileDefault".
        /// </summary>
        public const string CrlToCdpMappingFilePath = "CrlToCdpMappingFileDefault";
        #endregion

        #region Logging
        public const string SignPadLogPathMain = "SignPadLogPathMain";
        #endregion

        #region Pdf Conversion Related
        public const string PodofoTransparentBgAlphaThreshold = "PodofoTransparentBgAlphaThreshold";
        
        /// <summary>
        /// The background colour is split into one key per channel, so red, green and blue each
        /// have their own setting.
        /// </summary>
        public const string PodofoTransparentBgColorRed = "PodofoTransparentBgColorRed";
        public const string PodofoTransparentBgColorGreen = "PodofoTransparentBgColorGreen";
        public const string PodofoTransparentBgColorBlue = "PodofoTransparentBgColorBlue";
        #endregion
    }
}
