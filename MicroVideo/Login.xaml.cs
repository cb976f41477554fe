/*
 * Signs the user in to the server with stored details, and keeps a dialog for editing them. The
 * saved server, user name and encrypted password come from LoginInfoSettings, or from AppSettings
 * when that has no user name. LoginIn builds a WCF client for the server, calls GetUser on a
 * background thread, stores the client and profile in ThisGlobal and raises LoginAccount either
 * way. The window is only ever hidden, never closed, so one instance can be shown again; every
 * showing reloads the saved values, OK saves the entered values to both stores, and Cancel or
 * closing the window raises LoginCancel.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using LanvorioHelperLibrary;
using ZalneNix;
using ZalneNix.ServiceReferenceMv;

namespace MicroVideo
{
    /// <summary>
    /// 登录窗口：填写服务器、用户名和密码并保存；LoginIn 用保存的信息登录服务器
    /// </summary>
    public partial class Login : Window
    {
        /// <summary>
        /// One instance both decrypts the stored password and encrypts a newly entered one.
        /// </summary>
        private readonly DESEncrypt des = new DESEncrypt();

        /// <summary>
        /// 登录完成（成功时 ThisGlobal.UserProFile 不为空，否则 ErrorMessage 为错误信息）
        /// </summary>
        public event EventHandler<LoginEventArgs> LoginAccount;

        /// <summary>
        /// 取消登录
        /// </summary>
        public event EventHandler LoginCancel;

        public Login()
        {
            InitializeComponent();
            // Reloading on every showing discards entries from an earlier showing that were not
            // saved with OK.
            this.IsVisibleChanged += (s, e) =>
            {
                if (this.IsVisible)
                {
                    ShowSaved();
                }
            };
        }

        /// <summary>
        /// 保存的登录信息：Word 插件共用的 LoginInfoSettings，没有时为 AppSettings。密码是加密保存的。
        /// </summary>
        private static void ReadSaved(out string domain, out string userName, out string passWord)
        {
            LoginInfoSettings loginInfo = new LoginInfoSettings();
            loginInfo.Read();
            // The shared settings win whenever they have a user name; their domain and password
            // are then used even if they are empty.
            if (!string.IsNullOrEmpty(loginInfo.UserName))
            {
                domain = loginInfo.Domain;
                userName = loginInfo.UserName;
                passWord = loginInfo.PassWord;
            }
            else
            {
                AppSettings settings = new AppSettings();
                domain = settings.Domain;
                userName = settings.UserName;
                passWord = settings.PassWord;
            }
        }

        private void ShowSaved()
        {
            string domain, userName, passWord;
            ReadSaved(out domain, out userName, out passWord);
            txtDomain.Text = domain;
            txtUserName.Text = userName;
            try
            {
                // A stored password that cannot be decrypted shows as empty instead of failing the
                // dialog.
                txtPassWord.Password = string.IsNullOrEmpty(passWord) ? "" : des.DecryptString(passWord);
            }
            catch
            {
                txtPassWord.Password = "";
            }
        }

        /// <summary>
        /// 用保存的登录信息在后台登录，完成后引发 LoginAccount
        /// </summary>
        public void LoginIn()
        {
            string domain, userName, passWord;
            ReadSaved(out domain, out userName, out passWord);
            // The call runs off the UI thread, so LoginAccount is raised on this background
            // thread.
            new Thread(() =>
            {
                // This turns off the Expect: 100-continue handshake for HTTP requests made
                // anywhere in the process.
                System.Net.ServicePointManager.Expect100Continue = false;
                string strMsg = "";
                try
                {
                    BasicHttpBinding binding = new BasicHttpBinding();
                    // Message and reader quotas are raised above the binding defaults so that
                    // large replies from the service can be read.
                    binding.MaxReceivedMessageSize = 20971520;
                    binding.ReaderQuotas.MaxArrayLength = 20971520;
                    binding.ReaderQuotas.MaxStringContentLength = 20971520;
                    binding.ReaderQuotas.MaxNameTableCharCount = 5242880;

                    // The saved domain becomes the host part of the service address and can
                    // include a port; errors from building the address, the client or the call all
                    // end up in strMsg.
                    EndpointAddress address = new EndpointAddress(new Uri(string.Format(@"http://{0}/WebServices/MyWcf.svc", domain)));
                    ThisGlobal.WcfClient = new MyWcfClient(binding, address);
                    // The profile is cleared first, so any failure leaves it null and LoginAccount
                    // can report it as a failed login.
                    ThisGlobal.UserProFile = null;
                    // The scope makes this channel's operation context current for both the header
                    // step and the GetUser call.
                    using (OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();
                        ThisGlobal.UserProFile = ThisGlobal.WcfClient.GetUser(userName, des.DecryptString(passWord));
                    }
                }
                catch (Exception e)
                {
                    strMsg = e.Message;
                }
                EventHandler<LoginEventArgs> handler = LoginAccount;
                if (handler != null)
                {
                    // The client is passed on even when the call failed, together with a null
                    // profile and the error text.
                    handler(this, new LoginEventArgs(ThisGlobal.WcfClient, ThisGlobal.UserProFile, strMsg));
                }
            }) { IsBackground = true }.Start();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The password is encrypted once, and the same encrypted text is saved to both stores.
            string passWord = des.EncryptString(txtPassWord.Password);
            new LoginInfoSettings() { Domain = txtDomain.Text.Trim(), UserName = txtUserName.Text.Trim(), PassWord = passWord }.Save();

            // The updater reads the domain from AppSettings, so it is kept there as well.
            AppSettings settings = new AppSettings();
            settings.Domain = txtDomain.Text.Trim();
            settings.UserName = txtUserName.Text.Trim();
            settings.PassWord = passWord;
            settings.Save();

            // Hiding ends ShowDialog; the window is shown again on the next sign-in.
            this.Hide();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before the event, so handlers see the dialog already closed.
            this.Hide();
            EventHandler handler = LoginCancel;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the shown window is cancelling, and the window stays for the next sign-in.
            e.Cancel = true;
            if (this.IsVisible)
            {
                // Closing a window that is already hidden does nothing more; a null
                // RoutedEventArgs is enough because the handler does not read it.
                btnCancel_Click(this, null);
            }
        }
    }
}
