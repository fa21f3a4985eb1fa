/*
 * Wraps a camera opened through the native CamDrvDll library. The constructor opens the device and
 * stores the handle it returns in camNum, along with the requested width, height and frame rate.
 * getCamImage locks a caller-supplied bitmap as 24-bit RGB at that stored size, and the native
 * side writes a frame straight into its pixel memory. The dialog and setting calls pass camNum
 * through unchanged. Dispose closes the camera and resets camNum to -1, so later getCamImage calls
 * do nothing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace LiveBoard.cs_src
{
    public class CamDrv : IDisposable
    {
        /// <summary>
        /// Native handle for the opened camera; -1, or any negative value returned by OpenCam,
        /// means no camera is open.
        /// </summary>
        public int camNum = -1;
        private string deviceName;
        private int resolution_width, resolution_height, fps;

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int OpenCam(string deviceName, int w, int h, int fps);

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void GetCamImage(int camNum, System.IntPtr buffer);

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void CloseCam(int camNum);

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int GuessCameraNum(string deviceName);

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void ShowCameraSetDialog(int camNum);

        [DllImport("CamDrvDll.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetCameraSetting(string prop, int camNum, double value);

        public CamDrv(string devName, int w, int h, int f)
        {
            camNum = OpenCam(devName, w, h, f);
            // The size and rate are stored only when OpenCam returns a non-negative handle. On
            // failure they stay 0, and getCamImage skips all work because camNum is negative.
            if (camNum >= 0) {
                deviceName = devName;
                resolution_width = w;
                resolution_height = h;
                fps = f;
            } 
        }
        public void Dispose()
        {
            CloseCam(camNum);
            // Resetting to -1 after closing stops getCamImage from passing the closed handle to
            // the native side.
            camNum = -1;
        }

        public void getCamImage(Bitmap bmp)
        {
            if (camNum >= 0)
            {
                // The lock rectangle uses the resolution given to the constructor, not the
                // bitmap's own size, so the bitmap must be at least that large or LockBits throws.
                // For 24 bpp each row at Scan0 is width*3 bytes rounded up to a multiple of 4.
                var bmpData = bmp.LockBits(
                               new Rectangle(0, 0, resolution_width, resolution_height),
                               ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                GetCamImage(camNum, bmpData.Scan0);
                // Unlocking only after the native write commits the frame to the bitmap and
                // releases the lock so the bitmap can be drawn.
                bmp.UnlockBits(bmpData);
            }
        }

        public void showCameraSetDialog()
        {
            ShowCameraSetDialog(camNum);
        }

        public bool setCamSetting(string s_prop, double value)
        {
            return SetCameraSetting(s_prop, camNum, value);
        }
    }
}
