/*
 * Holds version strings and persistence directories; CheckAppVersionCompatibility reads and writes
 * it as AppConfig.xml through XmlSerializer.
 */
using System.Xml.Serialization;

namespace BrineLia.WinClient.WinCore
{
    public class DranoTiaWinAppParams
    {
        public string LastUsedVersion { get; set; }
        public string CurrentVersion { get; set; }
        public string ConfigPersistDir { get; set; }
        public string EntityPersistDir { get; set; }
        public string TimeoutPersistDir { get; set; }
    }
}
