/*
 * A shape of 3-D points (x, y in the axial picture, z the axial frame): paints itself on a frame
 * through CustomPaint3D, answers 2-D and 3-D hit tests, is drawn point by point and saves its
 * points to XML before the Custom*3D hooks.
 */
using System;
using System.Drawing;
using System.Xml;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    /// <summary>
    /// Each point is a float row of three values; the hit tests answer false with index -1 unless a
    /// subclass overrides them.
    /// </summary>
    public abstract class Region3D : Region
    {
        public event Region3DPanoramicPointsDelegate PanoramicRegionPointsNeeded;

        /// <summary>
        /// One row per point, three columns; it starts with zero rows so AddPoint works at once.
        /// </summary>
        protected float[,] _points = new float[0, 3];
        private float[,] _savedPoints;

        public float[,] Points
        {
            get { return _points; }
            set
            {
                // Keeps the given array itself, not a copy.
                _points = value;
                CustomSaveRegionPointsState();
            }
        }

        protected void FirePanoramicRegionPointsNeeded(ref float[,] panoramicPoints)
        {
            // Handlers can replace the array through the ref; with no handler panoramicPoints is
            // unchanged.
            if (PanoramicRegionPointsNeeded != null) PanoramicRegionPointsNeeded(this, ref panoramicPoints);
        }

        /// <summary>A 3-D shape has no frame of its own: it shows on any frame its own rule allows.</summary>
        public override bool IsVisible(FrameDescriptor desc)
        {
            // Thanks to the && order, CustomIsVisible is only asked about a visible shape and a
            // non-null descriptor.
            return Visible && desc != null && CustomIsVisible(desc);
        }

        public virtual void CustomPaint3D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, FrameDescriptor desc)
        {
        }

        public virtual bool IsOver2DPoint(Point pt, double zoom, out int ptIndex, FrameDescriptor desc)
        {
            ptIndex = -1;
            return false;
        }

        public bool IsOver2DPoint(Point pt, double zoom, FrameDescriptor desc)
        {
            int index;
            // Routes through the virtual overload, so an override of it also drives this one.
            return IsOver2DPoint(pt, zoom, out index, desc);
        }

        public virtual bool IsOver3DPoint(float[] pt, double zoom, out int ptIndex)
        {
            ptIndex = -1;
            return false;
        }

        public virtual bool IsOver(float[] pt, FrameDescriptor desc, out int ptIndex)
        {
            ptIndex = -1;
            return false;
        }

        public virtual bool IsOver(Point pt, FrameDescriptor desc)
        {
            int index;
            // Same routing: overriding IsOver(Point, out int, FrameDescriptor) changes this answer
            // too.
            return IsOver(pt, out index, desc);
        }

        public virtual bool IsOver(Point pt, out int ptIndex, FrameDescriptor desc)
        {
            ptIndex = -1;
            return false;
        }

        /// <summary>
        /// While drawing: one more 3-D point, up to MaxPoints; false when the shape is full.
        /// </summary>
        public bool AddPoint(float[] pt)
        {
            // n counts rows, that is points, not floats.
            int n = _points.GetLength(0);
            if (n >= _maxPoints) return false;
            float[,] pts = new float[n + 1, 3];
            // Array.Copy walks a 2-D array in row order, so n*3 elements are exactly the existing
            // rows.
            Array.Copy(_points, pts, n * 3);
            // Only pt[0] to pt[2] are read; pt needs at least three elements.
            for (int k = 0; k < 3; k++) pts[n, k] = pt[k];
            Points = pts;
            return true;
        }

        public void SetLastPoint(float[] pt)
        {
            // Needs at least one row: with none, n is -1 and the write throws.
            int n = _points.GetLength(0) - 1;
            for (int k = 0; k < 3; k++) _points[n, k] = pt[k];
            CustomSaveRegionPointsState();
        }

        public void MovePoint(int index, float[] pt)
        {
            // An index out of range throws. This raises FireEdited but not
            // CustomSaveRegionPointsState.
            for (int k = 0; k < 3; k++) _points[index, k] = pt[k];
            FireEdited();
        }

        public override void SaveCurrentRegionState()
        {
            // A float[,] holds values, so the clone is independent of later edits.
            _savedPoints = _points == null ? null : (float[,])_points.Clone();
        }

        public override bool RegionStateChanged()
        {
            // Length is rows times three, so equal lengths mean equal point counts.
            if (_savedPoints == null || _points == null || _savedPoints.Length != _points.Length) return true;
            for (int i = 0; i < _points.GetLength(0); i++)
                for (int k = 0; k < 3; k++)
                    if (_savedPoints[i, k] != _points[i, k]) return true;
            return false;
        }

        protected override void CustomWriteToXml(XmlDocument doc, XmlNode node)
        {
            XmlNode points = doc.CreateElement("Points");
            node.AppendChild(points);
            for (int i = 0; i < _points.GetLength(0); i++)
            {
                XmlNode point = doc.CreateElement("Point");
                // "R" writes the round-trip form, so float.Parse on load gives back the same
                // value.
                SetAttribute(doc, point, "X", _points[i, 0].ToString("R", Invariant));
                SetAttribute(doc, point, "Y", _points[i, 1].ToString("R", Invariant));
                SetAttribute(doc, point, "Z", _points[i, 2].ToString("R", Invariant));
                points.AppendChild(point);
            }
            CustomSave3DToXml(doc, node);
        }

        protected override void CustomLoadFromXml(XmlNode node)
        {
            XmlNodeList list = node.SelectNodes("Points/Point");
            float[,] pts = new float[list.Count, 3];
            for (int i = 0; i < list.Count; i++)
            {
                pts[i, 0] = float.Parse(Attribute(list[i], "X", "0"), Invariant);
                pts[i, 1] = float.Parse(Attribute(list[i], "Y", "0"), Invariant);
                pts[i, 2] = float.Parse(Attribute(list[i], "Z", "0"), Invariant);
            }
            // Set on the field, bypassing the Points setter and its hook.
            _points = pts;
            CustomLoad3DFromXML(node);
        }

        protected virtual void CustomLoad3DFromXML(XmlNode node)
        {
        }

        protected virtual void CustomSave3DToXml(XmlDocument doc, XmlNode node)
        {
        }
    }
}
