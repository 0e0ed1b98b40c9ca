/*
 * Draws each point of a frame's point list as a red-filled, purple-outlined ellipse over the
 * picture. On every Paint the layer asks its NeedBBInfo handler for the points and an ellipse size
 * in voxels, passing FrameNumber, and keeps nothing between paints, so the handler's answer alone
 * decides what is drawn. VoxelSizeRatio scales that size per axis and zoom scales it to the
 * screen.
 */
using System.Drawing;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.UI.Layers
{
        public class BBLayer : Layer
        {
            #region Private Members
            /// <summary>
            /// The frame number handed to the NeedBBInfo handler on each Paint; FrameNumber reads
            /// and writes it.
            /// </summary>
            int _frameNuumber = 0;
            #endregion
            #region Public Members
            public event BBInfoDelegate NeedBBInfo;
            #endregion
            #region Public Properties
            public int FrameNumber
            {
                get { return _frameNuumber; }
                set { _frameNuumber = value; }
            }

            /// <summary>
            /// Per-axis factor from voxels to picture units; left at its default of zero width and
            /// height, every ellipse is drawn with zero size.
            /// </summary>
            private SizeF _voxelSizeRatio;
            public SizeF VoxelSizeRatio
            {
                get { return _voxelSizeRatio; }
                set { _voxelSizeRatio = value; }
            }
            #endregion
            #region Public Methods
            public override void Paint(System.Drawing.Graphics gr, System.Drawing.Rectangle clientRectangle, PointF pan, double zoom)
            {
                // With no handler attached, bb stays empty and thicknessPoints stays 0, so the
                // size check below returns.
                COORD_SINGLE[] bb = new COORD_SINGLE[0];
                int thicknessPoints = 0;
                if (NeedBBInfo != null) NeedBBInfo(ref bb, ref thicknessPoints, _frameNuumber);
                // A one-element array returns here; an empty array has upper bound -1 and passes,
                // but the loop below then runs no times.
                if (bb.GetUpperBound(0) == 0) return;
                if (thicknessPoints == 0) return;

                // Starts at index 1, so bb[0] is never drawn.
                for (int i = 1; i <= bb.GetUpperBound(0); i++)
                {
                    PointF point = this.GetClient(new PointF(bb[i].x, bb[i].y), clientRectangle, pan, zoom);

                    // Zoom exactly 1.6 falls through to the last branch.
                    // Below 0.6 the ellipse is centred on the point.
                    if (zoom < 0.6)
                    {
                        using (Pen pen = new Pen(Color.Purple, 1)) gr.DrawEllipse(pen, point.X - (float)(thicknessPoints * _voxelSizeRatio.Width * zoom / 2), point.Y - (float)(thicknessPoints * _voxelSizeRatio.Height * zoom / 2), (float)(thicknessPoints * _voxelSizeRatio.Width * zoom), (float)(thicknessPoints * _voxelSizeRatio.Height * zoom));
                        gr.FillEllipse(Brushes.Red, point.X - (float)(thicknessPoints * _voxelSizeRatio.Width * zoom / 2), point.Y - (float)(thicknessPoints * _voxelSizeRatio.Height * zoom / 2), (float)(thicknessPoints * _voxelSizeRatio.Width * zoom), (float)(thicknessPoints * _voxelSizeRatio.Height * zoom));
                    }
                    else if (zoom >= 0.6 && zoom < 1.6)
                    {
                        // thicknessPoints / 2 is integer division: for 5 the ellipse starts 2
                        // units left of the point and is 5 wide, so it reaches 3 units to the
                        // right.
                        using (Pen pen = new Pen(Color.Purple, 1)) gr.DrawEllipse(pen, point.X - (float)((thicknessPoints / 2) * _voxelSizeRatio.Width*zoom), point.Y - (float)((thicknessPoints / 2) * _voxelSizeRatio.Height*zoom), (float)(thicknessPoints * _voxelSizeRatio.Width*zoom), (float)(thicknessPoints * _voxelSizeRatio.Height*zoom));
                        gr.FillEllipse(Brushes.Red, point.X - (float)((thicknessPoints / 2) * _voxelSizeRatio.Width*zoom), point.Y - (float)((thicknessPoints / 2) * _voxelSizeRatio.Height*zoom), (float)(thicknessPoints * _voxelSizeRatio.Width*zoom), (float)(thicknessPoints * _voxelSizeRatio.Height*zoom));
                    }
                    else
                    {
                        // From zoom 1.6 up the ellipse is one unit wider than thicknessPoints: for
                        // 4 it starts 2 units left of the point and is 5 wide.
                        using (Pen pen = new Pen(Color.Purple, 1)) gr.DrawEllipse(pen, point.X - (float)((thicknessPoints / 2) * _voxelSizeRatio.Width*zoom), point.Y - (float)((thicknessPoints / 2) * _voxelSizeRatio.Height*zoom), (float)((thicknessPoints + 1) * _voxelSizeRatio.Width*zoom), (float)((thicknessPoints + 1) * _voxelSizeRatio.Height*zoom));
                        gr.FillEllipse(Brushes.Red, point.X - (float)((thicknessPoints / 2) * _voxelSizeRatio.Width*zoom), point.Y - (float)((thicknessPoints / 2) * _voxelSizeRatio.Height*zoom), (float)((thicknessPoints + 1) * _voxelSizeRatio.Width*zoom), (float)((thicknessPoints + 1) * _voxelSizeRatio.Height*zoom));
                    }
                }
            }
            #endregion
        }
}
