/*
 * Main window of a whiteboard camera viewer. It opens a USB camera through CamDrv, warps each
 * frame with the stored corner calibration from CvImgLib, and shows it in a live MyPictureBox
 * inside panel1, next to still snapshots copied from that live box. timer1 drives the calibrated
 * preview, and timer3 replaces it with a lower-resolution feed without the warp in panorama mode.
 * A single selected box can be enlarged, zoomed with the wheel and dragged, and selected boxes are
 * saved as JPEG files or as one A4 PDF into a per-day folder. A DeviceWatcher restarts timer2
 * whenever the camera's device entry updates, timer2's tick then closes or reopens the camera, and
 * the shared flags isPanoramaMode and isFullScreenMode decide which layout renewPicBoxSize
 * applies.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using LiveBoard.cs_src;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using static LiveBoard.cs_src.CvImgLib;
using LiveBoard.Properties;
using Windows.Foundation;
using Windows.Devices.Enumeration;
using System.Management;

namespace LiveBoard
{
    /// <summary>
    /// Form1 is a message filter as well as a form: once Form1_Load registers it, PreFilterMessage
    /// sees every message the application loop dispatches, until Form1_FormClosing removes it
    /// again.
    /// </summary>
    public class Form1 : Form, IMessageFilter
    {
        System.Threading.Mutex objMutex; //二重起動チェック

        /// <summary>
        /// Driver for the camera. It is replaced on every open and counts as open only while camNum
        /// is zero or more (see isMainCamOpened).
        /// </summary>
        CamDrv mainCam;
        /// <summary>
        /// The five MAINCAM_ arrays and the two PANORAMAMODE_ arrays are parallel tables indexed by
        /// device slot. openMainCam reads slot i for each i below MAX_DEVICE_NUM, and isMainCamera
        /// pairs vendor and product entries by the same index, so every array needs at least
        /// MAX_DEVICE_NUM entries in matching order.
        /// </summary>
        readonly string[] MAINCAM_DEVICENAME = { "HD USB Camera" };
        readonly int[] MAINCAM_RESOLUTION_WIDTH = { 3264 };
        readonly int[] MAINCAM_RESOLUTION_HEIGHT = { 2448 };
        readonly string[] MAINCAM_USB_VID = { "32E4" };
        readonly string[] MAINCAM_USB_PID = { "8830" };
        readonly int MAX_DEVICE_NUM = 1;
        /// <summary>
        /// Frame rate requested for the full-resolution calibrated preview; panorama mode asks for
        /// PANORAMAMODE_FPS at the smaller size instead.
        /// </summary>
        private const int MAINCAM_FPS = 15;
        private int adjustImgSetCnt = 0;

        /// <summary>
        /// Corner calibration in use. It is loaded from SettingManager in Form1_Shown, replaced and
        /// persisted by each successful calibration, and passed to every CvImgLib adjust call.
        /// </summary>
        PLUS_RESULTDITECT currentDitectResult;
        /// <summary>
        /// Raw frame buffer at full camera resolution. It is allocated by openMainCam(0) and
        /// refilled in place by each timer1 tick.
        /// </summary>
        Bitmap mainCamImageBmp;
        /// <summary>
        /// Perspective-corrected output, sized by getAdjustedImageSize for the current calibration,
        /// so calibration swaps in a new bitmap. The live box's inner picture box displays this
        /// same object, and timer1 overwrites it every tick.
        /// </summary>
        Bitmap adjustImageBmp;
        /// <summary>
        /// The box with isMainCamera set, found after Form1_Shown creates it. Both delete paths
        /// skip it.
        /// </summary>
        private MyPictureBox mainPictureBox;
        /// <summary>
        /// The box currently enlarged. It is non-null only between btn_Viewex_Click and
        /// ViewexTerminate, and PreFilterMessage uses that to decide whether to route wheel
        /// messages.
        /// </summary>
        public MyPictureBox FullScreenPictureBox;

        private const int MAX_MYPICTUREBOX_NUM = 10;
        /// <summary>
        /// Static settings read in Form1_Shown. "JPG" or "PDF" selects the branch in
        /// btn_Save_Click, and any other value saves nothing; saveFolderPath is the root under
        /// which per-day folders are made.
        /// </summary>
        public static string imgFileFormat = "";
        public static string saveFolderPath = "";

        /// <summary>
        /// Mode flags read throughout the form. renewPicBoxSize leaves the layout alone while
        /// isPanoramaMode is true, and fits only FullScreenPictureBox while isFullScreenMode is
        /// true.
        /// </summary>
        public static bool isPanoramaMode = false;
        public static bool isFullScreenMode = false;
        private const int PANORAMAMODE_FPS = 30;
        readonly int[] PANORAMAMODE_RESOLUTION_WIDTH = { 1280 };
        readonly int[] PANORAMAMODE_RESOLUTION_HEIGHT = { 960 };
        /// <summary>
        /// Frame buffer at panorama resolution. It is allocated by openMainCam(1) and refilled by
        /// timer3 while panorama mode is on.
        /// </summary>
        Bitmap PanoramaModeImageBmp;

        /// <summary>
        /// Tracks whether the toolbar is collapsed; btn_HideMenu_Click flips it after resizing
        /// panel2.
        /// </summary>
        public static bool bMenuHide = false;

        /// <summary>
        /// Arguments for ButtonStateChange, each selecting one fixed enabled/disabled pattern for
        /// the seven toolbar buttons.
        /// </summary>
        private const int BTN_STATE_DISCONNECTED_FIRSTTIME = -1;
        private const int BTN_STATE_DISCONNECTED = 0;
        private const int BTN_STATE_CONNECTED = 1;
        private const int BTN_STATE_PANORAMA = 2;
        private const int BTN_STATE_VIEWEX = 3;

        /// <summary>
        /// The form and every newly added box use this colour, and the brush paints blank frames of
        /// the same colour before a camera image arrives.
        /// </summary>
        private Color formBackColor = Color.Black;
        private Brush formBackColor_Brush = Brushes.Black;

        /// <summary>
        /// Floating zoom window shown while a box is enlarged. Form1_Move and panel1_SizeChanged
        /// keep it at the bottom-right of the form.
        /// </summary>
        FormZoomCtrl ZoomDlg;
        /// <summary>
        /// Set to true the first time the camera opens and never cleared in this form. The
        /// unsaved-work prompt on closing therefore appears only if the camera opened at some point
        /// during the run.
        /// </summary>
        private bool flgConected = false;

        /// <summary>
        /// Watcher over all devices, since CreateWatcher is called with no filter.
        /// Watcher_DeviceUpdated narrows events to the camera by vendor and product id.
        /// </summary>
        public DeviceWatcher deviceWatcher = DeviceInformation.CreateWatcher();
        /// <summary>
        /// Result of the startup WMI search, later toggled by timer2_Tick. The button state is
        /// decided by isMainCamOpened instead.
        /// </summary>
        public bool isConnectedCam = false;
        /// <summary>
        /// Incremented once per addPictBox call.
        /// </summary>
        public int PictBoxCnt;

        // 再描画承認メッセージ
        public const Int32 WM_SETREDRAW = 0X000B;

        /// <summary>
        /// Win32 API
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Set by click handlers that showed a message box or dialog. The next button_MouseUp then
        /// restores the normal image instead of the hover image and clears the flag.
        /// </summary>
        bool btnReflesh = false;

        /// <summary>
        /// Size of FullScreenPictureBox at zoom 1.0, captured by FullScreenPicBoxZoom on the first
        /// wheel step after a fit. Every zoomed size is computed from these rather than from the
        /// current size, so rounding does not accumulate.
        /// </summary>
        int BaseWidth = 0;
        int BaseHeight = 0;
        /// <summary>
        /// Drag state for panning the enlarged box. It is set on left-button down together with the
        /// press point in box coordinates, and cleared on mouse up.
        /// </summary>
        private bool _isDraging = false;
        private Point? _diffPoint = null;

        /// <summary>
        /// Cumulative zoom factor of the enlarged box. 1.0 is the fitted size, the cap is 4.0, each
        /// step is rounded to three decimals, and every full-screen fit in renewPicBoxSize resets
        /// it to 1.0.
        /// </summary>
        double CurrRatio = 1.0;


        /// <summary>
        /// Only builds the controls; the camera, calibration and boxes are set up in Form1_Shown.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        ////////////////////////
        //Form1 Form Events
        /////////////////////////

        private void Form1_Load(object sender, EventArgs e)
        {
            Icon = Resources.LWB;

            // 二重起動チェック
            objMutex = new System.Threading.Mutex(false, "Contoso LiveBoard");
            // The filter is registered before the single-instance check; Form1_FormClosing removes
            // it.
            Application.AddMessageFilter(this);
            // WaitOne with a zero timeout tries to take the named mutex without blocking. False
            // means another process holds it, so this instance closes.
            if (objMutex.WaitOne(0, false) == false)
            {
                Close();
            }
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            System.Version ver = Assembly.GetExecutingAssembly().GetName().Version; //I. バージョン情報
            string[] arr = ver.ToString().Split('.');
            arr = arr.Take(arr.Length - 1).ToArray();
            string original = string.Join(".", arr);

            this.Text = "LIVE Whiteboard　V" + original; //I. バージョン情報
            this.BackColor = formBackColor;

            // The stored calibration is loaded first because initAdjust and getAdjustedImageSize
            // below take it to size adjustImageBmp.
            currentDitectResult = SettingManager.getResultDitectSetting();
            // The WMI result only sets isConnectedCam. The camera is opened regardless, and the
            // connected state below comes from isMainCamOpened.
            isConnectedCam = DeviceSearch();
            openMainCam(0);

            CvImgLib.initAdjust(currentDitectResult);
            var asImageSize = CvImgLib.getAdjustedImageSize(currentDitectResult);

            // The warped-image buffer starts filled with the background colour, so the live box
            // shows a blank frame until the first timer1 tick.
            adjustImageBmp = new Bitmap(asImageSize.Width, asImageSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(adjustImageBmp))
            {
                Rectangle rect = new Rectangle(0,0,asImageSize.Width, asImageSize.Height);
                g.FillRectangle(formBackColor_Brush, rect);
            }

            //メインピクチャボックス生成
            addPictBox(true, adjustImageBmp);
            // addPictBox put a clone of adjustImageBmp into the box. From the first timer1 tick
            // on, the inner picture box shows adjustImageBmp itself.
            mainPictureBox = getMainPictureBox();

            // When connected, the preview timer starts and flgConected enables the close-time
            // prompt. When not, only Settings is usable and the notice label stays until
            // timer2_Tick sees the camera arrive.
            if (isMainCamOpened())
            {
                mainPictureBox.labelNortice.Visible = false;
                ButtonStateChange(BTN_STATE_CONNECTED);
                timer1.Enabled = true;
                flgConected = true;
            }
            else
            {
                mainPictureBox.labelNortice.Visible = true;
                ButtonStateChange(BTN_STATE_DISCONNECTED_FIRSTTIME);
            }


            //始めてたちあがった時のみ
            imgFileFormat = SettingManager.getStringValue("IMAGE_FORMAT", "", 1);
            saveFolderPath = SettingManager.getStringValue("SAVEFOLDER_PATH", "", 1);
            // If the folder cannot be created, the error is ignored here. btn_Save_Click creates
            // its per-day subfolder later and reports a failure at that point.
            if (!System.IO.Directory.Exists(saveFolderPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(saveFolderPath);
                }
                catch
                {
                    //何もしない
                }
            }

            //PDF出力を速くする為とりあえずここで初期化
            using (PdfDocument document = new PdfDocument())
            {
                document.Close();
            }

            // The watcher starts last, after mainPictureBox exists, because timer2_Tick, which
            // watcher updates lead to, dereferences it.
            StartWatcher();
        }

        /// <summary>
        /// Runs every 200 ms. It pulls the newest frame into mainCamImageBmp, warps it with the
        /// current calibration into adjustImageBmp, and reassigns that bitmap to the live box so
        /// the new content is shown. Both bitmaps are reused across ticks; this handler creates no
        /// new bitmap.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            mainCam.getCamImage(mainCamImageBmp);
            CvImgLib.adjustDitectedPoints(mainCamImageBmp, adjustImageBmp, currentDitectResult, true);
            mainPictureBox.a_pictureBox.Image = adjustImageBmp;
            adjustImgSetCnt = 0;
        }

        /// <summary>
        /// Boxes are checked only after the camera has connected at least once, and a single box
        /// with isSaved false is enough to ask. Cancel keeps the form open and returns before any
        /// teardown, so the watcher, filter, timer and camera all stay live.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            //終了時確認(未保存のものがあるか)
            Boolean allSaved = true;

            if (flgConected)
            {
                foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
                {
                    if (pictBox != null)
                    {
                        allSaved &= pictBox.isSaved;
                    }
                }
                if (!allSaved)
                {
                    if (MessageBox.Show(Resources.Warning_AppClose, Resources.Warning_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.None) == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Device events stop first, then the message filter is dropped, the preview stops and
            // the camera is released. mainCam may still be null if the form closes before
            // Form1_Shown.
            StopWatcher();
            Application.RemoveMessageFilter(this);

            timer1.Enabled = false;
            mainCam?.Dispose();

            objMutex.Close();   //調整のため追加　他のPCに同じソフトをインストールしている場合は、テスト時注意
        }

        /// <summary>
        /// Wired to the form's own SizeChanged. It keeps the zoom dialog 20 px from the right of
        /// the client area and 30 px above the form's bottom edge, then refits the boxes. Example:
        /// form at (100, 50), client width 1200, height 800, dialog 200 x 100 gives the dialog
        /// (1080, 720).
        /// </summary>
        private void panel1_SizeChanged(object sender, EventArgs e)
        {
            if (ZoomDlg != null) ZoomDlg.Location = new Point(this.Location.X + this.ClientSize.Width - ZoomDlg.Width - 20, this.Location.Y + this.Height - ZoomDlg.Height - 30);

            renewPicBoxSize();
        }

        ///////////////////////////////////
        //コンテキストメニュー events
        //////////////////////////////////
        private void CalibrationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Calibration from the context menu. The preview timer is stopped, one full-resolution
            // frame is grabbed, and ditectConnerPoint looks for the board corners. Only on success
            // is the result stored, persisted, a new adjustImageBmp of the corrected size created
            // and initAdjust called; on failure the old calibration stays. The timer restarts
            // either way.
            if (isMainCamOpened())
            {
                timer1.Enabled = false;
                mainCam.getCamImage(mainCamImageBmp);
                PLUS_RESULTDITECT result = new PLUS_RESULTDITECT();
                if (CvImgLib.ditectConnerPoint(mainCamImageBmp, ref result))
                {
                    currentDitectResult = result;
                    SettingManager.setResultDitectSetting(currentDitectResult);
                    var asImageSize = CvImgLib.getAdjustedImageSize(currentDitectResult);
                    // The new bitmap replaces adjustImageBmp, but the live box keeps showing the
                    // previous bitmap object until the next timer1 tick assigns this one.
                    adjustImageBmp = new Bitmap(asImageSize.Width, asImageSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    CvImgLib.initAdjust(currentDitectResult);
                }
                timer1.Enabled = true;
            }

        }
        /// <summary>
        /// Saves the right-clicked box through a file dialog; SourceControl of the menu's owner is
        /// the box that was right-clicked. The preview is paused, so timer ticks during the dialog
        /// cannot change the live image before it is cloned. When the box is the live one, the
        /// saved image is also added as a snapshot; addPictBox keeps its own clone, so bmp can be
        /// disposed right after.
        /// </summary>
        private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyPictureBox picBox = (MyPictureBox)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
            if (picBox != null)
            {
                timer1.Enabled = false;
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.FileName = picBox.Name;
                saveFileDialog1.Title = Resources.SaveDlgTitle;
                saveFileDialog1.Filter = Resources.SaveDlgFilter;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    Bitmap bmp = (Bitmap)picBox.Image.Clone();
                    bmp.Save(saveFileDialog1.FileName);
                    if (picBox.isMainCamera)
                    {
                        addPictBox(false, bmp);
                    }
                    bmp.Dispose();
                }
                timer1.Enabled = true;
            }
        }
        /// <summary>
        /// Deletion from the context menu is refused for the live box. Page labels are renumbered
        /// and the row refitted so the gap closes.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyPictureBox picBox = (MyPictureBox)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
            if (picBox != null && !picBox.isMainCamera)
            {
                deletePictBox(picBox);
                RenumberingPages();
                renewPicBoxSize();
            }
        }

        /// <summary>
        /// Opens the camera with one of two profiles: mode 0 is the full-resolution calibrated
        /// preview at MAINCAM_FPS, and mode 1 is the panorama profile at PANORAMAMODE_FPS. Each
        /// device slot is tried in turn until a driver reports camNum &gt;= 0; that success
        /// allocates the frame buffer for the size and applies the profile's fixed brightness,
        /// contrast, gamma, sharpness and saturation. If no slot opens, mainCam keeps the last
        /// failed driver and isMainCamOpened stays false; other mode values do nothing.
        /// </summary>
        private void openMainCam(int mode)
        {
            // An already open camera means no change, so callers that switch profiles dispose
            // mainCam first.
            if (isMainCamOpened())
            {
                return;
            }

            if (mode == 0)
            {
                for (int i = 0; i < MAX_DEVICE_NUM; i++)
                {
                    mainCam = new CamDrv(MAINCAM_DEVICENAME[i], MAINCAM_RESOLUTION_WIDTH[i], MAINCAM_RESOLUTION_HEIGHT[i], MAINCAM_FPS);
                    if (mainCam.camNum >= 0)
                    {
                        mainCamImageBmp = new Bitmap(MAINCAM_RESOLUTION_WIDTH[i], MAINCAM_RESOLUTION_HEIGHT[i], System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        mainCam.setCamSetting("CAP_PROP_BRIGHTNESS", 0);
                        mainCam.setCamSetting("CAP_PROP_CONTRAST", 64);
                        mainCam.setCamSetting("CAP_PROP_GAMMA", 244);
                        mainCam.setCamSetting("CAP_PROP_SHARPNESS", 6);
                        mainCam.setCamSetting("CAP_PROP_SATURATION", 128);
                        return;
                    }
                }
            }
            else if (mode == 1)
            {
                for (int i = 0; i < MAX_DEVICE_NUM; i++)
                {
                    mainCam = new CamDrv(MAINCAM_DEVICENAME[i], PANORAMAMODE_RESOLUTION_WIDTH[i], PANORAMAMODE_RESOLUTION_HEIGHT[i], PANORAMAMODE_FPS);
                    if (mainCam.camNum >= 0)
                    {
                        PanoramaModeImageBmp = new Bitmap(PANORAMAMODE_RESOLUTION_WIDTH[i], PANORAMAMODE_RESOLUTION_HEIGHT[i], System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        mainCam.setCamSetting("CAP_PROP_BRIGHTNESS", 30);
                        mainCam.setCamSetting("CAP_PROP_CONTRAST", 45);
                        mainCam.setCamSetting("CAP_PROP_GAMMA", 100);
                        mainCam.setCamSetting("CAP_PROP_SHARPNESS", 3);
                        mainCam.setCamSetting("CAP_PROP_SATURATION", 80);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Open means a driver exists and its camNum is not negative.
        /// </summary>
        private bool isMainCamOpened()
        {
            if (mainCam == null || 0 > mainCam.camNum)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the driver's own settings dialog; contextMenuStrip1_Opening disables this item on
        /// snapshots.
        /// </summary>
        private void cameraSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainCam.showCameraSetDialog();
        }


        /// <summary>
        /// for button hover and down effect
        /// </summary>
        private void button_MouseEnter(object sender, EventArgs e)
        {
            // All seven toolbar buttons share this handler and are told apart by Name. It swaps in
            // the hover image and sets the tooltip; for btn_Panorama and btn_Viewex the text
            // depends on whether that mode is active, so hovering names the action a click would
            // take.
            var btn = (Button)sender;
            string obj = btn.Name;
            switch (obj)
            {
                case "btn_Cal": //キャリブレーション
                    btn_Cal.BackgroundImage = Resources.img_caribration_enter;
                    toolTip1.SetToolTip(btn, Resources.ToolTip_Calibration);
                    break;

                case "btn_Panorama":  //パノラマモード
                    btn_Panorama.BackgroundImage = Resources.img_panorama_enter;
                    if (isPanoramaMode)
                    {
                        toolTip1.SetToolTip(btn, Resources.ToolTip_ReturnNormalMode);
                    }
                    else
                    {
                        toolTip1.SetToolTip(btn, Resources.ToolTip_Panorama);
                    }
                    break;

                case "btn_Parallel":    //カメラをピクチャボックスに追加
                    btn_Parallel.BackgroundImage = Resources.img_parallel_enter;
                    toolTip1.SetToolTip(btn, Resources.ToolTip_Parallel);
                    break;

                case "btn_Viewex": //拡大するピクチャボックスを一つにして他非表示
                    btn_Viewex.BackgroundImage = Resources.img_view_expantion_enter;
                    if (isFullScreenMode)
                    {
                        toolTip1.SetToolTip(btn_Viewex, Resources.ToolTip_ReturnNormalMode);
                    }
                    else
                    {
                        toolTip1.SetToolTip(btn, Resources.ToolTip_Viewex);
                    }
                    break;

                case "btn_Del":  //削除
                    btn_Del.BackgroundImage = Resources.img_delete_enter;
                    toolTip1.SetToolTip(btn, Resources.ToolTip_Delete);
                    break;

                case "btn_Save": //保存
                    btn_Save.BackgroundImage = Resources.img_save_enter;
                    toolTip1.SetToolTip(btn, Resources.ToolTip_Save);
                    break;

                case "btn_Setting":  //設定
                    btn_Setting.BackgroundImage = Resources.img_setting_enter;
                    toolTip1.SetToolTip(btn, Resources.ToolTip_Setting);
                    break;
            }
        }

        /// <summary>
        /// Restores the normal image when the pointer leaves; the tooltips set on enter are left in
        /// place.
        /// </summary>
        private void button_MouseLeave(object sender, EventArgs e)
        {
            string obj = ((Button)sender).Name;
            switch (obj)
            {
                case "btn_Cal": //キャリブレーション
                    btn_Cal.BackgroundImage = Resources.img_caribration;
                    break;

                case "btn_Panorama":  //パノラマモード
                    btn_Panorama.BackgroundImage = Resources.img_panorama;
                    break;

                case "btn_Parallel":    //カメラをピクチャボックスに追加
                    btn_Parallel.BackgroundImage = Resources.img_parallel;
                    break;

                case "btn_Viewex": //拡大
                    btn_Viewex.BackgroundImage = Resources.img_view_expantion;
                    break;

                case "btn_Del":  //削除
                    btn_Del.BackgroundImage = Resources.img_delete;
                    break;

                case "btn_Save": //保存
                    btn_Save.BackgroundImage = Resources.img_save;
                    break;

                case "btn_Setting":  //設定
                    btn_Setting.BackgroundImage = Resources.img_setting;
                    break;
            }
        }
        /// <summary>
        /// Shows the pressed image while the mouse button is down; button_MouseUp decides which
        /// image follows.
        /// </summary>
        private void button_MouseDown(object sender, EventArgs e)
        {
            string obj = ((Button)sender).Name;
            switch (obj)
            {
                case "btn_Cal": //キャリブレーション
                    btn_Cal.BackgroundImage = Resources.img_caribration_down;
                    break;

                case "btn_Panorama":  //パノラマモード
                    btn_Panorama.BackgroundImage = Resources.img_panorama_down;
                    break;

                case "btn_Parallel":    //カメラをピクチャボックスに追加
                    btn_Parallel.BackgroundImage = Resources.img_parallel_down;
                    break;

                case "btn_Viewex": //拡大
                    btn_Viewex.BackgroundImage = Resources.img_view_expantion_down;
                    break;

                case "btn_Del":  //削除
                    btn_Del.BackgroundImage = Resources.img_delete_down;
                    break;

                case "btn_Save": //保存
                    btn_Save.BackgroundImage = Resources.img_save_down;
                    break;

                case "btn_Setting":  //設定
                    btn_Setting.BackgroundImage = Resources.img_setting_down;
                    break;
            }
        }
        /// <summary>
        /// After a release the pointer is normally still over the button, so the hover image
        /// returns. If the click opened a message box or dialog, btnReflesh is set; the normal
        /// image is shown instead and the flag is cleared.
        /// </summary>
        private void button_MouseUp(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            string obj;
            if (btnReflesh)
            {
                obj = btn.Name;
                switch (obj)
                {
                    case "btn_Cal":
                        btn_Cal.BackgroundImage = Resources.img_caribration;
                        break;

                    case "btn_Panorama":
                        btn_Panorama.BackgroundImage = Resources.img_panorama;
                        break;

                    case "btn_Parallel":
                        btn_Parallel.BackgroundImage = Resources.img_parallel;
                        break;

                    case "btn_Viewex":
                        btn_Viewex.BackgroundImage = Resources.img_view_expantion;
                        break;

                    case "btn_Del":
                        btn_Del.BackgroundImage = Resources.img_delete;
                        break;

                    case "btn_Save":
                        btn_Save.BackgroundImage = Resources.img_save;
                        break;

                    case "btn_Setting":
                        btn_Setting.BackgroundImage = Resources.img_setting;
                        break;

                    default:
                        break;
                }
                btnReflesh = false;
            }
            else
            {
                obj = btn.Name;
                switch (obj)
                {
                    case "btn_Cal": //キャリブレーション
                        btn_Cal.BackgroundImage = Resources.img_caribration_enter;
                        break;

                    case "btn_Panorama":  //パノラマモード
                        btn_Panorama.BackgroundImage = Resources.img_panorama_enter;
                        break;

                    case "btn_Parallel":    //カメラをピクチャボックスに追加
                        btn_Parallel.BackgroundImage = Resources.img_parallel_enter;
                        break;

                    case "btn_Viewex": //拡大
                        btn_Viewex.BackgroundImage = Resources.img_view_expantion_enter;
                        break;

                    case "btn_Del":  //削除
                        btn_Del.BackgroundImage = Resources.img_delete_enter;
                        break;

                    case "btn_Save": //保存
                        btn_Save.BackgroundImage = Resources.img_save_enter;
                        break;

                    case "btn_Setting":  //設定
                        btn_Setting.BackgroundImage = Resources.img_setting_enter;
                        break;

                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Fires whenever ButtonStateChange flips a button. A disabled button shows the greyed
        /// "invalid" image, and enabling restores the normal image even if the pointer is over it.
        /// </summary>
        private void button_EnabledChanged(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            string obj = btn.Name;
            switch (obj)
            {
                case "btn_Cal": //キャリブレーション
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_caribration;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_caribration_invalid;
                    }
                    break;

                case "btn_Panorama":  //パノラマモード
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_panorama;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_panorama_invalid;
                    }
                    break;

                case "btn_Parallel":    //カメラをピクチャボックスに追加
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_parallel;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_parallel_invalid;
                    }
                    break;

                case "btn_Viewex": //拡大
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_view_expantion;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_view_expantion_invalid;
                    }
                    break;

                case "btn_Del":  //削除
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_delete;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_delete_invalid;
                    }
                    break;

                case "btn_Save": //保存
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_save;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_save_invalid;
                    }
                    break;

                case "btn_Setting":  //設定
                    if (btn.Enabled)
                    {
                        btn.BackgroundImage = Resources.img_setting;
                    }
                    else
                    {
                        btn.BackgroundImage = Resources.img_setting_invalid;
                    }
                    break;
            }
        }

        //非表示
        private void btn_HideMenu_Click(object sender, EventArgs e)
        {
            // Toggles between the full toolbar (panel2 42 px high, buttons shown) and a 15 px
            // strip holding only btn_HideMenu. The boxes are refitted before bMenuHide flips;
            // renewPicBoxSize does not read the flag, so that order does not affect the layout.
            if (bMenuHide)
            {
                btn_HideMenu.BackgroundImage = Resources.img_menuhide;
                panel2.Height = 42;
                ShowButtons(true);
            }
            else
            {
                btn_HideMenu.BackgroundImage = Resources.img_menushow;
                panel2.Height = 15;
                ShowButtons(false);
            }
            renewPicBoxSize();
            bMenuHide = !bMenuHide;
        }

        /// <summary>
        /// ボタン表示切り替え
        /// </summary>
        /// <param name="bshow"></param>
        private void ShowButtons(bool bshow)
        {
            btn_Cal.Visible = bshow;
            btn_Panorama.Visible = bshow;
            btn_Parallel.Visible = bshow;
            btn_Viewex.Visible = bshow;
            btn_Del.Visible = bshow;
            btn_Save.Visible = bshow;
            btn_Setting.Visible = bshow;
        }


        //キャリブレーションボタン
        private void btn_Cal_MouseClick(object sender, MouseEventArgs e)
        {
            // Same calibration sequence as CalibrationToolStripMenuItem_Click.
            if (isMainCamOpened())
            {
                timer1.Enabled = false;
                mainCam.getCamImage(mainCamImageBmp);
                PLUS_RESULTDITECT result = new PLUS_RESULTDITECT();
                if (CvImgLib.ditectConnerPoint(mainCamImageBmp, ref result))
                {
                    currentDitectResult = result;
                    SettingManager.setResultDitectSetting(currentDitectResult);
                    var asImageSize = CvImgLib.getAdjustedImageSize(currentDitectResult);
                    adjustImageBmp = new Bitmap(asImageSize.Width, asImageSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    CvImgLib.initAdjust(currentDitectResult);
                }
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Leaves panorama mode. The flag is cleared first because renewPicBoxSize skips layout
        /// while it is set. The panorama driver is replaced by a full-resolution one, the live box
        /// is hidden and undocked, and adjustImageBmp is blanked so its frame from before panorama
        /// is not shown until timer1's next tick. The frame, saved label and all boxes are then
        /// restored, laid out, and the preview restarted.
        /// </summary>
        private void PanoramaTerminate()
        {
            isPanoramaMode = false;
            timer3.Enabled = false;
            mainCam?.Dispose();
            openMainCam(0);

            mainPictureBox.Visible = false;
            mainPictureBox.Dock = DockStyle.None;
            using (Graphics g = Graphics.FromImage(adjustImageBmp))
            {
                Rectangle rect = new Rectangle(0, 0, adjustImageBmp.Width, adjustImageBmp.Height);
                g.FillRectangle(formBackColor_Brush, rect);
            }
            mainPictureBox.a_pictureBox.Image = adjustImageBmp;
            mainPictureBox.DrawSelectFrame(true);
            if (mainPictureBox.isSaved)
            {
                mainPictureBox.SetSavedLabel(true);
            }

            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                pictBox.Visible = true;
            }

            renewPicBoxSize();
            timer1.Enabled = true;
            ButtonStateChange(BTN_STATE_CONNECTED);
        }
        /// <summary>
        /// Toggles panorama mode. Entering needs a driver object. The calibrated preview stops, the
        /// camera reopens with the panorama profile, and every other box is hidden. The live box is
        /// docked to fill panel1 and shows PanoramaModeImageBmp, which timer3 refreshes every 66 ms
        /// without calibration.
        /// </summary>
        private void btn_Panorama_Click(object sender, EventArgs e)
        {
            if (isPanoramaMode)
            {
                PanoramaTerminate();
            }
            else
            {
                if (mainCam != null)
                {

                    isPanoramaMode = true;
                    ButtonStateChange(BTN_STATE_PANORAMA);

                    mainPictureBox.DrawSelectFrame(false);
                    if (mainPictureBox.isSaved)
                    {
                        mainPictureBox.SetSavedLabel(false);
                    }

                    timer1.Enabled = false;
                    mainCam?.Dispose();
                    // openMainCam(1) allocates PanoramaModeImageBmp, which the fill below and
                    // timer3 then use.
                    openMainCam(1);

                    mainPictureBox.Visible = false;
                    foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
                    {
                        if (pictBox != mainPictureBox)
                        {
                            pictBox.Visible = false;
                        }
                    }
                    mainPictureBox.Dock = DockStyle.Fill;
                    using (Graphics g = Graphics.FromImage(PanoramaModeImageBmp))
                    {
                        Rectangle rect = new Rectangle(0, 0, PanoramaModeImageBmp.Width, PanoramaModeImageBmp.Height);
                        g.FillRectangle(formBackColor_Brush, rect);
                    }
                    mainPictureBox.a_pictureBox.Image = PanoramaModeImageBmp;
                    mainPictureBox.Visible = true;

                    timer3.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Copies the live box's current image into a new snapshot. panel1 may hold at most
        /// MAX_MYPICTUREBOX_NUM boxes counting the live one, so with 10 boxes the add is refused
        /// with a message.
        /// </summary>
        private void btn_Parallel_Click(object sender, EventArgs e)
        {
            MyPictureBox picBox = mainPictureBox;
            if (MAX_MYPICTUREBOX_NUM <= GetPbNum())
            {
                //Message cannot add
                MessageBox.Show(Resources.Warning_ParallelNumMax, Resources.Warning_Title, MessageBoxButtons.OK, MessageBoxIcon.None);  //最大枚数を超えた時のメッセージ
                btnReflesh = true;
                return;
            }

            if (picBox != null)
            {
                timer1.Enabled = false;
                // The clone is taken with timer1 stopped. addPictBox clones it again, so this copy
                // is disposed once added.
                Bitmap bmp = (Bitmap)picBox.Image.Clone();
                if (picBox.isMainCamera)
                {
                    addPictBox(false, bmp);
                }
                bmp.Dispose();
                timer1.Enabled = true;

                // timer4ParallelBtn_Tick re-enables the button.
                btn_Parallel.Enabled = false;
                timer4ParallelBtn.Enabled = true;  //追加した直後は1秒間は押せなくする
            }
        }

        /// <summary>
        /// Leaves enlarged view. The pan cursor made from the PanTool resource is replaced by the
        /// default and disposed, the box is hidden, and the reference is cleared so
        /// PreFilterMessage stops routing wheel messages. Scrolling is reset, every box gets its
        /// selection frame back, the zoom dialog is closed and disposed, the zoom factor returns to
        /// 1.0, and the normal row layout runs because isFullScreenMode is already false.
        /// </summary>
        private void ViewexTerminate()
        {
            isFullScreenMode = false;
            if (FullScreenPictureBox != null)
            {
                Cursor panCursor = FullScreenPictureBox.Cursor;
                FullScreenPictureBox.Cursor = Cursors.Default;
                panCursor.Dispose();
                FullScreenPictureBox.Visible = false;
                if (FullScreenPictureBox.isSaved)
                {
                    FullScreenPictureBox.SetSavedLabel(true);
                }
                FullScreenPictureBox = null;
            }

            panel1.AutoScrollPosition = new Point(0, 0);
            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                if (pictBox != null)
                {
                    pictBox.DrawSelectFrame(true);
                    pictBox.Visible = true;
                }
            }

            ButtonStateChange(BTN_STATE_CONNECTED);

            ZoomDlg.Close();
            ZoomDlg.Dispose();
            ZoomDlg = null;
            CurrRatio = 1.0;

            renewPicBoxSize();
        }

        /// <summary>
        /// Enlarges exactly one selected box. The live box can be that box, because the selection
        /// is gathered with exceptmaincam false. Other boxes are hidden, and the chosen one loses
        /// its selection frame and saved label and gets a pan cursor. The zoom dialog opens owned
        /// by the form at the same bottom-right offset used elsewhere, and renewPicBoxSize then
        /// fits the box to panel1.
        /// </summary>
        private void btn_Viewex_Click(object sender, EventArgs e)
        {
            MyPictureBox[] pbList = new MyPictureBox[MAX_MYPICTUREBOX_NUM];
            if (isFullScreenMode)
            {
                ViewexTerminate();
            }
            else
            {
                int iSelectedPbNum = GetSelectedPb(ref pbList, MAX_MYPICTUREBOX_NUM, false);
                // Zero selected boxes and several selected boxes get the same message.
                if (iSelectedPbNum != 1)
                {
                    MessageBox.Show(Resources.ToolTip_DisableViewex1, Resources.Warning_Title, MessageBoxButtons.OK, MessageBoxIcon.None);  //1枚だけ選択されていない時のメッセージ
                    btnReflesh = true;
                    return;
                }

                isFullScreenMode = true;
                foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
                {
                    if (pictBox != null)
                        if (pictBox != pbList[0])
                        {
                            pictBox.Visible = false;
                        }
                }
                FullScreenPictureBox = pbList[0];
                FullScreenPictureBox.DrawSelectFrame(false);
                // The cursor is built from the resource bytes through a MemoryStream;
                // ViewexTerminate disposes it.
                using (var ms = new System.IO.MemoryStream(Resources.PanTool_16x))
                {
                    FullScreenPictureBox.Cursor = new Cursor(ms);
                }
                if (FullScreenPictureBox.isSaved)
                {
                    FullScreenPictureBox.SetSavedLabel(false);
                }
                ButtonStateChange(BTN_STATE_VIEWEX);

                ZoomDlg = new FormZoomCtrl();
                ZoomDlg.ShowInTaskbar = false;
                ZoomDlg.Show(this);
                ZoomDlg.Location = new Point(this.Location.X + this.ClientSize.Width - ZoomDlg.Width - 20, this.Location.Y + this.Height - ZoomDlg.Height - 30);
                renewPicBoxSize();
            }
        }

        /// <summary>
        /// Deletes all selected snapshots; exceptmaincam true excludes the live box. A single
        /// unsaved box among them triggers a confirmation, and Cancel leaves every box in place.
        /// Afterwards pages are renumbered and the row refitted.
        /// </summary>
        private void btn_Del_Click(object sender, EventArgs e)
        {
            MyPictureBox[] pblist = new MyPictureBox[MAX_MYPICTUREBOX_NUM];
            Boolean allSaved = true;
            int selectedPb = GetSelectedPb(ref pblist, MAX_MYPICTUREBOX_NUM, true);
            if (selectedPb > 0)
            {
                foreach (MyPictureBox pictBox in pblist)
                {
                    if (pictBox != null)
                    {
                        allSaved &= pictBox.isSaved;
                    }
                }
                if (!allSaved)
                {
                    DialogResult result = MessageBox.Show(Resources.Warning_Delete, Resources.Warning_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.None);
                    btnReflesh = true;
                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                foreach (MyPictureBox pictBox in pblist)
                {
                    if (pictBox != null)
                    {
                        deletePictBox(pictBox);
                    }
                }
                RenumberingPages();
                renewPicBoxSize();
            }
        }

        /// <summary>
        /// Saves the selected boxes, the live box included, into a yyyyMMdd-named folder for today
        /// under saveFolderPath, creating it if missing; a creation failure aborts with an error
        /// message. The preview is paused for the whole save. JPG mode writes one file per box, and
        /// PDF mode puts all of them into one document. A saved live image is also kept as a
        /// snapshot marked saved, unless the box limit is reached and the user agreed to save
        /// without it; each saved box is then marked saved and deselected.
        /// </summary>
        private void btn_Save_Click(object sender, EventArgs e)
        {
            MyPictureBox[] pblist = new MyPictureBox[MAX_MYPICTUREBOX_NUM];
            string saveFolder = Path.Combine(saveFolderPath, DateTime.Now.ToString("yyyyMMdd"));
            if (!System.IO.Directory.Exists(saveFolder))
            {
                //指定のフォルダがなければ作って保存する
                try
                {
                    System.IO.Directory.CreateDirectory(saveFolder);
                }
                catch
                {
                    MessageBox.Show(Resources.Error_SaveFailed, Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);   //保存失敗のメッセージ
                    btnReflesh = true;
                    return;
                }
            }
            int selectedPb = GetSelectedPb(ref pblist, MAX_MYPICTUREBOX_NUM, false);
            if (selectedPb > 0)
            {
                string saveFilePath = "";
                timer1.Enabled = false;
                Boolean pbSave = true;

                switch (imgFileFormat)
                {
                    case "JPG":
                        foreach (MyPictureBox pictBox in pblist)  //画面取り込みが含まれいて、最大枚数を超える時は、メッセージを表示
                        {
                            // When the live box is selected and panel1 is already full, OK sets
                            // pbSave false, so the live image is saved but not added as a
                            // snapshot. Cancel restarts the preview and abandons the whole save.
                            if (pictBox != null && pictBox.isMainCamera && MAX_MYPICTUREBOX_NUM <= GetPbNum())
                            {
                                DialogResult result = MessageBox.Show(Resources.Warning_ParallelNumMax_LiveSaved, Resources.Warning_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.None); //最大枚数を超え、ライブ画面をパラレルに追加してから保存してよいか？のメッセージ
                                btnReflesh = true;
                                if (result == DialogResult.OK)
                                {
                                    pbSave = false;
                                }
                                else
                                {
                                    timer1.Enabled = true;
                                    return;
                                }
                            }
                        }

                        foreach (MyPictureBox pictBox in pblist)  //画像ファイル保存
                        {
                            if (pictBox != null)
                            {
                                // Each image is cloned first and disposed after saving, on the
                                // failure path too.
                                Bitmap bitmap = (Bitmap)pictBox.Image.Clone();
                                if (pictBox.isMainCamera)
                                {
                                    // The live image is named by the current time to the second,
                                    // and the live box takes that name too, so file and box both
                                    // carry a yyyyMMddHHmmss stamp. Snapshots are written under
                                    // their existing Name, so saving the same snapshot twice on
                                    // one day overwrites its file.
                                    saveFilePath = Path.Combine(saveFolder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
                                    pictBox.Name = DateTime.Now.ToString("yyyyMMddHHmmss");
                                    //保存後ライブ表示をパラレルに追加する
                                    if (pbSave)
                                    {
                                        // The snapshot is added before the file is written.
                                        // addPictBox stores its own clone, so disposing bitmap
                                        // later does not affect it.
                                        var newPb = addPictBox(false, bitmap);
                                        newPb.isSaved = true; //再描画時に保存したマークが点灯する
                                        newPb.SetSavedLabel(true);
                                    }
                                }
                                else
                                {
                                    saveFilePath = Path.Combine(saveFolder, pictBox.Name + ".jpg");
                                }
                                // A write failure stops at that box. Boxes handled earlier stay
                                // saved and marked, and later ones are left untouched.
                                try
                                {
                                    bitmap.Save(saveFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                }
                                catch
                                {
                                    MessageBox.Show(Resources.Error_SaveFailed, Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);   //保存失敗のメッセージ
                                    btnReflesh = true;
                                    bitmap.Dispose();
                                    timer1.Enabled = true;
                                    return;
                                }
                                // Each box is marked and deselected right after its own write, so
                                // a later failure leaves this box's state matching its file.
                                pictBox.isSaved = true;
                                pictBox.SetSavedLabel(true);
                                pictBox.isSelected = false;

                                bitmap.Dispose();
                            }
                        }
                        break;

                    case "PDF":
                        foreach (MyPictureBox pictBox in pblist)  //画面取り込みが含まれいて、最大枚数を超える時は、メッセージを表示
                        {
                            if (pictBox != null && pictBox.isMainCamera && MAX_MYPICTUREBOX_NUM <= GetPbNum())
                            {
                                DialogResult result = MessageBox.Show(Resources.Warning_ParallelNumMax_LiveSaved, Resources.Warning_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.None); //最大枚数を超え、ライブ画面をパラレルに追加してから保存してよいか？のメッセージ
                                btnReflesh = true;
                                if (result == DialogResult.OK)
                                {
                                    pbSave = false;
                                }
                                else
                                {
                                    timer1.Enabled = true;
                                    return;
                                }
                            }
                        }

                        // One PDF for the whole selection, with one A4 page per box added by
                        // addPdfPage.
                        using (PdfDocument document = new PdfDocument())  //PDFファイル保存
                        {
                            foreach (MyPictureBox pictBox in pblist)
                            {
                                if (pictBox != null && !pictBox.isMainCamera)
                                {
                                    addPdfPage(pictBox, document);
                                }
                            }

                            //ライブ画像はリストの一番後ろに追加表示されます
                            foreach (MyPictureBox pictBox in pblist)
                            {
                                if (pictBox != null && pictBox.isMainCamera)
                                {
                                    addPdfPage(pictBox, document);
                                }
                            }
 
                            // If the write fails, no box is marked saved and no snapshot is added.
                            try
                            {
                                // A single selected snapshot keeps its Name as the file name. Any
                                // other selection, including the live box alone, uses the current
                                // time; selecting only one snapshot stamped with 14 digits writes
                                // those digits plus .pdf.
                                if (selectedPb == 1 && !pblist[0].isMainCamera)
                                {
                                    saveFilePath = saveFolder + "\\" + pblist[0].Name + ".pdf";
                                }
                                else
                                {
                                    saveFilePath = saveFolder + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                                }
                                document.Save(saveFilePath);
                                document.Close();
                            }
                            catch
                            {
                                MessageBox.Show(Resources.Error_SaveFailed, Resources.Error_Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);   //保存失敗のメッセージ
                                btnReflesh = true;
                                timer1.Enabled = true;
                                return;
                            }
                            foreach (MyPictureBox pictBox in pblist)     //ライブ画面であれば、保存後、パラレルに表示する
                            {
                                if (pictBox != null)
                                {
                                    if (pictBox.isMainCamera)
                                    {
                                        if (pbSave)
                                        {
                                            // The document is written before the live image
                                            // becomes a snapshot. This clone is disposed at once
                                            // because addPictBox keeps its own.
                                            Bitmap bitmap = (Bitmap)pictBox.Image.Clone();
                                            var newPb = addPictBox(false, bitmap);
                                            bitmap.Dispose();
                                            newPb.isSaved = true; //再描画時に保存したマークが点灯する
                                            newPb.SetSavedLabel(true);
                                        }
                                    }
                                    pictBox.isSaved = true;
                                    pictBox.SetSavedLabel(true);
                                    pictBox.isSelected = false;
                                }
                            }
                        }
                        break;

                    // Any other imgFileFormat value falls through; the preview restarts and
                    // nothing is written.
                    default:
                        break;
                }
                timer1.Enabled = true;
            }
            else
            {
                MessageBox.Show(Resources.Warning_SelectImg, Resources.Warning_Title, MessageBoxButtons.OK, MessageBoxIcon.None);   //保存リストが空の時のメッセージ
                btnReflesh = true;
            }
        }

        /// <summary>
        /// Adds one A4 portrait page for a box. The image is cloned and JPEG-encoded into memory so
        /// PDFsharp can load it as an XImage. A portrait image fills the page height below a
        /// 20-point top strip and is centred horizontally; any other image fills the full width and
        /// is centred vertically. The strip holds the box's Name, parsed as yyyyMMddHHmmss and
        /// printed in the current culture's date format, so each Name must have that 14-digit form
        /// or ParseExact throws.
        /// </summary>
        private void addPdfPage(MyPictureBox source, PdfDocument Document)
        {
            if (source != null)
            {
                Bitmap bitmap = (Bitmap)source.Image.Clone();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                PdfPage page = Document.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                page.Orientation = PdfSharp.PageOrientation.Portrait;
                using (XImage xi = XImage.FromStream(ms))
                {
                    int w, h, x, y;
                    int offset = 20;
                    // Worked landscape case for a 4:3 image on A4 (about 595 x 842 points): aspect
                    // 0.75, h = 446, w = 595, x = 0, y = (842 - 446) / 2 = 197. The caption strip
                    // then spans the full width at the top of the page.
                    if (xi.PointHeight > xi.PointWidth)
                    {
                        var aspect = xi.PointWidth / xi.PointHeight;
                        h = (int)(page.Height - offset);
                        w = (int)(h * aspect);
                        x = (int)((page.Width - w) / 2);
                        y = offset;
                    }
                    else
                    {
                        var aspect = xi.PointHeight / xi.PointWidth;
                        h = (int)(page.Width * aspect);
                        w = (int)(page.Width);
                        x = 0;
                        y = (int)((page.Height - h) / 2);
                    }

                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        gfx.DrawImage(xi, x, y, w, h);

                        if (source.isMainCamera)
                        {
                            // The live box is renamed to the current time here, so the parse below
                            // succeeds and the caption shows the capture time.
                            source.Name = DateTime.Now.ToString("yyyyMMddHHmmss");
                        }

                        DateTime dt = System.DateTime.ParseExact(source.Name, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                        XFont font = new XFont("Arial", 10, XFontStyleEx.Regular);
                        gfx.DrawString(dt.ToString(), font, XBrushes.Black, new XRect(x, 0, w, offset), XStringFormats.CenterLeft);
                    }
                }
                ms.Close();
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// The settings dialog is modal. After it closes, btnReflesh makes the button return to its
        /// normal image.
        /// </summary>
        private void btn_Setting_Click(object sender, EventArgs e)
        {
            FormSettings formSettings = new FormSettings();
            formSettings.ShowDialog();
            btnReflesh = true;
        }

        ///////////////////////////////////
        //汎用 event
        ///////////////////////////////////
        private void btn_Cal_Click(object sender, EventArgs e)
        {
            // Same calibration sequence as CalibrationToolStripMenuItem_Click.
            if (isMainCamOpened())
            {
                timer1.Enabled = false;
                mainCam.getCamImage(mainCamImageBmp);
                PLUS_RESULTDITECT result = new PLUS_RESULTDITECT();
                if (CvImgLib.ditectConnerPoint(mainCamImageBmp, ref result))
                {
                    currentDitectResult = result;
                    SettingManager.setResultDitectSetting(currentDitectResult);
                    var asImageSize = CvImgLib.getAdjustedImageSize(currentDitectResult);
                    adjustImageBmp = new Bitmap(asImageSize.Width, asImageSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    CvImgLib.initAdjust(currentDitectResult);
                }
                timer1.Enabled = true;
            }
        }

        //パノラマ
        private void timer3_Tick(object sender, EventArgs e)
        {
            // Runs every 66 ms in panorama mode. It fills PanoramaModeImageBmp with a raw frame
            // and reassigns it to the live box, with no calibration warp.
            mainCam.getCamImage(PanoramaModeImageBmp);
            mainPictureBox.a_pictureBox.Image = PanoramaModeImageBmp;
        }

        /// <summary>
        /// Maps a state to the enabled flags of the seven toolbar buttons, and each change raises
        /// button_EnabledChanged, which picks the matching image. btn_Setting is enabled in every
        /// listed state. The two disconnected states differ only in btn_Save, which stays enabled
        /// in BTN_STATE_DISCONNECTED so existing snapshots can still be saved after the camera is
        /// lost. Panorama leaves only btn_Panorama and Settings usable, enlarged view only
        /// btn_Viewex and Settings, and unknown values change nothing.
        /// </summary>
        private void ButtonStateChange(int btnstate)
        {
            switch (btnstate)
            {
                case BTN_STATE_DISCONNECTED_FIRSTTIME:
                    btn_Cal.Enabled = false;
                    btn_Panorama.Enabled = false;
                    btn_Parallel.Enabled = false;
                    btn_Viewex.Enabled = false;
                    btn_Del.Enabled = false;
                    btn_Save.Enabled = false;
                    btn_Setting.Enabled = true;
                    break;
                case BTN_STATE_DISCONNECTED:
                    btn_Cal.Enabled = false;
                    btn_Panorama.Enabled = false;
                    btn_Parallel.Enabled = false;
                    btn_Viewex.Enabled = false;
                    btn_Del.Enabled = false;
                    btn_Save.Enabled = true;
                    btn_Setting.Enabled = true;
                    break;

                case BTN_STATE_CONNECTED:
                    btn_Cal.Enabled = true;
                    btn_Panorama.Enabled = true;
                    btn_Parallel.Enabled = true;
                    btn_Viewex.Enabled = true;
                    btn_Del.Enabled = true;
                    btn_Save.Enabled = true;
                    btn_Setting.Enabled = true;
                    break;

                case BTN_STATE_PANORAMA:
                    btn_Cal.Enabled = false;
                    btn_Panorama.Enabled = true;
                    btn_Parallel.Enabled = false;
                    btn_Viewex.Enabled = false;
                    btn_Del.Enabled = false;
                    btn_Save.Enabled = false;
                    btn_Setting.Enabled = true;
                    break;

                case BTN_STATE_VIEWEX:
                    btn_Cal.Enabled = false;
                    btn_Panorama.Enabled = false;
                    btn_Parallel.Enabled = false;
                    btn_Viewex.Enabled = true;
                    btn_Del.Enabled = false;
                    btn_Save.Enabled = false;
                    btn_Setting.Enabled = true;
                    break;

                default:
                    break;
            }
        }

        //パラレル追加ボタン有効待機
        private void timer4ParallelBtn_Tick(object sender, EventArgs e)
        {
            // One-shot: stops itself and re-enables the parallel button.
            timer4ParallelBtn.Enabled = false;
            btn_Parallel.Enabled = true;
        }

        //親フォームと同期して動く
        private void Form1_Move(object sender, EventArgs e)
        {
            // Applies the same bottom-right placement as panel1_SizeChanged when the form moves.
            if (ZoomDlg != null) ZoomDlg.Location = new Point(this.Location.X + this.ClientSize.Width - ZoomDlg.Width - 20, this.Location.Y + this.Height - ZoomDlg.Height - 30);
        }

        //拡大モード時のマウスホイールイベント
        public void FullScreenPicBoxZoom(double ratio, Point pt)
        {
            // Zooms the enlarged box by the step in ratio around pt, given in box coordinates. A
            // wheel notch of +120 gives ratio 1.1, so CurrRatio rises by 0.1, and -120 lowers it
            // by 0.1. Sizes come from the base size captured at 1.0; once both sides would be
            // smaller than panel1, the box is refitted instead. Painting of panel1 is suspended
            // while size and position change.
            if (isFullScreenMode)
            {
                int size_h = 0;
                int size_w = 0;
                double pad_w = 0;
                double pad_h = 0;
                
                // The base size is captured only at exactly 1.0, which every refit in
                // renewPicBoxSize restores.
                if (CurrRatio == 1.0)
                {
                    BaseWidth = FullScreenPictureBox.Width;
                    BaseHeight = FullScreenPictureBox.Height;
                }

                CurrRatio += ratio - 1.0;
                // Rounding to three decimals stops repeated ±0.1 steps from accumulating
                // floating-point error.
                CurrRatio = Math.Round(CurrRatio, 3);

                // Above 4.0 the factor is pinned at 4.0 and the step is dropped without resizing.
                if (CurrRatio > 4.0)
                {
                    CurrRatio = 4.0;
                    return;
                }
                // ratio is 1 + Delta/1200, which is positive for any delta above -1200, so this
                // correction normally applies. The padding's share of the enlargement is taken
                // back off. Example: left padding 5 and CurrRatio 1.5 give pad_w = 10 × 0.5 = 5.
                if (ratio > 0.0)
                {
                    //パディング分補正
                    pad_w = (FullScreenPictureBox.Padding.Left * 2) * (CurrRatio - 1.0);
                    pad_h = (FullScreenPictureBox.Padding.Top + FullScreenPictureBox.Padding.Bottom) * (CurrRatio - 1.0);
                }

                size_w = (int)(BaseWidth * CurrRatio - pad_w);
                size_h = (int)(BaseHeight * CurrRatio - pad_h);

                // When both sides would fit inside panel1, the box snaps back to the fitted
                // layout, which also resets CurrRatio to 1.0.
                if (size_h < panel1.Height && size_w < panel1. Width)
                {
                    renewPicBoxSize();
                    return;
                }

                // The growth is split in proportion to the pointer's position, so the spot under
                // the pointer stays roughly still. Example: width 800 → 880 with pt.X = 400 gives
                // deltaX = 80 × 0.5 = 40, and the box moves 40 px left.
                int deltaX = size_w - FullScreenPictureBox.Width;
                int deltaY = size_h - FullScreenPictureBox.Height;
                deltaX = (int)(deltaX * ((double)pt.X / FullScreenPictureBox.Width));
                deltaY = (int)(deltaY * ((double)pt.Y / FullScreenPictureBox.Height));

                int pos_x = 0;
                int pos_y = 0;

                // If the box is narrower than panel1, it is centred horizontally and its vertical
                // offset is clamped between max_y (negative) and 0, so no gap shows at top or
                // bottom. The case where the height fits mirrors this, and a box larger in both
                // directions has both offsets clamped. Example: panel height 600 and box height
                // 900 give max_y = -300, so an offset of -350 becomes -300.
                if (panel1.Width - size_w > 0)
                {
                    pos_x = (panel1.Width - size_w) / 2;
                    int max_y = panel1.Height - size_h;

                    pos_y = FullScreenPictureBox.Location.Y - deltaY;
                    if (pos_y >= 0) pos_y = 0;
                    if (pos_y <= max_y) pos_y = max_y;
                }
                else if (panel1.Height - size_h > 0)
                {
                    pos_y = (panel1.Height - size_h) / 2;
                    int max_x = panel1.Width - size_w;

                    pos_x = FullScreenPictureBox.Location.X - deltaX;
                    if (pos_x >= 0) pos_x = 0;
                    if (pos_x <= max_x) pos_x = max_x;
                }
                else
                {
                    //左右端
                    int max_x = panel1.Width - size_w;
                    pos_x = FullScreenPictureBox.Location.X - deltaX;
                    
                    int max_y = panel1.Height - size_h;
                    pos_y = FullScreenPictureBox.Location.Y - deltaY;

                    if (pos_x >= 0) pos_x = 0;
                    if (pos_x <= max_x) pos_x = max_x;
                    if (pos_y >= 0) pos_y = 0;
                    if (pos_y <= max_y) pos_y = max_y;
                }

                // WM_SETREDRAW 0 stops panel1 from painting while width, height and location are
                // set one after another. Passing 1 re-enables painting, and Refresh repaints once
                // with the final geometry.
                SendMessage(panel1.Handle, WM_SETREDRAW, 0, 0);
                FullScreenPictureBox.Width = size_w;
                FullScreenPictureBox.Height = size_h;
                FullScreenPictureBox.Location = new System.Drawing.Point(pos_x, pos_y);
                SendMessage(panel1.Handle, WM_SETREDRAW, 1, 0);
                panel1.Refresh();
            }
        }

        /// <summary>
        /// Mono hands the wheel to the focused control rather than to the one under the pointer,
        /// so a wheel over the enlarged box is passed to PB_MouseWheel here.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_MOUSEWHEEL = 0x020A;
            // Only wheel messages while a box is enlarged are considered; returning false leaves
            // everything else to normal dispatch.
            if (m.Msg != WM_MOUSEWHEEL || FullScreenPictureBox == null) return false;
            Point pt = FullScreenPictureBox.PointToClient(Cursor.Position);
            if (!FullScreenPictureBox.ClientRectangle.Contains(pt)) return false;
            // The wheel delta is the signed high word of WParam; shifting right 16 and casting to
            // short keeps its sign, so scrolling toward the user gives a negative delta. Returning
            // true consumes the message.
            PB_MouseWheel(FullScreenPictureBox, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, (short)((long)m.WParam >> 16)));
            return true;
        }

        //拡大モード時のイベント
        private void PB_MouseWheel(object sender, MouseEventArgs e)
        {
            // Reached both from the message filter and from the boxes' own MouseWheel events. 1 +
            // Delta/1200 turns a 120-unit notch into a ±10 % step.
            if (!isFullScreenMode) return;

            FullScreenPicBoxZoom(1 + (double)e.Delta / 1200, e.Location);
        }

        private void PB_MouseMove(object sender, MouseEventArgs e)
        {
            // Each move shifts the box by the distance between the pointer and the press point,
            // both in box coordinates; since the box moves with the pointer, the grabbed spot
            // stays under it. An axis on which the box fits in panel1 stays put, and the others
            // are clamped between panel size minus box size and 0. Example: box X = -100, press X
            // 50 and pointer now at 70 give X = -80.
            if (!isFullScreenMode) return;
            if (!_isDraging) return;

            int pos_x = 0;
            int pos_y = 0;

            if (panel1.Width < FullScreenPictureBox.Width)
            {
                int max_x = panel1.Width - FullScreenPictureBox.Width;
                pos_x = FullScreenPictureBox.Location.X + e.X - _diffPoint.Value.X;
                if (pos_x >= 0) pos_x = 0;
                if (pos_x <= max_x) pos_x = max_x;
            }
            else
            {
                pos_x = FullScreenPictureBox.Location.X;
            }
            if (panel1.Height < FullScreenPictureBox.Height)
            {
                int max_y = panel1.Height - FullScreenPictureBox.Height;
                pos_y = FullScreenPictureBox.Location.Y + e.Y - _diffPoint.Value.Y;
                if (pos_y >= 0) pos_y = 0;
                if (pos_y <= max_y) pos_y = max_y;
            }
            else
            {
                pos_y = FullScreenPictureBox.Location.Y;
            }
            FullScreenPictureBox.Location = new Point(pos_x, pos_y);
        }

        private void PB_MouseDown(object sender, MouseEventArgs e)
        {
            if (!isFullScreenMode) return;
            // Only the left button starts a drag. The press point is the anchor PB_MouseMove
            // measures from.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;
            this._isDraging = true;
            this._diffPoint = e.Location;
        }

        private void PB_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends panning; later moves leave the box where it is.
            if (!isFullScreenMode) return;

            this._isDraging = false;
        }

        /// <summary>
        /// Puts every toolbar button back on its normal image regardless of enabled state.
        /// </summary>
        private void ButtonIconRefresh()
        {
            btn_Cal.BackgroundImage = Resources.img_caribration;
            btn_Panorama.BackgroundImage = Resources.img_panorama;
            btn_Parallel.BackgroundImage = Resources.img_parallel;
            btn_Viewex.BackgroundImage = Resources.img_view_expantion;
            btn_Del.BackgroundImage = Resources.img_delete;
            btn_Save.BackgroundImage = Resources.img_save;
            btn_Setting.BackgroundImage = Resources.img_setting;
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btn_Cal;
        private System.Windows.Forms.Button btn_Del;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btn_Setting;
        private System.Windows.Forms.Button btn_Save;
        private System.Windows.Forms.Button btn_Viewex;
        private System.Windows.Forms.Button btn_Parallel;
        private System.Windows.Forms.Button btn_Panorama;
        private System.Windows.Forms.Button btn_HideMenu;
        private System.Windows.Forms.Timer timer3;
        private System.Windows.Forms.Timer timer4ParallelBtn;
        public System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem CalibrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cameraSettingToolStripMenuItem;

        /// <summary>
        /// components holds the timers, tooltip and context menu created with it, so disposing it
        /// releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. timer1 refreshes the preview every 200 ms, timer2 is the 1000 ms
        /// device-change wait, timer3 refreshes panorama every 66 ms, and timer4ParallelBtn holds
        /// the parallel button off for 1000 ms. The form's own SizeChanged is routed to
        /// panel1_SizeChanged. Every toolbar button except btn_HideMenu shares the Enter, Leave,
        /// Down, Up and EnabledChanged handlers, which switch on Name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.btn_HideMenu = new System.Windows.Forms.Button();
            this.btn_Setting = new System.Windows.Forms.Button();
            this.btn_Save = new System.Windows.Forms.Button();
            this.btn_Viewex = new System.Windows.Forms.Button();
            this.btn_Parallel = new System.Windows.Forms.Button();
            this.btn_Panorama = new System.Windows.Forms.Button();
            this.btn_Del = new System.Windows.Forms.Button();
            this.btn_Cal = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.timer4ParallelBtn = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CalibrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cameraSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel2.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Black;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // timer2
            // 
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.WhiteSmoke;
            this.panel2.Controls.Add(this.btn_HideMenu);
            this.panel2.Controls.Add(this.btn_Setting);
            this.panel2.Controls.Add(this.btn_Save);
            this.panel2.Controls.Add(this.btn_Viewex);
            this.panel2.Controls.Add(this.btn_Parallel);
            this.panel2.Controls.Add(this.btn_Panorama);
            this.panel2.Controls.Add(this.btn_Del);
            this.panel2.Controls.Add(this.btn_Cal);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // btn_HideMenu
            // 
            this.btn_HideMenu.BackColor = Color.Transparent;
            this.btn_HideMenu.BackgroundImage = Resources.img_menuhide;
            resources.ApplyResources(this.btn_HideMenu, "btn_HideMenu");
            this.btn_HideMenu.FlatAppearance.BorderColor = Color.Silver;
            this.btn_HideMenu.FlatAppearance.BorderSize = 0;
            this.btn_HideMenu.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_HideMenu.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_HideMenu.ForeColor = Color.Black;
            this.btn_HideMenu.Name = "btn_HideMenu";
            this.btn_HideMenu.UseVisualStyleBackColor = false;
            this.btn_HideMenu.Click += new System.EventHandler(this.btn_HideMenu_Click);
            // 
            // btn_Setting
            // 
            this.btn_Setting.BackColor = Color.Transparent;
            this.btn_Setting.BackgroundImage = Resources.img_setting;
            resources.ApplyResources(this.btn_Setting, "btn_Setting");
            this.btn_Setting.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Setting.FlatAppearance.BorderSize = 0;
            this.btn_Setting.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Setting.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Setting.ForeColor = Color.Black;
            this.btn_Setting.Name = "btn_Setting";
            this.btn_Setting.UseVisualStyleBackColor = false;
            this.btn_Setting.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Setting.Click += new System.EventHandler(this.btn_Setting_Click);
            this.btn_Setting.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Setting.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Setting.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Setting.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Save
            // 
            this.btn_Save.BackColor = Color.Transparent;
            this.btn_Save.BackgroundImage = Resources.img_save;
            resources.ApplyResources(this.btn_Save, "btn_Save");
            this.btn_Save.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Save.FlatAppearance.BorderSize = 0;
            this.btn_Save.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Save.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Save.ForeColor = Color.Black;
            this.btn_Save.Name = "btn_Save";
            this.btn_Save.UseVisualStyleBackColor = false;
            this.btn_Save.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Save.Click += new System.EventHandler(this.btn_Save_Click);
            this.btn_Save.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Save.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Save.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Save.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Viewex
            // 
            this.btn_Viewex.BackColor = Color.Transparent;
            this.btn_Viewex.BackgroundImage = Resources.img_view_expantion;
            resources.ApplyResources(this.btn_Viewex, "btn_Viewex");
            this.btn_Viewex.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Viewex.FlatAppearance.BorderSize = 0;
            this.btn_Viewex.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Viewex.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Viewex.ForeColor = Color.Black;
            this.btn_Viewex.Name = "btn_Viewex";
            this.btn_Viewex.UseVisualStyleBackColor = false;
            this.btn_Viewex.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Viewex.Click += new System.EventHandler(this.btn_Viewex_Click);
            this.btn_Viewex.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Viewex.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Viewex.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Viewex.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Parallel
            // 
            this.btn_Parallel.BackColor = Color.Transparent;
            this.btn_Parallel.BackgroundImage = Resources.img_parallel;
            resources.ApplyResources(this.btn_Parallel, "btn_Parallel");
            this.btn_Parallel.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Parallel.FlatAppearance.BorderSize = 0;
            this.btn_Parallel.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Parallel.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Parallel.ForeColor = Color.Black;
            this.btn_Parallel.Name = "btn_Parallel";
            this.btn_Parallel.UseVisualStyleBackColor = false;
            this.btn_Parallel.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Parallel.Click += new System.EventHandler(this.btn_Parallel_Click);
            this.btn_Parallel.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Parallel.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Parallel.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Parallel.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Panorama
            // 
            this.btn_Panorama.BackColor = Color.Transparent;
            this.btn_Panorama.BackgroundImage = Resources.img_panorama;
            resources.ApplyResources(this.btn_Panorama, "btn_Panorama");
            this.btn_Panorama.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Panorama.FlatAppearance.BorderSize = 0;
            this.btn_Panorama.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Panorama.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Panorama.ForeColor = Color.Black;
            this.btn_Panorama.Name = "btn_Panorama";
            this.btn_Panorama.UseVisualStyleBackColor = false;
            this.btn_Panorama.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Panorama.Click += new System.EventHandler(this.btn_Panorama_Click);
            this.btn_Panorama.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Panorama.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Panorama.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Panorama.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Del
            // 
            this.btn_Del.BackColor = Color.Transparent;
            this.btn_Del.BackgroundImage = Resources.img_delete;
            resources.ApplyResources(this.btn_Del, "btn_Del");
            this.btn_Del.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Del.FlatAppearance.BorderSize = 0;
            this.btn_Del.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Del.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Del.ForeColor = Color.Black;
            this.btn_Del.Name = "btn_Del";
            this.btn_Del.UseVisualStyleBackColor = false;
            this.btn_Del.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Del.Click += new System.EventHandler(this.btn_Del_Click);
            this.btn_Del.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Del.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Del.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Del.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // btn_Cal
            // 
            this.btn_Cal.BackColor = Color.Transparent;
            this.btn_Cal.BackgroundImage = Resources.img_caribration;
            resources.ApplyResources(this.btn_Cal, "btn_Cal");
            this.btn_Cal.FlatAppearance.BorderColor = Color.Silver;
            this.btn_Cal.FlatAppearance.BorderSize = 0;
            this.btn_Cal.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btn_Cal.FlatAppearance.MouseOverBackColor = Color.White;
            this.btn_Cal.ForeColor = Color.Black;
            this.btn_Cal.Name = "btn_Cal";
            this.btn_Cal.UseVisualStyleBackColor = false;
            this.btn_Cal.EnabledChanged += new System.EventHandler(this.button_EnabledChanged);
            this.btn_Cal.Click += new System.EventHandler(this.btn_Cal_Click);
            this.btn_Cal.MouseClick += new MouseEventHandler(this.btn_Cal_MouseClick);
            this.btn_Cal.MouseDown += new MouseEventHandler(this.button_MouseDown);
            this.btn_Cal.MouseEnter += new System.EventHandler(this.button_MouseEnter);
            this.btn_Cal.MouseLeave += new System.EventHandler(this.button_MouseLeave);
            this.btn_Cal.MouseUp += new MouseEventHandler(this.button_MouseUp);
            // 
            // timer3
            // 
            this.timer3.Interval = 66;
            this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
            // 
            // timer4ParallelBtn
            // 
            this.timer4ParallelBtn.Interval = 1000;
            this.timer4ParallelBtn.Tick += new System.EventHandler(this.timer4ParallelBtn_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CalibrationToolStripMenuItem,
            this.SaveToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.cameraSettingToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Closing += new ToolStripDropDownClosingEventHandler(this.contextMenuStrip1_Closing);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // CalibrationToolStripMenuItem
            // 
            this.CalibrationToolStripMenuItem.Name = "CalibrationToolStripMenuItem";
            resources.ApplyResources(this.CalibrationToolStripMenuItem, "CalibrationToolStripMenuItem");
            this.CalibrationToolStripMenuItem.Click += new System.EventHandler(this.CalibrationToolStripMenuItem_Click);
            // 
            // SaveToolStripMenuItem
            // 
            this.SaveToolStripMenuItem.Name = "SaveToolStripMenuItem";
            resources.ApplyResources(this.SaveToolStripMenuItem, "SaveToolStripMenuItem");
            this.SaveToolStripMenuItem.Click += new System.EventHandler(this.SaveToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // cameraSettingToolStripMenuItem
            // 
            this.cameraSettingToolStripMenuItem.Name = "cameraSettingToolStripMenuItem";
            resources.ApplyResources(this.cameraSettingToolStripMenuItem, "cameraSettingToolStripMenuItem");
            this.cameraSettingToolStripMenuItem.Click += new System.EventHandler(this.cameraSettingToolStripMenuItem_Click);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Gray;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "Form1";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.SizeChanged += new System.EventHandler(this.panel1_SizeChanged);
            this.Move += new System.EventHandler(this.Form1_Move);
            this.panel2.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// WMI監視スタート
        /// </summary>
        private void StartWatcher()
        {
            // Setting Enabled to true and then calling Stop leaves timer2 stopped; it runs only
            // when Watcher_DeviceUpdated starts it. Handlers are attached before Start, so the
            // first enumeration already reaches them.
            this.timer2.Enabled = true;
            this.timer2.Stop();
            deviceWatcher.Added += this.Watcher_DeviceAdded;
            deviceWatcher.Updated += this.Watcher_DeviceUpdated;
            deviceWatcher.Removed += this.Watcher_DeviceRemoved;
            deviceWatcher.EnumerationCompleted += this.Watcher_EnumerationCompleted;
            deviceWatcher.Stopped += this.Watcher_Stopped;
            deviceWatcher.Start();
        }

        /// <summary>
        /// WMI監視ストップ
        /// </summary>
        private void StopWatcher()
        {
            try
            {
                // Any exception from Stop is swallowed so closing continues.
                deviceWatcher.Stop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// WMI Added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceInfo"></param>
        private async void Watcher_DeviceAdded(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            await Task.Run(delegate //ラムダ式
            {
            });
        }

        /// <summary>
        /// WMI Updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceInfoUpdate"></param>
        private async void Watcher_DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            // Device events arrive off the UI thread. Only updates from this form's watcher for
            // the camera's vendor and product id count, and each one restarts timer2 through
            // Invoke on the UI thread. A burst of updates therefore yields one timer2_Tick 1000 ms
            // after the last: updates at 0 ms and 300 ms give one tick at 1300 ms.
            if (sender == deviceWatcher)
            {
                //検知したカメラがLiveWBカメラ
                if (isMainCamera(deviceInfoUpdate.Id))
                {
                    await Task.Run(delegate //ラムダ式
                    {
                        //OSによりメッセージ２回飛ぶ対策
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Action(delegate
                            {
                                timer2.Stop();
                                timer2.Start();
                            }));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// WMI Removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceInfoUpdate"></param>
        private async void Watcher_DeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            await Task.Run(delegate //ラムダ式
            {
            });
        }

        /// <summary>
        /// WMI EnumerationCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        private async void Watcher_EnumerationCompleted(DeviceWatcher sender, object obj)
        {
            await Task.Run(delegate //ラムダ式
            {
            });
        }

        /// <summary>
        /// WMI Stopped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="obj"></param>
        private async void Watcher_Stopped(DeviceWatcher sender, object obj)
        {
            await Task.Run(delegate //ラムダ式
            {
            });
        }

        /// <summary>
        /// USB接続されているLiveの本体かチェック
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool isMainCamera(string id)
        {
            Boolean reslt = false;  //USB接続されているLiveの本体かチェック

            //USB接続されている存在するのか？
            int indexVid = id.IndexOf("VID_");
            // Takes the four characters after "VID_" and compares them case-sensitively with each
            // MAINCAM_USB_VID entry. On a match, the four characters after "PID_" must equal
            // MAINCAM_USB_PID at the same index. An id containing VID_ABCD&PID_1234 matches only
            // if some slot holds ABCD and 1234, and an id without "VID_" gives false.
            if (0 <= indexVid)
            {
                string data = id.Substring(indexVid + 4, 4);
                int num = 0;
                //USB接続されているLiveの本体かチェック
                foreach (string vid in MAINCAM_USB_VID)
                {
                    if (data.Equals(vid))
                    {
                        int indexPid = id.IndexOf("PID_");
                        if (0 <= indexPid)
                        {
                            data = id.Substring(indexPid + 4, 4);
                            if (data.Equals(MAINCAM_USB_PID[num]))
                            {
                                reslt = true;
                            }
                        }
                    }
                    num++;
                }
            }
            return reslt;
        }

        /// <summary>
        /// wmi検知タイミングイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer2_Tick(object sender, EventArgs e)
        {
            // Runs once per burst of camera updates and treats the update as a toggle: an open
            // camera is taken to be unplugged, and a closed one to be plugged in. The disconnect
            // path leaves panorama and enlarged view, shows the notice label, releases the camera
            // and stops the preview. The reconnect path leaves panorama, reopens at full
            // resolution, and enables the buttons and preview only on success.
            if (isMainCamOpened())
            {
                if (isPanoramaMode)
                {
                    PanoramaTerminate();
                }
                if (isFullScreenMode)
                {
                    ViewexTerminate();
                }
                mainPictureBox.labelNortice.Visible = true;
                mainCam.Dispose();
                ButtonStateChange(BTN_STATE_DISCONNECTED);
                timer1.Enabled = false;  //カメラプレビュー停止
                isConnectedCam = false;
            }
            else
            {
                if (isPanoramaMode)
                {
                    PanoramaTerminate();
                }
                isConnectedCam = true;
                mainPictureBox.labelNortice.Visible = false;
                openMainCam(0);
                if (isMainCamOpened())
                {
                    flgConected = true;
                    ButtonStateChange(BTN_STATE_CONNECTED);
                    timer1.Enabled = true;
                }
            }
            // Stopping here keeps timer2 one-shot until the next update restarts it.
            timer2.Stop();
        }

        /// <summary>
        /// PCに接続しているLIVEをチェック
        /// </summary>
        private bool DeviceSearch()
        {
            bool isMainCamNormalConnect = false;

            // WMI query for signed-driver entries of USB camera-class devices. Results are sorted
            // by their PDO property, and the first whose DeviceID passes isMainCamera ends the
            // search with true.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver WHERE DeviceID LIKE 'USB%' AND DeviceClass = 'Camera'");
            foreach (ManagementObject device in mos.Get().Cast<ManagementObject>().OrderBy(n => n["PDO"]))
            {
                object idProp = device.GetPropertyValue("DeviceID");
                if (isMainCamera((string)idProp))
                {
                    isMainCamNormalConnect = true;
                    break;
                }
            }
            return isMainCamNormalConnect;
        }

        /// <summary>
        /// ピクチャボックスの再描画
        /// </summary>
        private void renewPicBoxSize()
        {
            //拡大モード
            if (isFullScreenMode)
            {
                // The enlarged box is fitted to panel1 keeping the image's aspect, with 14 px kept
                // for the label, then centred, and the zoom factor is reset to 1.0. Example: panel
                // 1000 x 600 and a 4:3 image give panH 586, width min(781, 1000) = 781, height
                // min(600, 585 + 14) = 599, and location (110, 0).
                FullScreenPictureBox.SuspendLayout();
                panel1.AutoScrollPosition = new Point(0, 0);

                double? ratio = null;
                if (FullScreenPictureBox.Image != null)
                {
                    var width = (double)FullScreenPictureBox.Image.Width;
                    var height = (double)FullScreenPictureBox.Image.Height;
                    ratio = width / height;
                }
                double panH = panel1.Height - 14;//14はラベルの高さ
                double pW = (double)(ratio * panH);
                int w = (int)pW;
                double panW = panel1.Width;
                FullScreenPictureBox.Width = Math.Min(w, (int)panW);
                int margin = panel1.Width - FullScreenPictureBox.Width;
                FullScreenPictureBox.Height = Math.Min(panel1.Height, (int)(FullScreenPictureBox.Width / ratio) + 14);//14はラベルの高さ
                FullScreenPictureBox.Location = new System.Drawing.Point(panel1.Width - FullScreenPictureBox.Width - (margin / 2), (panel1.Height - FullScreenPictureBox.Height) / 2);
                CurrRatio = 1.0;
                FullScreenPictureBox.ResumeLayout();
                FullScreenPictureBox.Refresh();
            }
            //パノラマ・拡大以外
            else if (!isPanoramaMode)
            {
                // Each box gets the smaller of panel1.Width / Controls.Count (integer division)
                // and the width its aspect needs at panel height minus 14. Snapshots run left to
                // right from half the leftover margin, and the live box sits at the right edge.
                // Example: panel 1200 x 600 with the live box and two 4:3 snapshots gives width
                // min(781, 400) = 400, margin 0, height min(600, 300 + 14) = 314, snapshots at x 0
                // and 400, the live box at 800, all at y 143.
                int xx = 0;
                foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
                {
                    // Boxes with an image are hidden first, and each is shown again only after it
                    // has been sized and placed.
                    if (pictBox.Image != null)
                    {
                        pictBox.Visible = false;    //一旦非表示
                    }
                }
                foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
                {
                    double? ratio = null;
                    if (pictBox.Image != null)
                    {
                        var width = (double)pictBox.Image.Width;
                        var height = (double)pictBox.Image.Height;
                        ratio = width / height;
                    }

                    // A box without an image yet takes an equal share of the width and the full
                    // height, at the origin.
                    if (ratio is null)
                    {
                        pictBox.Width = panel1.Width / panel1.Controls.Count;   //カメラ接続前リサイズ用に空のピクチャボックス作って並べてを初期化する
                        pictBox.Height = panel1.Height;
                        pictBox.Location = new Point(0, 0);
                        xx += pictBox.Width;
                    }
                    else
                    {
                        double panH = panel1.Height - 14;//14はラベルの高さ
                        double pW = (double)(ratio * panH);
                        int w = (int)pW;
                        double x = panel1.Width / panel1.Controls.Count;
                        pictBox.Width = Math.Min(w, (int)x);
                        int margin = panel1.Width - (pictBox.Width * panel1.Controls.Count);
                        pictBox.Height = Math.Min(panel1.Height, (int)(pictBox.Width / ratio) + 14);//14はラベルの高さ
                        if (pictBox.isMainCamera)
                        {
                            pictBox.Location = new System.Drawing.Point(panel1.Width - pictBox.Width - (margin / 2), (panel1.Height - pictBox.Height) / 2);
                        }
                        else
                        {
                            pictBox.Location = new System.Drawing.Point(xx + (margin / 2), (panel1.Height - pictBox.Height) / 2);
                            xx += pictBox.Width;
                        }
                    }
                    pictBox.Visible = true;
                }
            }
        }

        /// <summary>
        /// ピクチャボックスを追加する
        /// </summary>
        /// <param name="isMain"></param>
        /// <param name="bm"></param>
        /// <returns></returns>
        private MyPictureBox addPictBox(Boolean isMain, Bitmap bm)
        {
            // The count taken before adding goes to the MyPictureBox constructor along with the
            // live flag and background colour. The box stores its own clone of bm, so callers keep
            // ownership of bm and may dispose it. Every box shares contextMenuStrip1 and gets the
            // wheel and drag handlers used in enlarged view, and the layout is refreshed at once.
            int num = GetPbNum();
            var myPictBox = new MyPictureBox(isMain, formBackColor, num);
            if (bm != null)
            {
                myPictBox.Image = (Bitmap)bm.Clone();
            }

            panel1.Controls.Add(myPictBox);
            myPictBox.ContextMenuStrip = contextMenuStrip1;
            myPictBox.MouseWheel += new MouseEventHandler(PB_MouseWheel);
            myPictBox.a_pictureBox.MouseMove += new MouseEventHandler(PB_MouseMove);
            myPictBox.a_pictureBox.MouseDown += new MouseEventHandler(PB_MouseDown);
            myPictBox.a_pictureBox.MouseUp += new MouseEventHandler(PB_MouseUp);
            PictBoxCnt++;
            renewPicBoxSize();
            return myPictBox;
        }

        /// <summary>
        /// ピクチャボックスを削除する
        /// </summary>
        /// <param name="p"></param>
        private void deletePictBox(MyPictureBox p)
        {
            // Takes the box out of panel1, drops its image reference and disposes it; callers
            // renumber and refit afterwards.
            panel1.Controls.Remove(p);
            p.Image = null;
            p.Dispose();
        }

        /// <summary>
        /// ピクチャボックスプロパティのメインカメラを取得する
        /// </summary>
        /// <returns></returns>
        private MyPictureBox getMainPictureBox()
        {
            // Returns the first box marked isMainCamera, or null if none exists yet.
            MyPictureBox mainPictureBox = null;
            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                if (pictBox.isMainCamera)
                {
                    mainPictureBox = pictBox;
                    break;
                }
            }
            return mainPictureBox;
        }

        /// <summary>
        /// On a snapshot, calibration and camera settings are disabled. On the live box, delete is
        /// disabled, and calibration too in panorama mode, whose frames have the panorama
        /// resolution. The right-clicked box is marked selected while the menu is open.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            MyPictureBox picBox = (MyPictureBox)menu.SourceControl;
            if (picBox != null)
            {
                if (!picBox.isMainCamera)
                {
                    foreach (ToolStripItem control in menu.Items)
                    {
                        if (control.Name == "CalibrationToolStripMenuItem")
                        {
                            control.Enabled = false;
                        }
                        else if (control.Name == "cameraSettingToolStripMenuItem")
                        {
                            control.Enabled = false;
                        }
                        else
                        {
                            control.Enabled = true;
                        }
                    }
                }
                else
                {
                    foreach (ToolStripItem control in menu.Items)
                    {
                        if (control.Name == "deleteToolStripMenuItem")
                        {
                            control.Enabled = false;
                        }
                        else if (control.Name == "CalibrationToolStripMenuItem")
                        {
                            control.Enabled = !isPanoramaMode;
                        }
                        else
                        {
                            control.Enabled = true;
                        }
                    }
                }
                picBox.isSelected = true;
            }
        }

        /// <summary>
        /// Whatever selection the right-clicked box had before, it ends unselected when the menu
        /// closes.
        /// </summary>
        private void contextMenuStrip1_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            MyPictureBox picBox = (MyPictureBox)menu.SourceControl;
            picBox.isSelected = false;
        }

        /// <summary>
        /// 選択されているピクチャボックスを取得する
        /// </summary>
        /// <param name="pblist"></param>
        /// <param name="listcnt"></param>
        /// <param name="exceptmaincam"></param>
        /// <returns></returns>
        private int GetSelectedPb(ref MyPictureBox[] pblist, int listcnt, Boolean exceptmaincam)
        {
            // Fills pblist from index 0 in panel1's control order and returns how many were
            // stored; later entries keep what the caller put there, and fresh arrays start all
            // null. With exceptmaincam true the live box is skipped, and collection stops once
            // listcnt boxes are stored.
            int num = 0;
            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                if (pictBox.isSelected)
                {
                    if (!pictBox.isMainCamera || !exceptmaincam)
                    {
                        pblist[num] = pictBox;
                        num++;
                        if (num == listcnt)
                        {
                            return num;
                        }
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// ピクチャボックスの数を取得する
        /// </summary>
        /// <returns></returns>
        private int GetPbNum()
        {
            // Counts every MyPictureBox in panel1, the live box included; callers compare this
            // with MAX_MYPICTUREBOX_NUM before adding.
            int num = 0;
            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                num++;
            }
            return num;
        }

        private void RenumberingPages()
        {
            // num counts every box, the live one too, so a snapshot's page number is its index in
            // panel1's control order. The live box, added first in Form1_Shown, takes index 0, so
            // snapshots are numbered from 1. The label is Resources.String_Page, a space, then the
            // number.
            int num = 0;
            foreach (MyPictureBox pictBox in panel1.Controls.OfType<MyPictureBox>())
            {
                if (pictBox != null)
                {
                    if (!pictBox.isMainCamera)
                    {
                        string pgstr = Resources.String_Page;
                        pgstr = pgstr + " " + num.ToString();
                        pictBox.labelPicBox.Text = pgstr;
                    }
                    num++;
                }
            }
        }
    }
}
