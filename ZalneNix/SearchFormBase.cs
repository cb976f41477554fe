/*
 * A Windows Forms window that hosts the WPF search control inside an ElementHost, under a tool
 * strip whose three buttons each carry a resource category number in Tag. Clicking a button passes
 * that number to the control's ResLb and asks it to reload, and SetToolButtonState checks the
 * button whose Tag matches. Subclasses supply how a chosen resource is inserted, as a QR code or
 * as a hyperlink.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ZalneNix
{
    /// <summary>
    /// 资源查询窗口：承载 WPF_SearchControl，工具按钮选择资源类别，插入动作由宿主程序的子类实现
    /// </summary>
    public abstract class SearchFormBase : Form
    {
        private readonly WPF_SearchControl searchControl;
        /// <summary>
        /// The buttons hold Tag values 0, 1 and 2 in that order, and SetToolButtonState compares
        /// against Tag, not against array position.
        /// </summary>
        private readonly ToolStripButton[] toolButtons;

        /// <summary>
        /// 宿主程序（如 Word 的 Application）
        /// </summary>
        public object ThisApp { get; set; }

        protected SearchFormBase()
        {
            this.Text = "泰微课";
            this.Size = new Size(1000, 640);
            this.StartPosition = FormStartPosition.CenterParent;

            // 0：基础示范课 1：基础入学课 2：其它资源
            toolButtons = new ToolStripButton[]
            {
                new ToolStripButton("基础示范课") { Tag = 0 },
                new ToolStripButton("基础入学课") { Tag = 1 },
                new ToolStripButton("其它资源") { Tag = 2 }
            };
            ToolStrip toolStrip = new ToolStrip();
            foreach (ToolStripButton button in toolButtons)
            {
                button.Click += toolButton_Click;
                toolStrip.Items.Add(button);
            }

            // ParentForm is set before anything can assign ResLb.
            searchControl = new WPF_SearchControl();
            searchControl.ParentForm = this;
            ElementHost host = new ElementHost() { Dock = DockStyle.Fill, Child = searchControl };

            this.Controls.Add(host);
            // WinForms docks the most recently added control first, so the tool strip takes the
            // top edge and the Fill host gets the space below it.
            this.Controls.Add(toolStrip);
            SetToolButtonState(0);
        }

        private void toolButton_Click(object sender, EventArgs e)
        {
            // Tag holds a boxed int, so it must be unboxed back to int before it is assigned to
            // ResLb.
            searchControl.ResLb = (int)((ToolStripButton)sender).Tag;
            searchControl.GetResources();
        }

        /// <summary>
        /// 标记当前的资源类别按钮
        /// </summary>
        public void SetToolButtonState(int resLb)
        {
            foreach (ToolStripButton button in toolButtons)
            {
                // With resLb 1 only the second button is checked, and a value that matches no Tag
                // leaves all three unchecked.
                button.Checked = (int)button.Tag == resLb;
            }
        }

        /// <summary>
        /// 全屏播放时窗口不可改变大小
        /// </summary>
        public void SetSizable(bool sizable)
        {
            this.FormBorderStyle = sizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            this.MaximizeBox = sizable;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // This runs before base raises the FormClosing event, so the reset happens even when a
            // handler then cancels the close.
            searchControl.MPlay_Reset(true);
            base.OnFormClosing(e);
        }

        /// <summary>
        /// 插入资源地址的二维码
        /// </summary>
        public abstract void InsertTwoCode(string url, string title);

        /// <summary>
        /// 插入资源地址的超链接
        /// </summary>
        public abstract void InsertHyperLink(string url, string title);
    }
}
