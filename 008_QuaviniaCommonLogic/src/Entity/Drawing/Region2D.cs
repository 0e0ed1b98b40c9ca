/*
 * A shape of 2-D picture points: paints itself through CustomPaint2D and CustomDrawPoints2D,
 * answers hit tests, is drawn point by point (AddPoint, SetLastPoint), edited (MovePoint) and
 * moved (MoveRegion, relative to the points at the start of the action), and saves its points to
 * XML before the Custom*2D hooks.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public abstract class Region2D : Region
    {
        public event RegionPictureWidthDelegate PictureWidthNeeded;

        /// <summary>
        /// Starts as an empty array, not null, so AddPoint and the length checks work before any
        /// point exists; the Points setter can still store null, which Paint2D, IsOverPoint and the
        /// bounding rectangle guard against.
        /// </summary>
        protected Point[] _points = new Point[0];
        /// <summary>
        /// Snapshot taken by SaveCurrentRegionState and compared by RegionStateChanged.
        /// </summary>
        private Point[] _savedPoints;
        /// <summary>
        /// Copy taken by StartAction; MoveRegion offsets from it, so repeated moves in one action
        /// don't add up.
        /// </summary>
        private Point[] _originalPoints;

        public Point[] Points
        {
            get { return _points; }
            set
            {
                // Keeps the caller's array itself, not a copy, so later writes to that array show
                // in the shape.
                _points = value;
                CustomSaveRegionPointsState();
            }
        }

        protected void FirePictureWidthNeeded(ref int pictureWidth)
        {
            // Each handler can change pictureWidth through the ref, and a later handler sees the
            // earlier one's value; with no handler the caller's value stays.
            if (PictureWidthNeeded != null) PictureWidthNeeded(this, ref pictureWidth);
        }

        #region painting

        /// <summary>
        /// Paints the shape and its control points.
        /// </summary>
        public void Paint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // A shape without points paints nothing, not even its control points.
            if (_points == null || _points.Length == 0) return;
            // The shape is painted first so the control points land on top of it.
            CustomPaint2D(gr, clientRectangle, pan, zoom);
            CustomDrawPoints2D(gr, clientRectangle, pan, zoom);
        }

        public virtual void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
        }

        protected virtual void CustomDrawPoints2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Control points show only for a selected shape or when ShowControlPoints is set.
            if (Selected || ShowControlPoints) DrawEllipticPoints(gr, clientRectangle, pan, zoom);
        }

        protected void DrawEllipticPoints(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // w is the dot diameter in client pixels; each dot is centred by offsetting w/2 on
            // both axes from the point's client position.
            float w = GetPointWidth(zoom);
            using (SolidBrush brush = new SolidBrush(ForeColor))
            {
                foreach (Point p in _points)
                {
                    PointF c = GetClient(p, clientRectangle, pan, zoom);
                    gr.FillEllipse(brush, c.X - w / 2, c.Y - w / 2, w, w);
                }
            }
        }

        protected void DrawCrossPoints(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Arms reach w to each side, so the whole cross spans one point width: a width of 8
            // gives arms from c-4 to c+4.
            float w = GetPointWidth(zoom) / 2;
            foreach (Point p in _points)
            {
                PointF c = GetClient(p, clientRectangle, pan, zoom);
                gr.DrawLine(_pen, c.X - w, c.Y, c.X + w, c.Y);
                gr.DrawLine(_pen, c.X, c.Y - w, c.X, c.Y + w);
            }
        }

        #endregion

        #region hit tests

        /// <summary>
        /// By default: inside the bounding rectangle of the points.
        /// </summary>
        public virtual bool IsOver(Point pt)
        {
            // Edges count as inside. With no points the bounds are all zero, so only (0,0) tests
            // as over.
            int minX, minY, maxX, maxY;
            RegionBoundingRectangle(out minX, out minY, out maxX, out maxY);
            return pt.X >= minX && pt.X <= maxX && pt.Y >= minY && pt.Y <= maxY;
        }

        public virtual bool IsOver(Point pt, out int pointIndex)
        {
            // The base test never names a point, so the index is always -1 here.
            pointIndex = -1;
            return IsOver(pt);
        }

        /// <summary>
        /// Whether the picture point lies on a control point as drawn at the zoom.
        /// </summary>
        protected bool IsOverPoint(Point pt, double zoom)
        {
            int index;
            return IsOverPoint(pt, zoom, out index);
        }

        protected bool IsOverPoint(Point pt, double zoom, out int index)
        {
            index = -1;
            if (_points == null) return false;
            // Turns half the drawn point width from client pixels back to picture units, per axis:
            // a point width of 8 at zoom 2 with a ratio of 1 gives 8/2/2/1 = 2, so points within 2
            // units match.
            double halfX = GetPointWidth(zoom) / 2.0 / zoom / _voxelSizeRatio.Width;
            double halfY = GetPointWidth(zoom) / 2.0 / zoom / _voxelSizeRatio.Height;
            // The first match in array order wins, so overlapping points report the lower index.
            for (int i = 0; i < _points.Length; i++)
            {
                if (Math.Abs(pt.X - _points[i].X) <= halfX && Math.Abs(pt.Y - _points[i].Y) <= halfY)
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        public bool IsOverControlPoint(Point pt, double zoom, out int index)
        {
            return IsOverPoint(pt, zoom, out index);
        }

        /// <summary>
        /// Fills four corners of a band 2 pixels to each side of the segment a-b (left unchanged
        /// when a equals b).
        /// </summary>
        public static void GetLineOffsetPoints(Point[] offsetPts, Point a, Point b)
        {
            // The squares are taken in double, so the product can't overflow int.
            double len = Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));
            // A zero-length segment has no direction, so offsetPts keeps whatever it held.
            if (len == 0.0) return;
            // (B, A) is the unit direction of a-b; (-A, B) is a unit normal to it, scaled by 2
            // below.
            double A = (b.Y - a.Y) / len;
            double B = (b.X - a.X) / len;
            // Corners run a+n, a-n, b-n, b+n, tracing the band in order: a=(0,0) and b=(10,0) give
            // (0,2), (0,-2), (10,-2), (10,2). offsetPts needs at least four slots.
            offsetPts[0] = new Point((int)Math.Round(-A * 2.0 + a.X), (int)Math.Round(B * 2.0 + a.Y));
            offsetPts[1] = new Point((int)Math.Round(A * 2.0 + a.X), (int)Math.Round(-B * 2.0 + a.Y));
            offsetPts[2] = new Point((int)Math.Round(A * 2.0 + b.X), (int)Math.Round(-B * 2.0 + b.Y));
            offsetPts[3] = new Point((int)Math.Round(-A * 2.0 + b.X), (int)Math.Round(B * 2.0 + b.Y));
        }

        protected void RegionBoundingRectangle(out int minX, out int minY, out int maxX, out int maxY)
        {
            minX = minY = maxX = maxY = 0;
            if (_points == null || _points.Length == 0) return;
            // Seeded from the first point so the loop only has to widen the bounds.
            minX = maxX = _points[0].X;
            minY = maxY = _points[0].Y;
            foreach (Point p in _points)
            {
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }
        }

        #endregion

        #region editing

        /// <summary>
        /// Starts a mouse action: remembers the points as they are, for MoveRegion.
        /// </summary>
        public void StartAction(RegionState state)
        {
            RegState = state;
            // Point is a value type, so the clone is a true snapshot that MoveRegion's in-place
            // writes to _points leave untouched.
            _originalPoints = (Point[])_points.Clone();
        }

        protected void GetOriginalRegionPoints(out Point[] pts)
        {
            // Without a prior StartAction, the current points serve as the origin.
            pts = _originalPoints ?? (Point[])_points.Clone();
        }

        /// <summary>
        /// While drawing: the last point follows the mouse.
        /// </summary>
        public void SetLastPoint(Point pt)
        {
            CustomSetLastPoint(pt);
            // The hook runs after the override, so it sees the new last point.
            CustomSaveRegionPointsState();
        }

        protected virtual void CustomSetLastPoint(Point pt)
        {
            // Needs at least one point; on an empty array the index is -1 and the write throws.
            _points[_points.Length - 1] = pt;
        }

        /// <summary>
        /// While drawing: one more point, up to MaxPoints; false when the shape is full.
        /// </summary>
        public bool AddPoint(Point pt)
        {
            // A full shape is left unchanged.
            if (_points.Length >= _maxPoints) return false;
            Point[] pts = new Point[_points.Length + 1];
            Array.Copy(_points, pts, _points.Length);
            pts[_points.Length] = pt;
            // Goes through the Points setter so CustomSaveRegionPointsState runs.
            Points = pts;
            return true;
        }

        public void MovePoint(int index, Point pt)
        {
            // An index outside 0..Length-1 throws. This raises FireEdited but not
            // CustomSaveRegionPointsState.
            _points[index] = pt;
            FireEdited();
        }

        /// <summary>
        /// Moves every point by the offset from where it was when the action started.
        /// </summary>
        public virtual void MoveRegion(Point offset)
        {
            // offset is the total since StartAction, not a step: a point at (5,5) at the start
            // with offset (3,-1) lands on (8,4) however often this runs.
            Point[] pts;
            GetOriginalRegionPoints(out pts);
            // Stops at the shorter array, so points added after StartAction stay where they are.
            for (int i = 0; i < _points.Length && i < pts.Length; i++)
                _points[i] = new Point(pts[i].X + offset.X, pts[i].Y + offset.Y);
            FireMoved();
        }

        public override void SaveCurrentRegionState()
        {
            // Cloned so later edits to _points don't reach the snapshot.
            _savedPoints = _points == null ? null : (Point[])_points.Clone();
        }

        public override bool RegionStateChanged()
        {
            // Counts as changed when there is no snapshot, either side is null or the counts
            // differ; otherwise each point is compared in order.
            if (_savedPoints == null || _points == null || _savedPoints.Length != _points.Length) return true;
            for (int i = 0; i < _points.Length; i++)
                if (_savedPoints[i] != _points[i]) return true;
            return false;
        }

        #endregion

        #region XML

        protected override void CustomWriteToXml(XmlDocument doc, XmlNode node)
        {
            XmlNode points = doc.CreateElement("Points");
            node.AppendChild(points);
            // One Point child per point, in array order, written with invariant-culture text so
            // loading reads it the same under any locale.
            foreach (Point p in _points)
            {
                XmlNode point = doc.CreateElement("Point");
                SetAttribute(doc, point, "X", p.X.ToString(Invariant));
                SetAttribute(doc, point, "Y", p.Y.ToString(Invariant));
                points.AppendChild(point);
            }
            // The subclass hook runs after the points, so its XML follows the Points element.
            CustomSave2DToXml(doc, node);
        }

        protected override void CustomLoadFromXml(XmlNode node)
        {
            // With no Points element the list is empty and the shape loads with no points.
            XmlNodeList list = node.SelectNodes("Points/Point");
            Point[] pts = new Point[list.Count];
            for (int i = 0; i < list.Count; i++)
                pts[i] = new Point(int.Parse(Attribute(list[i], "X", "0"), Invariant), int.Parse(Attribute(list[i], "Y", "0"), Invariant));
            // Set on the field, bypassing the Points setter, so CustomSaveRegionPointsState
            // doesn't run on load.
            _points = pts;
            CustomLoad2DFromXML(node);
        }

        protected virtual void CustomLoad2DFromXML(XmlNode node)
        {
        }

        protected virtual void CustomSave2DToXml(XmlDocument doc, XmlNode node)
        {
        }

        #endregion
    }
}
