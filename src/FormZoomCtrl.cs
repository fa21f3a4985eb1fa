/*
 * Both buttons funnel into ZoomOwner with a fixed ratio. ZoomOwner asks the owning Form1 to zoom
 * its full-screen box about that box's centre, and does nothing while the box is null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LiveBoard.cs_src;
using LiveBoard.Properties;

namespace LiveBoard
{
    /// <summary>
    /// Tool window shown beside the enlarged page; each button zooms its owner's enlarged box by
    /// one step about the box's centre.
    /// </summary>
    public class FormZoomCtrl : Form
    {
        public FormZoomCtrl()
        {
            InitializeComponent();
        }

        private void btn_ZoomIn_Click(object sender, EventArgs e)
        {
            ZoomOwner(1.1);
        }

        private void btn_ZoomOut_Click(object sender, EventArgs e)
        {
            // The steps are not inverses: one zoom in followed by one zoom out leaves 1.1 × 0.9 =
            // 0.99 of the size.
            ZoomOwner(0.9);
        }

        private void ZoomOwner(double ratio)
        {
            // The window must be shown with a Form1 as its Owner for this cast to hold.
            Form1 owner = (Form1)this.Owner;
            MyPictureBox picBox = owner.FullScreenPictureBox;
            if (picBox != null)
            {
                // The centre is in the box's own coordinates; an 800 × 600 box zooms about (400,
                // 300).
                owner.FullScreenPicBoxZoom(ratio, new Point(picBox.Width / 2, picBox.Height / 2));
            }
        }

        private System.Windows.Forms.Button btn_ZoomIn;
        private System.Windows.Forms.Button btn_ZoomOut;

        private void InitializeComponent()
        {
            this.btn_ZoomIn = new System.Windows.Forms.Button();
            this.btn_ZoomOut = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_ZoomIn
            // 
            this.btn_ZoomIn.Location = new Point(8, 8);
            this.btn_ZoomIn.Name = "btn_ZoomIn";
            this.btn_ZoomIn.Size = new Size(80, 26);
            this.btn_ZoomIn.Text = Resources.Zoom_In;
            this.btn_ZoomIn.Click += new System.EventHandler(this.btn_ZoomIn_Click);
            // 
            // btn_ZoomOut
            // 
            this.btn_ZoomOut.Location = new Point(96, 8);
            this.btn_ZoomOut.Name = "btn_ZoomOut";
            this.btn_ZoomOut.Size = new Size(80, 26);
            this.btn_ZoomOut.Text = Resources.Zoom_Out;
            this.btn_ZoomOut.Click += new System.EventHandler(this.btn_ZoomOut_Click);
            // 
            // FormZoomCtrl
            // 
            this.ClientSize = new Size(184, 42);
            this.Controls.Add(this.btn_ZoomIn);
            this.Controls.Add(this.btn_ZoomOut);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormZoomCtrl";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = Resources.Zoom_Title;
            this.ResumeLayout(false);
        }
    }
}
