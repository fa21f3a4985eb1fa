/*
 * A panel that frames one image. A header band 28 pixels high holds a title label and an optional
 * saved marker, and a zooming PictureBox fills the rest, inset by the panel padding. The Image
 * property reads from and writes to that inner box, disposing the bitmap it replaces. A left click
 * on the inner box toggles isSelected, which swaps BorderColor between the selection color and the
 * parent background and repaints. OnPaint then draws the frame in BorderColor around the image
 * area, and OnSizeChanged rescales and centres a hidden notice label over the image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LiveBoard.Properties;

namespace LiveBoard.cs_src
{
    public class MyPictureBox : Panel
    {
        #region member variables
        /// <summary>
        /// Header band height. The top padding, the vertical centering of the title and icon, and
        /// the frame's top edge in OnPaint all derive from it.
        /// </summary>
        public const int mpb_label_height = 28;
        public const int iPadding = 7;
        public const int iSpace = 1;

        /// <summary>
        /// Chooses the title (live text on red, or a page number) and blocks the saved marker in
        /// SetSavedLabel.
        /// </summary>
        public bool isMainCamera;
        public PictureBox a_pictureBox;
        public Color parentBackColor;
        public Color _borderColor;
        public Label labelNortice;
        public bool isSaved;

        private Label labelSaved;
        private PictureBox pbSaved;
        public Label labelPicBox;

        public Bitmap Image
        {
            get
            {
                return (Bitmap)a_pictureBox.Image;
            }
            set
            {
                ImageUtil.setBitmapPictureBox(a_pictureBox, value);
            }
        }

        #region select frame
        private bool _isSelected = false;
        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // BorderColor changes before Refresh so the repaint draws the new color.
                // _isSelected is set last, so the getter still returns the old value during that
                // repaint.
                this.BorderColor = value ? colSelectFrame : parentBackColor;
                this.Refresh();
                _isSelected = value;
            }
        }
        #endregion

        public string FontFamilyName = Resources.FontFamilyName;
        /// <summary>
        /// Frame color when selected; the unselected frame uses parentBackColor and so blends into
        /// the background.
        /// </summary>
        private Color colSelectFrame = Color.FromArgb(157, 161, 253);
        /// <summary>
        /// When false, OnPaint draws no frame at all, whatever the selection state.
        /// </summary>
        private bool bDrawSelectFrame = true;
        #endregion

        public MyPictureBox(bool isMain, Color parentBack, int Cnt)
        {
            isMainCamera = isMain;
            parentBackColor = parentBack;
            _borderColor = parentBack;

            //PictureBoxの作成
            a_pictureBox = new PictureBox();
            a_pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            a_pictureBox.Dock = DockStyle.Fill;
            a_pictureBox.Click += new EventHandler(MyPictureBox_OnMouseClick);
            this.Controls.Add(a_pictureBox);

            labelNortice = new Label();
            labelNortice.Text = Resources.Nortice_CamDisconected;
            labelNortice.BackColor = Color.White;
            labelNortice.TextAlign = ContentAlignment.MiddleCenter;
            // The notice is a child of the inner PictureBox, so its Location is relative to that
            // box rather than to the panel.
            a_pictureBox.Controls.Add(labelNortice);
            labelNortice.Visible = false;

            // Top padding equals the header height, so the docked PictureBox starts below the
            // title band; the sides and bottom get 7 pixels.
            this.Padding = new Padding(iPadding, mpb_label_height, iPadding, iPadding);
            this.BackColor = parentBackColor;
            this.Name = DateTime.Now.ToString("yyyyMMddHHmmss");

            int _label_font_height = 12;
            labelPicBox = new Label();
            labelPicBox.ForeColor = Color.White;
            labelPicBox.BackColor = Color.Transparent;
            labelPicBox.AutoSize = true;
            labelPicBox.Font = new Font(FontFamilyName, _label_font_height, FontStyle.Bold, GraphicsUnit.Pixel);
            labelPicBox.Height = labelPicBox.PreferredHeight;
            // Centres the title vertically in the header. With a preferred height of 16, for
            // example, it sits at (28 - 16) / 2 = 6.
            labelPicBox.Location = new Point(iPadding, (mpb_label_height - labelPicBox.Height) / 2);
            if (isMainCamera)
            {
                labelPicBox.Text = Resources.String_Live;
                labelPicBox.BackColor = Color.Red;
            }
            else
            {
                string str = Resources.String_Page;
                // Non-main boxes get the page text, a space and Cnt; Cnt 3 appends " 3".
                str = str + " " + Cnt.ToString();
                labelPicBox.Text = str;
            }
            this.Controls.Add(labelPicBox);

            pbSaved = new PictureBox();
            pbSaved.SizeMode = PictureBoxSizeMode.AutoSize;
            pbSaved.Image = Resources.img_saved;
            int _icon_posy = (mpb_label_height - pbSaved.Image.Height)/2;
            // labelPicBox already has its text and AutoSize, so its width is final here. The icon
            // goes 10 pixels to its right, and labelSaved follows directly after the icon.
            pbSaved.Location = new Point(labelPicBox.Width + 10, _icon_posy);
            this.Controls.Add(pbSaved);
            pbSaved.Visible = false;

            _label_font_height = 12;
            labelSaved = new Label();
            labelSaved.ForeColor = Color.White;
            labelSaved.BackColor = Color.Transparent;
            labelSaved.AutoSize = true;
            labelSaved.Font = new Font(FontFamilyName, _label_font_height, GraphicsUnit.Pixel);
            labelSaved.Height = labelPicBox.PreferredHeight;
            labelSaved.Location = new Point(pbSaved.Location.X + pbSaved.Width, (mpb_label_height - labelSaved.Height) / 2);
            labelSaved.Text = Resources.Label_Saved;
            this.Controls.Add(labelSaved);
            labelSaved.Visible = false;
        }

        public void SetSavedLabel(bool bset)
        {
            if (bset)
            {
                // A request to show the marker is ignored for the main camera box, but hiding
                // always applies.
                if (!isMainCamera)
                {
                    //'保存済み'の表示
                    pbSaved.Visible = true;
                    labelSaved.Visible = true;
                }
            }
            else
            {
                pbSaved.Visible = false;
                labelSaved.Visible = false;
            }
        }

        //クリックで枠を強調
        private void MyPictureBox_OnMouseClick(object sender, EventArgs e)
        {
            // Only the left button toggles; the event is cast to MouseEventArgs to read which
            // button it was.
            if (((MouseEventArgs)e).Button == MouseButtons.Left)
            {
                isSelected = !isSelected;
            }
        }

        public Color BorderColor
        {
            get
            {
                return this._borderColor;
            }
            set
            {
                this._borderColor = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            //枠線を描く
            if (bDrawSelectFrame)
            {
                int pen_width = 6;

                int right = this.ClientRectangle.Right;
                int bottom = this.ClientRectangle.Bottom;

                Pen prGridPen = new Pen(_borderColor, pen_width);
                Graphics g = this.CreateGraphics();
                // The pen is 6 pixels wide, half width 3. The top line runs at y = 28 - 3 = 25 and
                // covers 22 to 28, ending where the image area starts. The side lines run at x = 4
                // and right - 4, and the bottom line at bottom - 4, so each edge sits inside the
                // panel.
                g.DrawLine(prGridPen, 1, (mpb_label_height - pen_width / 2), (right - 1), (mpb_label_height - pen_width / 2));
                g.DrawLine(prGridPen, (1 + pen_width / 2), mpb_label_height, (1 + pen_width / 2), bottom - 1);
                g.DrawLine(prGridPen, (right - (1 + pen_width / 2)), mpb_label_height, (right - (1 + pen_width / 2)), bottom - 1);
                g.DrawLine(prGridPen, 1, (bottom - (1 + pen_width / 2)), (right - 1), (bottom - (1 + pen_width / 2)) );
                g.Dispose();
                prGridPen.Dispose();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            Size size;
            Point loc;
            size = new Size();
            loc = new Point();

            // Example: a 400 x 300 panel gives a 360 x 15 notice and a 7-pixel font. Its location
            // inside the picture box is (20 - 7, 142 - 14) = (13, 128), after subtracting the left
            // padding and half the top padding.
            size.Height = (int)(this.Size.Height * 0.05);
            size.Width = (int)(this.Size.Width * 0.9);
            this.labelNortice.Size = size;

            int _label_font_height = (int)(this.labelNortice.Size.Height * 0.5);
            // The font is replaced and the label moved only when the font height is at least 1,
            // which needs a panel at least 40 pixels high. A zero font size would be rejected by
            // Font.
            if (_label_font_height > 0)
            {
                this.labelNortice.Font = new Font(FontFamilyName, _label_font_height, System.Drawing.GraphicsUnit.Pixel);
                loc.X = (this.Size.Width - size.Width) / 2 - this.Padding.Left;
                loc.Y = (this.Size.Height - size.Height) / 2 - this.Padding.Top/2;
                this.labelNortice.Location = loc;
            }
            // Repaints so the frame is redrawn for the new client size before the base call raises
            // SizeChanged.
            this.Refresh();

            base.OnSizeChanged(e);
        }

        public void DrawSelectFrame(bool val)
        {
            // Only sets the flag; the change shows on the next paint.
            this.bDrawSelectFrame = val;
        }
    }
}
