/*
 * Tests for the update check, the login token and two formatting helpers. The constructor gives
 * each test empty settings. A test saves the settings it needs, and the code under test reads them
 * back from that folder.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using LanvorioHelperLibrary;
using Xunit;
using ZalneNix;

namespace MicroVideo.Tests
{
    public class ZalneNixTests
    {
        public ZalneNixTests()
        {
            TestEnvironment.Init();
        }

        private static void SaveLogin(string domain, string userName, string password)
        {
            new LoginInfoSettings() { Domain = domain, UserName = userName, PassWord = password }.Save();
        }

        [Fact]
        public void UpdateCheckReadsVersionAndDownloadFileFromTheServer()
        {
            // The port was free a moment ago; the server below is started on it.
            int port = TestEnvironment.FreePort();
            // MainWindow's check and UpdaterView read the domain from AppSettings.
            AppSettings settings = new AppSettings();
            settings.Domain = "127.0.0.1:" + port;
            settings.Save();
            // The stub answers this path with the XML and any other path with 404.
            using (TestEnvironment.Serve(port, "/updater/AutoUpdaterInfo.Xml",
                "<?xml version=\"1.0\"?><AutoUpdater><Version>2.5.0.1</Version><DownloadFile>MicroVideo.zip</DownloadFile></AutoUpdater>"))
            {
                Assert.Equal("2.5.0.1", global::MicroVideo.UpdaterUtility.RemoteVersion());
                // The download address is built from the saved domain, the updater folder and the
                // DownloadFile element.
                Assert.Equal(string.Format("http://127.0.0.1:{0}/updater/MicroVideo.zip", port), global::MicroVideo.UpdaterUtility.DownloadFileUrl());
            }
            // Nothing listens any more: both answer empty.
            Assert.Equal("", global::MicroVideo.UpdaterUtility.RemoteVersion());
            Assert.Equal("", global::MicroVideo.UpdaterUtility.DownloadFileUrl());
        }

        [Fact]
        public void LoginTokenCarriesTheEncryptedUserName()
        {
            var des = new DESEncrypt();
            // The password is saved already encrypted, as DESEncrypt stores it.
            SaveLogin("portal.example", "teacher1", des.EncryptString("secret"));

            // The token is undone in reverse order: URL-decode, then Base64, then UTF-8, then XML
            // into LoginInfo.
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(HttpUtility.UrlDecode(AddInUtility.GetLoginToken())));
            var info = (LoginInfo)new XmlSerializer(typeof(LoginInfo)).Deserialize(new StringReader(xml));

            Assert.Equal("teacher1", des.DecryptString(info.UserName));
            Assert.Equal("secret", des.DecryptString(info.Password));
        }

        [Fact]
        public void SizesAndShortDomains()
        {
            // Exactly 1024 stays in Bytes, so a unit is used only once the size is larger than one
            // of it. Values always show two decimals.
            Assert.Equal("1024.00 Bytes", AddInUtility.FileSizeString(1024));
            Assert.Equal("1.50 KB", AddInUtility.FileSizeString(1536));
            Assert.Equal("2.00 MB", AddInUtility.FileSizeString(2L * 1024 * 1024));
            Assert.Equal("3.00 GB", AddInUtility.FileSizeString(3L * 1024 * 1024 * 1024));

            // The scheme and trailing slash are stripped, and a port is kept.
            Assert.Equal("learn.example", AddInUtility.GetShortDomain("http://learn.example/"));
            Assert.Equal("learn.example:81", AddInUtility.GetShortDomain("learn.example:81"));
        }
    }
}
