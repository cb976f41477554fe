/*
 * Gathers process-wide state and helpers for a desktop client: static login and service-client
 * holders, update checks against a web server, recursive file search, size formatting, a login
 * token and outgoing WCF headers. Domain, user name and password come from two stores, the
 * per-user AppSettings and the roaming LoginInfoSettings file. The helpers prefer a non-empty
 * LoginInfoSettings value and call its Read themselves before using it. RemoteVersion and
 * DownloadFileUrl read the same update XML and return an empty string on any failure.
 * TreeViewExtensions finds WPF tree containers or items at any depth by walking the generated
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows.Controls;
using System.Xml;   
using System.Xml.Serialization;
using LanvorioHelperLibrary;
using SettingsProviderNet;
using SettingsProvider = SettingsProviderNet.SettingsProvider;
using ZalneNix.ServiceReferenceMv;

namespace ZalneNix
{
    /// <summary>
    /// Declarative demand: under code access security, callers must hold full trust before members
    /// of this class run.
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name= "FullTrust")]
    public class ThisGlobal
    {
        public static MyWcfClient WcfClient { get; set; }
        public static UserProfile UserProFile { get; set; }
        public static string Domain { get; set; }
        public static string UserName { get; set; }
        public static string PassWord { get; set; }
        public static SearchFormBase MySearchForm { get; set; }
    }  

    public static class AddInUtility
    {
        /// <summary>
        /// Reads the file version resource of the entry executable, not of this assembly;
        /// GetEntryAssembly returns null when hosted from unmanaged code, and then this line
        /// throws.
        /// </summary>
        public static string LocalVersion()
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Fetches the update descriptor over HTTP and returns the inner XML of the first element
        /// named Version, or an empty string if there is none or anything throws, such as no
        /// network, an unknown host or malformed XML.
        /// </summary>
        public static string RemoteVersion()
        {
            string ret = "";
            var setting = new AppSettings();
            var domain = setting.Domain;
            var login = new LoginInfoSettings();
            login.Read();
            // A domain saved in the login store overrides the per-user AppSettings domain; Read
            // leaves it empty rather than null when nothing is stored.
            if( !string.IsNullOrEmpty(login.Domain) )
                domain = login.Domain;
            var updaterPath = ConfigurationManager.AppSettings["UpdaterPath"];
            if (string.IsNullOrEmpty(updaterPath))
                updaterPath = "updater";

            var url = string.Format("http://{0}/{1}/AutoUpdaterInfo.Xml", domain, updaterPath);
            try
            {
                var reader = new XmlTextReader(url);
                // Skips DTD processing, so a DOCTYPE in the descriptor does not stop the parse.
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read())
                {
                    // Name matches start and end tags alike, but the first start tag reached
                    // triggers ReadInnerXml and the break, so only the first Version element
                    // counts.
                    if (reader.Name == "Version")
                    {
                        // ReadInnerXml returns the raw content, including any child markup and
                        // surrounding whitespace, not trimmed text.
                        ret = reader.ReadInnerXml();
                        break;
                    }
                }
                reader.Close();
            }
            catch
            {
                //failed
            }

            return ret;
        }

        public static string DownloadFileUrl()
        {
            var ret = "";
            var setting = new AppSettings();
            var domain = setting.Domain;
            var login = new LoginInfoSettings();
            login.Read();
            if (!string.IsNullOrEmpty(login.Domain))
                domain = login.Domain;
            var updaterPath = ConfigurationManager.AppSettings["UpdaterPath"];
            if (string.IsNullOrEmpty(updaterPath))
                updaterPath = "updater";

            var url = string.Format("http://{0}/{1}/AutoUpdaterInfo.Xml", domain, updaterPath);
            try
            {
                var reader = new XmlTextReader(url);
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read())
                {
                    if (reader.Name == "DownloadFile")
                    {
                        ret = string.Format("http://{0}/{1}/{2}", domain, updaterPath, reader.ReadInnerXml());
                        break;
                    }
                }

                reader.Close();
            }
            catch
            {
                //failed
            }         

            return ret;
        }

        /// <summary>
        /// Walks depth-first: matches in folder are appended before any subfolder is entered, so
        /// parent entries precede child entries in filelist. The list is only appended to and never
        /// cleared, so the caller creates and owns it. Exceptions from GetFiles or GetDirectories,
        /// such as for a missing or unreadable folder, are not caught and end the whole search.
        /// </summary>
        public static void SearchFiles(string folder, string fileParttern, ref List<string> filelist)
        {
            var d = new DirectoryInfo(folder);
            // fileParttern takes wildcard syntax such as *.mp4 and is applied again in every
            // subfolder.
            var fs = d.GetFiles(fileParttern);

            foreach (var f in fs)
            {
                filelist.Add(f.FullName);
            }

            var ds = d.GetDirectories();
            foreach (var sd in ds)
            {
                SearchFiles(sd.FullName, fileParttern, ref filelist);
            }
        }

        /// <summary>
        /// Picks the largest unit the value strictly exceeds and shows two decimals: 1536 gives
        /// 1.50 KB, and 3145728 gives 3.00 MB. Because the comparisons use &gt;, exactly 1024 stays
        /// 1024.00 Bytes, and negative values also fall through to Bytes. The decimal separator
        /// follows the current culture.
        /// </summary>
        public static string FileSizeString(long bytes)
        {
            if (bytes > 1024 * 1024 * 1024)
            {
                // Float literals force floating-point division; with integer division, 1.5 GB
                // would print as 1.00 GB.
                return String.Format("{0:0.00} GB", (bytes / (1024f * 1024f * 1024f)));
            }
            else if (bytes > 1024 * 1024)
            {
                return String.Format("{0:0.00} MB", (bytes / (1024f * 1024f)));
            }
            else if (bytes > 1024)
            {
                return String.Format("{0:0.00} KB", (bytes / 1024f));
            }
            else
            {
                return String.Format("{0:0.00} Bytes", bytes);
            }
        }

        /// <summary>
        /// Builds a login token by serializing a LoginInfo to XML, encoding it as UTF-8 then
        /// Base64, and finally URL-encoding it so that the +, / and = characters of Base64 survive
        /// in a query string.
        /// </summary>
        public static string GetLoginToken()
        {
            string ret = "";
            using (var writer = new StringWriter())
            {
                var setting = new AppSettings();
                var des = new DESEncrypt();
                var loginInfo = new LoginInfo();
                var loginSetting = new LoginInfoSettings();
                loginSetting.Read();
                // A user name saved in the login store wins over AppSettings. Only the name goes
                // through EncryptString; the password is copied exactly as stored.
                if (!string.IsNullOrEmpty(loginSetting.UserName))
                {
                    loginInfo.UserName = des.EncryptString(loginSetting.UserName);
                    loginInfo.Password = loginSetting.PassWord;
                }
                else
                {
                    loginInfo.UserName = des.EncryptString(setting.UserName); //在传之前进行加密
                    loginInfo.Password = setting.PassWord;
                }
                // IssueDate uses local time at the moment of the call, so two calls yield
                // different tokens.
                loginInfo.IssueDate = DateTime.Now;
                var serializer = new XmlSerializer(typeof(LoginInfo));
                serializer.Serialize(writer, loginInfo);
                var xml = writer.ToString();
                if (!string.IsNullOrEmpty(xml))
                {
                    ret = System.Web.HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)));
                }
            }

            return ret;
        }

        public static string GetShortDomain(string domain)
        {
            var ret = domain;
            if (ret.IndexOf("http://") >= 0)
            {
                ret = ret.Substring("http://".Length);
            }

            if (ret.EndsWith("/"))
                ret = ret.Substring(0, ret.Length - 1);

            return ret;
        }

        /// <summary>
        /// Adds username and password headers, each passed through EncryptString, to the current
        /// outgoing WCF message. OperationContext.Current is only set inside an
        /// OperationContextScope over the client channel, so this must run within such a scope
        /// before the service call is made.
        /// </summary>
        public static void AddMessageHeader()
        {
            var des = new DESEncrypt();
            var username = "SERVICE_USERNAME";
            var password = "SERVICE_PASSWORD";
            var hUser = MessageHeader.CreateHeader("username", "http://tempuri.org", des.EncryptString(username));
            OperationContext.Current.OutgoingMessageHeaders.Add(hUser);
            hUser = MessageHeader.CreateHeader("password", "http://tempuri.org", des.EncryptString(password));
            OperationContext.Current.OutgoingMessageHeaders.Add(hUser);
        }
    }

    /// <summary>
    /// Per-user settings built on ApplicationSettingsBase. Every value is held as a string, so
    /// flags use "1" and "0" and hotkeys are text such as "Ctrl + F10". Setters change only the
    /// in-memory values until Save is called on the instance, and a new instance reads the stored
    /// values.
    /// </summary>
    public sealed class AppSettings : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("portal.example")]
        public string Domain
        {
            get
            {
                return this["Domain"].ToString();
            }
            set
            {
                this["Domain"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("")]
        public string UserName
        {
            get
            {
                return this["UserName"].ToString();
            }
            set
            {
                this["UserName"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("")]
        public string PassWord
        {
            get
            {
                return this["PassWord"].ToString();
            }
            set
            {
                this["PassWord"] = value;
            }
        }     

        [UserScopedSetting()]
        [DefaultSettingValueAttribute("1")]
        public string IsAutoCheckUpdate
        {
            get
            {
                return this["IsAutoCheckUpdate"].ToString();
            }
            set
            {
                this["IsAutoCheckUpdate"] = value;
            }
        }   

        /// <summary>
        /// 录制视频的保存目录
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("")]
        public string OutputPath
        {
            get
            {
                return this["OutputPath"].ToString();
            }
            set
            {
                this["OutputPath"] = value;
            }
        }

        /// <summary>
        /// 录制视频的文件名前缀
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("微课程")]
        public string MediaName
        {
            get
            {
                return this["MediaName"].ToString();
            }
            set
            {
                this["MediaName"] = value;
            }
        }

        /// <summary>
        /// 1：使用 Microsoft Expression Encoder 录制和编码，否则用 ffmpeg
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("0")]
        public string IsMicrosoftEncoder
        {
            get
            {
                return this["IsMicrosoftEncoder"].ToString();
            }
            set
            {
                this["IsMicrosoftEncoder"] = value;
            }
        }

        /// <summary>
        /// 1：关闭主窗口时提示已最小化到托盘
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("1")]
        public string IsShowTrayIconMessage
        {
            get
            {
                return this["IsShowTrayIconMessage"].ToString();
            }
            set
            {
                this["IsShowTrayIconMessage"] = value;
            }
        }

        /// <summary>
        /// 停止录制的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F10")]
        public string StopCaptureKey
        {
            get
            {
                return this["StopCaptureKey"].ToString();
            }
            set
            {
                this["StopCaptureKey"] = value;
            }
        }

        /// <summary>
        /// 暂停录制的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F9")]
        public string PauseCaptureKey
        {
            get
            {
                return this["PauseCaptureKey"].ToString();
            }
            set
            {
                this["PauseCaptureKey"] = value;
            }
        }

        /// <summary>
        /// 开始绘图的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F7")]
        public string StartDrawKey
        {
            get
            {
                return this["StartDrawKey"].ToString();
            }
            set
            {
                this["StartDrawKey"] = value;
            }
        }

        /// <summary>
        /// 停止绘图的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F8")]
        public string StopDrawKey
        {
            get
            {
                return this["StopDrawKey"].ToString();
            }
            set
            {
                this["StopDrawKey"] = value;
            }
        }

        /// <summary>
        /// 下一页的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F12")]
        public string NextVisualHostKey
        {
            get
            {
                return this["NextVisualHostKey"].ToString();
            }
            set
            {
                this["NextVisualHostKey"] = value;
            }
        }

        /// <summary>
        /// 上一页的热键
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValueAttribute("Ctrl + F11")]
        public string PrevVisualHostKey
        {
            get
            {
                return this["PrevVisualHostKey"].ToString();
            }
            set
            {
                this["PrevVisualHostKey"] = value;
            }
        }
    }

    /// <summary>
    /// Login details kept in a settings file under the roaming application data folder, separate
    /// from AppSettings; the helpers above read it and prefer its non-empty values.
    /// </summary>
    public class LoginInfoSettings
    {
        /// <summary>
        /// Subpath under the roaming application data folder; Read and Save both use it, so they
        /// target the same storage.
        /// </summary>
        private static string folderName = "zenvezo\\torsavio";

        public LoginInfoSettings()
        {
        }

        public string Domain { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }

        /// <summary>
        /// Loads the stored instance and copies its three values, turning nulls into empty strings.
        /// Any exception, such as a missing or unreadable file, resets all three to empty, so
        /// callers need only IsNullOrEmpty checks.
        /// </summary>
        public void Read()
        {
            try
            {
                var ss = new SettingsProvider(new RoamingAppDataStorage(folderName), null);
                var lis = ss.GetSettings<LoginInfoSettings>(false);
                Domain = (lis.Domain == null ? "" : lis.Domain);
                UserName = (lis.UserName==null? "" : lis.UserName);
                PassWord = (lis.PassWord == null ? "" : lis.PassWord);
            }
            catch
            {
                Domain = "";
                UserName = "";
                PassWord = "";
            }
        }

        /// <summary>
        /// Writes the current three properties to the same store; unlike Read, it lets failures
        /// propagate to the caller.
        /// </summary>
        public void Save()
        {
            var ss = new SettingsProvider(new RoamingAppDataStorage(folderName), null);
            ss.SaveSettings(this);
        }
    }

    /// <summary>
    /// Locates TreeView containers and items at any depth. A TreeView's own generator knows only
    /// top-level items, so nested items must be reached through the generator of each generated
    /// child container.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Tries the top-level generator first, then a depth-first search; it returns null when the
        /// item has no generated container, for example inside a branch that was never expanded.
        /// </summary>
        public static System.Windows.Controls.TreeViewItem ContainerFromItem(this System.Windows.Controls.TreeView treeView, object item)
        {
            System.Windows.Controls.TreeViewItem container = (System.Windows.Controls.TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if ( (container != null))
            {
                return container;
            }
            else
            {
                return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
            }
        }

        /// <summary>
        /// For each generated child, asks that child's generator for the item directly, then
        /// recurses into the child's own children before moving to the next sibling; the first
        /// match found is returned.
        /// </summary>
        private static System.Windows.Controls.TreeViewItem ContainerFromItem(System.Windows.Controls.ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {           
            foreach (object curChildItem in itemCollection)
            {
                System.Windows.Controls.TreeViewItem parentContainer = (System.Windows.Controls.TreeViewItem)parentItemContainerGenerator.ContainerFromItem(curChildItem);
                if (parentContainer == null)
                {
                    // Not generated (collapsed or virtualized): the next sibling may still hold it.
                    continue;
                }
                System.Windows.Controls.TreeViewItem containerThatWeNeed = (System.Windows.Controls.TreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromItem(item);
                if (containerThatWeNeed != null)
                {
                    return containerThatWeNeed;
                }
                else
                {
                    // Recursivly check next level of child container
                    System.Windows.Controls.TreeViewItem subChildContainer = ContainerFromItem(parentContainer.ItemContainerGenerator, parentContainer.Items, item);
                    if (subChildContainer != null)
                    {
                        return subChildContainer;
                    }
                }
            }

            return null;         
        }

        /// <summary>
        /// Inverse lookup that maps a container back to its data item, searching the nested
        /// generators in the same order; it returns null when no generator owns the container.
        /// </summary>
        public static System.Object ItemFromContainer(this System.Windows.Controls.TreeView treeView, System.Windows.Controls.TreeViewItem container)
        {
            // The item is the bound data object (a TreeViewItem only in an unbound tree);
            // UnsetValue means the container is not among these items.
            System.Object item = treeView.ItemContainerGenerator.ItemFromContainer(container);
            if ((item != null) && item != System.Windows.DependencyProperty.UnsetValue)
            {
                return item;
            }
            else
            {
                return ItemFromContainer(treeView.ItemContainerGenerator, treeView.Items, container);
            }
        }

        private static System.Object ItemFromContainer(System.Windows.Controls.ItemContainerGenerator parentItemContainerGenerator, System.Windows.Controls.ItemCollection itemCollection, System.Windows.Controls.TreeViewItem container)
        {
            foreach (object curChildItem in itemCollection)
            {
                System.Windows.Controls.TreeViewItem parentContainer = (System.Windows.Controls.TreeViewItem)parentItemContainerGenerator.ContainerFromItem(curChildItem);
                if (parentContainer == null)
                {
                    continue;
                }
                // UnsetValue or null here means this level does not own the container, so the
                // search goes one level deeper.
                System.Object item = parentContainer.ItemContainerGenerator.ItemFromContainer(container);
                if (item != null && item != System.Windows.DependencyProperty.UnsetValue)
                {
                    return item;
                }
                else
                {
                    System.Object childitem = ItemFromContainer(parentContainer.ItemContainerGenerator, parentContainer.Items, container);
                    if (childitem != null)
                    {
                        return childitem;
                    }
                }
            }

            return null;
        }
    }

}
