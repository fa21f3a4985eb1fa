/*
 * The dialog works through Form1's static imgFileFormat and saveFolderPath fields. The constructor
 * reads them into the controls. Browse changes only the text box, so nothing leaves the dialog
 * until OK. OK's handler writes both fields and then persists them through SettingManager. The
 * button's DialogResult closes the form, and Enter and Escape reach OK and Cancel through
 * AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LiveBoard.cs_src;
using LiveBoard.Properties;

namespace LiveBoard
{
    /// <summary>
    /// Chooses the save format ("JPG" or "PDF") and the save folder. OK stores both in the user
    /// settings and in Form1, so the next save uses them; Cancel changes nothing.
    /// </summary>
    public class FormSettings : Form
    {
        public FormSettings()
        {
            InitializeComponent();
            // Only the exact string "PDF" checks the PDF button; any other value, null included,
            // leaves JPG checked, so exactly one of the two starts checked.
            rb_Pdf.Checked = Form1.imgFileFormat == "PDF";
            rb_Jpg.Checked = !rb_Pdf.Checked;
            txt_SaveFolder.Text = Form1.saveFolderPath;
        }

        private void btn_Browse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                // Seeding SelectedPath with the typed text opens the browser at the current
                // folder, and a cancelled browse leaves the text box unchanged.
                folderDialog.SelectedPath = txt_SaveFolder.Text;
                if (folderDialog.ShowDialog(this) == DialogResult.OK)
                {
                    txt_SaveFolder.Text = folderDialog.SelectedPath;
                }
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Only "PDF" or "JPG" is ever stored here, which matches the constructor's test on the
            // next opening.
            Form1.imgFileFormat = rb_Pdf.Checked ? "PDF" : "JPG";
            Form1.saveFolderPath = txt_SaveFolder.Text;
            // The fields are set first, so the values persisted are the same ones the next save in
            // Form1 reads.
            SettingManager.setUserSettings(Form1.imgFileFormat, Form1.saveFolderPath);
        }

        private System.Windows.Forms.Label label_Format;
        private System.Windows.Forms.RadioButton rb_Jpg;
        private System.Windows.Forms.RadioButton rb_Pdf;
        private System.Windows.Forms.Label label_Folder;
        private System.Windows.Forms.TextBox txt_SaveFolder;
        private System.Windows.Forms.Button btn_Browse;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;

        private void InitializeComponent()
        {
            this.label_Format = new System.Windows.Forms.Label();
            this.rb_Jpg = new System.Windows.Forms.RadioButton();
            this.rb_Pdf = new System.Windows.Forms.RadioButton();
            this.label_Folder = new System.Windows.Forms.Label();
            this.txt_SaveFolder = new System.Windows.Forms.TextBox();
            this.btn_Browse = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Format
            // 
            this.label_Format.AutoSize = true;
            this.label_Format.Location = new Point(12, 16);
            this.label_Format.Name = "label_Format";
            this.label_Format.Text = Resources.Settings_ImageFormat;
            // 
            // rb_Jpg
            // 
            this.rb_Jpg.Location = new Point(110, 14);
            this.rb_Jpg.Name = "rb_Jpg";
            this.rb_Jpg.Size = new Size(70, 20);
            this.rb_Jpg.Text = "JPG";
            // 
            // rb_Pdf
            // 
            this.rb_Pdf.Location = new Point(190, 14);
            this.rb_Pdf.Name = "rb_Pdf";
            this.rb_Pdf.Size = new Size(70, 20);
            this.rb_Pdf.Text = "PDF";
            // 
            // label_Folder
            // 
            this.label_Folder.AutoSize = true;
            this.label_Folder.Location = new Point(12, 52);
            this.label_Folder.Name = "label_Folder";
            this.label_Folder.Text = Resources.Settings_SaveFolder;
            // 
            // txt_SaveFolder
            // 
            this.txt_SaveFolder.Location = new Point(110, 49);
            this.txt_SaveFolder.Name = "txt_SaveFolder";
            this.txt_SaveFolder.Size = new Size(250, 20);
            // 
            // btn_Browse
            // 
            this.btn_Browse.Location = new Point(368, 47);
            this.btn_Browse.Name = "btn_Browse";
            this.btn_Browse.Size = new Size(80, 24);
            this.btn_Browse.Text = Resources.Settings_Browse;
            this.btn_Browse.Click += new System.EventHandler(this.btn_Browse_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.DialogResult = DialogResult.OK;
            this.btn_OK.Location = new Point(280, 96);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new Size(80, 26);
            this.btn_OK.Text = Resources.Settings_OK;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            this.btn_Cancel.Location = new Point(368, 96);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new Size(80, 26);
            this.btn_Cancel.Text = Resources.Settings_Cancel;
            // 
            // FormSettings
            // 
            this.AcceptButton = this.btn_OK;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new Size(460, 134);
            this.Controls.Add(this.label_Format);
            this.Controls.Add(this.rb_Jpg);
            this.Controls.Add(this.rb_Pdf);
            this.Controls.Add(this.label_Folder);
            this.Controls.Add(this.txt_SaveFolder);
            this.Controls.Add(this.btn_Browse);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.Settings_Title;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
