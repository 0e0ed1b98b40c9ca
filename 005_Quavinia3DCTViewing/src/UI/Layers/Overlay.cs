/*
 * Paints a status layer over the image and reports clicks on its bottom-right boxes. Paint fills a
 * translucent strip along the bottom of the client area. It asks listeners through NeedInfo,
 * CheckSelected and CheckBadFrame for the strip text and the two toggle states. It then draws the
 * selection box, the reject box, info text, slice thickness, edge marks and a disclaimer. The
 * mouse handlers test the same boxes Paint draws, both built by GetCustomRectangle, so Border,
 * Width and BorderWidth move the drawing and the hit zones together.
 */
using System;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.UI.Layers
{
    public class Overlay : Layer
	{
		public Overlay()
		{
		}

		public event InfoDelegate NeedInfo;
		public event SelectedDelegate CheckSelected;
        public event SelectedDelegate CheckBadFrame;
        public event SelectionDelegate SelectionClicked;
        public event SelectionDelegate BadFrameClicked;

        public int OverlayWidth
        {
            get { return _overlayWidth; }
            set { _overlayWidth = value; }
        }

        public string Disclaimer
        {
            get { return _disclaimer; }
            set { _disclaimer = value; }
        }

        public string InfoLeft
        {
            get { return _infoLeft; }
            set { _infoLeft = value; }
        }

        public string InfoRight
        {
            get { return _infoRight; }
            set { _infoRight = value; }
        }

        public string TopMark
        {
            get { return _topMark; }
            set { _topMark = value; }
        }

        public string RightMark
        {
            get { return _rightMark; }
            set { _rightMark = value; }
        }

        public bool ShowSliceThickness
        {
            get { return _showSliceThickness; }
            set { _showSliceThickness = value; }
        }

        public bool ShowBadFrame
        {
            get { return _showBadFrame; }
            set { _showBadFrame = value; }
        }

        public bool ShowSelection
        {
            get { return _showSelection; }
            set { _showSelection = value; }
        }

        public float SliceThickness
        {
            get { return _sliceThickness; }
            set { _sliceThickness = value; }
        }

        public Rectangle STComboRectangle
        {
            get { return _stComboRectangle; }
            set { _stComboRectangle = value; }
        }

        /// <summary>
        /// Side in pixels of the square corner boxes and height of the bottom strip; separate from
        /// OverlayWidth, which only centres the disclaimer.
        /// </summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Inset in pixels of the boxes and the strip from the bottom-right corner.
        /// </summary>
        public int Border
        {
            get { return _border; }
            set { _border = value; }
        }

        /// <summary>
        /// Extra pixels by which the hit zones reach above the boxes and by which the reject box
        /// sits apart from the selection box.
        /// </summary>
        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        public override void Paint(Graphics gr, Rectangle clientRectangle, PointF pan, double zoom)
		{
			string infotop = "";
			if (NeedInfo != null)
				NeedInfo(ref infotop);
			// Alpha 90 of 255 lets the image show through the strip; the opaque brush is used for
			// text and filled boxes.
			Color c = Color.FromArgb(90, _foreColor);
			Brush forecolorwithtr = new SolidBrush(c);
			Brush forecolor = new SolidBrush(_foreColor);

			// Strip spans the full client width with its top Width plus Border above the bottom: a
			// 500×400 client with defaults gives y 377, height 20.
			RectangleF rec = new RectangleF(clientRectangle.Left,
								clientRectangle.Top + clientRectangle.Height - _width - _border,
								clientRectangle.Width, _width);
			gr.FillRectangle(forecolorwithtr, rec);

			SizeF sz;
			Point[] pts;
			RectangleF r;
			Font font;
			string s;
			if (_showSelection)
			{
				bool flag = false;
				if (CheckSelected != null)
					CheckSelected(out flag);
                // With no CheckSelected listener the flag stays false, so the unselected triangle
                // is drawn.
                if (!flag)
                {
                    pts = GetSelectPts(clientRectangle);
                    gr.FillPolygon(forecolor, pts);
                }
                else
                {
                    // When selected, the box is filled and a single Wingdings glyph is centred in
                    // it in black; the box is moved half a BorderWidth to the left while its width
                    // stays Width.
                    r = GetCustomRectangleF(clientRectangle, -0.5f * _borderWidth, 0f, 0f, 0f);
                    gr.FillRectangle(forecolor, r);
                    font = new Font("Wingdings", 8f, FontStyle.Bold, GraphicsUnit.Point, 1);
                    s = System.Convert.ToString('ü');
                    sz = gr.MeasureString(s, font);
                    gr.DrawString(s, font, Brushes.Black, new PointF(r.Left + (r.Width - sz.Width) / 2f, r.Top + (r.Height - sz.Height) / 2f));
                    font.Dispose();
                }
			}

			// рисуем иконку плохого кадра
			if (_showBadFrame)
			{
				bool isBadFrame = false;
				// Reject box sits Width plus BorderWidth left of the selection box (x 453 in the
				// 500-wide example). Its X is drawn in the fore colour, or in black on a filled
				// box when CheckBadFrame reports a bad frame.
				r = GetCustomRectangleF(clientRectangle, -_width - _borderWidth, 0f, 0f, 0f);
				font = new Font("Arial", 10f, FontStyle.Bold, GraphicsUnit.Point, 1);
				Brush brush = forecolor;
				sz = gr.MeasureString("X", font);
				if (CheckBadFrame != null)
					CheckBadFrame(out isBadFrame);
				if (isBadFrame == true)
				{
					gr.FillRectangle(forecolor, r);
					brush = Brushes.Black;
				}
				gr.DrawString("X", font, brush, new PointF(r.Left + (_width - sz.Width) / 2f, r.Top + (_width - sz.Height) / 2f));
				font.Dispose();
			}

			sz = gr.MeasureString(infotop, _font);
			gr.DrawString(infotop, _font, forecolor, new PointF(rec.Left + 5f, rec.Top + (rec.Height - sz.Height) / 2f));

			// Anchor for right-side text. When slice thickness is shown, it lies left of
			// STComboRectangle by the label width plus 1 pixel; otherwise it is Width minus 50.
			// InfoRight is drawn from it.
			float STleft = Width - 50;
			if (_showSliceThickness)
			{
				string STlabel = "ST:";
				// One or two decimals: 0.4 becomes "0.4 mm", 1.256 becomes "1.26 mm".
				string STvalue = String.Format("{0:0.0#}", _sliceThickness) + " mm";
				SizeF labelSize = gr.MeasureString(STlabel, _font);
				STleft = _stComboRectangle.Left - labelSize.Width - 1f;
				gr.DrawString(STlabel, _font, forecolor, STleft, _stComboRectangle.Top + (_stComboRectangle.Height - labelSize.Height) / 2f);
				gr.DrawString(STvalue, _font, forecolor, (float)_stComboRectangle.Left, _stComboRectangle.Top + (_stComboRectangle.Height - labelSize.Height) / 2f);
			}

            if (_topMark != "")
            {
                sz = gr.MeasureString(_topMark, _fontMark);
                gr.DrawString(_topMark, _fontMark, forecolor, (clientRectangle.Width - sz.Width) / 2f, 10f);
            }
            if (_rightMark != "")
            {
                sz = gr.MeasureString(_rightMark, _fontMark);
                gr.DrawString(_rightMark, _fontMark, forecolor, clientRectangle.Width - sz.Width - 10f, (clientRectangle.Height - sz.Height) / 2f);
            }
            if (_infoLeft != "")
            {
                // Black drawn one pixel right and up, then white, gives the text a shadow.
                gr.DrawString(_infoLeft, _fontInfo, Brushes.Black, 16f, 14f);
                gr.DrawString(_infoLeft, _fontInfo, Brushes.White, 15f, 15f);
            }
            float left, top;
            if (_infoRight != "")
            {
                left = STleft;
                top = STComboRectangle.Top + STComboRectangle.Height;
                gr.DrawString(_infoRight, _fontInfo, Brushes.Black, left, top);
                gr.DrawString(_infoRight, _fontInfo, Brushes.White, left - 1f, top + 1f);
            }
            if (_disclaimer != "")
            {
                sz = gr.MeasureString(_disclaimer, _disclaimerFontInfo);
                // Centred across OverlayWidth rather than the client rectangle, at the top of
                // STComboRectangle.
                left = (_overlayWidth - sz.Width) / 2f;
                top = STComboRectangle.Top;
                gr.DrawString(_disclaimer, _disclaimerFontInfo, Brushes.Black, left, top);
                gr.DrawString(_disclaimer, _disclaimerFontInfo, Brushes.Red, left - 1f, top + 1f);
            }
            forecolorwithtr.Dispose();
            forecolor.Dispose();
		}

		/// <summary>
		/// Right-angled triangle with legs of length Width and its corner at the bottom-right. With
		/// a 500×400 client and defaults the corner is (496, 395) and the other points are (496,
		/// 375) and (476, 395). Border/2 and BorderWidth/2 use integer division.
		/// </summary>
		private Point[] GetSelectPts(Rectangle clientRectangle)
		{
			Point[] res = new Point[3];
			res[0] = new Point(clientRectangle.Left + clientRectangle.Width - _border - (_border / 2), clientRectangle.Top + clientRectangle.Height - _border - (_borderWidth / 2));
			res[1] = new Point(res[0].X, res[0].Y - _width);
			res[2] = new Point(res[0].X - _width, res[0].Y);
			return res;
		}

		/// <summary>
		/// Selection zone is tested before the reject zone, and both report OverSelection. Each
		/// zone is its corner box stretched BorderWidth pixels upward, giving y 373 and height 24
		/// in the example.
		/// </summary>
		public bool HandleMouseMove(Point pt, Rectangle clientRectangle, ref CursorPosition mousePos)
		{
			if (_showSelection && GetCustomRectangle(clientRectangle, 0, -_borderWidth, 0, _borderWidth).Contains(pt))
			{
				mousePos = CursorPosition.OverSelection;
				return true;
			}
			else
			{
				if (_showBadFrame == true)
				{
					// зона reject
					if ((GetCustomRectangle(clientRectangle, -_width - _borderWidth, -_borderWidth, 0, _borderWidth).Contains(pt)))
					{
						mousePos = CursorPosition.OverSelection;
						return true;
					}
				}
                return false;
			}
		}

		/// <summary>
		/// Uses the same zones as HandleMouseMove and raises SelectionClicked or BadFrameClicked;
		/// returns true when the click landed on a visible zone.
		/// </summary>
		public bool HandleMouseDown(Rectangle clientRectangle, System.Windows.Forms.MouseEventArgs e)
		{
			if (_showSelection && (GetCustomRectangleF(clientRectangle, 0f, -_borderWidth, 0f, _borderWidth).Contains(new PointF(e.X, e.Y))))
			{
				if (SelectionClicked != null)
					SelectionClicked();
				return true;
			}
			else
			{
				if (_showBadFrame == true)
				{
					// зона reject
					if ((GetCustomRectangleF(clientRectangle, -_width - _borderWidth, -_borderWidth, 0f, _borderWidth).Contains(new PointF(e.X, e.Y))))
					{
						if (BadFrameClicked != null)
							BadFrameClicked();
						return true;
					}
				}
                return false;
			}
		}

		public void HandleMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
		}

        /// <summary>
        /// Square of side Width inset Border from the bottom-right of rect, then moved by dx, dy
        /// and grown by dw, dh: a 500×400 rect with defaults and zero offsets gives (477, 377, 20,
        /// 20).
        /// </summary>
        private Rectangle GetCustomRectangle(Rectangle rect, int dx, int dy, int dw, int dh)
        {
            return new Rectangle(rect.Left + rect.Width - _border - _width + dx,
                            rect.Top + rect.Height - _border - _width + dy,
                            _width + dw, _width + dh);
        }

        /// <summary>
        /// Float version of GetCustomRectangle, allowing fractional offsets such as half a
        /// BorderWidth.
        /// </summary>
        private RectangleF GetCustomRectangleF(RectangleF rect, float dx, float dy, float dw, float dh)
        {
            return new RectangleF(rect.Left + rect.Width - _border - _width + dx,
                            rect.Top + rect.Height - _border - _width + dy,
                            _width + dw, _width + dh);
        }

		private Color _foreColor = Color.Red;
		private int _border = 3;
		private int _width = 20;
		private int _borderWidth = 4;
		private int _overlayWidth;

		private Font _font = new Font("Arial", 8f, FontStyle.Bold);
		private Font _fontMark = new Font("Arial", 10f, FontStyle.Bold);
		private Font _fontInfo = new Font("Arial", 8f, FontStyle.Bold);
		private Font _disclaimerFontInfo = new Font("Arial", 12f, FontStyle.Bold);

		private float _sliceThickness = 0.4f;
		private bool _showSliceThickness = true;
		private bool _showBadFrame = false;
		private bool _showSelection = true;
		private string _topMark = "";
		private string _rightMark = "";
		private string _infoLeft = "";
		private string _infoRight = "";
		private string _disclaimer = "";
		private Rectangle _stComboRectangle = new Rectangle();
	}
}
