/*
 * Millimetre rulers drawn along the picture edges: the horizontal one at the bottom of the view,
 * above the overlay strip, spanning the picture's width; the vertical one at the left, spanning
 * its height. A tick every millimetre where they are at least 3 pixels apart (else every 5 or 10),
 * a longer one every 5 and a labelled one every 10 mm. RulerTextDescriptor holds the words written
 * at the ends of a ruler (e.g. "Medial" / "Lateral").
 */
using System;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing.Layers
{
    /// <summary>
    /// The fields default to empty strings rather than null. HorizontalRuler draws only LeftText
    /// and RightText, and VerticalRuler draws none of them.
    /// </summary>
    public class RulerTextDescriptor
    {
        public string LeftText = "";
        public string RightText = "";
        public string TopText = "";
        public string BottomText = "";

        public RulerTextDescriptor()
        {
        }

        public RulerTextDescriptor(string left, string right, string top, string bottom)
        {
            LeftText = left;
            RightText = right;
            TopText = top;
            BottomText = bottom;
        }
    }

    public abstract class Ruler : Layer
    {
        public Color ForeColor = Color.Yellow;
        private SizeF _pixelSize = new SizeF(Picture.OriginalPixelSize, Picture.OriginalPixelSize);

        public SizeF PixelSize
        {
            get { return _pixelSize; }
            // VoxelSizeRatio is recomputed here, so PixelSize must be set through this property
            // and not through _pixelSize. A size twice Picture.OriginalPixelSize gives a ratio of
            // 2 on that axis.
            set { _pixelSize = value; VoxelSizeRatio = new SizeF(value.Width / Picture.OriginalPixelSize, value.Height / Picture.OriginalPixelSize); }
        }

        protected const int TickLength = 4;

        /// <summary>
        /// Millimetres between drawn ticks for a screen scale of pixelsPerMm.
        /// </summary>
        protected static int TickStep(double pixelsPerMm)
        {
            // The tests run from finest to coarsest and pick the first step whose ticks are at
            // least 3 pixels apart. At 0.8 px/mm, 1 mm gives 0.8 px and 5 mm gives 4 px, so the
            // step is 5. At 0.4 px/mm neither fits, and the step is 10 however dense the ticks
            // get.
            if (pixelsPerMm >= 3) return 1;
            if (pixelsPerMm * 5 >= 3) return 5;
            return 10;
        }

        protected static int TickSize(int mm)
        {
            // Multiples of 10 mm, 0 included, get 12 pixels, other multiples of 5 get 8, and all
            // other ticks get 4.
            return mm % 10 == 0 ? TickLength * 3 : mm % 5 == 0 ? TickLength * 2 : TickLength;
        }
    }

    public class HorizontalRuler : Ruler
    {
        public int Margin;
        public int ParentHeight;
        public int Width;
        public RulerTextDescriptor RulerText = new RulerTextDescriptor();

        public override void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
            // A zero width or pixel size would make lengthMm zero and pxPerMm a division by zero,
            // so nothing is drawn.
            if (Width <= 0 || PixelSize.Width <= 0) return;
            float y = ParentHeight - Margin;
            // Picture x = 0 and x = Width are mapped through GetClient with the current pan and
            // zoom, so the ruler's ends track the picture as it moves.
            float x0 = GetClient(new PointF(0, 0), clientRect, pan, zoom).X;
            float x1 = GetClient(new PointF(Width, 0), clientRect, pan, zoom).X;
            double lengthMm = Width * PixelSize.Width;
            // For example, 500 pixels at 0.2 mm give 100 mm. Spread over 400 screen pixels that is
            // 4 px/mm, so a tick is drawn every millimetre.
            double pxPerMm = (x1 - x0) / lengthMm;
            using (Pen pen = new Pen(ForeColor))
            using (Brush brush = new SolidBrush(ForeColor))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                gr.DrawLine(pen, x0, y, x1, y);
                int step = TickStep(pxPerMm);
                // mm starts at 0 and steps by 1, 5 or 10, so every multiple of 10 is still visited
                // and gets its long tick. The last tick falls on the largest step multiple not
                // beyond lengthMm.
                for (int mm = 0; mm <= lengthMm; mm += step)
                {
                    float x = (float)(x0 + mm * pxPerMm);
                    int size = TickSize(mm);
                    gr.DrawLine(pen, x, y, x, y - size);
                    // A number is written only when 10 mm spans at least 20 pixels. At 1.5 px/mm
                    // the ticks come every 5 mm but carry no labels.
                    if (mm % 10 == 0 && pxPerMm * 10 >= 20)
                        gr.DrawString(mm.ToString(), font, brush, x + 1, y - size - font.Height);
                }
                if (RulerText != null)
                {
                    gr.DrawString(RulerText.LeftText, font, brush, x0, y + 2);
                    // The right-hand word is measured so that it ends exactly at x1, while the
                    // left-hand word starts at x0, both just below the line.
                    SizeF right = gr.MeasureString(RulerText.RightText, font);
                    gr.DrawString(RulerText.RightText, font, brush, x1 - right.Width, y + 2);
                }
            }
        }
    }

    public class VerticalRuler : Ruler
    {
        public int Height;

        public override void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
            if (Height <= 0 || PixelSize.Height <= 0) return;
            // The vertical ruler stays 2 pixels inside the client's left edge whatever the pan.
            // Only its y positions follow pan and zoom.
            float x = clientRect.X + 2;
            float y0 = GetClient(new PointF(0, 0), clientRect, pan, zoom).Y;
            float y1 = GetClient(new PointF(0, Height), clientRect, pan, zoom).Y;
            double lengthMm = Height * PixelSize.Height;
            double pxPerMm = (y1 - y0) / lengthMm;
            using (Pen pen = new Pen(ForeColor))
            using (Brush brush = new SolidBrush(ForeColor))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                gr.DrawLine(pen, x, y0, x, y1);
                int step = TickStep(pxPerMm);
                for (int mm = 0; mm <= lengthMm; mm += step)
                {
                    float y = (float)(y0 + mm * pxPerMm);
                    int size = TickSize(mm);
                    // Ticks point right, into the picture, and labels sit after the tick, raised
                    // by half the font height (integer division) to centre them on it.
                    gr.DrawLine(pen, x, y, x + size, y);
                    if (mm % 10 == 0 && pxPerMm * 10 >= 20)
                        gr.DrawString(mm.ToString(), font, brush, x + size + 1, y - font.Height / 2);
                }
            }
        }
    }
}
