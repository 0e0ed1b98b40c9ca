/*
 * Draws a draggable crosshair over an image and turns drags on it into index events. Paint maps
 * the horizontal line (row HorizontalPosition, spanning VerticalFrames) and the vertical line
 * (column VerticalPosition, spanning HorizontalFrames) through the base class's GetClient. It
 * caches their client end points in fields. The mouse handlers hit-test against those cached
 * points, so a line can be grabbed only after Paint has drawn it. HandleMouseDown starts a drag,
 * HandleMouseMove raises the Moving events, and HandleMouseUp raises the Moved events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Drawing;


namespace Quavinia._3DCT.Viewing.UI.Layers
{
    //定义十字线的属性和渲染
    public class Hairlines:Layer
    {
		public Hairlines()
		{
		}

		/// <summary>
		/// Which line a drag moves; Both is chosen only when EnableBothMoving is set and the press
		/// is near both lines.
		/// </summary>
		private enum MovingObject { Horizontal, Vertical, Both };

		// Events
		public event Int2Delegate BothMoved;
		public event IntDelegate HorizontalMoved;
		public event IntDelegate VerticalMoved;
		public event IntDelegate HorizontalMoving;
		public event IntDelegate VerticalMoving;
		public event Int2Delegate BothMoving;

		public bool EnableBothMoving
		{
			get { return _enableBothMoving; }
			set
			{
				_enableBothMoving = value;
			}
		}

		public float HairlineHeight
		{
			get { return _hairlineHeight; }
			set
			{
				_hairlineHeight = value;
			}
		}

		public bool ShowHairlineHeight
		{
			get { return _showHairlineHeight; }
			set
			{
				_showHairlineHeight = value;
			}
		}

		public int HorizontalFrames
		{
			get { return _horizontalFrames; }
			set
			{
				_horizontalFrames = value;
			}
		}

		public int VerticalFrames
		{
			get { return _verticalFrames; }
			set
			{
				_verticalFrames = value;
			}
		}

		/// <summary>
		/// Row of the horizontal line; 0 or less keeps Paint from drawing it. Dragging does not
		/// change this value; HandleMouseUp reports whatever it holds at release.
		/// </summary>
		public int HorizontalPosition
		{
			get { return _horizontalPosition; }
			set
			{
				_horizontalPosition = value;
			}
		}

		public int VerticalPosition
		{
			get { return _verticalPosition; }
			set
			{
				_verticalPosition = value;
			}
		}

		public Size PictureSize
		{
			get { return _pictureSize; }
			set
			{
				_pictureSize = value;
			}
		}

		public Color HorizontalColor
		{
			get
			{
				return _horizontalColor;
			}
			set
			{
				_horizontalColor = value;
			}
		}

		public Color VerticalColor
		{
			get
			{
				return _verticalColor;
			}
			set
			{
				_verticalColor = value;
			}
		}

		public override void Paint(Graphics gr, Rectangle clientRectangle, PointF pan, double zoom)
		{
			// Pen width steps with zoom and is then halved: zoom up to 0.6 gives 0.5, above 0.6
			// and below 1.8 gives 1, and 1.8 or more gives 1.5.
			float delt = 1f;
			if (zoom > 0.6)
			{
				if (zoom < 1.8)
					delt = 2;
				else
					delt = 3;
			}

			delt /= 2;

			if (_horizontalFrames > 0 && _horizontalPosition > 0)
			{
				// End points are kept in fields because PointNearHairline and drag tracking reuse
				// them between paints.
				_leftPoint = GetClient(new PointF(0f, _horizontalPosition), clientRectangle, pan, zoom);
				_rightPoint = GetClient(new PointF(_verticalFrames, _horizontalPosition), clientRectangle, pan, zoom);
				using (Pen pen = new Pen(_horizontalColor, delt))
					gr.DrawLine(pen, _leftPoint, _rightPoint);

				if (_showHairlineHeight)
				{
					float[] dashes = new float[] { 5f, 5f };
					Pen pen2 = new Pen(_verticalColor, delt / 3);
					pen2.DashPattern = dashes;
					float top = (float)(_horizontalPosition - _hairlineHeight / 2);
					top = Math.Max(0, top);
					float bottom = (float)(_horizontalPosition + _hairlineHeight / 2);
					bottom = Math.Min(_horizontalFrames, bottom);
					// If clamping shortened the band, it is shifted inward to keep its full
					// height. With HairlineHeight 10 and 100 rows, position 3 gives 0..8, which is
					// widened to 0..10, and position 97 gives 92..100, which is moved to 90..100.
					// A band taller than all rows stays clamped at both ends.
					if ((bottom - top) != _hairlineHeight)
					{
						if (top == 0)
						{
							bottom = top + (float)_hairlineHeight;
							bottom = Math.Min(_horizontalFrames, bottom);
						}
						if (bottom == _horizontalFrames)
						{
							top = bottom - (float)_hairlineHeight;
							top = Math.Max(0, top);
						}
					}
					PointF pt1 = GetClient(new PointF(0f, top), clientRectangle, pan, zoom);
					PointF pt2 = GetClient(new PointF(_verticalFrames, top), clientRectangle, pan, zoom);
				    gr.DrawLine(pen2, pt1, pt2);

					pt1 = GetClient(new PointF(0f, bottom), clientRectangle, pan, zoom);
					pt2 = GetClient(new PointF(_verticalFrames, bottom), clientRectangle, pan, zoom);
					gr.DrawLine(pen2, pt1, pt2);
					pen2.Dispose();
				}
			}
			if (_verticalFrames > 0 && _verticalPosition > 0)
			{
				_topPoint = GetClient(new PointF(_verticalPosition, 0f), clientRectangle, pan, zoom);
				_bottomPoint = GetClient(new PointF(_verticalPosition, _horizontalFrames), clientRectangle, pan, zoom);
				using (Pen pen = new Pen(_verticalColor, delt))
					gr.DrawLine(pen, _topPoint, _bottomPoint);
			}
		}

		/// <summary>
		/// Hit test in client pixels against a strip reaching 5 pixels either side of the cached
		/// line. Before the first Paint the cached points are all zero, giving a zero-size strip
		/// that contains nothing.
		/// </summary>
		private bool PointNearHairline(Point pt, Rectangle rec, bool horizontal)
		{
			float delta = 5;
			RectangleF rect;
			if (horizontal)
			{
				rect = new RectangleF(_leftPoint.X, _leftPoint.Y - delta, Math.Abs(_rightPoint.X - _leftPoint.X), 2 * delta);
				
			}
			else
			{
				rect = new RectangleF(_topPoint.X - delta, _topPoint.Y, 2 * delta, Math.Abs(_bottomPoint.Y - _topPoint.Y));
			}
            return rect.Contains(new PointF(pt.X, pt.Y));
		}

		/// <summary>
		/// With no button pressed, reports which line the cursor is over; both lines are reported
		/// only when EnableBothMoving is set. With the left button held during a drag, it moves the
		/// cached points and raises the Moving events. Returns true when a line is hovered or
		/// dragged, and false for any other button.
		/// </summary>
		public bool HandleMouseMove(MouseButtons button, Point pt, Rectangle clientRectangle, PointF pan, double zoom, ref CursorPosition mousePos)
		{
			bool result = false;
            if (button == MouseButtons.None)
			{
				if (PointNearHairline(pt, clientRectangle, true))
				{
					result = true;
					if (_enableBothMoving && PointNearHairline(pt, clientRectangle, false))
					{
						mousePos = CursorPosition.BothHairlines;
					}
					else
                    mousePos = CursorPosition.OverHorizontalHairline;
				}
				else
				{
					if (PointNearHairline(pt, clientRectangle, false))
					{
						result = true;
                        mousePos = CursorPosition.OverVerticalHairline;
					}
				}
			}
            else if (button == MouseButtons.Left)
			{
				if (_movingStarted)
				{
					result = true;
					// переводим ;)
					Point tmp = GetReal(pt, clientRectangle, pan, zoom);
					int newhor;
					int newver;
					switch (_movingObject)
					{
						case MovingObject.Horizontal:
							// The line follows the mouse by the offset since the press, added to
							// the point saved then. It therefore does not jump to the cursor when
							// the press was a few pixels off the line.
							_leftPoint.Y = _tempPoint1.Y + (pt.Y - _mouseDownPoint.Y);
							_rightPoint.Y = _leftPoint.Y;
                            // Index comes from the pointer as mapped by GetReal, scaled from the
                            // base Size to the frame count and made 1-based. For 100 rows, height
                            // 400 and y 200 this gives 100*200/400 + 1 = 51. The event fires only
                            // when this differs from the current position.
                            newhor = (int)(_horizontalFrames * (float)tmp.Y / base.Size.Height) + 1;
							if (newhor != _horizontalPosition)
							{
								if (HorizontalMoving != null)
									HorizontalMoving(newhor);
							}
							mousePos = CursorPosition.OverHorizontalHairline;
							break;
						case MovingObject.Vertical:
							_topPoint.X = _tempPoint1.X + (pt.X - _mouseDownPoint.X);
							_bottomPoint.X = _topPoint.X;
                            newver = (int)(_verticalFrames * (float)tmp.X / base.Size.Width) + 1;
							if (newver != _verticalPosition)
							{
								if (VerticalMoving != null)
									VerticalMoving(newver);
							}
							mousePos = CursorPosition.OverVerticalHairline;
							break;
						// Offsets X and Y from their own saved points and raises one BothMoving
						// with (row, column) when either index changed; mousePos is left as the
						// caller passed it.
						case MovingObject.Both:
							_leftPoint.Y = _tempPoint1.Y + (pt.Y - _mouseDownPoint.Y);
							_rightPoint.Y = _leftPoint.Y;
                            newhor = (int)(_horizontalFrames * (float)tmp.Y / base.Size.Height) + 1;
							_topPoint.X = _tempPoint2.X + (pt.X - _mouseDownPoint.X);
							_bottomPoint.X = _topPoint.X;
                            newver = (int)(_verticalFrames * (float)tmp.X / base.Size.Width) + 1;
							if (newver != _verticalPosition || newhor != _horizontalPosition)
							{
								if (BothMoving != null)
									BothMoving(newhor, newver);
							}
							break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Starts a drag when the press is near a line, recording the press point and that line's
		/// cached point so HandleMouseMove can apply relative offsets. Returns whether the press
		/// was taken.
		/// </summary>
		public bool HandleMouseDown(Rectangle clientRectangle, MouseEventArgs e)
		{
			bool mouseDown = false;
			Point Clk = new Point(e.X, e.Y);
			if (PointNearHairline(Clk, clientRectangle, true))
			{
				mouseDown = true;
				_movingStarted = true;
				_mouseDownPoint.X = Clk.X;
				_mouseDownPoint.Y = Clk.Y;
				if (_enableBothMoving && PointNearHairline(Clk, clientRectangle, false))
				{
					_movingObject = MovingObject.Both;
					_tempPoint1 = _leftPoint;
					_tempPoint2 = _topPoint;
				}
				else
				{
					_movingObject = MovingObject.Horizontal;
					_tempPoint1 = _leftPoint;
				}
			}
			else
			{
				if (PointNearHairline(Clk, clientRectangle, false))
				{
					mouseDown = true;
					_movingStarted = true;
					_movingObject = MovingObject.Vertical;
					_mouseDownPoint.X = Clk.X;
					_mouseDownPoint.Y = Clk.Y;
					_tempPoint1 = _topPoint;
				}
			}
			return mouseDown;
		}

		/// <summary>
		/// Reports the position properties as they stand at release, not the indexes last computed
		/// while moving; a release with no drag under way does nothing.
		/// </summary>
		public void HandleMouseUp(MouseEventArgs e)
		{
			if (_movingStarted)
			{
				switch (_movingObject)
				{
					case MovingObject.Both:
						if (BothMoved != null)
							BothMoved(_horizontalPosition, _verticalPosition);
						break;
					case MovingObject.Horizontal:
						if (HorizontalMoved != null)
							HorizontalMoved(_horizontalPosition);
						break;
					case MovingObject.Vertical:
						if (VerticalMoved != null)
							VerticalMoved(_verticalPosition);
						break;
				}
				_movingStarted = false;
			}
		}
		private Color _horizontalColor = Color.Blue;
		private Color _verticalColor = Color.Red;
		private int _horizontalFrames = 0;
		private int _verticalFrames = 0;
		private int _horizontalPosition = 0;
		private int _verticalPosition = 0;
		private Size _pictureSize = new Size(0, 0);
		private bool _enableBothMoving = true;

		private float _hairlineHeight = 0f;
		private bool _showHairlineHeight = false;

		private PointF _leftPoint = new PointF(0f, 0f);
		private PointF _rightPoint = new PointF(0f, 0f);
		private PointF _topPoint = new PointF(0f, 0f);
		private PointF _bottomPoint = new PointF(0f, 0f);
		/// <summary>
		/// Points saved at press time: _tempPoint1 holds the horizontal line's left end, or the
		/// vertical line's top end in a vertical drag; _tempPoint2 holds the vertical line's top
		/// end in a Both drag.
		/// </summary>
		private PointF _tempPoint1 = new PointF(0f, 0f);
		private PointF _tempPoint2 = new PointF(0f, 0f);
		private PointF _mouseDownPoint = new PointF(0f, 0f);
		private MovingObject _movingObject = MovingObject.Horizontal;
		private bool _movingStarted = false;
    }
}
