/*
 * Lets the user write a private mail to one other user. Load takes the UserInfo from the user
 * entry of cht and shows its nick. It also shows the avatar when IIPlus already holds image bytes
 * for that dytid. The send button passes the typed text to IIPlus.Instance.SendMail. On success it
 * shows the returned message as a tip and closes; otherwise it shows the message as an error and
 * stays open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using inc.BaseClass;

namespace iiPipeServer
{
    /// <summary>
    /// Writes a mail to one user, the "user" entry (a UserInfo) of ReSetData.
    /// </summary>
    public class form_sendmail : CustomForm
    {
        private PictureBox pic_avatar;
        private Label lbl_nick;
        private TextBox txt_content;
        private IIButton btn_send;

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
            this.pic_avatar = new System.Windows.Forms.PictureBox();
            this.lbl_nick = new System.Windows.Forms.Label();
            this.txt_content = new System.Windows.Forms.TextBox();
            this.btn_send = new IIButton();
            ((System.ComponentModel.ISupportInitialize)(this.pic_avatar)).BeginInit();
            this.pan_content.SuspendLayout();
            this.SuspendLayout();
            // 
            // pan_content
            // 
            this.pan_content.Controls.Add(this.pic_avatar);
            this.pan_content.Controls.Add(this.lbl_nick);
            this.pan_content.Controls.Add(this.txt_content);
            this.pan_content.Controls.Add(this.btn_send);
            // 
            // pic_avatar
            // 
            this.pic_avatar.Location = new System.Drawing.Point(10, 10);
            this.pic_avatar.Name = "pic_avatar";
            this.pic_avatar.Size = new System.Drawing.Size(50, 50);
            this.pic_avatar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pic_avatar.TabIndex = 0;
            this.pic_avatar.TabStop = false;
            // 
            // lbl_nick
            // 
            this.lbl_nick.AutoSize = true;
            this.lbl_nick.Location = new System.Drawing.Point(70, 28);
            this.lbl_nick.Name = "lbl_nick";
            this.lbl_nick.TabIndex = 1;
            // 
            // txt_content
            // 
            this.txt_content.Location = new System.Drawing.Point(10, 70);
            this.txt_content.Multiline = true;
            this.txt_content.Name = "txt_content";
            this.txt_content.Size = new System.Drawing.Size(390, 130);
            this.txt_content.TabIndex = 2;
            // 
            // btn_send
            // 
            this.btn_send.Location = new System.Drawing.Point(316, 210);
            this.btn_send.Name = "btn_send";
            this.btn_send.Size = new System.Drawing.Size(84, 21);
            this.btn_send.TabIndex = 3;
            this.btn_send.Text = "发送";
            this.btn_send.Click += new System.EventHandler(this.btn_send_Click);
            // 
            // form_sendmail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 320);
            this.Name = "form_sendmail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.form_sendmail_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pic_avatar)).EndInit();
            this.pan_content.ResumeLayout(false);
            this.pan_content.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        private UserInfo user;

        public form_sendmail()
        {
            InitializeComponent();
        }

        private void form_sendmail_Load(object sender, EventArgs e)
        {
            // The cast expects the caller to have stored a UserInfo under "user". The field keeps
            // it because the click handler needs its dytid.
            user = (UserInfo)cht["user"].Value;
            this.Text = "发私信";
            this.lbl_nick.Text = user.nick;
            // The avatar is there once SetUserInfo's download has arrived.
            byte[] img = IIPlus.Instance.GetImg(user.dytid);
            if (img != null)
                this.pic_avatar.Image = Image.FromStream(new MemoryStream(img));
        }

        private void btn_send_Click(object sender, EventArgs e)
        {
            try
            {
                CLSInterfaceReturn ret = IIPlus.Instance.SendMail(user.dytid, txt_content.Text);
                if (ret.Succeed)
                {
                    IWindow.showTip(ret.Message);
                    // Closing only on success keeps the typed text when sending fails, so the user
                    // can try again.
                    this.Close();
                }
                else
                {
                    IWindow.showError(ret.Message);
                }
            }
            catch (Exception ex)
            {
                // SendMail lets request errors reach its caller.
                IWindow.showError(ex.Message);
            }
        }
    }
}
