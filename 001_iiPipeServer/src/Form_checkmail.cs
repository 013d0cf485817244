/*
 * Displays one private mail inside an embedded browser. The constructor places the content panel
 * below the background image's _splitTop line. Load locks the browser down and navigates to the
 * page built from the mailid entry of cht. DocumentCompleted then replaces the fixed caption with
 * the loaded page's title.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace iiPipeServer
{
    /// <summary>
    /// Shows one mail, the "mailid" of ReSetData, as the site's MailOne page.
    /// </summary>
    public class form_checkmail : CustomForm
    {
        private IIwebBrowser webBrowser;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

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
            // form_checkmail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(591, 490);
            this.Name = "form_checkmail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.form_checkmail_Load);
            this.pan_content.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;

        public form_checkmail()
        {
            InitializeComponent();
            int border = 2;
            // The panel is inset by border on the left and right and starts at _splitTop, so a
            // Width of 591 gives a panel 587 wide at x 2.
            this.pan_content.Bounds = new Rectangle(border, this._bkImage._splitTop, this.Width - border * 2, this.Height - this._bkImage._splitTop - 1);
        }

        private void form_checkmail_Load(object sender, EventArgs e)
        {
            this.Text = "私信";
            // The page's close control calls window.external.Close().
            webBrowser.ObjectForScripting = this.IWindow;
            webBrowser.ScrollBarsEnabled = false;
            // AllowNavigation false still lets the first Navigate below load, but it stops links
            // in the page from leaving it afterwards.
            webBrowser.AllowNavigation = false;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.WebBrowserShortcutsEnabled = false;
            webBrowser.Navigate(GetUrl(IIPlusConfig.mailone, "mailid", cht["mailid"].ValueInt));
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Runs after the page loads, so the "私信" set in Load shows only until then.
            this.Text = webBrowser.Document.Title;
        }
    }
}
