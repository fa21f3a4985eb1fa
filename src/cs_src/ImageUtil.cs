/*
 * Converts between bitmaps and raw pixel byte arrays, and swaps images into a PictureBox while
 * disposing the one replaced.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LiveBoard.cs_src
{
    public static class ImageUtil
    {
        public static Byte[] Bitmap2ByteArr(Bitmap src)
        {
            var rect = new Rectangle(0, 0, src.Width, src.Height);
            BitmapData bmpData = src.LockBits(rect, ImageLockMode.ReadWrite, src.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            // Whole rows are copied, including padding. A 24 bpp bitmap 10 pixels wide has a
            // stride of 32 (30 bytes rounded up to a multiple of 4), so 5 rows give 160 bytes.
            int bytes = Math.Abs(bmpData.Stride) * src.Height;
            byte[] argbValues = new byte[bytes];
            Marshal.Copy(ptr, argbValues, 0, bytes);

            src.UnlockBits(bmpData);

            return argbValues;
        }

        public static Bitmap ByteArr2Bitmap(byte[] byteArr, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            // byteArr must already use this bitmap's stride layout and hold at most stride*height
            // bytes. Its length, not width and height, decides how much is copied.
            Marshal.Copy(byteArr, 0, bmpData.Scan0, byteArr.Length);
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        public static void setBitmapPictureBox(PictureBox pb, Bitmap src)
        {
            if (pb != null)
            {
                Image prev = pb.Image;
                pb.Image = src;
                // The old image is disposed only after the box holds the new one, so it is never
                // shown after disposal. A null pb leaves src untouched.
                if (prev != null)
                {
                    prev.Dispose();
                }
            }
        }
    }
}
