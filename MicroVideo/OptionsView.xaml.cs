/*
 * Loads the capture settings into an options window, lets the user change them, and writes them
 * back when OK is pressed. The constructor takes the output folder from the HKLM key and falls
 * back to AppSettings, while the OK handler saves everything to AppSettings and then also writes
 * the folder to that key. Hotkey boxes share one KeyDown handler that turns a key press into text
 * such as "Ctrl + Shift + S". Every way of closing the window runs Window_Closed, which refreshes
 * the main window and shows it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ZalneNix;


namespace MicroVideo
{
    /// <summary>
    /// OptionsView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsView : Window
    {
        public OptionsView()
        {
            InitializeComponent();

            // The output folder is the only setting read from HKLM, with the one in AppSettings as
            // the fallback. Everything else comes from AppSettings.
            AppSettings appSetting = new AppSettings();
            string outPutPath = "";
            try
            {
                string registSubKey = @"SOFTWARE\Zenvezo\MicroVideo";
                RegistryKey regeditKey = Registry.LocalMachine;
                // Opened read-only here, since the constructor only reads the value.
                regeditKey =  regeditKey.OpenSubKey(registSubKey);
                if (regeditKey == null)
                {
                    regeditKey = Registry.LocalMachine;
                    regeditKey.CreateSubKey(registSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                }
                else
                {
                    // A missing value gives null, which string.Format renders as an empty string,
                    // so the AppSettings fallback below takes over.
                    outPutPath = string.Format("{0}", regeditKey.GetValue("OutputPath"));
                    regeditKey.Close();
                }
            }
            catch (System.Exception)
            { }
            if (string.IsNullOrEmpty(outPutPath))
            {
                outPutPath = appSetting.OutputPath;
            }

            this.txtSelectDir.LongText = outPutPath;
            this.txtMediaName.Text = appSetting.MediaName;
            this.txtStopKey.Text = appSetting.StopCaptureKey;
            this.txtStartDrawKey.Text = appSetting.StartDrawKey;
            this.txtStopDrawKey.Text = appSetting.StopDrawKey;
            this.txtNextKey.Text = appSetting.NextVisualHostKey;
            this.txtPrevKey.Text = appSetting.PrevVisualHostKey;
            this.txtPauseKey.Text = appSetting.PauseCaptureKey;
            // Both "1", the form OK saves, and "true" in any case are read as on; any other text
            // leaves the box unchecked.
            if (appSetting.IsAutoCheckUpdate == "1" || appSetting.IsAutoCheckUpdate.ToLower() == "true")
            {
                this.chkAutoUpdater.IsChecked = true;
            }
            else
            {
                this.chkAutoUpdater.IsChecked = false;
            }

            if (appSetting.IsMicrosoftEncoder == "1" || appSetting.IsMicrosoftEncoder.ToLower() == "true")
            {
                this.chkMicrosoftEncoder.IsChecked = true;
            }
            else
            {
                this.chkMicrosoftEncoder.IsChecked = false;
            }
        }

        private void btnSelectDir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "请选择保存到的文件夹";
            folderDialog.ShowNewFolderButton = true;
            // The dialog opens at the folder currently shown, and a cancelled dialog leaves that
            // text unchanged.
            folderDialog.SelectedPath = this.txtSelectDir.LongText;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txtSelectDir.LongText = folderDialog.SelectedPath;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            AppSettings appSetting = new AppSettings();
            appSetting.OutputPath = this.txtSelectDir.LongText;
            appSetting.MediaName = this.txtMediaName.Text;
            appSetting.StopCaptureKey = this.txtStopKey.Text;
            appSetting.StopCaptureKey = this.txtStopKey.Text;
            appSetting.StartDrawKey = this.txtStartDrawKey.Text;
            appSetting.StopDrawKey = this.txtStopDrawKey.Text;
            appSetting.NextVisualHostKey = this.txtNextKey.Text;
            appSetting.PrevVisualHostKey = this.txtPrevKey.Text;
            appSetting.PauseCaptureKey = this.txtPauseKey.Text;

            // IsChecked is nullable, so an indeterminate box counts as off and is stored as "0".
            if (this.chkAutoUpdater.IsChecked.HasValue && this.chkAutoUpdater.IsChecked.Value)
            {
                appSetting.IsAutoCheckUpdate = "1";
            }
            else
            {
                appSetting.IsAutoCheckUpdate = "0";
            }


            if (this.chkMicrosoftEncoder.IsChecked.HasValue && this.chkMicrosoftEncoder.IsChecked.Value)
            {
                appSetting.IsMicrosoftEncoder = "1";
            }
            else
            {
                appSetting.IsMicrosoftEncoder = "0";
            }
            // AppSettings is saved before the registry write, so the other settings persist even
            // if the registry step throws.
            appSetting.Save();

            try
            {
                string registSubKey = @"SOFTWARE\Zenvezo\MicroVideo";
                RegistryKey regeditKey = Registry.LocalMachine;
                // The second argument opens the key writable, which SetValue needs.
                regeditKey = regeditKey.OpenSubKey(registSubKey,true);
                if (regeditKey == null)
                {
                    regeditKey = Registry.LocalMachine;
                    regeditKey.CreateSubKey(registSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                    // The key from CreateSubKey is closed at once, so it is reopened writable from
                    // HKLM before the value is set.
                    regeditKey = regeditKey.OpenSubKey(registSubKey, true);
                }
                // The folder is written to the registry as well as to AppSettings, because the
                // constructor and the main window read it from the registry first.
                regeditKey.SetValue("OutputPath", this.txtSelectDir.LongText);
                regeditKey.Close();
            }
            catch (System.Exception ex)
            {
                // The folder is still kept in AppSettings; the failure is reported, as the main
                // window does.
                MessageBox.Show(ex.Message, "出错", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Closing raises Window_Closed, so the main window is refreshed only after both saves
            // have been tried.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs after OK, Cancel or the title-bar close alike, so the main window is refreshed even
        /// when nothing was saved.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The cast may yield null if the main window is some other type; the refresh is then
            // skipped, but the window is still shown.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.InitScreenData();
            }
            Application.Current.MainWindow.Show();
        }

        private void txtKey_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtKey = sender as TextBox;
            // With Alt held, WPF reports the key as Key.System and the key itself in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // A lone modifier press, or a key outside D0..F24, leaves the current text as it is.
            // This means holding Ctrl first does not wipe the previous combination.
            if ( key != Key.LeftCtrl &&
                 key != Key.LeftAlt &&
                 key != Key.LeftShift &&
                 key != Key.RightCtrl &&
                 key != Key.RightAlt &&
                 key != Key.RightShift &&
                key >= Key.D0 && key <= Key.F24)
            {
                // The box is cleared first so each accepted press builds a fresh combination
                // rather than appending to the old one.
                txtKey.Text ="";
                // Modifiers are appended in a fixed order, Ctrl, Alt, then Shift, whatever order
                // they were pressed in. Holding Shift, then Ctrl, then S gives "Ctrl", then "Ctrl
                // + Shift", then "Ctrl + Shift + S".
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (string.IsNullOrEmpty(txtKey.Text))
                    {
                        txtKey.Text = "Ctrl";
                    }
                    else
                    {
                        txtKey.Text += " + Ctrl";
                    }
                }
                if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                {
                    if (string.IsNullOrEmpty(txtKey.Text))
                    {
                        txtKey.Text = "Alt";
                    }
                    else
                    {
                        txtKey.Text += " + Alt";
                    }

                }
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    if (string.IsNullOrEmpty(txtKey.Text))
                    {
                        txtKey.Text = "Shift";
                    }
                    else
                    {
                        txtKey.Text += " + Shift";
                    }

                }

                // With no modifier held, the key name stands alone, for example "F9"; otherwise it
                // is joined after the modifiers with " + ".
                if (string.IsNullOrEmpty(txtKey.Text))
                {
                    // The text is the Key enum name, so the digit 5 on the main row reads "D5" and
                    // on the keypad "NumPad5".
                    txtKey.Text = key.ToString();
                }
                else
                {
                    txtKey.Text += " + " + key.ToString();
                }
                
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            AppSettings appSetting = new AppSettings();
            // Only the name and hotkey boxes are reloaded after the reset; the folder box and both
            // check boxes keep what is shown, and nothing reaches the registry unless OK is
            // pressed.
            appSetting.Reset();
            this.txtMediaName.Text = appSetting.MediaName;
            this.txtStopKey.Text = appSetting.StopCaptureKey;
            this.txtStartDrawKey.Text = appSetting.StartDrawKey;
            this.txtStopDrawKey.Text = appSetting.StopDrawKey;
            this.txtNextKey.Text = appSetting.NextVisualHostKey;
            this.txtPrevKey.Text = appSetting.PrevVisualHostKey;
            this.txtPauseKey.Text = appSetting.PauseCaptureKey;
        }
    }
}
