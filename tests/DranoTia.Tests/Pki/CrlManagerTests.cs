/*
 * Tests CrlManager, which gets certificate revocation lists from the distribution point URL in the
 * signing certificate and, with caching on, keeps them in a store folder and refreshes them over
 * time. A LoopbackFileServer plays the distribution point. Each test gets fresh store and defaults
 * folders, and the defaults folder holds the CrlToCdp.xml mapping from file names to URLs. The
 * constructor takes the caching flag, a refresh period (1 in the refresh test), the store folder,
 * the mapping file name and the defaults folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using BrineLia.Pki;
using BrineLia.Pki.CrlManager;
using Xunit;

namespace DranoTia.Tests.Pki
{
    /// <summary>
    /// The signing certificate's CDP is http://127.0.0.1:18099/testca.crl, served here by an
    /// HttpListener on loopback.
    /// </summary>
    public class CrlManagerTests : IDisposable
    {
        private const string CdpBase = "http://127.0.0.1:18099/";
        private const string Mapping = "CrlToCdp.xml";
        private static readonly byte[] FreshCrl = PkiHelperTests.Read("testca.crl");
        private static readonly byte[] OtherCrl = PkiHelperTests.Read("revoked.crl");

        /// <summary>
        /// Listening starts when each test instance is built and Dispose stops it, so the tests
        /// take port 18099 one after another.
        /// </summary>
        private readonly LoopbackFileServer _cdp = new LoopbackFileServer(CdpBase);
        private readonly string _store = NewFolder();
        private readonly string _defaults = NewFolder();
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate =
            PkiHelper.InitSignCertificateForCrl(PkiHelperTests.Read("sign.pfx"), "test1234").Data;

        public CrlManagerTests()
        {
            // The default mapping fetches testca.crl from the URL the certificate names.
            WriteMapping(_defaults, "testca.crl");
        }

        public void Dispose()
        {
            _cdp.Dispose();
            Directory.Delete(_store, true);
            Directory.Delete(_defaults, true);
        }

        [Fact]
        public void WithCaching_StartFillsTheCache_AndGetCrlServesItWithoutDownloading()
        {
            _cdp.Served["/testca.crl"] = FreshCrl;
            var manager = new CrlManager(true, 3600, _store, Mapping, _defaults);

            // Start downloads the list once into the store, and GetCrl then answers from that
            // cache, so the hit count stays at 1.
            Assert.False(manager.Start().HasViolations);
            var result = manager.GetCrl(_certificate);

            Assert.Equal(FreshCrl, result.Data);
            Assert.Equal(FreshCrl, File.ReadAllBytes(Path.Combine(_store, "testca.crl")));
            Assert.Equal(1, _cdp.Hits["/testca.crl"]);
        }

        [Fact]
        public void WithCaching_AnErrorPageKeepsTheStaleDefaultCopy()
        {
            File.WriteAllBytes(Path.Combine(_defaults, "testca.crl"), OtherCrl);
            // The distribution point serves an HTML page instead of a CRL, so the manager keeps
            // the copy from the defaults folder, which here holds the other CRL.
            _cdp.Served["/testca.crl"] = Encoding.ASCII.GetBytes("<html>Service unavailable</html>");
            var manager = new CrlManager(true, 3600, _store, Mapping, _defaults);
            manager.Start();

            Assert.Equal(OtherCrl, manager.GetCrl(_certificate).Data);
        }

        [Fact]
        public void WithCaching_ACachedCrlWhoseNameEndsTheCdpNameIsNotTakenForIt()
        {
            // Only ca.crl is mapped and cached; since ca.crl is a suffix of testca.crl, this
            // checks that GetCrl does not match the cache by suffix and returns the list served at
            // /testca.crl.
            WriteMapping(_defaults, "ca.crl");
            _cdp.Served["/ca.crl"] = OtherCrl;
            _cdp.Served["/testca.crl"] = FreshCrl;
            var manager = new CrlManager(true, 3600, _store, Mapping, _defaults);
            manager.Start();

            Assert.Equal(FreshCrl, manager.GetCrl(_certificate).Data);
        }

        [Fact]
        public void WithCaching_TheUrlsOwnFileWinsOverAnotherEntryOfTheSameFileName()
        {
            // Two entries: issuer.crl comes from /testca.crl, and testca.crl comes from
            // /other/testca.crl. The list fetched from the certificate's own URL wins over the
            // entry that only shares its file name.
            File.WriteAllText(Path.Combine(_defaults, Mapping), "<CrlList><Crl fileName=\"issuer.crl\"><Cdp url=\"" + CdpBase
                + "testca.crl\"/></Crl><Crl fileName=\"testca.crl\"><Cdp url=\"" + CdpBase + "other/testca.crl\"/></Crl></CrlList>");
            _cdp.Served["/testca.crl"] = FreshCrl;
            _cdp.Served["/other/testca.crl"] = OtherCrl;
            var manager = new CrlManager(true, 3600, _store, Mapping, _defaults);
            manager.Start();

            Assert.Equal(FreshCrl, manager.GetCrl(_certificate).Data);
        }

        [Fact]
        public void WithCaching_RefreshingGoesOnAfterAFailingTick()
        {
            _cdp.Served["/testca.crl"] = FreshCrl;
            var manager = new CrlManager(true, 1, _store, Mapping, _defaults);
            manager.Start();
            var cached = Path.Combine(_store, "testca.crl");
            File.Delete(cached);
            // The next refresh downloads but can't write its file.
            Directory.CreateDirectory(cached);
            // A second hit shows that a refresh ran and failed. The sleep lets it end before the
            // folder is removed, and a later tick must then write the file again.
            Assert.True(SpinWait.SpinUntil(() => _cdp.Hits["/testca.crl"] >= 2, 5000));
            Thread.Sleep(500);
            Directory.Delete(cached);

            Assert.True(SpinWait.SpinUntil(() => File.Exists(cached), 5000));
            Assert.Equal(FreshCrl, File.ReadAllBytes(cached));
        }

        [Fact]
        public void WithoutCaching_DownloadsOnEachCall_AndFailsWhenTheCdpFails()
        {
            _cdp.Served["/testca.crl"] = FreshCrl;
            var manager = new CrlManager(false, 3600, _store, Mapping, _defaults);

            Assert.Equal(FreshCrl, manager.GetCrl(_certificate).Data);
            // With Served cleared the next request gets a 404, which gives the violation naming
            // the URL, for two hits in all.
            _cdp.Served.Clear();
            var failed = manager.GetCrl(_certificate);

            Assert.Contains("Crl not obtained from: " + CdpBase + "testca.crl", failed.GetViolations());
            Assert.Equal(2, _cdp.Hits["/testca.crl"]);
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "crl-" + Guid.NewGuid())).FullName;
        }

        private static void WriteMapping(string folder, string fileName)
        {
            // Writes a single entry that maps fileName to CdpBase followed by fileName.
            File.WriteAllText(Path.Combine(folder, Mapping),
                "<CrlList><Crl fileName=\"" + fileName + "\"><Cdp url=\"" + CdpBase + fileName + "\"/></Crl></CrlList>");
        }
    }
}
