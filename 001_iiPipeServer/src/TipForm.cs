/*
 * Shows a small borderless notice with a 27-pixel icon cut from a sprite strip and a message,
 * widened to fit the text, and hides it 1500 ms after it is shown. The form can be reused: ReShow
 * swaps the content and restarts the timer, and the Tick handler stops the timer before hiding, so
 * it fires once per showing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace iiPipeServer {
    public partial class TipForm : Form {
        private Timer timer;

        public BkImage _bkImage = new BkImage(Properties.Resources.tip_bg, new Rectangle(0, 0, Properties.Resources.tip_bg.Width, Properties.Resources.tip_bg.Height), 10, 10, 10, 10);

        public TipForm(IIPlus.IconType icontype, string msg) {
            this.InitializeComponent();
            this.timer = new Timer {
                Interval = 1500
            };
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.SetContent(icontype, msg);
        }

        /// <summary>
        /// 设置文本内容和宽度
        /// </summary>
        private void SetContent(IIPlus.IconType icontype, string msg) {

            Rectangle[] _srcRect = new Rectangle[3];

            for (int i = 0; i < 3; i++) {
                // The icon strip is three 27-pixel squares side by side; the IconType value cast
                // to int picks the square, so it must be 0 to 2.
                _srcRect[i] = new Rectangle(27 * i, 0, 27, 27);
            }

            Bitmap img = new Bitmap(27, 27);
            Graphics g = Graphics.FromImage(img);
            Rectangle _dstRect = new Rectangle(0, 0, 27, 27);
            g.DrawImage(Properties.Resources.tip_button, _dstRect, _srcRect[(int)icontype], GraphicsUnit.Pixel);
            g.Dispose();
            pic_ico.Image = img;

            this.lbl_msg.BackColor = Color.FromArgb(0, Color.White);
            this.lbl_msg.Text = msg;


            // The width is the auto-sized label's right edge plus 20 pixels of padding, never
            // below 150; a label at x 53 with width 200 gives 273.
            int width = this.lbl_msg.Location.X + this.lbl_msg.Width + 20;

            this.Width = width < 150 ? 150 : width;
        }


        public void ReShow(IIPlus.IconType icontype, string msg) {
            this.SetContent(icontype, msg);
            this.Show();
            // Stop then Start restarts the countdown, so a message shown during an earlier one
            // still stays its full 1500 ms.
            this.timer.Stop();
            this.timer.Start();

        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            _bkImage.Draw(e.Graphics, this.ClientRectangle);
        }

        private void TipForm_Load(object sender, EventArgs e) {
            this.TopLevel = true;
            this.Activate();
            this.timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e) {
            Timer t = (Timer)sender;
            t.Stop();
            this.Hide();
        }
    }
}
