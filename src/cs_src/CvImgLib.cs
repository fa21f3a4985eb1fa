/*
 * Connects GDI+ bitmaps to the native ScannerLib routines that detect corner points and produce an
 * adjusted image. ditectConnerPoint flattens a bitmap to bytes and has the native side fill a
 * PLUS_RESULTDITECT with four corner coordinates and a type. The other calls take such a result
 * and either report the output size, prepare the adjustment, or write adjusted source pixels into
 * a destination bitmap. Each of those three picks the output length limit the same way: 2000 when
 * plusHaveOpenCL reports true, otherwise 800.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace LiveBoard.cs_src
{
    public static class CvImgLib
    {

        /// <summary>
        /// Sequential layout keeps the nine ints in declaration order. The native side therefore
        /// sees the top-left, top-right, bottom-left and bottom-right x/y pairs followed by type,
        /// 36 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PLUS_RESULTDITECT
        {
            public int tl_x;
            public int tl_y;
            public int tr_x;
            public int tr_y;
            public int bl_x;
            public int bl_y;
            public int br_x;
            public int br_y;
            public int type; 
        }

        [DllImport("ScannerLib.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void getOpenCVVersion(StringBuilder s, int bufmax);

        [DllImport("ScannerLib.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool plusDitectCornerPoint(byte[] b, int src_h, int src_w, ref PLUS_RESULTDITECT result);

        [DllImport("ScannerLib.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool plusGetAdjustedImageSize(ref PLUS_RESULTDITECT result, ref int dstWidth, ref int dstHeight, int dstMaxLen);

        [DllImport("ScannerLib.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void plusAdjustDitectedPoints(IntPtr b, IntPtr b_dst, int src_h, int src_w, ref PLUS_RESULTDITECT result, int dstMaxLen, bool doFlip);

        [DllImport("ScannerLib.dll",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void plusInitAdjust(ref PLUS_RESULTDITECT result, int dstMaxLen);

        [DllImport("ScannerLib.dll",
          CharSet = CharSet.Ansi,
          CallingConvention = CallingConvention.StdCall)]
        private static extern bool plusHaveOpenCL();

        /// <summary>
        /// Passed as dstMaxLen when OpenCL is available; DST_SMALL_MAX_LEN is passed otherwise.
        /// </summary>
        private static int DST_MAX_LEN = 2000;
        private static int DST_SMALL_MAX_LEN = 800;

        public static void getOpenCVInfo()
        {
            StringBuilder sb = new StringBuilder(1024);
            // The limit passed is 1023, one less than the capacity, which leaves room for a
            // terminating character.
            getOpenCVVersion(sb, sb.Capacity - 1);
            Console.WriteLine("Returned string : " + sb);
        }

        public static bool ditectConnerPoint(Bitmap src, ref PLUS_RESULTDITECT result)
        {
            if (src == null)
            {
                return false;
            }

            // The bytes keep the bitmap's own pixel format and row padding. Only height and width
            // are passed alongside them, not stride or format.
            byte[] inputArr = ImageUtil.Bitmap2ByteArr(src);

            // Because result is passed by ref, the corners land in the caller's struct. A null src
            // returns false before any native call.
            return plusDitectCornerPoint(inputArr, src.Height, src.Width, ref result);
        }

        public static void initAdjust(PLUS_RESULTDITECT result)
        {
            // result is a by-value copy here, so anything the native side writes back through ref
            // stays in this local copy and never reaches the caller.
            plusInitAdjust(ref result, plusHaveOpenCL() ? DST_MAX_LEN : DST_SMALL_MAX_LEN);
        }
        
        public static void adjustDitectedPoints(Bitmap src, Bitmap dst, PLUS_RESULTDITECT result, bool doFlip)
        {
            if (src == null)
            {
                return;
            }

            // Both bitmaps are locked as 24-bit RGB. The native routine receives only the source
            // height and width, so the destination's dimensions are not passed to it.
            var bmpData = src.LockBits(
                 new Rectangle(0, 0, src.Width, src.Height),
                 ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var bmpData_dst = dst.LockBits(
                new Rectangle(0, 0, dst.Width, dst.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            plusAdjustDitectedPoints(bmpData.Scan0, bmpData_dst.Scan0, src.Height, src.Width, ref result, plusHaveOpenCL() ? DST_MAX_LEN : DST_SMALL_MAX_LEN, doFlip); // 次元圧縮上限をシステムに合わせた状態で取得

            // Both locks are released only after the native call returns, so the native side can
            // use both buffers for the whole call.
            src.UnlockBits(bmpData);
            dst.UnlockBits(bmpData_dst);
        }

        public static Size getAdjustedImageSize(PLUS_RESULTDITECT result)
        {
            Size dstSize = new Size();
            int dstWidth = 0, dstHeight = 0;
            // The native bool result is not consulted. The returned Size holds whatever the two
            // ints contain afterward, or 0 x 0 if the call leaves them untouched.
            plusGetAdjustedImageSize(ref result, ref dstWidth, ref dstHeight, plusHaveOpenCL() ? DST_MAX_LEN : DST_SMALL_MAX_LEN); // 次元圧縮上限をシステムに合わせた状態で取得
            dstSize.Width = dstWidth;
            dstSize.Height = dstHeight;
            return dstSize;
        }
    }
}
