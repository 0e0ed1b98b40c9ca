/*
 * Paints a horizontal strip of equal-width vertical bands, one for each entry of its color list.
 * The list starts as a 256-step gray ramp from black to white. Entering the control sets a hover
 * flag and repaints it with a gold frame, and leaving it clears the flag and repaints it without
 * the frame. Colors replaces the list, and the new list shows on the next repaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia._3DCT.Viewing.UI.Panels.WLControls
{
    /// <summary>
    /// Class painting horizontal palette representing tissue ranges in gray
    /// </summary>
    public class WLPalette : UserControl
    {

        public WLPalette()
        {
            InitializeComponent();

            _colors = new List<Color>();
            // Equal R, G and B values give gray, where 0 is black and 255 is white.
            for (int i = 0; i < 256; i++)
                _colors.Add(Color.FromArgb(i, i, i));

            // User painting with double buffering, with all drawing done in WM_PAINT, keeps the
            // band redraws from flickering.
            this.SetStyle(ControlStyles.UserPaint
                            | ControlStyles.SupportsTransparentBackColor
                            | ControlStyles.AllPaintingInWmPaint
                            | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Methods

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            // Invalidate queues a repaint so that OnPaint picks up the changed hover flag.
            this.Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            float width = this.Width;
            float height = this.Height;

            int n = _colors.Count;

            for (int i = 0; i < n; i++)
            {
                Brush brush = new SolidBrush(_colors[i]);
                // The width is split evenly across the colors, so a 194-pixel control with 256
                // colors gives bands about 0.76 pixels wide, drawn at float positions.
                float localWidth = width / n;
                RectangleF rect = new RectangleF(i * localWidth, 0, localWidth, height);

                g.FillRectangle(brush, rect);
                // A new brush is made for each band on every paint, so each one is disposed inside
                // the loop.
                brush.Dispose();
            }

            if (_mouseOver)
            {
                float penWidth = 2.0f;
                Pen pen = new Pen(Color.Gold, penWidth);
                g.DrawRectangle(pen, 0, 0, this.Width, this.Height);
                pen.Dispose();
            }
        }

        #endregion

        #region Members
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WLPalette
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WLPalette";
            this.Size = new System.Drawing.Size(194, 87);
            this.ResumeLayout(false);

        }
        private bool _mouseOver = false;
        private List<Color> _colors = new List<Color>();

        #endregion
        #region Properties
        public List<Color> Colors
        {
            // The given list is stored as is, not copied, and this setter requests no repaint.
            set { _colors = value; }
        }
        #endregion
    }

}
