/*
 * Base of everything painted over (or as) a picture: size in picture pixels, voxel ratio, an
 * optional bitmap, and the mapping between picture and client coordinates:
 * client = (picture * zoom + pan) * voxel ratio + client origin.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public abstract class Layer : ILayer
    {
        private Size _size = new Size(0, 0);
        private SizeF _voxelSizeRatio = new SizeF(1f, 1f);
        private Bitmap _bitmap;
        private Point _location = new Point(0, 0);
        private bool _visible = true;
        private double _zoom = 1.0;

        public Size Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public SizeF VoxelSizeRatio
        {
            get { return _voxelSizeRatio; }
            set { _voxelSizeRatio = value; }
        }

        public Bitmap Bitmap
        {
            get { return _bitmap; }
            set { _bitmap = value; }
        }

        public Point Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public double Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }

        public virtual void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
        }

        /// <summary>
        /// Callers should go through PaintLayer rather than Paint, so that a hidden layer draws
        /// nothing while subclasses override only Paint.
        /// </summary>
        public void PaintLayer(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
            if (_visible) Paint(gr, clientRect, pan, zoom);
        }

        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Maps a picture point to client space. For example, point (10, 20), zoom 2, pan (5, 0),
        /// voxel ratio (1.5, 1) and client origin (100, 50) give x = (20 + 5) * 1.5 + 100 = 137.5
        /// and y = 40 * 1 + 50 = 90.
        /// </summary>
        protected PointF GetClient(PointF pt, Rectangle clientRect, PointF pan, double zoom)
        {
            return new PointF((float)((pt.X * zoom + pan.X) * _voxelSizeRatio.Width + clientRect.X),
                              (float)((pt.Y * zoom + pan.Y) * _voxelSizeRatio.Height + clientRect.Y));
        }

        /// <summary>
        /// Inverse of GetClient, truncated to whole pixels by the int cast. Client (137, 90) with
        /// the settings of the GetClient example gives ((37 / 1.5) - 5) / 2 ≈ 9.8, so x = 9 and y =
        /// 20.
        /// </summary>
        protected Point GetReal(Point pt, Rectangle clientRect, PointF pan, double zoom)
        {
            return new Point((int)(((pt.X - clientRect.X) / _voxelSizeRatio.Width - pan.X) / zoom),
                             (int)(((pt.Y - clientRect.Y) / _voxelSizeRatio.Height - pan.Y) / zoom));
        }
    }
}
