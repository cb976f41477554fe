using System;
using System.IO;
using LanvorioHelperLibrary;
using NetOffice.Tools;
using PortalServer;
using Twk_AddIn;
using Xunit;
using ZalneNix;

namespace MicroVideo.Tests
{
    /// <summary>
    /// The add-in signs in against the portal stand-in on 127.0.0.1, after Word (the NetOffice
    /// stand-in) has connected and started it up. Its forms need a display (xvfb-run).
    /// </summary>
    public class AddInTests : IDisposable
    {
        private readonly int port = TestEnvironment.FreePort();
        private readonly PortalHost portal;
        private readonly DESEncrypt des = new DESEncrypt();

        public AddInTests()
        {
            TestEnvironment.Init();
            // Mono's HttpWebRequest waits synchronously on work posted to the calling thread's
            // context; with the Windows Forms context of the add-in's forms on this thread, which
            // nothing pumps here, the sign-in would never return.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
            portal = new PortalHost("127.0.0.1", port, seed, Path.Combine(TestEnvironment.Root, "upload"));
            ZalneNix.ThisGlobal.UserProFile = null;
        }

        /// <summary>Saves the credentials and starts the add-in as Word does.</summary>
        private WordAddIn StartAddIn(string userName, string password)
        {
            new LoginInfoSettings() { Domain = "127.0.0.1:" + port, UserName = userName, PassWord = des.EncryptString(password) }.Save();
            WordAddIn addin = new WordAddIn();
            IDTExtensibility2 host = addin;
            Array custom = new object[0];
            host.OnConnection(new NetOffice.WordApi.Application(), ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            host.OnStartupComplete(ref custom);
            return addin;
        }

        private static LoginEventArgs LoginIn(WordAddIn addin)
        {
            LoginEventArgs result = null;
            addin.LoginAccount += (s, e) => result = e;
            addin.LoginIn();
            return result;
        }

        [Fact]
        public void SignsInWithTheSavedCredentials()
        {
            LoginEventArgs e = LoginIn(StartAddIn("teacher1", "123456"));

            Assert.Equal("", e.ErrorMessage);
            Assert.Equal("张老师", e.MyUserProFile.Name);
            Assert.Equal(1, ZalneNix.ThisGlobal.UserProFile.UserId);
            Assert.Same(ZalneNix.ThisGlobal.WcfClient, e.MyWcfClient);
        }

        [Fact]
        public void WrongPasswordGivesTheServersMessage()
        {
            LoginEventArgs e = LoginIn(StartAddIn("teacher1", "wrong"));

            Assert.Equal("用户名或密码错误", e.ErrorMessage);
            Assert.Null(e.MyUserProFile);
            Assert.Null(ZalneNix.ThisGlobal.UserProFile);
        }

        public void Dispose()
        {
            portal.Dispose();
        }
    }
}
