/*
 * Writes pixels of a bitmap through its locked 32-bit ARGB bits instead of Bitmap.SetPixel.
 * Call LockImage before SetPixel and UnlockImage after.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Quavinia.Common.Drawing
{
    public class FastBitmap
    {
        private readonly Bitmap _bitmap;
        private BitmapData _data;
        private int[] _pixels;

        public FastBitmap(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public void LockImage()
        {
            _data = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // The buffer covers whole rows, padding included. A 100×50 bitmap with stride 400
            // gives 100 ints per row, 5000 in all.
            _pixels = new int[_data.Stride / 4 * _bitmap.Height];
            Marshal.Copy(_data.Scan0, _pixels, 0, _pixels.Length);
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Only the managed copy changes; nothing reaches the bitmap until UnlockImage copies
            // the buffer back.
            _pixels[y * (_data.Stride / 4) + x] = color.ToArgb();
        }

        public void UnlockImage()
        {
            // The copy must come before UnlockBits, since Scan0 is only valid while the bits are
            // locked.
            Marshal.Copy(_pixels, 0, _data.Scan0, _pixels.Length);
            _bitmap.UnlockBits(_data);
            _pixels = null;
        }
    }
}
