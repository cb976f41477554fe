/*
 * A Word COM add-in that puts a 泰微课 button on a toolbar and a matching item on the text
 * right-click menu, and opens a search dialog when either is clicked. At startup it loads stored
 * credentials into ThisGlobal and wires the toolbar button, and each right-click re-adds the menu
 * item if it is absent. A click reloads credentials and then opens SearchForWordForm if a user
 * profile is already cached. Otherwise it signs in over a WCF client and gets the result through
 * the LoginAccount event, whose handler opens the form or offers a retry. After every click, the
 * Text command bar is reset, so the menu item lives only until the next click.
 */
using Microsoft.Win32;
using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows.Forms;
using NetOffice.Tools;
using NetOffice.WordApi;
using OfficeApi = NetOffice.OfficeApi;
using LanvorioHelperLibrary;
using ZalneNix;
using ZalneNix.ServiceReferenceMv;

namespace Twk_AddIn
{
    /// <summary>
    /// COM registration identity: the ProgId and Guid are how Office and the registry locate this
    /// class as an add-in.
    /// </summary>
    [COMAddin("Twk_Word", "Twk_Word", 3)]
    [ProgId(@"Twk_Word.Addin")]
    [Guid("9B3E1CFF-2C05-4910-9D8D-CBE74FDF998C")]
    public class WordAddIn : NetOffice.WordApi.Tools.COMAddin
    {
        /// <summary>
        /// One delegate instance is shared by the toolbar button and the shortcut-menu button, so
        /// both route clicks to twkInsertButton_ClickEvent.
        /// </summary>
        private OfficeApi.CommandBarButton_ClickEventHandler insertTwkbuttonhandler;
        /// <summary>
        /// Held in a field so the button wrapper, and the click subscription attached to it, stay
        /// referenced for the add-in's lifetime.
        /// </summary>
        private OfficeApi.CommandBarButton twkButton;
        private Object applicationObject;
        private AppSettings appSettings;
        /// <summary>
        /// Decrypts ThisGlobal.PassWord just before it is sent in LoginIn; it is recreated at
        /// startup and on every click.
        /// </summary>
        private DESEncrypt des;
        /// <summary>
        /// Created once at startup and reused for every retry prompt in login_LoginAccount.
        /// </summary>
        private LoginForm login;

        /// <summary>
        /// Raised exactly once at the end of each LoginIn call, carrying the client, the profile
        /// (null on failure) and the error text (empty on success).
        /// </summary>
        public event EventHandler<LoginEventArgs> LoginAccount;
        private void OnLoginAccount(LoginEventArgs e)
        {
            EventHandler<LoginEventArgs> handler = LoginAccount;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler LoginCancel;
        private void OnLoginCancel()
        {
            EventHandler handler = LoginCancel;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        /// <summary>
        /// Only subscribes to the host's lifecycle events; all real setup waits for startup
        /// completion, when Word's command bars are available.
        /// </summary>
        public WordAddIn()
        {
            this.applicationObject = this.Application;

            OnConnection += Addin_OnConnection;
            OnStartupComplete += Addin_OnStartupComplete;
        }
        /// <summary>
        /// Any exception in the whole setup is caught and shown in a message box, so a failure
        /// leaves Word running without the button.
        /// </summary>
        void Addin_OnStartupComplete(ref Array custom)
        {
            try
            {
                this.des = new DESEncrypt();
                this.appSettings = new AppSettings();
                LoginInfoSettings loginInfo = new LoginInfoSettings();
                loginInfo.Read();
                // Saved login info wins when its UserName is non-empty; otherwise the AppSettings
                // values are used, including the password, which stays encrypted until LoginIn
                // decrypts it.
                if (!string.IsNullOrEmpty(loginInfo.UserName))
                {
                    ThisGlobal.Domain = loginInfo.Domain;
                    ThisGlobal.UserName = loginInfo.UserName;
                    ThisGlobal.PassWord = loginInfo.PassWord;
                }
                else
                {
                    ThisGlobal.Domain = this.appSettings.Domain;
                    ThisGlobal.UserName = this.appSettings.UserName;
                    ThisGlobal.PassWord = this.appSettings.PassWord;
                }
                this.login = new LoginForm();
                insertTwkbuttonhandler = new OfficeApi.CommandBarButton_ClickEventHandler(twkInsertButton_ClickEvent);
                applicationObject = this.Application;
                // The right-click hook is what keeps the shortcut-menu item present, because each
                // click removes it again.
                this.Application.WindowBeforeRightClickEvent += new NetOffice.WordApi.Application_WindowBeforeRightClickEventHandler(Application_WindowBeforeRightClickEvent);
                OfficeApi.CommandBars commandBars;
                try
                {
                    // CommandBars is read late-bound; if the host object has no such property, the
                    // fallback reads it from ActiveExplorer instead.
                    commandBars = (OfficeApi.CommandBars)applicationObject.GetType().InvokeMember(
                        "CommandBars",
                        BindingFlags.GetProperty,
                        null,
                        applicationObject,
                        null);
                }
                catch (Exception)
                {
                    var activeExplorer = applicationObject.GetType().InvokeMember(
                        "ActiveExplorer",
                        BindingFlags.GetProperty,
                        null,
                        applicationObject,
                        null);
                    commandBars = (OfficeApi.CommandBars)activeExplorer.GetType().InvokeMember(
                        "CommandBars",
                        BindingFlags.GetProperty,
                        null,
                        activeExplorer,
                        null);
                }
                OfficeApi.CommandBar commandBar1;
                try
                {
                    // The indexer throws when no bar of that name exists, which sends control to
                    // the Database bar instead.
                    commandBar1 = commandBars[@"Standard"];
                }
                catch (Exception)
                {
                    commandBar1 = commandBars[@"Database"];
                }

                try
                {
                    // Looking the control up by caption throws when it is missing, and that
                    // exception path creates and styles a new button, so an existing one is reused
                    // across sessions.
                    twkButton = (OfficeApi.CommandBarButton)commandBar1.Controls[@"泰微课"];
                }
                catch (Exception)
                {
                    object missingValue = Type.Missing;
                    twkButton = (OfficeApi.CommandBarButton)commandBar1.Controls.Add(OfficeApi.Enums.MsoControlType.msoControlButton, missingValue, missingValue, missingValue, missingValue);
                    twkButton.Caption = @"泰微课";
                    twkButton.Style = OfficeApi.Enums.MsoButtonStyle.msoButtonIconAndCaption;
                    twkButton.Picture = this.getImage();
                }
                // Tag, visibility and the click handler are applied on both paths, found or newly
                // created.
                twkButton.Tag = "twkButton";
                twkButton.Visible = true;
                this.twkButton.ClickEvent += insertTwkbuttonhandler;
                var wordVersion = applicationObject.GetType().InvokeMember(
                    "Name",
                    BindingFlags.GetProperty,
                    null,
                    applicationObject,
                    null);
                // Clears the local references to the command bar objects at the end of setup.
                commandBar1 = null;
                commandBars = null;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Cancel is left untouched, so Word's own menu still opens after the item has been
        /// ensured; errors are only shown, never rethrown into Word.
        /// </summary>
        void Application_WindowBeforeRightClickEvent(NetOffice.WordApi.Selection Sel, ref bool Cancel)
        {
            try
            {
                AddMenuItem();
            }
            catch (Exception e)
            {
                MessageBox.Show("错误: " + e.Message);
            }
        }
        #region shortcut menu
        void AddMenuItem()
        {
            object missingValue = Type.Missing;
            this.applicationObject = this.Application;
            OfficeApi.CommandBars commandBars;
            try
            {
                commandBars = (OfficeApi.CommandBars)applicationObject.GetType().InvokeMember(
                    "CommandBars",
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    applicationObject,
                    null);
            }
            catch (Exception)
            {
                var activeExplorer = applicationObject.GetType().InvokeMember(
                    "ActiveExplorer",
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    applicationObject,
                    null);
                commandBars = (OfficeApi.CommandBars)activeExplorer.GetType().InvokeMember(
                    "CommandBars",
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    activeExplorer,
                    null);
            }

            // FindControl searches every bar by tag; if the menu item already exists, nothing is
            // added.
            if(commandBars.FindControl(OfficeApi.Enums.MsoControlType.msoControlButton, missingValue, "twkMenuButton", missingValue) as OfficeApi.CommandBarButton != null)
            {
                return;
            }

            // Scans the Text bar for a button tagged twkMenuButton and, when one is found,
            // attaches the shared click handler to it.
            var commandBar = commandBars[@"Text"];
            bool findButton = false;
            foreach (var control in commandBar.Controls)
            {
                var button = control as OfficeApi.CommandBarButton;
                if (button == null)
                {
                    continue;
                }

                if (button.Tag.Equals("twkMenuButton"))
                {
                    button.ClickEvent += insertTwkbuttonhandler;
                    findButton = true;
                    break;
                }
            }
            
            if(!findButton)
            {
                // The fifth argument passes Temporary as true, so Office does not keep this
                // control once the application closes.
                OfficeApi.CommandBarButton button = (OfficeApi.CommandBarButton)commandBar.Controls.Add(OfficeApi.Enums.MsoControlType.msoControlButton, missingValue, missingValue, missingValue, true);
                button.State = OfficeApi.Enums.MsoButtonState.msoButtonDown;
                button.Caption = "插入泰微课课程";
                button.Tag = "twkMenuButton";
                button.BeginGroup = true;
                button.Picture = this.getImage();
                button.ClickEvent += insertTwkbuttonhandler;
            }
        }
        /// <summary>
        /// Restores the Text bar with Reset whenever a tagged button is found; Reset brings the bar
        /// back to its built-in state, which drops the added item.
        /// </summary>
        void RemoveMenuItem()
        {
            this.applicationObject = this.Application;
            OfficeApi.CommandBars commandBars;
            try
            {
                commandBars = (OfficeApi.CommandBars)applicationObject.GetType().InvokeMember(
                    "CommandBars",
                    BindingFlags.GetProperty,
                    null,
                    applicationObject,
                    null);
            }
            catch (Exception)
            {
                var activeExplorer = applicationObject.GetType().InvokeMember(
                    "ActiveExplorer",
                    BindingFlags.GetProperty,
                    null,
                    applicationObject,
                    null);
                commandBars = (OfficeApi.CommandBars)activeExplorer.GetType().InvokeMember(
                    "CommandBars",
                    BindingFlags.GetProperty,
                    null,
                    activeExplorer,
                    null);
            }
            var commandBar = commandBars[@"Text"];
            foreach (var control in commandBar.Controls)
            {
                var button = control as OfficeApi.CommandBarButton;
                if (button == null)
                {
                    continue;
                }

                if (button.Tag.Equals("twkMenuButton"))
                {
                    commandBar.Reset();
                }
            }
        }
        #endregion
        /// <summary>
        /// Serves both the toolbar button and the menu item; credentials are reread on each click,
        /// so edits to the settings take effect without restarting Word.
        /// </summary>
        private void twkInsertButton_ClickEvent(OfficeApi.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            this.des = new DESEncrypt();
            this.appSettings = new AppSettings();
            LoginInfoSettings loginInfo = new LoginInfoSettings();
            loginInfo.Read();
            if (!string.IsNullOrEmpty(loginInfo.UserName))
            {
                ThisGlobal.Domain = loginInfo.Domain;
                ThisGlobal.UserName = loginInfo.UserName;
                ThisGlobal.PassWord = loginInfo.PassWord;
            }
            else
            {
                ThisGlobal.Domain = this.appSettings.Domain;
                ThisGlobal.UserName = this.appSettings.UserName;
                ThisGlobal.PassWord = this.appSettings.PassWord;
            }
            // A cached profile means an earlier sign-in succeeded, so the dialog opens without
            // contacting the service.
            if (ThisGlobal.UserProFile != null)
            {
                this.OpenSearchForm();
            }
            else
            {
                // Both handlers are subscribed right before LoginIn; login_LoginAccount removes
                // them when it runs, and because LoginIn raises the event before it returns,
                // subscriptions do not pile up across clicks.
                this.LoginAccount += login_LoginAccount;
                this.LoginCancel += login_LoginCancel;
                this.LoginIn();
            }
            // Runs on every click, whichever button was used, so the shortcut-menu item disappears
            // until the next right-click adds it again.
            this.RemoveMenuItem();
        }
        private void Addin_OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            string version = this.Application.Version;
        }

        /// <summary>
        /// A fresh dialog is created on every call and stored in ThisGlobal.MySearchForm, replacing
        /// any earlier instance.
        /// </summary>
        internal void OpenSearchForm()
        {
            try
            {
                ThisGlobal.MySearchForm = new SearchForWordForm();
                ThisGlobal.MySearchForm.ShowIcon = false;
                ThisGlobal.MySearchForm.ShowInTaskbar = false;
                ThisGlobal.MySearchForm.ThisApp = this.Application;
                // Wraps Word's main window handle so the dialog is modal over Word; the handle is
                // released afterward because the NativeWindow does not own it.
                var mWindow = new NativeWindow();
                mWindow.AssignHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                ThisGlobal.MySearchForm.ShowDialog(mWindow);
                mWindow.ReleaseHandle();
                // Brings Word and its active document window back to the front once the dialog
                // closes.
                this.Application.Activate();
                this.Application.ActiveWindow.Activate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Loads the bitmap resource, adds it to an ImageList and converts the first image to an
        /// OLE picture for the command bar; on any error it shows a message and returns null.
        /// </summary>
        private stdole.Picture getImage()
        {
            stdole.Picture stdPic = null;
            try
            {
                System.Drawing.Bitmap twkbmp = Properties.Resources.twkbmp;
                ImageList img = new ImageList();
                img.Images.Add(twkbmp);
                
                stdPic = ConvertImage.Convert(img.Images[0]);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
            return stdPic;
        }

        /// <summary>
        /// 客户端登录
        /// </summary>
        public void LoginIn()
        {
            // Turns off the 100-Continue handshake, so request bodies are sent without first
            // waiting for the server's go-ahead.
            System.Net.ServicePointManager.Expect100Continue = false;
            string strMsg = "";
            try
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                // Raises the size limits to 20 MiB (20 × 1024 × 1024 = 20971520) for messages,
                // arrays and strings, and to 5 MiB for the name table.
                binding.MaxReceivedMessageSize = 20971520;
                binding.ReaderQuotas.MaxArrayLength = 20971520;
                binding.ReaderQuotas.MaxStringContentLength = 20971520;
                binding.ReaderQuotas.MaxNameTableCharCount = 5242880;

                // The host part of the address, including any port, comes straight from
                // ThisGlobal.Domain.
                EndpointAddress address = new EndpointAddress(new Uri(string.Format(@"http://{0}/WebServices/MyWcf.svc", ThisGlobal.Domain)));
                // The client of an earlier attempt is let go before it is replaced.
                if (ThisGlobal.WcfClient != null)
                {
                    ThisGlobal.WcfClient.Abort();
                }
                ThisGlobal.WcfClient = new MyWcfClient(binding, address);
                // The scope makes the new client's channel the current operation context, so
                // whatever AddMessageHeader places on that context goes out with the GetUser call
                // made inside it.
                using (System.ServiceModel.OperationContextScope scope = new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();
                    ThisGlobal.UserProFile = ThisGlobal.WcfClient.GetUser(ThisGlobal.UserName, this.des.DecryptString(ThisGlobal.PassWord));
                }
            }
            catch (Exception e)
            {
                strMsg = e.Message;
                if (!string.IsNullOrEmpty(e.Message) && e.Message.IndexOf(@"http://") > 0)
                {
                    strMsg = @"无法连接到服务器";
                }
            }
            // Raised on success and on failure alike; subscribers tell the two apart through
            // UserProFile and the message.
            OnLoginAccount(new LoginEventArgs(ThisGlobal.WcfClient, ThisGlobal.UserProFile, strMsg));
        }
        void login_LoginCancel(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Unsubscribes first so the handler runs once per attempt; it then opens the dialog on
        /// success, or asks to retry, shows the login form and calls LoginIn again, repeating until
        /// sign-in succeeds or the user declines.
        /// </summary>
        void login_LoginAccount(object sender, LoginEventArgs e)
        {
            this.LoginAccount -= login_LoginAccount;
            this.LoginCancel -= login_LoginCancel;
            if (ThisGlobal.UserProFile != null)
            {
                this.OpenSearchForm();
                return;
            }
            // OK on the error box leads to the login form; Cancel ends the attempt with nothing
            // opened.
            if (System.Windows.MessageBox.Show(string.Format("泰微课登录错误: {0}。\n\r请重新登录, 填写正确的登录信息!\n\r\n\r你现在想重新登录吗?", e.ErrorMessage), "错误", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)
            {
                this.login.ShowIcon = false;
                this.login.ShowInTaskbar = false;
                var mWindow = new NativeWindow();
                mWindow.AssignHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                DialogResult result = this.login.ShowDialog(mWindow);
                mWindow.ReleaseHandle();
                // Cancelled: no new sign-in with the same credentials.
                if (result != DialogResult.OK)
                {
                    return;
                }
                // The retry reads its credentials from ThisGlobal, not from the settings files,
                // before re-subscribing and signing in again.
                this.LoginAccount += login_LoginAccount;
                this.LoginCancel += login_LoginCancel;
                this.LoginIn();
            }
        }
    }
}
