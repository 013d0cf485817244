/*
 * Implements a borderless window that paints its own skinned background and title-bar buttons and
 * moves or resizes itself under the mouse. The constructor cuts the button sprite sheet into
 * per-button images and places the content panel. Every paint re-lays out the buttons through
 * Init. The background paint rebuilds the window Region whenever needpaint is set, which resize
 * and maximize/restore do. Mouse handling has two phases: a press records the start position, size
 * and a hit-test code in _pos and captures the mouse; moves then drag or resize from those saved
 * values, and release ends capture.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using inc.BaseClass;
using iiPipeServer;

namespace iiPipeServer {
    public partial class CustomForm : Form {
        #region 自定义属性
        /// <summary>
        /// 是否有最大化
        /// </summary>
        private bool _hasMax = false;
        /// <summary>
        /// Read by Init on every paint, so a change shows at the next repaint. When false the max
        /// button is neither placed nor shown, though restore still appears while the window is
        /// maximized.
        /// </summary>
        public bool HasMax {
            get {
                return _hasMax;
            }
            set {
                _hasMax = value;
            }
        }
        /// <summary>
        /// 是否有最小化
        /// </summary>
        private bool _hasMin = true;
        /// <summary>
        /// Read by Init on every paint. When false the minimize button is hidden and takes no slot,
        /// which shifts where the info button lands.
        /// </summary>
        public bool HasMin {
            get {
                return _hasMin;
            }
            set {
                _hasMin = value;
            }
        }

        /// <summary>
        /// 是否可以调整窗体大小
        /// </summary>
        private bool _isResizable = false;
        /// <summary>
        /// Gates only resizing: OnMouseMove and SetCursor ignore edge codes when false, while
        /// dragging by the title area still moves the window.
        /// </summary>
        public bool IsResizable {
            get {
                return _isResizable;
            }
            set {
                _isResizable = value;
            }
        }

        /// <summary>
        /// 标题栏高度
        /// </summary>
        protected int _titleHeight = 58;
        /// <summary>
        /// Only GetPos reads it, together with BorderWidth, to bound the draggable strip; with the
        /// defaults the strip runs from y = 10 to y = 68.
        /// </summary>
        public int TitleHeight {
            get {
                return _titleHeight;
            }
            set {
                _titleHeight = value;
            }
        }

        /// <summary>
        /// 边框宽度
        /// </summary>
        private int _borderWidth = 10;
        /// <summary>
        /// Width of the hit-test edge in GetPos and the title label's y offset. The label is placed
        /// only in the constructor, so a later change moves the hit zones but not the label.
        /// </summary>
        public int BorderWidth {
            get {
                return _borderWidth;
            }
            set {
                _borderWidth = value;
            }
        }

        /// <summary>
        /// 最小宽度
        /// </summary>
        private int _minWidth = 300;
        /// <summary>
        /// 最小高度
        /// </summary>
        private int _minHeight = 300;

        /// <summary>
        /// 窗体背景图片
        /// </summary>
        public BkImage _bkImage = new BkImage(Properties.Resources.ImageBG, new Rectangle(0, 0, Properties.Resources.ImageBG.Width, Properties.Resources.ImageBG.Height), 5, 5, 30, 39);
        /// <summary>
        /// 按钮图片背景
        /// </summary>
        private BkImage[] m_BtnBks = new BkImage[12];

        /// <summary>
        /// 是否需要重绘
        /// </summary>
        public bool needpaint = true;
        #endregion


        /// <summary>
        /// Set only by the constructor; decides whether the info button gets images and a position.
        /// </summary>
        private bool showInfo = false;
        public CLSHashtable cht;
        public void ReSetData(CLSHashtable _cht) {
            cht = _cht;
        }

        #region 子窗体调用的方法
        /// <summary>
        /// Builds pageurl?lkey=... followed by each name/value pair from parameter, both sides
        /// URL-encoded; for example GetUrl("a.aspx", "id", 5) gives a.aspx?lkey=&lt;encoded
        /// lkey&gt;&amp;id=5.
        /// </summary>
        public string GetUrl(string pageurl, params object[] parameter) {
            // Arguments must come in name/value pairs, so an odd count throws before any work. A
            // call with no extra arguments passes an empty array, not null.
            if (parameter != null && parameter.Length % 2 != 0) {
                throw new Exception("参数提供的数量不正确");
            }
            string querys = "";
            if (parameter != null) {
                string[] argv = new string[parameter.Length / 2];
                for (int i = 0; i < parameter.Length; i += 2) {
                    argv[i / 2] = string.Format("{0}={1}", HtmlCodeHelper.UrlEncode(parameter[i].ToString()), HtmlCodeHelper.UrlEncode(parameter[i + 1].ToString()));
                }
                // This also runs for an empty array, so querys is then a lone "&" appended after
                // the lkey value.
                querys = "&" + string.Join("&", argv);
            }
            // The lkey is read from the IIPlus singleton on every call, so the URL reflects its
            // current value.
            string url = string.Format("{0}?lkey={1}{2}", pageurl, HtmlCodeHelper.UrlEncode(IIPlus.Instance.lkey), querys);
            return url;

        }
        #endregion

        /// <summary>
        /// 启用系统菜单和最小化框样式 (WS_SYSMENU | WS_MINIMIZEBOX)
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams {
            get {
                // Starts from the base parameters so the settings made through form properties are
                // kept, and only the extra style bits are ORed in.
                CreateParams p = base.CreateParams;
                p.Style |= 0xA0000;
                return p;
            }
        }


        public CustomForm()
            : this(false) {

        }

        public CustomForm(bool _showInfo) {
            this.showInfo = _showInfo;
            // InitializeComponent must run first, because every step below reads or reconfigures
            // the controls it creates.
            this.InitializeComponent();

            this.DoubleBuffered = true;
            // Double buffering with all painting done in WM_PAINT keeps the custom background from
            // flickering, and ResizeRedraw repaints the whole window on each size change.
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Maximizing fills the primary screen's working area rather than the whole screen,
            // which leaves the taskbar visible.
            this.MaximizedBounds = Screen.PrimaryScreen.WorkingArea;

            this._IWindow = new IWindowImpl(this);

            // The sheet holds three equal-width groups, each with four buttons side by side. The
            // first three buttons are 28 pixels wide and the fourth fills the rest of its group.
            // For a 381-pixel sheet, btnImgW is 127 and the close slice is 127 - 84 = 43 pixels
            // wide.
            int btnImgW = Properties.Resources.ImageBtn.Width / 3;
            int[] x = { 0, 28, 56, 84, btnImgW };
            for (int i = 0; i < 3; ++i) {
                for (int j = 0; j < 4; ++j) {
                    // index = group * 4 + button, so one button's images across the three groups
                    // sit at j, j + 4 and j + 8; the close images, for example, are 3, 7 and 11.
                    int index = i * 4 + j;
                    m_BtnBks[index] = new BkImage(Properties.Resources.ImageBtn, new Rectangle(x[j] + btnImgW * i, 0, x[j + 1] - x[j], Properties.Resources.ImageBtn.Height));
                }
            }

            m_BtnMin.SetBkImage(m_BtnBks[0], m_BtnBks[4], m_BtnBks[8]);
            // Button widths follow the slice widths and override the designer sizes; Init relies
            // on these widths to stack the buttons from the right edge.
            m_BtnMin.Width = m_BtnBks[0]._bounds.Width;
            m_BtnMax.SetBkImage(m_BtnBks[1], m_BtnBks[5], m_BtnBks[9]);
            m_BtnMax.Width = m_BtnBks[1]._bounds.Width;
            m_BtnRestore.SetBkImage(m_BtnBks[2], m_BtnBks[6], m_BtnBks[10]);
            m_BtnRestore.Width = m_BtnBks[2]._bounds.Width;
            m_BtnClose.SetBkImage(m_BtnBks[3], m_BtnBks[7], m_BtnBks[11]);
            m_BtnClose.Width = m_BtnBks[3]._bounds.Width;

            m_BtnClose.Cursor = Cursors.Default;
            m_BtnMax.Cursor = Cursors.Default;
            m_BtnMin.Cursor = Cursors.Default;
            m_BtnRestore.Cursor = Cursors.Default;

            // The label is white text on a transparent background drawn over the skinned title
            // bar; CustomForm_TextChanged keeps its text in step with the form's Text afterwards.
            this.m_LabelText.Text = this.Text;
            this.m_LabelText.BackColor = Color.FromArgb(0, Color.White);
            this.m_LabelText.ForeColor = Color.White;
            this.m_LabelText.Location = new Point(10, _borderWidth);

            this.pan_content.BackColor = Color.FromArgb(250, 250, 248);

            int offset = 2;
            // The content panel sits 2 pixels in from each side and between the background's top
            // and bottom split values; its all-sides anchor then keeps those margins as the form
            // resizes.
            this.pan_content.Bounds = new Rectangle(offset, _bkImage._splitTop, this.Width - offset * 2, this.Height - _bkImage._splitTop - _bkImage._splitBottom);

            if (showInfo) {
                BkImage[] _infoBks = new BkImage[3];
                // The info sheet is cut into slices at 0-28, 28-56 and 56 to the end, all taken at
                // the height of the main button sheet.
                int[] endxs = { 0, 28, 56, Properties.Resources.info.Width };

                for (int i = 0; i < 3; i++) {
                    _infoBks[i] = new BkImage(Properties.Resources.info, new Rectangle(endxs[i], 0, endxs[i + 1] - endxs[i], Properties.Resources.ImageBtn.Height));
                }
                m_BtnInfo.SetBkImage(_infoBks[0], _infoBks[1], _infoBks[2]);
            }

        }

        private void Init() {
            int offset = 1;
            // Buttons are laid out right to left, one pixel from the top and right edges. With
            // width 420 and a 43-pixel close button, close lands at x = 376, and the next slot
            // starts at 376 minus the max width.
            int x = this.Width - m_BtnClose.Width - offset;
            this.m_BtnClose.Location = new Point(x, offset);

            if (HasMax) {
                x -= m_BtnMax.Width;
                this.m_BtnMax.Location = new Point(x, offset);
                // Max and restore share one slot; only the visibility flags set below decide which
                // one appears.
                this.m_BtnRestore.Location = new Point(x, offset);
            }
            if (HasMin) {
                x -= m_BtnMin.Width;
                this.m_BtnMin.Location = new Point(x, offset);
            }

            this.m_BtnRestore.Visible = (this.WindowState == FormWindowState.Maximized);
            this.m_BtnMax.Visible = (HasMax && this.WindowState == FormWindowState.Normal);
            this.m_BtnMin.Visible = HasMin;

            if (showInfo) {
                // Placed one minimize-width further left than x, whether or not the minimize
                // button is shown.
                this.m_BtnInfo.Location = new Point(x - m_BtnMin.Width, offset);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            // When needpaint is set, the path passed by ref to Draw becomes the window Region,
            // which clips the form to the skin's outline. The flag is then cleared so later paints
            // only draw. Resize and maximize/restore set it again because the outline depends on
            // the client size.
            if (needpaint) {
                GraphicsPath path = new GraphicsPath();
                this._bkImage.Draw(e.Graphics, this.ClientRectangle, ref path);
                this.Region = new Region(path);
                path.Dispose();
                this.needpaint = false;
            } else {
                this._bkImage.Draw(e.Graphics, this.ClientRectangle);
            }
        }
        protected override void OnPaint(PaintEventArgs e) {
            this.Init();
            base.OnPaint(e);


        }

        /// <summary>
        /// Holds the press point in screen coordinates (form position plus client offset), so later
        /// moves can measure the drag even after the form itself has moved.
        /// </summary>
        private int _preX;
        private int _preY;

        protected override void OnMouseDown(MouseEventArgs e) {
            _preX = this.Left + e.X;
            _preY = this.Top + e.Y;
            _preLeft = this.Left;
            _preTop = this.Top;
            _preWidth = this.Width;
            _preHeight = this.Height;


            // GetPos both returns and stores the hit code. The code stays fixed for the whole
            // drag, because OnMouseMove re-tests it only while the mouse is not captured.
            _pos = GetPos(e.X, e.Y);
            SetCursor();

            // Capture routes moves and the release to this form even when the pointer leaves it;
            // OnMouseMove uses it to tell dragging from hovering.
            this.Capture = true;
        }
        private void m_LabelText_MouseDown(object sender, MouseEventArgs e) {
            // Label coordinates are shifted by the label's offset into form coordinates, and _pos
            // is forced to 11 so pressing the title text always drags and never resizes.
            _preX = this.Left + e.X + this.m_LabelText.Left;
            _preY = this.Top + e.Y + this.m_LabelText.Top;
            _preLeft = this.Left;
            _preTop = this.Top;
            _preWidth = this.Width;
            _preHeight = this.Height;
            _pos = 11;

            SetCursor();

            this.Capture = true;

        }


        /// <summary>
        ///  获得当前鼠标所在位置，按正北为零度，顺时针方向分成正北、东北、东、东南、正南、西南、西、西北、中间，并返回当前方位
        ///  正北指向屏幕上方 东北 右上  东在右侧 东南 右下  正南 在下方 西南左下 西在左侧   西北 左上  0, 1, 2 
        /// 10,11,12
        /// 20,21,22
        /// </summary>
        private int _pos;
        /// <summary>
        /// Sorts the point against the form's edges, BorderWidth wide, into the 3x3 code above
        /// (row * 10 + column); 11 is inside. An inside point lower than TitleHeight gives -1,
        /// which neither moves nor resizes.
        /// </summary>
        private int GetPos(int x, int y) {
            int left1 = this._borderWidth;
            int left2 = this.Width - this._borderWidth;

            int top1 = this._borderWidth;
            int top2 = this.Height - this._borderWidth;

            // The column is found first: left edge 0, middle 1, right edge 2. With width 420 and
            // border 10, x = 5 gives 0 and x = 200 gives 1.
            if (x < left1) _pos = 0;
            else if (x < left2) _pos = 1;
            else _pos = 2;

            // A point above top1 keeps row 0, so (5, 5) gets the top-left corner code 0; any other
            // point adds 10 or 20.
            if (y >= top1) _pos = _pos + (y < top2 ? 10 : 20);

            // With the defaults, (200, 30) stays 11 but (200, 100) becomes -1, because 100 > 10 +
            // 58.
            if (_pos == 11 && y > top1 + this._titleHeight) _pos = -1;


            return _pos;
        }


        private int _preLeft;
        private int _preTop;
        private int _preWidth;
        private int _preHeight;

        protected override void OnMouseMove(MouseEventArgs e) {
            if (this.Capture) {
                // dx and dy are the pointer's total travel since the press, in screen coordinates.
                // Every branch applies them to the saved starting bounds rather than the current
                // ones, so rounding does not accumulate across moves.
                int dx = this.Left + e.X - _preX;
                int dy = this.Top + e.Y - _preY;

                int x = this.Left;
                int y = this.Top;
                int width = this.Width;
                int height = this.Height;


                // Code 11 always moves the window, even when IsResizable is false.
                if (_pos == 11) {
                    this.Location = new Point(_preLeft + dx, _preTop + dy);
                } else {
                    if (this._isResizable) {
                        switch (_pos) {
                            case 0://NW
                                // Left and top edges follow the pointer while the opposite edges
                                // stay put, and a broken minimum pulls the position back by the
                                // shortfall. With _preLeft 100, _preWidth 400 and dx 150, this
                                // gives x 250 and width 250, which is clamped to width 300 at x
                                // 200, so the right edge stays at 500.
                                x = _preLeft + dx;
                                y = _preTop + dy;
                                width = _preWidth - dx;
                                height = _preHeight - dy;

                                if (width < _minWidth) {
                                    x -= _minWidth - width;
                                    width = _minWidth;
                                }
                                if (height < _minHeight) {
                                    y -= _minHeight - height;
                                    height = _minHeight;
                                }
                                break;
                            case 1://N
                                y = _preTop + dy;
                                height = _preHeight - dy;
                                if (height < _minHeight) {
                                    y -= _minHeight - height;
                                    height = _minHeight;
                                }
                                break;

                            case 2:
                                y = _preTop + dy;
                                width = _preWidth + dx;
                                height = _preHeight - dy;

                                // Moving the right edge only changes the width, so clamping it
                                // needs no x correction.
                                if (width < _minWidth) {
                                    width = _minWidth;
                                }
                                if (height < _minHeight) {
                                    y -= _minHeight - height;
                                    height = _minHeight;
                                }


                                break;
                            case 10:
                                x = _preLeft + dx;
                                width = _preWidth - dx;
                                if (width < _minWidth) {
                                    x -= _minWidth - width;
                                    width = _minWidth;
                                }
                                break;
                            case 12:
                                width = _preWidth + dx;
                                if (width < _minWidth) {
                                    width = _minWidth;
                                }
                                break;
                            case 20:
                                x = _preLeft + dx;
                                width = _preWidth - dx;
                                height = _preHeight + dy;
                                if (width < _minWidth) {
                                    x -= _minWidth - width;
                                    width = _minWidth;
                                }
                                if (height < _minHeight) {
                                    height = _minHeight;
                                }

                                break;
                            case 21:
                                height = _preHeight + dy;
                                if (height < _minHeight) {
                                    height = _minHeight;
                                }
                                break;
                            case 22:
                                width = _preWidth + dx;
                                height = _preHeight + dy;

                                if (width < _minWidth) {
                                    width = _minWidth;
                                }
                                if (height < _minHeight) {
                                    height = _minHeight;
                                }
                                break;
                            case 11:
                                break;

                        }

                        // Applied for every resize code, including -1, which matches no case and
                        // reassigns the bounds unchanged.
                        this.Bounds = new Rectangle(x, y, width, height);

                    }
                }

            } else {
                // Without capture, the hit code is recomputed on every hover so the cursor matches
                // the edge under the pointer.
                _pos = GetPos(e.X, e.Y);
                SetCursor();
            }
        }

        /// <summary>
        /// Diagonal codes 0 and 22 get the NW-SE arrow and 2 and 20 the NE-SW arrow. Code 11, code
        /// -1 and any code while IsResizable is false fall back to the default cursor.
        /// </summary>
        private void SetCursor() {
            if (_pos == 11) {
                this.Cursor = System.Windows.Forms.Cursors.Default;

            } else {
                if (_isResizable) {
                    switch (_pos) {
                        case 0:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                            break;
                        case 1:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNS;
                            break;
                        case 2:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNESW;
                            break;
                        case 10:
                            this.Cursor = System.Windows.Forms.Cursors.SizeWE;
                            break;
                        case 12:
                            this.Cursor = System.Windows.Forms.Cursors.SizeWE;
                            break;
                        case 20:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNESW;
                            break;
                        case 21:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNS;
                            break;
                        case 22:
                            this.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                            break;
                        case 11:
                        default:
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                            break;
                    }
                } else {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // Releasing ends the drag, and the next move falls into the hover branch.
            this.Capture = false;
        }

        private void m_BtnMin_Click(object sender, EventArgs e) {
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Setting needpaint and calling Refresh rebuilds the Region for the new size at once. The
        /// buttons are swapped first so they are already right when Init runs on that repaint.
        /// </summary>
        private void m_BtnMax_Click(object sender, EventArgs e) {
            this.WindowState = FormWindowState.Maximized;
            this.m_BtnMax.Visible = false;
            this.m_BtnRestore.Visible = true;
            this.needpaint = true;
            this.Refresh();
        }

        private void m_BtnRestore_Click(object sender, EventArgs e) {
            this.WindowState = FormWindowState.Normal;
            this.m_BtnMax.Visible = true;
            this.m_BtnRestore.Visible = false;
            this.needpaint = true;
            this.Refresh();
        }

        private void CustomForm_Shown(object sender, EventArgs e) {
        }

        private void CustomForm_VisibleChanged(object sender, EventArgs e) {

        }

        /// <summary>
        /// Any size change, including a user resize from OnMouseMove, re-arms the Region rebuild
        /// and repaints at once.
        /// </summary>
        private void CustomForm_Resize(object sender, EventArgs e) {
            this.needpaint = true;
            this.Refresh();
        }

        private void m_BtnClose_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void CustomForm_TextChanged(object sender, EventArgs e) {
            this.m_LabelText.Text = this.Text;

        }
        protected void CustomForm_Load(object sender, EventArgs e) {
        }



        private IWindowImpl _IWindow = null;

        public IWindowImpl IWindow {
            get {
                return _IWindow;
            }
        }

        /// <summary>
        /// Marked ComVisible so COM clients can call its public methods. Each message method maps
        /// to one IIPlus tip icon type, and Close closes the owning form.
        /// </summary>
        [ComVisible(true)]
        public class IWindowImpl {
            public CustomForm _window = null;

            public IWindowImpl(CustomForm w) {
                _window = w;
            }

            public void showTip(string msg) {
                IIPlus.Instance.ShowTip(IIPlus.IconType.正确, msg);
            }

            public void showAlert(string msg) {
                IIPlus.Instance.ShowTip(IIPlus.IconType.警告, msg);
            }

            public void showError(string msg) {
                IIPlus.Instance.ShowTip(IIPlus.IconType.错误, msg);
            }

            public void Close() {
                this._window.Close();
            }

        }
    }
}
