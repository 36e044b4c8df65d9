/*
 * Supplies certificate revocation lists for the distribution point URLs of a certificate. It
 * either downloads them on each request or, with caching on, serves them from CRL files in the
 * certificate store that a timer keeps refreshing. Start calls FileStorageHelper.UpdateDirectory,
 * starts a one-shot timer and runs the first refresh. Each refresh reads the XML file that maps
 * CRL file names to CDP URLs, downloads each CRL, writes it to its file and records the URL in
 * shared concurrent maps. GetCrl checks those maps, prefers a cached CRL whose URL was just
 * refreshed, falls back to a download, and uses a stale cached file only as a last resort. The
 * timer's refresh and GetCrl can run on different threads, which is why the shared state is held
 * in concurrent dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Xml;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Common.SplashScreen;
using log4net;

namespace BrineLia.Pki.CrlManager
{
    public class CrlManager : ICrlManager
    {
        /// <summary>
        /// When false, Start creates no timer and GetCrl downloads every CRL without touching the
        /// cache maps.
        /// </summary>
        private readonly bool _enableCrlCaching;
        /// <summary>
        /// Refresh interval in seconds; Start turns it into milliseconds, so 600 gives 600000. The
        /// timer rejects a zero or negative interval, and Start reports that as a violation.
        /// </summary>
        private readonly int _updatePeriod;
        /// <summary>
        /// Folder that holds both the mapping file and the cached CRL files; every fileName in the
        /// mapping file is resolved against it.
        /// </summary>
        private readonly string _certificateStorePath;
        private readonly string _crlToCdpMappingFilePath;
        private readonly string _defaultCrlsStorePath;
        /// <summary>
        /// Created only when caching is enabled; Timer_Elapsed restarts it after each refresh.
        /// </summary>
        private Timer _crlRefreshTimer;

        //url -> filepath
        private readonly ConcurrentDictionary<string, string> _mapCrlUrls = new ConcurrentDictionary<string, string>();
        //filename -> filepath
        private readonly ConcurrentDictionary<string, string> _mapCrlFiles = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Used as a set, with the value equal to the key, of URLs whose download failed; GetCrl
        /// does not download these again. Every refresh clears it first, so a failed URL is retried
        /// after the next refresh.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _listUnavailableUrls = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Used as a set of URLs whose last refresh download succeeded; the value is always 1.
        /// GetCrl treats a cached CRL as current only when its URL is here, and a failed refresh
        /// removes the URL again.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _listUpdatedUrls = new ConcurrentDictionary<string, int>();

        public CrlManager(bool enableCrlCaching, int updatePeriod, string certificateStorePath, string crlToCdpMappingFilePath, string defaultCrlsStorePath)
        {
            _enableCrlCaching = enableCrlCaching;
            _updatePeriod = updatePeriod;
            _certificateStorePath = certificateStorePath;
            // The mapping file name is taken relative to the store, so a store of C:\certs and
            // crlmap.xml give C:\certs\crlmap.xml; a rooted mapping path is returned by
            // Path.Combine unchanged.
            _crlToCdpMappingFilePath = Path.Combine(certificateStorePath, crlToCdpMappingFilePath);
            _defaultCrlsStorePath = defaultCrlsStorePath;
        }

        /// <summary>
        /// The timer runs with AutoReset off and is restarted only after UpdateCrls ends, so
        /// refreshes never overlap and each period counts from the end of the previous refresh. A
        /// refresh that throws still restarts the timer.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                UpdateCrls();
            }
            finally
            {
                _crlRefreshTimer.Start();
            }
        }

        /// <summary>
        /// Reads CrlList/Crl elements, each with a fileName attribute and Cdp children carrying a
        /// url attribute, and for each Crl tries its Cdp URLs in document order until one download
        /// succeeds. A missing or malformed mapping file throws to the caller.
        /// </summary>
        private void UpdateCrls()
        {
            var xDoc = new XmlDocument();
            xDoc.Load(_crlToCdpMappingFilePath);
            var xNodes = xDoc.SelectNodes("CrlList/Crl");

            // Cleared before the pass, so only failures seen in this pass remain marked.
            _listUnavailableUrls.Clear();

            if (xNodes != null)
                foreach (XmlElement node in xNodes)
                {
                    foreach (XmlElement cdpNode in node)
                    {
                        var crlUrl = cdpNode.Attributes["url"].InnerText;

                        // A failed download shows up as violations or null data, not as an
                        // exception.
                        var crlResult = PkiHelper.GetCrl(crlUrl, false);
                        
                        bool updated = true;

                        if (crlResult.HasViolations || crlResult.Data == null)
                        {
                            Log.Info("Updated CRL cache: unavailable url=\"" + crlUrl + "\"");
                            _listUnavailableUrls.AddOrUpdate(crlUrl, crlUrl, (key, old) => crlUrl);

                            int val;
                            // Dropping the URL from the up-to-date set stops GetCrl from treating
                            // the older file as current.
                            _listUpdatedUrls.TryRemove(crlUrl, out val);
                            updated = false;
                        }

                        // All Cdp URLs of one Crl share this file, so whichever URL succeeds
                        // overwrites it.
                        var crlFilePath = Path.Combine(_certificateStorePath, node.Attributes["fileName"].InnerText);

                        if (updated)
                        {
                            _listUpdatedUrls.AddOrUpdate(crlUrl, 1, (k, o) => 1);

                            // The maps hold only paths; GetCachedCrl reads the file on each
                            // request, so the newly written bytes are served from the next lookup
                            // onward.
                            File.WriteAllBytes(crlFilePath, crlResult.Data);
                            Log.Info("Updated CRL cache: file \"" + crlFilePath + "\" from url=\"" + crlUrl + "\"");
                            _mapCrlUrls.AddOrUpdate(crlUrl, crlFilePath, (key, old) => crlFilePath);

                            var filename = Path.GetFileName(crlFilePath);
                            _mapCrlFiles.AddOrUpdate(filename, crlFilePath, (key, old) => crlFilePath);
                            // Once one URL has refreshed the file, the remaining Cdp URLs of this
                            // Crl are not tried in this pass, and their entries in the up-to-date
                            // set keep whatever state earlier passes left.
                            break;
                        }
                        else if (!_mapCrlUrls.ContainsKey(crlUrl) && File.Exists(crlFilePath))
                        {
                            // On failure, a file already on disk is registered only if this URL
                            // has no mapping yet, so GetCachedCrl can still serve it as a stale
                            // copy; an existing mapping is left as it is.
                            _mapCrlUrls.AddOrUpdate(crlUrl, crlFilePath, (key, old) => crlFilePath);

                            var filename = Path.GetFileName(crlFilePath);
                            _mapCrlFiles.AddOrUpdate(filename, crlFilePath, (key, old) => crlFilePath);
                        }
                    }
                }
        }

        /// <summary>
        /// With caching off this only returns an empty result. Any exception, including one from
        /// the first refresh, becomes a violation in the returned result instead of propagating.
        /// </summary>
        public IResult Start()
        {
            var result = new Result();
            try
            {
                if (_enableCrlCaching)
                {
                    var res = FileStorageHelper.UpdateDirectory(_defaultCrlsStorePath, _certificateStorePath);
                    if (res.HasViolations)
                    {
                        result.MergeViolations(res);
                        return result;
                    }


                    _crlRefreshTimer = new Timer();
                    _crlRefreshTimer.Elapsed += Timer_Elapsed;
                    // One-shot timer; Timer_Elapsed restarts it only after a refresh ends.
                    _crlRefreshTimer.AutoReset = false;
                    _crlRefreshTimer.Interval = TimeSpan.FromSeconds(_updatePeriod).TotalMilliseconds;

                    _crlRefreshTimer.Start();

                    // The first refresh runs synchronously on the caller's thread after the timer
                    // is started, so the cache maps are filled before Start returns unless the
                    // refresh throws.
                    UpdateCrls();
                }

            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
                return result;
            }
            return result;
        }
      
        private IResult UpdateMappingFile(string crlToCdpMappingFilename, string cdp, byte[] crlData)
        {
            var result = new Result();
            try
            {
                var crlFilename = Path.GetFileName(cdp);


                var xDoc = new XmlDocument();
                xDoc.Load(crlToCdpMappingFilename);
                var xNodes = xDoc.SelectNodes("CrlList/Crl");

                if (xDoc.DocumentElement != null)
                {
                    var isFileInList = true;
                    var isCdpInList = true;
                    if (xNodes != null)
                    {
                        foreach (XmlElement node in xNodes)
                        {
                            // The first attribute is compared, not the fileName attribute by name,
                            // so attribute order in the file matters here.
                            if (node.Attributes[0].Value != crlFilename)
                            {
                                isFileInList = false;
                            }
                            else
                            {
                                isFileInList = true;
                                foreach (XmlElement cdpNode in node)
                                {
                                    if (cdp != cdpNode.Attributes["url"].InnerText)
                                    {
                                        isCdpInList = false;
                                    }
                                    else
                                    {
                                        isCdpInList = true;
                                        File.WriteAllBytes(Path.Combine(_certificateStorePath, crlFilename),
                                                           crlData);
                                        break;
                                    }
                                }
                                if (!isCdpInList)
                                {
                                    var xEl = xDoc.CreateElement("Cdp");
                                    var xAttr = xDoc.CreateAttribute("url");
                                    xAttr.Value = cdp;
                                    xEl.Attributes.Append(xAttr);
                                    node.AppendChild(xEl);
                                }
                                // A later Crl element must not clear the flag again.
                                break;
                            }
                        }
                        // The flag is false here only when the last Crl element compared did not
                        // match, because a match ends the loop through the break above.
                        if (!isFileInList)
                        {
                            var xEl = xDoc.CreateElement("Crl");
                            var xAttr = xDoc.CreateAttribute("fileName");
                            xAttr.Value = crlFilename;
                            xEl.Attributes.Append(xAttr);
                            if (xDoc.DocumentElement != null) xDoc.DocumentElement.AppendChild(xEl);

                            var xCdpEl = xDoc.CreateElement("Cdp");
                            var xCdpAttr = xDoc.CreateAttribute("url");
                            xCdpAttr.Value = cdp;
                            xCdpEl.Attributes.Append(xCdpAttr);
                            xEl.AppendChild(xCdpEl);

                            File.WriteAllBytes(Path.Combine(_certificateStorePath, crlFilename), crlData);
                        }
                    }
                }
                // The document is saved only when FileStorageHelper.IsFileReady reports the file
                // ready; otherwise the in-memory change is dropped and only logged.
                if(FileStorageHelper.IsFileReady(crlToCdpMappingFilename))
                {
                    xDoc.Save(crlToCdpMappingFilename);
                }
                else
                {
                    Log.Debug(string.Format("Can not update file: {0}, because it is currently in use", crlToCdpMappingFilename));
                }
    
            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Walks the certificate's CDP URLs in order. With caching on, a cached file whose URL is
        /// in the up-to-date set is returned at once, while a cached file for any other URL is kept
        /// as a fallback. A URL without a cached file is downloaded unless it is marked
        /// unavailable, and a failed download marks it. Without caching, each URL is downloaded in
        /// turn.
        /// </summary>
        public IDataResult<byte[]> GetCrl(X509Certificate2 certificate)
        {
            var result = new DataResult<byte[]>();

            var cdpUrlResult = PkiHelper.GetListCdpUrl(certificate);
            if (cdpUrlResult.HasViolations)
            {
                result.MergeViolations(cdpUrlResult);
                return result;
            }

            Log.Info("CDP list obtained from certificate: " + String.Join(", ", cdpUrlResult.Data));

            var listAlternateCrlResult = new List<IDataResult<byte[]>>();

            foreach (var crlUrl in cdpUrlResult.Data)
            {
                if (_enableCrlCaching)
                {
                    // A file found only through the filename match in GetCachedCrl counts as
                    // current only if this exact URL was refreshed successfully.
                    var crlUpToDate = _listUpdatedUrls.ContainsKey(crlUrl);

                    var cachedCrlResult = GetCachedCrl(crlUrl);

                    if (!cachedCrlResult.HasViolations && cachedCrlResult.Data != null)
                    {
                        if (crlUpToDate)
                        {
                            Log.Debug("PkiHelper.GetCrl: Found in cache CrlUrl=" + crlUrl);
                            return cachedCrlResult;
                        }

                        Log.Debug("PkiHelper.GetCrl: Found in non-updated cache CrlUrl=" + crlUrl + " - skipped for now");
                        listAlternateCrlResult.Add(cachedCrlResult);
                        continue;
                    }

                    // URLs marked unavailable are skipped until the next refresh clears the set.
                    if (!_listUnavailableUrls.ContainsKey(crlUrl)) 
                    {
                        Log.Debug("GetCachedCrl: Crl cannot be obtained from cache - will download (crlUrl=" + crlUrl + ")");

                        var crlResult = PkiHelper.GetCrl(crlUrl, true);
                        if (!crlResult.HasViolations && crlResult.Data != null)
                        {
                            Log.Debug("PkiHelper.GetCrl: Download successful CrlUrl=" + crlUrl + ")");
                            return crlResult;
                        }

                        Log.Debug("PkiHelper.GetCrl: Crl cannot be downloaded (crlUrl=" + crlUrl + ") - added to _listUnavailableUrls");
                        _listUnavailableUrls.AddOrUpdate(crlUrl, crlUrl, (k, o) => crlUrl);
                    }
                }
                else
                {
                    // The splash message is shown only for the time of this single download and
                    // hidden again before the result is checked.
                    SplashScreen.ShowMessage(new SplashMessage("DownloadingCrl", "Probíhá stahování CRL " + crlUrl, 2000));

                    var crlResult = PkiHelper.GetCrl(crlUrl, true);

                    SplashScreen.HideMessage("DownloadingCrl");

                    if (!crlResult.HasViolations && crlResult.Data != null)
                    {
                        Log.Debug("PkiHelper.GetCrl: Download successful CrlUrl=" + crlUrl + ")");
                        return crlResult;
                    }
                }
            }

            // The first stale copy in CDP order is used only after every URL failed to give a
            // current CRL, so a successful download of a later URL still wins over it.
            if (_enableCrlCaching && listAlternateCrlResult.Any())
            {
                Log.Warn("PkiHelper.GetCrl: Used non-updated cache");
                return listAlternateCrlResult.First();
            }

            Log.Error("Crl not obtained from: " + String.Join(", ", cdpUrlResult.Data));
            result.AddViolation("Crl not obtained from: " + String.Join(", ", cdpUrlResult.Data));
            return result;
        }

        /// <summary>
        /// Looks the URL up first in the URL map, then by file name. The file is read from disk on
        /// each call, so a missing or locked file comes back as a violation, which GetCrl treats as
        /// a cache miss.
        /// </summary>
        private IDataResult<byte[]> GetCachedCrl(string cdpUrl)
        {
            var result = new DataResult<byte[]>();

            try
            {
                //CRL can be loaded directly by URL

                if (_mapCrlUrls.ContainsKey(cdpUrl)) 
                {
                    result.Data = File.ReadAllBytes(_mapCrlUrls[cdpUrl]);
                }

                //filename from url: the last segment of the url, so "ca.crl" does not match ".../subca.crl"
                var pair = _mapCrlFiles.FirstOrDefault(pair2 => cdpUrl.EndsWith("/" + pair2.Key));

                // A filename match is used only when the URL gave no file. If neither matches,
                // Data stays null and there is no violation, which GetCrl treats as a cache miss.
                if (result.Data == null && !pair.Equals(default(KeyValuePair<string, string>))) //found something
                {
                    Log.Debug("Crl cdpUrl=" + cdpUrl + " found by filename");
                    result.Data = File.ReadAllBytes(_mapCrlFiles[pair.Key]);
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns the contents of the file for the first Crl element that lists the given URL as a
        /// Cdp, using the mapping file passed in rather than the configured one. With no matching
        /// Cdp it adds a violation; a listed but absent file throws from File.ReadAllBytes and
        /// becomes a violation.
        /// </summary>
        private IDataResult<byte[]> GetCrlFromFile(string cdp, string crlToCdpMappingFilePath)
        {
            var result = new DataResult<byte[]>();

            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(crlToCdpMappingFilePath);

                var xNodes = xDoc.SelectNodes("CrlList/Crl");
                var path = string.Empty;

                if (xNodes != null)
                {
                    foreach (XmlElement node in xNodes)
                    {
                        foreach (XmlElement cdpNode in node)
                        {
                            if (cdp == cdpNode.Attributes["url"].InnerText)
                            {
                                path = Path.Combine(_certificateStorePath, node.Attributes["fileName"].InnerText);
                                if (!string.IsNullOrWhiteSpace(path))
                                {
                                    result.Data = File.ReadAllBytes(path);
                                    return result;
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        result.AddViolation("CRL can not be obtained for signing certificate");
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex);
                return result;
            }

            return result;
        }

        #region Log

        /// <summary>
        /// Logger named after the declaring type, found through reflection on the current method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
