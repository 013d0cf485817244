/*
 * Draws a flat, borderless button from a three-state sprite and switches its background as the
 * mouse enters, leaves, presses and releases. Each switch renders the chosen slice into a fresh
 * bitmap and disposes the one it replaces.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace iiPipeServer
{
    public class IIButton : Button
    {
        public IIButton()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            // Slices the IIButton resource into three 84 by 21 cells: i = 0, 1, 2 gives x = 0, 84,
            // 168 for the normal, hover and press states.
            BkImage[] bkis = new BkImage[3];
            for (int i = 0; i < 3; i++)
            {
                bkis[i] = new BkImage(Properties.Resources.IIButton, new Rectangle(i * 84, 0, 84, 21));
            }
            SetBkImage(bkis[0], bkis[1], bkis[2]);
            this.BackgroundImage = GetBmp(m_Normal);
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.MouseEnter += new EventHandler(IIButton_MouseEnter);
            this.MouseLeave += new EventHandler(IIButton_MouseLeave);
            this.MouseDown += new MouseEventHandler(IIButton_MouseDown);
            this.MouseUp += new MouseEventHandler(IIButton_MouseUp);
        }

        private void IIButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Release always returns to the normal image, even while the pointer is still over the
            // button; the hover image comes back only on the next MouseEnter.
            this.BackgroundImage = GetBmp(m_Normal);
        }

        private void IIButton_MouseDown(object sender, MouseEventArgs e)
        {
            this.BackgroundImage = GetBmp(m_Press);
        }

        private void IIButton_MouseLeave(object sender, EventArgs e)
        {
            this.BackgroundImage = GetBmp(m_Normal);
        }

        private void IIButton_MouseEnter(object sender, EventArgs e)
        {
            this.BackgroundImage = GetBmp(m_Hover);
        }

        private Bitmap GetBmp(BkImage bkimag)
        {
            Bitmap bmp = new Bitmap(84, 21);
            Graphics g = Graphics.FromImage(bmp);
            // The target bitmap is fixed at 84 by 21, so a larger slice is cut off there; Stretch
            // layout then scales the bitmap to the button's size.
            bkimag.Draw(g, new Rectangle(0, 0, bkimag._bounds.Width, bkimag._bounds.Height));
            g.Dispose();
            // The bitmap this one replaces is not drawn again.
            if (this.BackgroundImage != null) this.BackgroundImage.Dispose();
            return bmp;
        }

        private BkImage m_Normal = null;
        private BkImage m_Hover = null;
        private BkImage m_Press = null;

        /// <summary>
        /// Only stores the states; the shown background stays until the next mouse event picks a
        /// new one.
        /// </summary>
        public void SetBkImage(BkImage normal, BkImage hover, BkImage press)
        {
            m_Normal = normal;
            m_Hover = hover;
            m_Press = press;
        }
    }
}
