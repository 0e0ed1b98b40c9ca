/*
 * Draws and drives a rotation control for an angle in degrees: a dotted arc on a fixed 300-pixel
 * circle near the right edge of the client area, with a short double-headed arrow on the circle at
 * the current angle. Paint rebuilds the arrow's hit region, and the mouse handlers test against
 * it, so hover and press only register after a paint. Dragging with the left button recomputes the
 * angle from the pointer and offers the change in radians to subscribers, who may veto it. If no
 * one vetoes, the new angle becomes the baseline.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia.Common.Declarations;

using EMath = System.Math;

namespace Quavinia._3DCT.Viewing.UI.Layers
{
    class RotationLayer : Layer
    {
        /// <summary>
        /// Angle in degrees, counterclockwise from the circle's rightmost point; SetAngle only
        /// yields values between -90 and 90.
        /// </summary>
        private double _angle = 0;
        private double _angleStartChanging = 0;
        private bool _angleChanging = false;
        private Color _arrowColor = Color.White;
        /// <summary>
        /// Last accepted angle: vetoed changes roll back to it, and deltas sent to subscribers are
        /// measured from it.
        /// </summary>
        private double _previousAngle = 0;
        /// <summary>
        /// Arrow hit area, replaced on each Paint; it is empty before the first paint, so hit tests
        /// fail until then.
        /// </summary>
        private System.Drawing.Region _overArrowReg = new System.Drawing.Region();

        public event AngleDelegate BeforeAngleChanging;//для определения изменения возможности изменения угла наклона плоскости. Необходимо, чтобы провести обновление плана облучения.
        public event AngleDelegate BeforeAngleChanged;
        public event BaseDelegate AfterAngleChanged;
        public event BaseDelegate AngleChangingStarted;
        public event BaseDelegate AngleChanging;

        /// <summary>
        /// Setting the angle also resets the baseline, so an external set is not reported as a
        /// delta on the next drag.
        /// </summary>
        public double Angle { get { return _angle; } set { _angle = value; _previousAngle = value; } }
        public double AngleStartChanging{get{return _angleStartChanging;}}
        /// <summary>
        /// True only while the BeforeAngleChanging and AngleChanging handlers run inside
        /// HandleMouseMove; it is cleared before that method returns.
        /// </summary>
        public bool CurrentAngleChanging { get { return _angleChanging; } }

        public Color ArrowColor { get { return _arrowColor; } set { _arrowColor = value; } }


		public override void Paint(Graphics gr, Rectangle clientRect, System.Drawing.PointF pan, double zoom)
        {
            //отрисовка стрелки
		    float arrowWidth = 10;

		    float rotateDiameter = 300f;

		    float rotateSize = 300f;
		    float offset = 35;
		    // A 300 by 300 square placed 35 pixels from the right edge and centred vertically;
		    // SetAngle rebuilds the same rectangle, so both must change together. For example, a
		    // 1000 by 700 client gives left 665 and top 200.
		    RectangleF rotateRect = new RectangleF(
		        clientRect.Width - rotateDiameter - offset,
		        (clientRect.Height - rotateSize) /2,
		        rotateDiameter,
		        rotateSize
		        );

		    float arrowLength = 30;

		    float xBegin, yBegin, xEnd, yEnd;
		    // Point on the circle at the angle; y is subtracted because screen y grows downward,
		    // so positive angles go up. At 0 degrees in the example this is (965, 350).
		    float xc = rotateRect.Left + rotateRect.Width/2 + rotateRect.Width/2* (float) EMath.Cos(_angle * EMath.PI/180);
		    float yc = rotateRect.Top + rotateRect.Height/2 - rotateRect.Width/2* (float) EMath.Sin(_angle * EMath.PI/180);

		    float sina = (float) EMath.Sin(_angle * EMath.PI/180);
		    float cosa = (float) EMath.Cos(_angle*EMath.PI/180);
		    // The arrow ends lie 15 pixels each way along (sin, cos), which is perpendicular to
		    // the radius, so the arrow points along the direction of rotation.
		    xBegin = xc - arrowLength/2*sina;
		    yBegin = yc - arrowLength/2*cosa;
		    xEnd = xc + arrowLength/2* sina;
		    yEnd = yc + arrowLength/2*cosa;

		    PointF PtBegin = new PointF(xBegin, yBegin);
		    PointF PtEnd = new PointF(xEnd, yEnd);

            // Both ends are offset 10 pixels each way along the radius, which gives a 30 by 20
            // rectangle around the arrow, rounded to whole pixels.
            Point[] overFor3Reg = new System.Drawing.Point[4];
            overFor3Reg[0].X = Convert.ToInt32(System.Math.Round((-cosa * arrowWidth + PtBegin.X)));
            overFor3Reg[0].Y = Convert.ToInt32(System.Math.Round((sina * arrowWidth + PtBegin.Y)));

            overFor3Reg[1].X = Convert.ToInt32(System.Math.Round((cosa * arrowWidth + PtBegin.X)));
            overFor3Reg[1].Y = Convert.ToInt32(System.Math.Round((-sina * arrowWidth + PtBegin.Y)));

            overFor3Reg[2].X = Convert.ToInt32(System.Math.Round((cosa * arrowWidth + PtEnd.X)));
            overFor3Reg[2].Y = Convert.ToInt32(System.Math.Round((-sina * arrowWidth + PtEnd.Y)));

            overFor3Reg[3].X = Convert.ToInt32(System.Math.Round((-cosa * arrowWidth + PtEnd.X)));
            overFor3Reg[3].Y = Convert.ToInt32(System.Math.Round((sina * arrowWidth + PtEnd.Y)));                     

            byte[] types = new byte[4];
            types[0] = (byte)PathPointType.Line;
            types[1] = (byte)PathPointType.Line;
            types[2] = (byte)PathPointType.Line;
            types[3] = (byte)PathPointType.Line;

            GraphicsPath overFor3GraphPath = new GraphicsPath();
            overFor3GraphPath.AddPolygon(overFor3Reg);
            _overArrowReg = new System.Drawing.Region(overFor3GraphPath);

            Brush br = new SolidBrush(Color.White);
            Pen p = new Pen(br, 2);
            p.DashStyle = DashStyle.Dot;
		    SmoothingMode oldMode = gr.SmoothingMode;
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // GDI+ measures arc angles clockwise, so starting at minus the angle and sweeping by
            // the angle draws from the arrow back to the rightmost point; at 30 degrees that is
            // start -30, sweep 30.
            gr.DrawArc(p, rotateRect, -1*(float)_angle, (float)_angle);

            Pen virtAngle = new Pen(_arrowColor, 4);
            virtAngle.StartCap = LineCap.ArrowAnchor;
		    virtAngle.EndCap = LineCap.ArrowAnchor;

            gr.DrawLine(virtAngle, PtBegin, PtEnd);
            // Restores the caller's smoothing mode so later drawing keeps its own setting.
            gr.SmoothingMode = oldMode;
        }

        /// <summary>
        /// Returns true only for a left press inside the arrow region, and records the angle at
        /// which dragging began without changing the angle.
        /// </summary>
        public bool HandleMouseDown(MouseEventArgs e)
        {
            _angleChanging = false;
            Point pt = new Point(e.X, e.Y);
            bool res = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_overArrowReg.IsVisible(pt))
                {
                    _angleStartChanging = _angle;
                    res = true;
                }
            }
            return res;
        }

	    //handle mouse move
	    public bool HandleMouseMove(MouseEventArgs e, Rectangle clientRect, ref CursorPosition mousePos)
	    {
	        _angleChanging = false;
	        bool bRes = false;
	        Point pt = new Point(e.X, e.Y);
	        if (e.Button == MouseButtons.None)
	        {
                if (_overArrowReg.IsVisible(pt))
                {
                    bRes = true;
                    mousePos = CursorPosition.Rotation;
                }
            }
			else if (e.Button == MouseButtons.Left)
			{
                // A pointer left of the centre leaves the angle alone, yet a left-button move
                // still sets the rotation cursor and returns true.
                if (SetAngle(pt, clientRect))
                {
                    bool setAngle = true;
                    _angleChanging = true;
                    // Subscribers receive the change in radians since the last accepted angle and
                    // can clear setAngle to reject it, which rolls the angle back.
                    if (BeforeAngleChanging != null) BeforeAngleChanging((_angle - _previousAngle) * EMath.PI / 180, ref setAngle);
                    if (!setAngle)
                    {
                        _angle = _previousAngle;
                    }
                    else
                    {
                        // Accepting moves the baseline, so the next delta is measured from here
                        // rather than from where the drag began.
                        _previousAngle = _angle;
                        if (AngleChanging != null) AngleChanging();
                    }
                }
                mousePos = CursorPosition.Rotation;
				bRes = true;
			}
            _angleChanging = false;
            return bRes;
        }


        /// <summary>
        /// Converts the pointer position to an angle around the circle's centre. It returns false
        /// and leaves the angle untouched when the pointer is not right of the centre.
        /// </summary>
        private bool SetAngle(Point pt, Rectangle clientRect)
        {
            bool bRes = false;
            float rotateDiameter = 300f;

            float rotateSize = 300f;
            float offset = 35;
            RectangleF rotateRect = new RectangleF(
                clientRect.Width - rotateDiameter - offset,
                (clientRect.Height - rotateSize) / 2,
                rotateDiameter,
                rotateSize
                );

            if (pt.X > rotateRect.Left + rotateRect.Width / 2)
            {
                float yDiff = pt.Y - (rotateRect.Top + rotateRect.Height / 2);
                float xDiff = pt.X - (rotateRect.Left + rotateRect.Width / 2);
                if (xDiff == 0)
                    if (yDiff > 0) _angle = 90; else _angle = -90;
                else
                {
                    // The arctangent is negated because screen y grows downward: a pointer 100
                    // right of and 100 above the centre gives atan(-1) = -45, which is stored as
                    // 45 degrees.
                    _angle = -1 * (float)EMath.Atan(yDiff / xDiff) * 180 / (float)EMath.PI;
                }
                bRes = true;
            }
            return bRes;
        }
        /// <summary>
        /// Commits the release position through BeforeAngleChanged, with the same veto and rollback
        /// as dragging.
        /// </summary>
        public void HandleMouseUp(MouseEventArgs e, Rectangle clientRect)
        {
            _angleChanging = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (SetAngle(new Point(e.X, e.Y), clientRect))
                {
                    bool setAngle = true;
                    if (BeforeAngleChanged != null) BeforeAngleChanged((_angle - _previousAngle) * (float)System.Math.PI / 180, ref setAngle);
                    if (!setAngle)
                    {
                        _angle = _previousAngle;
                    }
                    else
                    {
                        _previousAngle = _angle;
                    }
                }
                // Fires on every left release, whether the angle changed, was vetoed, or the
                // pointer was left of the centre.
                if (AfterAngleChanged != null) AfterAngleChanged();
            }
        }
    }
}
