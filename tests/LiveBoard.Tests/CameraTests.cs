using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LiveBoard.cs_src;
using Xunit;

namespace LiveBoard.Tests
{
    /// <summary>Start, the camera coming and going, the live view and calibration.</summary>
    public class CameraTests
    {
        [Fact]
        public void StartsWithoutCameraShowingTheNoticeAndOnlySettings()
        {
            Ui.WithForm(false, form =>
            {
                MyPictureBox live = Ui.Boxes(form).Single();
                Assert.True(live.isMainCamera);
                Assert.True(live.labelNortice.Visible);
                // With no camera, Settings is the only button Ui.Enabled finds enabled.
                Assert.Equal(new[] { "btn_Setting" }, Ui.Enabled(form));
                Assert.Equal("LIVE Whiteboard　V" + typeof(Form1).Assembly.GetName().Version.ToString(3), form.Text);
            });
        }

        [Fact]
        public void UnpluggingAndPluggingTheCameraDisconnectsAndReconnects()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox live = Ui.Boxes(form)[0];
                Assert.False(live.labelNortice.Visible);
                // Seven is every button Ui.Enabled checks, so all of them are on while the camera
                // is attached.
                Assert.Equal(7, Ui.Enabled(form).Length);
                File.Delete(Ui.Frame);
                Assert.True(Ui.Pump(() => live.labelNortice.Visible));
                // After the disconnect, Save stays usable for existing pages along with Settings.
                Assert.Equal(new[] { "btn_Save", "btn_Setting" }, Ui.Enabled(form));
                Ui.DrawFrame(true);
                Assert.True(Ui.Pump(() => !live.labelNortice.Visible && Ui.Enabled(form).Length == 7));
                Assert.True(Ui.Get<CamDrv>(form, "mainCam").camNum >= 0);
            });
        }

        [Fact]
        public void LiveViewShowsEachNewFrameStraightened()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox live = Ui.Boxes(form)[0];
                Assert.True(Ui.Pump(() => Ui.Upright(live.Image)));
                Ui.DrawFrame(false);
                // DrawFrame(false) draws only the dark room, so a dark centre shows that the newer
                // frame replaced the board.
                Assert.True(Ui.Pump(() => Ui.Lum(live.Image, 0.5, 0.5) < 80));
            });
        }

        [Fact]
        public void CalibrationFindsTheBoardAndStoresItsCorners()
        {
            // These stored corners do not match the drawn board, so the first straightening cannot
            // come out upright.
            var defaults = new CvImgLib.PLUS_RESULTDITECT { tl_x = 1006, tl_y = 346, tr_x = 2269, tr_y = 307, bl_x = 170, bl_y = 2033, br_x = 3179, br_y = 1959 };
            Ui.Run(() =>
            {
                Form1 form = Ui.Start(true, defaults);
                try
                {
                    // Pumping a full second without an upright view shows that the wrong corners
                    // are really in use.
                    Assert.False(Ui.Pump(() => Ui.Upright(Ui.Boxes(form)[0].Image), 1000));
                    Ui.Click(form, "btn_Cal");
                    var found = Ui.Get<CvImgLib.PLUS_RESULTDITECT>(form, "currentDitectResult");
                    int[] want = Corners(Ui.Board), got = Corners(found);
                    // Each corner may be off by up to 8 camera pixels; for example, tl_x 600
                    // accepts 592 to 608.
                    for (int i = 0; i < want.Length; i++) Assert.InRange(got[i], want[i] - 8, want[i] + 8);
                    // Ui sets the current directory to Dir, so calibration.xml is written there.
                    using (var file = File.OpenRead(Path.Combine(Ui.Dir, "calibration.xml")))
                    {
                        var stored = (AppSettings)new XmlSerializer(typeof(AppSettings)).Deserialize(file);
                        Assert.Equal(found.tl_x, stored.POINT_TL_X);
                        Assert.Equal(found.br_y, stored.POINT_BR_Y);
                    }
                    Assert.True(Ui.Pump(() => Ui.Upright(Ui.Boxes(form)[0].Image)));

                    // With only the dark room in view, calibration must keep the previous corners,
                    // both in the form and in the stored settings.
                    Ui.DrawFrame(false);
                    Ui.Click(form, "btn_Cal");
                    Assert.Equal(found, Ui.Get<CvImgLib.PLUS_RESULTDITECT>(form, "currentDitectResult"));
                    Assert.Equal(found, SettingManager.getResultDitectSetting());
                }
                finally { Ui.Close(form); }
            });
        }

        static int[] Corners(CvImgLib.PLUS_RESULTDITECT r)
        {
            return new[] { r.tl_x, r.tl_y, r.tr_x, r.tr_y, r.bl_x, r.bl_y, r.br_x, r.br_y };
        }

        [Fact]
        public void OpenCVInfoPrintsTheScannersVersion()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { CvImgLib.getOpenCVInfo(); } finally { Console.SetOut(console); }
            // The match is anchored at the start and wants three dotted numbers, such as "4.5.1".
            Assert.Matches(@"^Returned string : \d+\.\d+\.\d+", output.ToString());
        }
    }
}
