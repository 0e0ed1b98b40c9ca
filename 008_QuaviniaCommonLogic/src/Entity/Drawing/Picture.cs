/*
 * One frame as shown: its pixel values (Data[x, y], as the study serves frames), shown through the display offset and
 * scaling (index = value / Scaling + Offset, clamped to 0..255) and a palette as a bitmap that
 * Paint draws with the pan and zoom of the view.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public class Picture : Layer
    {
        /// <summary>
        /// Pixel size in mm that pictures are laid out with; other pixel sizes scale by the ratio.
        /// </summary>
        public static float OriginalPixelSize = 0.4f;

        private ushort[,] _data;
        private double _offset = 0;
        private double _scaling = 1;
        private Palette _palette = new Palette();
        private SizeF _pixelSize = new SizeF(OriginalPixelSize, OriginalPixelSize);
        private bool _is3D;

        public ushort[,] Data
        {
            get { return _data; }
            set
            {
                _data = value;
                Size = value == null ? new Size(0, 0) : new Size(value.GetLength(0), value.GetLength(1));
            }
        }

        public double Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public double Scaling
        {
            get { return _scaling; }
            set { _scaling = value; }
        }

        public Palette Palette
        {
            get { return _palette; }
            set { _palette = value; }
        }

        public SizeF PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; VoxelSizeRatio = new SizeF(value.Width / OriginalPixelSize, value.Height / OriginalPixelSize); }
        }

        public bool Is3D
        {
            get { return _is3D; }
            set { _is3D = value; }
        }

        /// <summary>
        /// Value of the pixel at column x, row y; -1 outside the picture.
        /// </summary>
        public int GetPixelValue(int x, int y)
        {
            if (_data == null || x < 0 || y < 0 || x >= _data.GetLength(0) || y >= _data.GetLength(1)) return -1;
            return _data[x, y];
        }

        /// <summary>
        /// Takes the bitmap from the pixel bits of a device-independent bitmap (no header; rows
        /// bottom-up, 24 or 32 bits a pixel, rows padded to 4 bytes) of the picture's Size, as the
        /// 3-D view's screenshot gives them.
        /// </summary>
        public void SetBitmap(byte[] dibPixels)
        {
            int w = Size.Width, h = Size.Height;
            if (dibPixels == null || w <= 0 || h <= 0) return;
            int stride = dibPixels.Length / h;
            int bytesPerPixel = stride / w >= 4 ? 4 : 3;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[bd.Stride / 4 * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * stride;
                for (int x = 0; x < w; x++)
                {
                    int i = row + x * bytesPerPixel;
                    pixels[y * (bd.Stride / 4) + x] = Color.FromArgb(dibPixels[i + 2], dibPixels[i + 1], dibPixels[i]).ToArgb();
                }
            }
            Marshal.Copy(pixels, 0, bd.Scan0, pixels.Length);
            bmp.UnlockBits(bd);
            Bitmap = bmp;
        }

        /// <summary>
        /// Rebuilds the bitmap from the data, the offset, the scaling and the palette.
        /// </summary>
        public override void Refresh()
        {
            if (_data == null) return;
            int w = _data.GetLength(0), h = _data.GetLength(1);
            if (w == 0 || h == 0) return;
            double scaling = _scaling == 0 ? 1 : _scaling;
            int[] argb = new int[Palette.NumColors];
            for (int i = 0; i < argb.Length; i++) argb[i] = _palette.Colors[i].ToArgb();

            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int stride = bd.Stride / 4;
            int[] pixels = new int[stride * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double index = _data[x, y] / scaling + _offset;
                    int i = index < 0 ? 0 : index > 255 ? 255 : (int)index;
                    pixels[y * stride + x] = argb[i];
                }
            Marshal.Copy(pixels, 0, bd.Scan0, pixels.Length);
            bmp.UnlockBits(bd);
            Bitmap = bmp;
        }

        public override void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
            if (Bitmap == null) Refresh();
            if (Bitmap == null) return;
            PointF origin = GetClient(new PointF(0, 0), clientRect, pan, zoom);
            PointF end = GetClient(new PointF(Size.Width, Size.Height), clientRect, pan, zoom);
            InterpolationMode mode = gr.InterpolationMode;
            gr.InterpolationMode = InterpolationMode.NearestNeighbor;
            gr.DrawImage(Bitmap, origin.X, origin.Y, end.X - origin.X, end.Y - origin.Y);
            gr.InterpolationMode = mode;
        }

        /// <summary>
        /// Paints the picture turned by the angle (degrees) about the centre of the client
        /// rectangle.
        /// </summary>
        public void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom, double angle)
        {
            GraphicsState state = gr.Save();
            gr.TranslateTransform(clientRect.X + clientRect.Width / 2f, clientRect.Y + clientRect.Height / 2f);
            gr.RotateTransform((float)angle);
            gr.TranslateTransform(-(clientRect.X + clientRect.Width / 2f), -(clientRect.Y + clientRect.Height / 2f));
            Paint(gr, clientRect, pan, zoom);
            gr.Restore(state);
        }
    }
}
