namespace iiPipeServer {
    partial class TipForm {
        private System.Windows.Forms.PictureBox pic_ico;
        private System.Windows.Forms.Label lbl_msg;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.pic_ico = new System.Windows.Forms.PictureBox();
            this.lbl_msg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pic_ico)).BeginInit();
            this.SuspendLayout();
            // 
            // pic_ico
            // 
            this.pic_ico.Location = new System.Drawing.Point(20, 15);
            this.pic_ico.Name = "pic_ico";
            this.pic_ico.Size = new System.Drawing.Size(27, 27);
            this.pic_ico.TabIndex = 0;
            this.pic_ico.TabStop = false;
            // 
            // lbl_msg
            // 
            this.lbl_msg.AutoSize = true;
            this.lbl_msg.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_msg.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.lbl_msg.Location = new System.Drawing.Point(53, 21);
            this.lbl_msg.Name = "lbl_msg";
            this.lbl_msg.Size = new System.Drawing.Size(39, 15);
            this.lbl_msg.TabIndex = 1;
            this.lbl_msg.Text = "成功";
            // 
            // TipForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(150, 58);
            this.Controls.Add(this.lbl_msg);
            this.Controls.Add(this.pic_ico);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "TipForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TipFrom";
            this.Load += new System.EventHandler(this.TipForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pic_ico)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
