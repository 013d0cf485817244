using CustomButton = iiPipeServer.IIButton;

namespace iiPipeServer {
    partial class CustomForm {
        protected System.Windows.Forms.Label m_LabelText;
        private CustomButton m_BtnMin;
        private CustomButton m_BtnClose;
        private CustomButton m_BtnRestore;
        private CustomButton m_BtnMax;
        protected System.Windows.Forms.Panel pan_content;
        protected CustomButton m_BtnInfo;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomForm));
            this.m_LabelText = new System.Windows.Forms.Label();
            this.pan_content = new System.Windows.Forms.Panel();
            this.m_BtnMax = new CustomButton();
            this.m_BtnRestore = new CustomButton();
            this.m_BtnMin = new CustomButton();
            this.m_BtnClose = new CustomButton();
            this.m_BtnInfo = new CustomButton();
            this.SuspendLayout();
            // 
            // m_LabelText
            // 
            this.m_LabelText.AutoSize = true;
            this.m_LabelText.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.m_LabelText.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_LabelText.Location = new System.Drawing.Point(12, 9);
            this.m_LabelText.Name = "m_LabelText";
            this.m_LabelText.Size = new System.Drawing.Size(0, 13);
            this.m_LabelText.TabIndex = 4;
            this.m_LabelText.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_LabelText_MouseDown);
            // 
            // pan_content
            // 
            this.pan_content.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pan_content.Location = new System.Drawing.Point(15, 55);
            this.pan_content.Name = "pan_content";
            this.pan_content.Size = new System.Drawing.Size(393, 253);
            this.pan_content.TabIndex = 6;
            // 
            // m_BtnMax
            // 
            this.m_BtnMax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnMax.Location = new System.Drawing.Point(344, 0);
            this.m_BtnMax.Name = "m_BtnMax";
            this.m_BtnMax.Size = new System.Drawing.Size(26, 20);
            this.m_BtnMax.TabIndex = 3;
            this.m_BtnMax.Click += new System.EventHandler(this.m_BtnMax_Click);
            // 
            // m_BtnRestore
            // 
            this.m_BtnRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnRestore.Location = new System.Drawing.Point(312, 0);
            this.m_BtnRestore.Name = "m_BtnRestore";
            this.m_BtnRestore.Size = new System.Drawing.Size(26, 20);
            this.m_BtnRestore.TabIndex = 2;
            this.m_BtnRestore.Click += new System.EventHandler(this.m_BtnRestore_Click);
            // 
            // m_BtnMin
            // 
            this.m_BtnMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnMin.Location = new System.Drawing.Point(280, 0);
            this.m_BtnMin.Name = "m_BtnMin";
            this.m_BtnMin.Size = new System.Drawing.Size(26, 20);
            this.m_BtnMin.TabIndex = 1;
            this.m_BtnMin.Click += new System.EventHandler(this.m_BtnMin_Click);
            // 
            // m_BtnClose
            // 
            this.m_BtnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnClose.Location = new System.Drawing.Point(376, 0);
            this.m_BtnClose.Name = "m_BtnClose";
            this.m_BtnClose.Size = new System.Drawing.Size(42, 20);
            this.m_BtnClose.TabIndex = 0;
            this.m_BtnClose.Click += new System.EventHandler(this.m_BtnClose_Click);
            // 
            // m_BtnInfo
            // 
            this.m_BtnInfo.Location = new System.Drawing.Point(238, 9);
            this.m_BtnInfo.Name = "m_BtnInfo";
            this.m_BtnInfo.Size = new System.Drawing.Size(75, 23);
            this.m_BtnInfo.TabIndex = 7;
            // 
            // CustomForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 320);
            this.Controls.Add(this.m_BtnInfo);
            this.Controls.Add(this.pan_content);
            this.Controls.Add(this.m_LabelText);
            this.Controls.Add(this.m_BtnMax);
            this.Controls.Add(this.m_BtnRestore);
            this.Controls.Add(this.m_BtnMin);
            this.Controls.Add(this.m_BtnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CustomForm";
            this.Load += new System.EventHandler(this.CustomForm_Load);
            this.Shown += new System.EventHandler(this.CustomForm_Shown);
            this.VisibleChanged += new System.EventHandler(this.CustomForm_VisibleChanged);
            this.Resize += new System.EventHandler(this.CustomForm_Resize);
            this.TextChanged += new System.EventHandler(this.CustomForm_TextChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
