/*
 * Lets the user set a window and level inside the range MinValue to MaxValue by dragging two thin
 * slider boxes or the palette strip between them, and paints the start and end palette colours in
 * the areas outside the sliders. A drag records the grab offset on mouse down and moves the
 * dragged control on each mouse move. It then maps the slider centres, or the palette edges, from
 * the control width onto the value range to get window and level, and calls SetSizes to lay out
 * the other controls from those values. WLChanging is raised on every drag step and WLChanged on
 * mouse up. SetSizes is the one place that turns window and level back into pixel positions, so
 * callers must use SetWindowLevel or RefreshDisplay after changing values, because the plain
 * properties only store them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Quavinia.Common.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Panels.WLControls
{
    /// <summary>
    /// This class handles user interface events and
    /// contains the main logic for the WL Palette interface.
    /// </summary>
    public class WLPaletteEdit : UserControl
    {

        #region Events
        /// <summary>
        /// Raised after each drag step, once window and level have been recomputed and the layout
        /// updated.
        /// </summary>
        public event BaseDelegate WLChanging;
        /// <summary>
        /// Raised on every mouse up over either slider or the palette, whether or not a drag took
        /// place and whichever button was used.
        /// </summary>
        public event BaseDelegate WLChanged;
        #endregion

        
        #region private members
        private System.ComponentModel.IContainer components = null;

        private WLPalette ctlPalette;
        private PictureBox picSliderMin;
        private PictureBox picSliderMax;

        private Color _startColor = Color.Black;
        private Color _endColor = Color.White;

        /// <summary>
        /// The value range together with the current window (width) and level (centre). With these
        /// defaults the window runs from 10 to 50.
        /// </summary>
        private int _minValue = 0;
        private int _maxValue = 100;
        private int _window = 40;
        private int _level = 30;

        /// <summary>
        /// Set on a left mouse down over the matching control and cleared on its mouse up; mouse
        /// moves only act while the flag is set.
        /// </summary>
        private bool _movingMax = false;
        private bool _movingMin = false;
        /// <summary>
        /// Set while SetSizes runs from a slider drag, so that SetSizes leaves both sliders where
        /// the drag put them and the slider move handlers return at once.
        /// </summary>
        private bool _skipLimitMove = false;

        private bool _movingPalette = false;
        /// <summary>
        /// Horizontal grab offset inside whichever control is being dragged. All three drags share
        /// it, since only one runs at a time.
        /// </summary>
        private Point _startLocation = new Point(0, 0);
        /// <summary>
        /// Plays the same role as _skipLimitMove for a palette drag: while it is set, SetSizes
        /// keeps the palette's position and size.
        /// </summary>
        private bool _skipPalMove = false;
        #endregion

        public WLPaletteEdit()
        {
            InitializeComponent();

            // Double-buffered user painting lets the outside colour areas drawn in OnPaint repaint
            // during drags.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            ctlPalette.MouseDown += new MouseEventHandler(ctlPalette_MouseDown);
            ctlPalette.MouseMove += new MouseEventHandler(ctlPalette_MouseMove);
            ctlPalette.MouseUp += new MouseEventHandler(ctlPalette_MouseUp);

            picSliderMin.MouseDown += new MouseEventHandler(picSliderMin_MouseDown);
            picSliderMin.MouseMove += new MouseEventHandler(picSliderMin_MouseMove);
            picSliderMin.MouseUp += new MouseEventHandler(picSliderMin_MouseUp);

            picSliderMax.MouseDown += new MouseEventHandler(picSliderMax_MouseDown);
            picSliderMax.MouseMove += new MouseEventHandler(picSliderMax_MouseMove);
            picSliderMax.MouseUp += new MouseEventHandler(picSliderMax_MouseUp);

            ctlPalette.MouseEnter += new EventHandler(ctlPalette_MouseEnter);
            ctlPalette.MouseLeave += new EventHandler(ctlPalette_MouseLeave);

            picSliderMax.MouseEnter += new EventHandler(picSliderMax_MouseEnter);
            picSliderMin.MouseEnter += new EventHandler(picSliderMin_MouseEnter);

            picSliderMin.MouseLeave += new EventHandler(picSliderMin_MouseLeave);
            picSliderMax.MouseLeave += new EventHandler(picSliderMax_MouseLeave);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.picSliderMin = new System.Windows.Forms.PictureBox();
            this.picSliderMax = new System.Windows.Forms.PictureBox();
            this.ctlPalette = new WLPalette();
            ((System.ComponentModel.ISupportInitialize)(this.picSliderMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSliderMax)).BeginInit();
            this.SuspendLayout();
            // 
            // picSliderMin
            // 
            this.picSliderMin.BackColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.picSliderMin.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.picSliderMin.Location = new System.Drawing.Point(21, 3);
            this.picSliderMin.Name = "picSliderMin";
            this.picSliderMin.Size = new System.Drawing.Size(4, 50);
            this.picSliderMin.TabIndex = 1;
            this.picSliderMin.TabStop = false;
            // 
            // picSliderMax
            // 
            this.picSliderMax.BackColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.picSliderMax.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.picSliderMax.Location = new System.Drawing.Point(113, 3);
            this.picSliderMax.Name = "picSliderMax";
            this.picSliderMax.Size = new System.Drawing.Size(4, 50);
            this.picSliderMax.TabIndex = 2;
            this.picSliderMax.TabStop = false;
            // 
            // ctlPalette
            // 
            this.ctlPalette.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ctlPalette.Location = new System.Drawing.Point(34, 27);
            this.ctlPalette.Name = "ctlPalette";
            this.ctlPalette.Size = new System.Drawing.Size(154, 26);
            this.ctlPalette.TabIndex = 0;
            // 
            // WLPaletteEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picSliderMax);
            this.Controls.Add(this.picSliderMin);
            this.Controls.Add(this.ctlPalette);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Name = "WLPaletteEdit";
            this.Size = new System.Drawing.Size(264, 150);
            ((System.ComponentModel.ISupportInitialize)(this.picSliderMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSliderMax)).EndInit();
            this.ResumeLayout(false);
        }

        private void picSliderMax_MouseLeave(object sender, EventArgs e)
        {
            picSliderMax.BackColor = Color.Red;
        }

        private void picSliderMin_MouseLeave(object sender, EventArgs e)
        {
            picSliderMin.BackColor = Color.Red;
        }

        private void picSliderMin_MouseEnter(object sender, EventArgs e)
        {
            picSliderMin.BackColor = Color.Gold;
        }

        private void picSliderMax_MouseEnter(object sender, EventArgs e)
        {
            picSliderMax.BackColor = Color.Gold;
        }

        /// <summary>
        /// Hovering the palette highlights both sliders, because dragging the palette moves both
        /// limits together.
        /// </summary>
        private void ctlPalette_MouseLeave(object sender, EventArgs e)
        {
            picSliderMin.BackColor = Color.Red;
            picSliderMax.BackColor = Color.Red;
        }

        private void ctlPalette_MouseEnter(object sender, EventArgs e)
        {
            picSliderMin.BackColor = Color.Gold;
            picSliderMax.BackColor = Color.Gold;
        }

        #region Event Handlers
        private void picSliderMax_MouseUp(object sender, MouseEventArgs e)
        {
            _movingMax = false;

            if (WLChanged != null)
                WLChanged();
        }

        private void picSliderMax_MouseMove(object sender, MouseEventArgs e)
        {
            if (_movingMax && e.Button == MouseButtons.Left)
            {
                if (_skipLimitMove) return;

                // e.X is relative to the slider, so adding the slider's Left gives the cursor in
                // this control's coordinates. Subtracting the grab offset then gives the new Left
                // that keeps the same point of the slider under the cursor.
                int deltaX = e.X + picSliderMax.Location.X - _startLocation.X;

                // Keeps the max slider from passing the right edge by more than half its width,
                // and from going left of the min slider.
                if (deltaX >= this.Width - picSliderMax.Width / 2)
                    deltaX = this.Width - picSliderMax.Width / 2;

                if (deltaX < picSliderMin.Left)
                {
                    deltaX = picSliderMin.Left;
                }

                picSliderMax.Location = new Point(deltaX, picSliderMax.Location.Y);



                // Slider centres are taken as fractions of the width. For example, with width 264,
                // min Left 24, max Left 130 and range 0 to 100: minPoint is 26/264, or about
                // 0.098, and maxPoint is 132/264 = 0.5. That gives rangeMin 9.85 and rangeMax 50,
                // so the window is 40 and the level is 30.
                float minPoint = (float)(picSliderMin.Left + picSliderMin.Width / 2f) / this.Width;
                float maxPoint = (float)(picSliderMax.Left + picSliderMax.Width / 2f) / this.Width;
                int valRange = _maxValue - _minValue;

                float rangeMin = minPoint * valRange;
                float rangeMax = maxPoint * valRange;

                rangeMin += _minValue;
                rangeMax += _minValue;

                // Window is the distance between the two slider centres in value units and level
                // is their midpoint, each rounded to a whole number.
                _window = Convert.ToInt32(Math.Round(rangeMax - rangeMin));
                _level = Convert.ToInt32(Math.Round((rangeMax + rangeMin) / 2f));

                _skipLimitMove = true; //since setsizes is the method that calls this method we need to skip it.
                SetSizes();
                _skipLimitMove = false;

                if (WLChanging != null)
                    WLChanging();
            }
        }

        private void picSliderMax_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _movingMax = true;
                _startLocation = new Point(e.X, picSliderMax.Location.Y);
            }
        }

        private void picSliderMin_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _movingMin = true;
                _startLocation = new Point(e.X, picSliderMin.Location.Y);
            }
        }

        private void picSliderMin_MouseMove(object sender, MouseEventArgs e)
        {
            if (_movingMin && e.Button == MouseButtons.Left)
            {
                if (_skipLimitMove) return;

                // Same cursor-to-Left conversion as for the max slider, using the grab offset
                // recorded on mouse down.
                int deltaX = e.X + picSliderMin.Location.X - _startLocation.X;

                // Keeps the min slider from reaching past the left edge by more than half a slider
                // width, and from going right of the max slider.
                if (deltaX <= -picSliderMin.Width / 2)
                    deltaX = -picSliderMax.Width / 2;

                if (deltaX > picSliderMax.Left)
                {
                    deltaX = picSliderMax.Left;
                }

                picSliderMin.Location = new Point(deltaX, picSliderMin.Location.Y);


                float minPoint = (float)(picSliderMin.Left + picSliderMin.Width / 2f) / this.Width;
                float maxPoint = (float)(picSliderMax.Left + picSliderMax.Width / 2f) / this.Width;
                int valRange = _maxValue - _minValue;

                float rangeMin = minPoint * valRange;
                float rangeMax = maxPoint * valRange;

                rangeMin += _minValue;
                rangeMax += _minValue;

                _window = Convert.ToInt32(Math.Round(rangeMax - rangeMin));
                _level = Convert.ToInt32(Math.Round((rangeMax + rangeMin) / 2f));

                _skipLimitMove = true; //since setsizes is the method that calls this method we need to skip it.
                SetSizes();
                _skipLimitMove = false;

                if (WLChanging != null)
                    WLChanging();
            }
        }

        private void picSliderMin_MouseUp(object sender, MouseEventArgs e)
        {
            _movingMin = false;

            if (WLChanged != null)
                WLChanged();
        }

        private void ctlPalette_MouseUp(object sender, MouseEventArgs e)
        {
            _movingPalette = false;

            if (WLChanged != null)
                WLChanged();
        }
        private void ctlPalette_MouseMove(object sender, MouseEventArgs e)
        {
            if (_movingPalette && e.Button == MouseButtons.Left)
            {
                if (_skipPalMove) return;

                // Converts the cursor to the palette's new Left in the same way as the slider
                // drags.
                int deltaX = e.X + ctlPalette.Location.X - _startLocation.X;

                // Keeps the whole palette inside the control. Its width is not changed here, so
                // the window stays nearly constant and mainly the level moves.
                if (deltaX <= 0)
                    deltaX = 0;

                if (deltaX + ctlPalette.Width >= this.Width)
                    deltaX = this.Width - ctlPalette.Width;

                ctlPalette.Location = new Point(deltaX, ctlPalette.Location.Y);



                // Palette edges are used instead of slider centres, because SetSizes places the
                // palette from the min slider's centre to the max slider's centre.
                float minPoint = (float)ctlPalette.Left / (float)this.Width;
                float maxPoint = (float)(ctlPalette.Left + ctlPalette.Width) / (float)this.Width;
                int valRange = _maxValue - _minValue;

                float rangeMin = minPoint * valRange;
                float rangeMax = maxPoint * valRange;

                rangeMin += _minValue;
                rangeMax += _minValue;

                _window = Convert.ToInt32(Math.Round(rangeMax - rangeMin));
                _level = Convert.ToInt32(Math.Round((rangeMax + rangeMin) / 2f));

                // SetSizes then moves both sliders to match the new values while the palette stays
                // where the drag put it.
                _skipPalMove = true; //since setsizes is the method that calls this method we need to skip it.
                SetSizes();
                _skipPalMove = false;

                if (WLChanging != null)
                    WLChanging();
            }
        }

        private void ctlPalette_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _movingPalette = true;
                _startLocation = new Point(e.X, ctlPalette.Location.Y);
            }
        }

        #endregion


        #region Protected Methods
        protected override void OnPaint(PaintEventArgs e)
        {
            Brush brush1 = new SolidBrush(_startColor);
            // Fills the area left of the min slider with the start colour and the area right of
            // the max slider with the end colour.
            RectangleF rect1 = new RectangleF(0, 0, picSliderMin.Left, this.Height);
            e.Graphics.FillRectangle(brush1, rect1);
            brush1.Dispose();

            brush1 = new SolidBrush(_endColor);
            rect1 = new RectangleF(picSliderMax.Left + picSliderMax.Width, 0, this.Width, this.Height);
            e.Graphics.FillRectangle(brush1, rect1);
            brush1.Dispose();


            base.OnPaint(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Re-lays out the sliders and the palette so they keep the same values at the new
            // width.
            SetSizes();

            base.OnResize(e);
        } 
        #endregion

        /// <summary>
        /// Pixel x of the window's lower edge: level - window/2 mapped linearly from the value
        /// range onto the width. With the defaults and width 264 this is (10 - 0) / 100 * 264 =
        /// 26.4.
        /// </summary>
        private float LeftLocation
        {
            get
            {
                int valRange = _maxValue - _minValue;
                float val = _level - (_window / 2f);
                float pos = ((val - _minValue) / (float)valRange) * this.Width;

                return pos;
            }
        }

        /// <summary>
        /// Pixel x of the window's upper edge. With the defaults and width 264 this is 50 / 100 *
        /// 264 = 132.
        /// </summary>
        private float RightLocation
        {
            get
            {
                int valRange = _maxValue - _minValue;
                float val = _level + (_window / 2f);
                float pos = ((val - _minValue) / (float)valRange) * this.Width;

                return pos;
            }
        }

        /// <summary>
        /// These setters only store values. Nothing moves until SetSizes runs through
        /// SetWindowLevel, RefreshDisplay or a resize.
        /// </summary>
        public int MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        public int MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public int Window
        {
            get { return _window; }
            set { _window = value; }
        }
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public void SetWindowLevel(int window, int level)
        {
            _window = window;
            _level = level;
            SetSizes();
        }

        public void RefreshDisplay()
        {
            SetSizes();
        }

        /// <summary>
        /// Centres each slider on its edge position and stretches it to full height, then fits the
        /// palette between the two slider centres. For example, left 26.4 gives the min slider Left
        /// round(24.4) = 24, and right 132 gives the max slider Left 130. The palette then sits at
        /// 26 with width 106.
        /// </summary>
        private void SetSizes()
        {
            float left = LeftLocation;
            float right = RightLocation;

            float delta = right - left;
            
            if (!_skipLimitMove)
            {
                picSliderMin.Location = new Point(Convert.ToInt32(Math.Round(left - picSliderMin.Width / 2f)), 0);
                picSliderMin.Size = new Size(picSliderMin.Width, this.Height);

                picSliderMax.Location = new Point(Convert.ToInt32(Math.Round(right - picSliderMax.Width / 2f)), 0);
                picSliderMax.Size = picSliderMin.Size;
            }

            if (!_skipPalMove)
            {
                ctlPalette.Location = new Point(picSliderMin.Left + picSliderMin.Width / 2, 0);
                ctlPalette.Size = new Size(picSliderMax.Left - picSliderMin.Left, this.Height);
            }

            // Refresh repaints at once rather than waiting, so the outside colour areas keep up
            // with the sliders during a drag.
            this.Refresh();
            ctlPalette.Refresh();
            picSliderMin.Refresh();
            picSliderMax.Refresh();
        }

        /// <summary>
        /// An empty list leaves everything unchanged. Otherwise the first and last colours become
        /// the outside fills and the whole list is handed to the palette.
        /// </summary>
        internal void SetPalette(List<Color> colors)
        {
            if (colors.Count > 0)
            {
                _startColor = colors[0];
                _endColor = colors[colors.Count - 1];

                ctlPalette.Colors = colors;
                this.Invalidate();
            }
        }
    }
}
