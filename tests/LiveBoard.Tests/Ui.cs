using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LiveBoard.cs_src;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LiveBoard.Tests
{
    /// <summary>
    /// Runs the program's forms on one UI thread, with the stand-in camera looking at a board that
    /// the tests draw into a frame file.
    /// </summary>
    static class Ui
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "liveboard-tests");
        public static readonly string Frame = Path.Combine(Dir, "view.ppm");
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>The drawn board's corners in the 3264 x 2448 camera frame, in image coordinates.</summary>
        public static readonly CvImgLib.PLUS_RESULTDITECT Board = new CvImgLib.PLUS_RESULTDITECT
        {
            tl_x = 600, tl_y = 400, tr_x = 2700, tr_y = 320, bl_x = 320, bl_y = 2100, br_x = 3000, br_y = 2180
        };

        static Ui()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            Environment.SetEnvironmentVariable("CAMDRV_FRAME", Frame);
            Environment.SetEnvironmentVariable("CAMDRV_DEVICE_ID", @"USB\VID_32E4&PID_8830\0001");
            PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            var thread = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs a test body on the UI thread and rethrows what it throws.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            queue.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Starts Form1 as Program.Main does, with the camera attached or not.</summary>
        public static Form1 Start(bool attached = true)
        {
            return Start(attached, Board);
        }

        public static Form1 Start(bool attached, CvImgLib.PLUS_RESULTDITECT corners)
        {
            if (attached) DrawFrame(true); else File.Delete(Frame);
            SettingManager.setResultDitectSetting(corners);
            var form = new Form1();
            form.Show();
            Assert.True(Pump(() => form.Text.StartsWith("LIVE")));
            // The live box starts black until the first frame.
            Assert.True(!attached || Pump(() => Lum(Boxes(form)[0].Image, 0.5, 0.5) > 0));
            Form1.imgFileFormat = "JPG";
            Form1.saveFolderPath = Path.Combine(Dir, "saved");
            return form;
        }

        /// <summary>Runs body on the UI thread with a started Form1, and closes it after.</summary>
        public static void WithForm(bool attached, Action<Form1> body)
        {
            Run(() =>
            {
                Form1 form = Start(attached);
                try { body(form); } finally { Close(form); }
            });
        }

        /// <summary>Closes the form without its unsaved-pages prompt.</summary>
        public static void Close(Form1 form)
        {
            if (!form.IsDisposed)
            {
                Set(form, "flgConected", false);
                form.Close();
                form.Dispose();
            }
            Form1.isPanoramaMode = Form1.isFullScreenMode = Form1.bMenuHide = false;
        }

        /// <summary>The per-day subfolder that a save writes into.</summary>
        public static string Dated(string folder)
        {
            return Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd"));
        }

        public static bool Pump(Func<bool> until, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        public static void Wait(int ms)
        {
            Pump(() => false, ms);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>Brightness (0 to 255) at a point given as fractions of the bitmap's size.</summary>
        public static int Lum(Bitmap bmp, double fx, double fy)
        {
            Color c = bmp.GetPixel((int)(fx * (bmp.Width - 1)), (int)(fy * (bmp.Height - 1)));
            return (c.R + c.G + c.B) / 3;
        }

        /// <summary>The board upright: the mark dark at its top-left, the other corners bright.</summary>
        public static bool Upright(Bitmap bmp)
        {
            return Lum(bmp, 0.15, 0.15) < 80 && Lum(bmp, 0.85, 0.15) > 200 && Lum(bmp, 0.15, 0.85) > 200 && Lum(bmp, 0.85, 0.85) > 200;
        }

        public static void Click(Form1 form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static string[] Enabled(Form1 form)
        {
            return new[] { "btn_Cal", "btn_Panorama", "btn_Parallel", "btn_Viewex", "btn_Del", "btn_Save", "btn_Setting" }
                .Where(b => Get<Button>(form, b).Enabled).ToArray();
        }

        /// <summary>Adds a snapshot of the live box as Form1's own addPictBox does.</summary>
        public static MyPictureBox AddPage(Form1 form)
        {
            return (MyPictureBox)Call(form, "addPictBox", false, Boxes(form)[0].Image);
        }

        /// <summary>The live box first, then the snapshots in panel order.</summary>
        public static List<MyPictureBox> Boxes(Form1 form)
        {
            return form.panel1.Controls.OfType<MyPictureBox>().OrderBy(b => !b.isMainCamera).ToList();
        }

        /// <summary>
        /// Answers the next modal dialog by clicking the button with the given text, after letting
        /// fill look at it; returns the texts of the dialogs answered (a message box's caption and
        /// message).
        /// </summary>
        public static List<string> Answer(string button, Action<Form> fill = null)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null) return;
                timer.Dispose();
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(dialog.Text + "|" + text?.GetValue(dialog));
                fill?.Invoke(dialog);
                All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            };
            timer.Start();
            return seen;
        }

        /// <summary>Sends the context-menu message of a right-click inside the control.</summary>
        public static void RightClick(Control control)
        {
            Point at = control.PointToScreen(new Point(10, 10));
            Call(control, "WndProc", Message.Create(control.Handle, 0x007B, control.Handle, (IntPtr)(at.Y << 16 | at.X)));
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }

        /// <summary>
        /// Writes the camera's view at a quarter of 3264 x 2448: a dark room and, when board is
        /// true, the bright board in perspective, upside down as the camera hangs, with a dark mark
        /// at the corner that is the board's top-left once turned upright.
        /// </summary>
        public static void DrawFrame(bool board)
        {
            const int w = 816, h = 612;
            using (var bmp = new Bitmap(w, h))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(30, 30, 30));
                if (board)
                {
                    var b = Board;
                    Func<double, double, PointF> at = (u, v) => new PointF(
                        (float)(((1 - u) * (1 - v) * b.tl_x + u * (1 - v) * b.tr_x + (1 - u) * v * b.bl_x + u * v * b.br_x) / 4),
                        (float)(((1 - u) * (1 - v) * b.tl_y + u * (1 - v) * b.tr_y + (1 - u) * v * b.bl_y + u * v * b.br_y) / 4));
                    g.FillPolygon(Brushes.WhiteSmoke, new[] { at(0, 0), at(1, 0), at(1, 1), at(0, 1) });
                    g.FillPolygon(Brushes.Black, new[] { at(0.8, 0.8), at(0.9, 0.8), at(0.9, 0.9), at(0.8, 0.9) });
                }
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] bgr = new byte[w * h * 3];
                Marshal.Copy(data.Scan0, bgr, 0, bgr.Length);
                bmp.UnlockBits(data);
                var ppm = new MemoryStream();
                byte[] head = System.Text.Encoding.ASCII.GetBytes("P6\n" + w + " " + h + "\n255\n");
                ppm.Write(head, 0, head.Length);
                for (int i = 0; i < bgr.Length; i += 3)
                {
                    ppm.WriteByte(bgr[i + 2]); ppm.WriteByte(bgr[i + 1]); ppm.WriteByte(bgr[i]);
                }
                File.WriteAllBytes(Frame, ppm.ToArray());
            }
        }

        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);

        /// <summary>What native code writes to standard error while body runs.</summary>
        public static string NativeStderr(Action body)
        {
            string path = Path.Combine(Dir, "stderr.txt");
            int saved = dup(2);
            using (var file = new FileStream(path, FileMode.Create))
            {
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
                try { body(); } finally { dup2(saved, 2); }
            }
            return File.ReadAllText(path);
        }
    }
}
