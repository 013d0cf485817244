/*
 * Shows a web page listing private mail inside a CustomForm and lets that page open a single mail
 * through IWindowImpl_mail, which forwards the id to IIPlus.Instance.OpenMail. A user's close
 * hides the window instead of ending it. Each later show runs the page's reloadlist script, so the
 * hidden list is refreshed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace iiPipeServer
{
    public class form_mail : CustomForm
    {
        private IIwebBrowser webBrowser;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new IIwebBrowser();
            this.pan_content.SuspendLayout();
            this.SuspendLayout();
            // 
            // pan_content
            // 
            this.pan_content.Controls.Add(this.webBrowser);
            this.pan_content.Size = new System.Drawing.Size(587, 415);
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(587, 415);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // form_mail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(591, 490);
            this.Name = "form_mail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.form_mail_Load);
            this.VisibleChanged += new System.EventHandler(this.form_mail_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.form_mail_FormClosing);
            this.pan_content.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Stays false until the first user close, so the first show loads the page fresh and only
        /// later shows call reloadlist.
        /// </summary>
        private bool isload = false;
        
        public form_mail()
        {
            InitializeComponent();
            int border = 2;
            // Inset by border on the left and right, so the panel is Width minus 4 wide; it starts
            // at the background's split line and ends one pixel above the bottom edge.
            this.pan_content.Bounds = new Rectangle(border, this._bkImage._splitTop, this.Width - border * 2, this.Height - this._bkImage._splitTop - 1);
        }

        private void form_mail_Load(object sender, EventArgs e)
        {
            this.Text = "私信列表";
            // Set before Navigate so script in the first page can already reach the handler
            // object.
            webBrowser.ObjectForScripting = new IWindowImpl_mail(this);
            webBrowser.ScrollBarsEnabled = false;
            webBrowser.AllowNavigation = false;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.WebBrowserShortcutsEnabled = false;
            webBrowser.Navigate(GetUrl(IIPlusConfig.maillist, null));
            WindowsForm.ShowForm(this);
        }

        private void form_mail_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user's close only hides the window. Cancelling it keeps this form alive so IIPlus
            // can show it again through its fm field; an application exit or shutdown closes it.
            if (e.CloseReason != CloseReason.UserClosing) return;
            this.Hide();
            e.Cancel = true;
            isload = true;
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Replaces the initial title with the loaded page's title on every completed load.
            this.Text = webBrowser.Document.Title;
        }

        private void form_mail_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible && isload)
            {
                webBrowser.Document.InvokeScript("reloadlist");
            }
        }

        [System.Runtime.InteropServices.ComVisible(true)]
        public class IWindowImpl_mail : IWindowImpl
        {
            public IWindowImpl_mail(CustomForm parent) : base(parent)
            {
            }

            /// <summary>
            /// int.Parse throws when the script passes text that is not a whole number.
            /// </summary>
            public void OpenMail(string mailid)
            {
                IIPlus.Instance.OpenMail(int.Parse(mailid));
            }
        }
    }
}
