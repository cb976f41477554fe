/*
 * Shows a fixed dialog with server, user name and password boxes laid out in a two-column table,
 * with OK and Cancel buttons. On load it fills the boxes from ThisGlobal, decrypting the stored
 * password with DESEncrypt. On OK it saves the trimmed server and user name and the encrypted
 * password through LoginInfoSettings, then copies the same values back into ThisGlobal. ThisGlobal
 * therefore always holds the password in its encrypted form, which is the form OnLoad expects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanvorioHelperLibrary;
using ZalneNix;

namespace Twk_AddIn
{
    /// <summary>
    /// 登录窗口：服务器、用户名和密码。确定时保存（密码加密），并作为下次登录的信息。
    /// </summary>
    public class LoginForm : Form
    {
        private readonly TextBox txtDomain = new TextBox() { Dock = DockStyle.Fill };
        private readonly TextBox txtUserName = new TextBox() { Dock = DockStyle.Fill };
        private readonly TextBox txtPassWord = new TextBox() { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
        /// <summary>
        /// The same instance encrypts in btnOk_Click and decrypts in OnLoad, so both sides use the
        /// same key.
        /// </summary>
        private readonly DESEncrypt des = new DESEncrypt();

        public LoginForm()
        {
            this.Text = "泰微课登录";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(340, 140);

            // Setting DialogResult makes a modal dialog close with OK once this button's Click
            // handler (btnOk_Click) has run.
            Button btnOk = new Button() { Text = "确定", DialogResult = DialogResult.OK, Width = 75 };
            Button btnCancel = new Button() { Text = "取消", DialogResult = DialogResult.Cancel, Width = 75 };
            btnOk.Click += btnOk_Click;

            FlowLayoutPanel buttons = new FlowLayoutPanel() { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(btnCancel);
            // With right-to-left flow, Cancel, added first, sits at the far right and OK sits to
            // its left.
            buttons.Controls.Add(btnOk);

            // Rows 0 to 2 hold the labelled boxes; row 3 holds the buttons and spans both columns.
            TableLayoutPanel layout = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.Controls.Add(new Label() { Text = "服务器：", Anchor = AnchorStyles.Left, AutoSize = true }, 0, 0);
            layout.Controls.Add(txtDomain, 1, 0);
            layout.Controls.Add(new Label() { Text = "用户名：", Anchor = AnchorStyles.Left, AutoSize = true }, 0, 1);
            layout.Controls.Add(txtUserName, 1, 1);
            layout.Controls.Add(new Label() { Text = "密码：", Anchor = AnchorStyles.Left, AutoSize = true }, 0, 2);
            layout.Controls.Add(txtPassWord, 1, 2);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);
            this.Controls.Add(layout);

            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// 显示当前的登录信息
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            txtDomain.Text = ThisGlobal.Domain;
            txtUserName.Text = ThisGlobal.UserName;
            try
            {
                // An empty stored password shows an empty box. Text that fails to decrypt, such as
                // bad base64, also leaves the box empty instead of throwing.
                txtPassWord.Text = string.IsNullOrEmpty(ThisGlobal.PassWord) ? "" : des.DecryptString(ThisGlobal.PassWord);
            }
            catch
            {
                txtPassWord.Text = "";
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Server and user name are trimmed; the password is encrypted exactly as typed.
            LoginInfoSettings loginInfo = new LoginInfoSettings()
            {
                Domain = txtDomain.Text.Trim(),
                UserName = txtUserName.Text.Trim(),
                PassWord = des.EncryptString(txtPassWord.Text)
            };
            // The settings are saved before the globals change.
            loginInfo.Save();

            // LoginIn signs in with these.
            ThisGlobal.Domain = loginInfo.Domain;
            ThisGlobal.UserName = loginInfo.UserName;
            ThisGlobal.PassWord = loginInfo.PassWord;
        }
    }
}
