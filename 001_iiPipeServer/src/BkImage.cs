using System.Drawing;
using System.Drawing.Drawing2D;

namespace iiPipeServer
{
    /// <summary>
    /// A part (_bounds) of an image, drawn nine-sliced: the corners given by the split margins keep
    /// their size, the edges and the middle stretch to fill.
    /// </summary>
    public class BkImage
    {
        public Image _image;
        public Rectangle _bounds;
        public int _splitLeft, _splitRight, _splitTop, _splitBottom;

        public BkImage(Image image, Rectangle bounds) : this(image, bounds, 0, 0, 0, 0) { }

        public BkImage(Image image, Rectangle bounds, int splitLeft, int splitRight, int splitTop, int splitBottom)
        {
            _image = image;
            _bounds = bounds;
            _splitLeft = splitLeft;
            _splitRight = splitRight;
            _splitTop = splitTop;
            _splitBottom = splitBottom;
        }

        /// <summary>
        /// Draws into a rectangle of rect's size at the origin; rect's location is not used.
        /// </summary>
        public void Draw(Graphics g, Rectangle rect)
        {
            int[] sx = { _bounds.Left, _bounds.Left + _splitLeft, _bounds.Right - _splitRight, _bounds.Right };
            int[] sy = { _bounds.Top, _bounds.Top + _splitTop, _bounds.Bottom - _splitBottom, _bounds.Bottom };
            int[] dx = { 0, _splitLeft, rect.Width - _splitRight, rect.Width };
            int[] dy = { 0, _splitTop, rect.Height - _splitBottom, rect.Height };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Rectangle src = Rectangle.FromLTRB(sx[j], sy[i], sx[j + 1], sy[i + 1]);
                    Rectangle dst = Rectangle.FromLTRB(dx[j], dy[i], dx[j + 1], dy[i + 1]);
                    // The corner-points form of DrawImage: Mono's libgdiplus draws nothing for a
                    // rectangle stretched along one axis only.
                    if (src.Width > 0 && src.Height > 0 && dst.Width > 0 && dst.Height > 0)
                        g.DrawImage(_image, new Point[] { dst.Location, new Point(dst.Right, dst.Top), new Point(dst.Left, dst.Bottom) }, src, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Draws as above and gives the drawn outline in path.
        /// </summary>
        public void Draw(Graphics g, Rectangle rect, ref GraphicsPath path)
        {
            Draw(g, rect);
            path.AddRectangle(new Rectangle(0, 0, rect.Width, rect.Height));
        }
    }
}
