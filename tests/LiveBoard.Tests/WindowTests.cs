/*
 * Exercises the main form from the outside, through the Ui helper: tests add snapshot pages, click
 * buttons by name, set the answer for the next dialog in advance, and then check controls, Form1's
 * static flags and the files written to disk. Most tests run inside Ui.WithForm with a ready form,
 * while the settings-restart and closing tests use Ui.Run and manage the form or SettingManager
 * themselves. The live camera box is always Ui.Boxes(form)[0], and pages added by Ui.AddPage
 * follow it. Settings tests read SettingManager's private file path by reflection, so they follow
 * whatever file it writes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LiveBoard.cs_src;
using LiveBoard.Properties;
using Xunit;

namespace LiveBoard.Tests
{
    /// <summary>The enlarged view, the context menu, the settings, panorama, the menu bar and closing.</summary>
    public class WindowTests
    {
        [Fact]
        public void ViewEnlargesTheSelectedPageAndZoomsFromTheDialog()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox page = Ui.AddPage(form);
                page.isSelected = true;
                // Viewing needs exactly one selected box, so only the new page is marked before
                // the click; the live box stays unselected.
                Ui.Click(form, "btn_Viewex");
                var zoom = Ui.Get<FormZoomCtrl>(form, "ZoomDlg");
                Assert.True(zoom.Visible);
                Assert.Same(page, form.FullScreenPictureBox);
                // In the enlarged view the other boxes are hidden, leaving the selected page alone
                // in panel1.
                Assert.False(Ui.Boxes(form)[0].Visible);
                Size fit = page.Size;
                // The first fit must already be larger than the normal thumbnail in at least one
                // dimension, in either width or height.
                Assert.True(fit.Width > 900 || fit.Height > 600);

                ((Button)zoom.Controls["btn_ZoomIn"]).PerformClick();
                Assert.True(page.Width > form.panel1.Width || page.Height > form.panel1.Height);
                ((Button)zoom.Controls["btn_ZoomOut"]).PerformClick();
                // Zooming in and back out must land on exactly the fitted size, so the zoom steps
                // have to be symmetric.
                Assert.Equal(fit, page.Size);

                Cursor.Position = page.PointToScreen(new Point(page.Width / 2, page.Height / 2));
                // 0x020A is the Windows mouse-wheel message, and the wheel delta sits in the high
                // word of wParam, so 120 << 16 is one notch forward; the cursor was first placed
                // over the page so the filter finds it under the pointer.
                var wheel = Message.Create(form.Handle, 0x020A, (IntPtr)(120 << 16), IntPtr.Zero);
                // Returning true means the form's message filter consumed the wheel message
                // itself.
                Assert.True(form.PreFilterMessage(ref wheel));
                Assert.True(page.Width > form.panel1.Width || page.Height > form.panel1.Height);

                Ui.Click(form, "btn_Viewex");
                Assert.True(zoom.IsDisposed);
                Assert.Null(form.FullScreenPictureBox);
                Assert.All(Ui.Boxes(form), b => Assert.True(b.Visible));
                // Leaving the view shrinks the page back below its fitted size, and closing the
                // view disposes the zoom dialog.
                Assert.True(page.Width < fit.Width);
            });
        }

        [Fact]
        public void ViewWantsExactlyOneSelectedPage()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox page = Ui.AddPage(form);
                // Ui.Answer returns a collection of the dialogs shown, each recorded as title and
                // text joined by '|', which is what the assertions below compare.
                var seen = Ui.Answer("OK");
                Ui.Click(form, "btn_Viewex");
                // The chained assignment selects the live box as well, so two boxes are selected
                // and the same warning must appear as with none selected.
                page.isSelected = Ui.Boxes(form)[0].isSelected = true;
                var seenAgain = Ui.Answer("OK");
                Ui.Click(form, "btn_Viewex");
                Assert.Equal(Resources.Warning_Title + "|" + Resources.ToolTip_DisableViewex1, seen.Single());
                Assert.Equal(seen, seenAgain);
                Assert.False(Form1.isFullScreenMode);
                Assert.Null(Ui.Get<FormZoomCtrl>(form, "ZoomDlg"));
                Assert.All(Ui.Boxes(form), b => Assert.True(b.Visible));
            });
        }

        /// <summary>
        /// Opens the shared context menu by right-clicking the inner picture box, after checking
        /// that the outer box really uses that menu.
        /// </summary>
        static ContextMenuStrip Menu(Form1 form, MyPictureBox box)
        {
            var menu = Ui.Get<ContextMenuStrip>(form, "contextMenuStrip1");
            Assert.Same(menu, box.ContextMenuStrip);
            Ui.RightClick(box.a_pictureBox);
            Assert.True(menu.Visible);
            return menu;
        }

        static string[] EnabledItems(ContextMenuStrip menu)
        {
            // Names are returned in menu order, so the expected arrays below must list the items
            // in the same order as the menu.
            return menu.Items.Cast<ToolStripItem>().Where(i => i.Enabled).Select(i => i.Name).ToArray();
        }

        [Fact]
        public void MenuOffersWhatFitsTheBox()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox page = Ui.AddPage(form);
                ContextMenuStrip menu = Menu(form, Ui.Boxes(form)[0]);
                // The live box offers calibration, save and camera settings but not delete.
                Assert.Equal(new[] { "CalibrationToolStripMenuItem", "SaveToolStripMenuItem", "cameraSettingToolStripMenuItem" }, EnabledItems(menu));
                menu.Close();
                menu = Menu(form, page);
                Assert.Equal(new[] { "SaveToolStripMenuItem", "deleteToolStripMenuItem" }, EnabledItems(menu));
                Assert.True(page.isSelected);
                menu.Close();
                // Right-clicking a page selects it only while the menu is open, and closing the
                // menu clears the selection again.
                Assert.False(page.isSelected);
            });
        }

        [Fact]
        public void MenuDeleteRemovesTheSnapshotButNeverTheLiveBox()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox page = Ui.AddPage(form), last = Ui.AddPage(form);
                Menu(form, page).Items["deleteToolStripMenuItem"].PerformClick();
                // Deleting the first page leaves the live box followed by the remaining page, in
                // that order.
                Assert.Equal(new[] { Ui.Boxes(form)[0], last }, Ui.Boxes(form));
                // The remaining page is renumbered, so its label now reads page 1.
                Assert.Equal(Resources.String_Page + " 1", last.labelPicBox.Text);
                ToolStripItem delete = Menu(form, Ui.Boxes(form)[0]).Items["deleteToolStripMenuItem"];
                // Delete is disabled for the live box, so it is forced on here to show that the
                // handler itself still keeps the camera box; afterwards the flags show the live
                // box first and one page after it.
                delete.Enabled = true;
                delete.PerformClick();
                Assert.Equal(new[] { true, false }, Ui.Boxes(form).Select(b => b.isMainCamera));
            });
        }

        [Fact]
        public void MenuSaveWritesTheLiveViewAndAddsASnapshot()
        {
            Ui.WithForm(true, form =>
            {
                string file = Path.Combine(Ui.Dir, "menu-save.png");
                // The path is typed into the first editable (DropDown-style) combo box in the save
                // dialog, which is where the file name is entered.
                Ui.Answer("Save", dialog => Ui.All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file);
                Menu(form, Ui.Boxes(form)[0]).Items["SaveToolStripMenuItem"].PerformClick();
                Assert.True(File.Exists(file));
                using (var image = Image.FromFile(file)) Assert.Equal(Ui.Boxes(form)[0].Image.Size, image.Size);
                // Saving from the menu both writes the file and appends a snapshot page, so the
                // count goes from one to two.
                Assert.Equal(2, Ui.Boxes(form).Count);
            });
        }

        [Fact]
        public void MenuCameraSettingsReachesTheDriver()
        {
            Ui.WithForm(true, form =>
            {
                ToolStripItem item = Menu(form, Ui.Boxes(form)[0]).Items["cameraSettingToolStripMenuItem"];
                // The camera settings are checked through what the native side writes to stderr
                // while the click runs.
                string shown = Ui.NativeStderr(() => item.PerformClick());
                Assert.Contains("CAP_PROP_CONTRAST=64", shown);
                Assert.Contains("CAP_PROP_SATURATION=128", shown);
            });
        }

        static string UserSettingsPath()
        {
            // The static field is private, so reflection reads it and the tests use the same file
            // SettingManager writes.
            return (string)typeof(SettingManager).GetField("User_SettingFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static string UserSettingsFile()
        {
            return File.ReadAllText(UserSettingsPath());
        }

        static void ChooseInSettings(string button, string format, string folder)
        {
            Ui.Answer(button, dialog =>
            {
                ((RadioButton)dialog.Controls[format == "PDF" ? "rb_Pdf" : "rb_Jpg"]).Checked = true;
                dialog.Controls["txt_SaveFolder"].Text = folder;
            });
        }

        [Fact]
        public void SettingsOkChangesTheNextSaveAndIsKept()
        {
            Ui.WithForm(true, form =>
            {
                string folder = Path.Combine(Ui.Dir, "chosen");
                ChooseInSettings("OK", "PDF", folder);
                Ui.Click(form, "btn_Setting");
                Assert.Equal("PDF", Form1.imgFileFormat);
                Assert.Contains("<IMAGE_FORMAT>PDF</IMAGE_FORMAT>", UserSettingsFile());
                Assert.Contains("<SAVEFOLDER_PATH>" + folder + "</SAVEFOLDER_PATH>", UserSettingsFile());
                Ui.Boxes(form)[0].isSelected = true;
                Ui.Click(form, "btn_Save");
                // Saves go into the folder Ui.Dated derives from the chosen folder, and exactly
                // one PDF must appear there.
                Assert.Single(Directory.GetFiles(Ui.Dated(folder), "*.pdf"));
            });
        }

        [Fact]
        public void SettingsCancelChangesNothing()
        {
            Ui.WithForm(true, form =>
            {
                string kept = UserSettingsFile();
                ChooseInSettings("Cancel", "PDF", Path.Combine(Ui.Dir, "not-chosen"));
                Ui.Click(form, "btn_Setting");
                Assert.Equal("JPG", Form1.imgFileFormat);
                // Cancel leaves the defaults from the test setup: JPG and the "saved" folder under
                // Ui.Dir.
                Assert.Equal(Path.Combine(Ui.Dir, "saved"), Form1.saveFolderPath);
                Assert.Equal(kept, UserSettingsFile());
            });
        }

        [Fact]
        public void SettingsFilesAreReadBackAfterARestartAndDamageIsReplaced()
        {
            Ui.Run(() =>
            {
                // Calling the static constructor again makes SettingManager reload both files,
                // much as a fresh process start would.
                Action restart = () => typeof(SettingManager).TypeInitializer.Invoke(null, null);
                string calibration = Path.Combine(Ui.Dir, "calibration.xml");
                SettingManager.setResultDitectSetting(Ui.Board);
                SettingManager.setUserSettings("PDF", "/tmp/elsewhere");
                restart();
                Assert.Equal(Ui.Board, SettingManager.getResultDitectSetting());
                // The trailing 1 and 0 arguments pick between the user settings and the
                // calibration settings, as the keys queried with each show.
                Assert.Equal("PDF", SettingManager.getStringValue("IMAGE_FORMAT", "", 1));
                Assert.Equal("/tmp/elsewhere", SettingManager.getStringValue("SAVEFOLDER_PATH", "", 1));

                // The calibration file is cut off in mid-element and the user file is not XML at
                // all, so neither can be parsed.
                File.WriteAllText(calibration, "<AppSettings><POINT_TL_X>oops");
                File.WriteAllText(UserSettingsPath(), "not xml");
                restart();
                // Unreadable calibration falls back to a new AppSettings' defaults, and the
                // damaged file is rewritten on disk as well.
                Assert.Equal(new AppSettings().POINT_TL_X, SettingManager.getIntValue("POINT_TL_X", 0, 0));
                Assert.Equal("JPG", SettingManager.getStringValue("IMAGE_FORMAT", "", 1));
                Assert.Contains("<POINT_TL_X>1006</POINT_TL_X>", File.ReadAllText(calibration));
                Assert.Contains("<IMAGE_FORMAT>JPG</IMAGE_FORMAT>", UserSettingsFile());
            });
        }

        [Fact]
        public void PanoramaShowsTheRawViewAloneAndReturns()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox live = Ui.Boxes(form)[0], page = Ui.AddPage(form);
                Bitmap straightened = live.Image;
                Ui.Click(form, "btn_Panorama");
                // In panorama mode only the panorama and settings buttons stay enabled.
                Assert.Equal(new[] { "btn_Panorama", "btn_Setting" }, Ui.Enabled(form));
                Assert.Equal(DockStyle.Fill, live.Dock);
                Assert.False(page.Visible);
                // The raw camera frame is 1280 by 960, not the straightened page image.
                Assert.Equal(new Size(1280, 960), live.Image.Size);
                // Ui.Pump waits for the frames to update until the check passes: a bright centre
                // and a dark point near the bottom-left corner of the raw view.
                Assert.True(Ui.Pump(() => Ui.Lum(live.Image, 0.5, 0.5) > 200 && Ui.Lum(live.Image, 0.02, 0.98) < 80));
                ContextMenuStrip menu = Menu(form, live);
                // The live box loses calibration in panorama mode, leaving only save and camera
                // settings.
                Assert.Equal(new[] { "SaveToolStripMenuItem", "cameraSettingToolStripMenuItem" }, EnabledItems(menu));
                menu.Close();

                Ui.Click(form, "btn_Panorama");
                Assert.False(Form1.isPanoramaMode);
                // Leaving panorama puts back the very same bitmap object that was shown before,
                // not a new copy.
                Assert.Same(straightened, live.Image);
                Assert.True(page.Visible);
                // Normal mode enables seven buttons again, and the live view must turn upright
                // once more.
                Assert.Equal(7, Ui.Enabled(form).Length);
                Assert.True(Ui.Pump(() => Ui.Upright(live.Image)));
            });
        }

        [Fact]
        public void HideMenuFoldsAndUnfoldsTheButtonBar()
        {
            Ui.WithForm(true, form =>
            {
                var bar = Ui.Get<Panel>(form, "panel2");
                Ui.Click(form, "btn_HideMenu");
                // Folding shrinks the button bar to 15 pixels and hides the buttons; unfolding
                // restores it to 42 pixels.
                Assert.Equal(15, bar.Height);
                Assert.False(Ui.Get<Button>(form, "btn_Save").Visible);
                Ui.Click(form, "btn_HideMenu");
                Assert.Equal(42, bar.Height);
                Assert.True(Ui.Get<Button>(form, "btn_Save").Visible);
            });
        }

        [Fact]
        public void ClosingAsksAboutUnsavedPagesThenReleasesTheCamera()
        {
            Ui.Run(() =>
            {
                Form1 form = Ui.Start();
                try
                {
                    Ui.AddPage(form);
                    // Because a page exists and has not been saved, closing asks first, and Cancel
                    // keeps the form open.
                    var seen = Ui.Answer("Cancel");
                    form.Close();
                    Assert.Equal(Resources.Warning_Title + "|" + Resources.Warning_AppClose, seen.Single());
                    Assert.True(form.Visible);

                    bool stopped = false;
                    // Subscribing before the second close lets the test confirm that closing stops
                    // the device watcher.
                    form.deviceWatcher.Stopped += (w, o) => stopped = true;
                    Ui.Answer("OK");
                    form.Close();
                    Assert.True(form.IsDisposed);
                    Assert.True(stopped);
                    // A camera number of -1 shows that the main camera was released during the
                    // close.
                    Assert.Equal(-1, Ui.Get<CamDrv>(form, "mainCam").camNum);
                }
                finally { Ui.Close(form); }
            });
        }
    }
}
