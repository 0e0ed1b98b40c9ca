/*
 * The shapes of one frame as the user works on them with the current tool: a press with a shape
 * tool creates a shape (a Nerve through a 3-D point) whose last point follows the mouse; each
 * release adds a following point until the shape has its maximum, and a double click ends a
 * many-point shape;
 * pressing a control point of a shape edits that point, pressing the shape moves it; a right
 * press reports the shape under the mouse. Paints the shapes that belong to the frame and
 * forwards the events of the shape list.
 */
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.UI.Layers
{
    /// <summary>
    /// The mouse handlers do nothing until Regions is set: while it is null, they return false or
    /// return at once.
    /// </summary>
    public class RegionsLayer : Layer
    {
        /// <summary>
        /// The handlers below forward the events of the shape list under the same names. The layer
        /// itself raises RightClicked, RegionAction, ChangeTextRegionCaption and RefreshDisplay.
        /// </summary>
        public event RegionDelegate SelectionChanged;
        public event RegionDelegate Moved;
        public event RegionDelegate Edited;
        public event RegionDelegate Added;
        public event RegionDelegate Completed;
        public event RegionDelegate Removed;
        public event RegionDelegate ColorChanged;
        public event RegionDelegate NameChanged;
        public event RegionDelegate ChangeTextRegionCaption;
        public event RegionDelegate ActionCompleted;
        public event RegionDelegate RefreshDisplay;
        public event RegionPointDelegate RightClicked;
        public event RegionPictureDataDelegate PictureDataNeeded;
        public event RegionPictureWidthDelegate PictureWidthNeeded;
        public event ParentRegionIDDelegate ParentRegionIDNeeded;
        public event Region3DPanoramicPointsDelegate PanoramicPointsNeeded;
        public event RegionFrameNuberDelegate SetFrameNumber;
        public event RegionActionDelegate RegionAction;
        public event RegionPictureRectangleDelegate PictureRectangleNeeded;

        private Regions _regions;
        /// <summary>
        /// This is the shape the mouse works on. Creating a shape, pressing on a shape with either
        /// button, or double-clicking a textual shape sets it. It is cleared only when the shape
        /// list reports that this shape was removed.
        /// </summary>
        private Region _currentRegion;
        private FrameDescriptor _frameDesc;
        /// <summary>
        /// The default is the original pixel size in both axes. Each shape the layer creates
        /// receives this value.
        /// </summary>
        private SizeF _pixelSize = new SizeF(Picture.OriginalPixelSize, Picture.OriginalPixelSize);
        /// <summary>
        /// Each move offset is measured from this press position, not from the previous mouse
        /// position.
        /// </summary>
        private Point _downPoint;
        /// <summary>
        /// This is the control point under the press, or -1 when the press was on a shape's body.
        /// FinishAction resets it.
        /// </summary>
        private int _editIndex = -1;
        /// <summary>
        /// It is set by a left press and cleared by a left release. A point is only edited, or a
        /// shape moved, while it is set.
        /// </summary>
        private bool _buttonDown;

        public RegionsLayer(FrameDescriptor desc)
        {
            // The layer keeps its own copy, so later changes to the caller's descriptor do not
            // change which shapes it shows.
            _frameDesc = new FrameDescriptor();
            _frameDesc.Copy(desc);
        }

        public Regions Regions
        {
            get { return _regions; }
            set
            {
                // The layer unsubscribes from the old list before taking the new one, so the old
                // list's events stop reaching it. Assigning the same list again unsubscribes and
                // subscribes again, which still leaves one subscription.
                if (_regions != null) Subscribe(_regions, false);
                _regions = value;
                if (_regions != null) Subscribe(_regions, true);
            }
        }

        public Region CurrentRegion
        {
            get { return _currentRegion; }
        }

        public FrameDescriptor FrameDesc
        {
            get { return _frameDesc; }
        }

        public SizeF PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; }
        }

        #region mouse

        public bool HandleMouseDown(PointF pt, MouseButtons button, Tool tool)
        {
            if (_regions == null) return false;
            // The cast truncates toward zero.
            Point p = new Point((int)pt.X, (int)pt.Y);
            _downPoint = p;

            if (button == MouseButtons.Right)
            {
                // A right press writes the edit index directly. When nothing is under the press,
                // the method returns false so the caller can handle the click.
                Region hit = HitTest(p, out _editIndex);
                if (hit == null) return false;
                _currentRegion = hit;
                if (RightClicked != null) RightClicked(hit, p);
                return true;
            }
            if (button != MouseButtons.Left) return false;
            _buttonDown = true;

            // a shape still being drawn: its following point is placed here
            if (_currentRegion != null && _currentRegion.RegState == RegionState.Creating)
            {
                // During creation, a press only moves the last point to the press position. The
                // following point is added on release.
                SetLastPoint(_currentRegion, p);
                return true;
            }

            int index;
            // The hit test comes before creation, so a press on an existing shape edits or moves
            // it even when a shape tool is chosen.
            Region reg = HitTest(p, out index);
            if (reg != null)
            {
                _currentRegion = reg;
                _editIndex = index;
                _regions.ExclusiveSelect(reg);
                // A control point under the press means Editing, and the body means Moving. 2-D
                // shapes enter the state through StartAction, while other shapes only have their
                // state set.
                RegionState state = index >= 0 ? RegionState.Editing : RegionState.Moving;
                if (reg is Region2D) ((Region2D)reg).StartAction(state);
                else reg.RegState = state;
                if (RegionAction != null) RegionAction(reg, state);
                return true;
            }

            if (!Tools.IsRegion(tool)) return false;
            return CreateRegion(tool, pt);
        }

        public bool HandleMouseMove(Point pt, MouseButtons button, Tool tool, ref CursorPosition pos)
        {
            if (_regions == null) return false;
            Region reg = _currentRegion;
            // While a shape is being created, its last point follows the mouse whether or not a
            // button is down.
            if (reg != null && reg.RegState == RegionState.Creating)
            {
                SetLastPoint(reg, pt);
                pos = CursorPosition.RegionEditProgress;
                FireRefresh(reg);
                return true;
            }
            if (reg != null && _buttonDown && button == MouseButtons.Left)
            {
                if (reg.RegState == RegionState.Editing && _editIndex >= 0)
                {
                    // For a 3-D shape, the screen point is converted on this layer's frame before
                    // it is moved.
                    if (reg is Region3D) ((Region3D)reg).MovePoint(_editIndex, To3D(pt));
                    else ((Region2D)reg).MovePoint(_editIndex, pt);
                    pos = CursorPosition.RegionEditProgress;
                    return true;
                }
                // Only 2-D shapes can be moved. A 3-D shape in Moving state falls through to the
                // hover test below.
                if (reg.RegState == RegionState.Moving && reg is Region2D)
                {
                    // Example: a press at (100,50) and the mouse at (110,45) give an offset of
                    // (10,-5).
                    Point offset = new Point(pt.X - _downPoint.X, pt.Y - _downPoint.Y);
                    if (reg is TMJ) ((TMJ)reg).Move(offset);
                    else ((Region2D)reg).MoveRegion(offset);
                    pos = CursorPosition.RegionMovingProgress;
                    return true;
                }
            }

            int index;
            // When no press is in progress, the method only reports what lies under the mouse, so
            // the caller can choose the cursor.
            Region over = HitTest(pt, out index);
            if (over != null)
            {
                pos = index >= 0 ? CursorPosition.OverRegionPoint : CursorPosition.OverRegion;
                return true;
            }
            if (Tools.IsRegion(tool))
            {
                pos = CursorPosition.RegionPrepareToCreate;
                return true;
            }
            return false;
        }

        public void HandleMouseUp(Point pt, MouseButtons button, Tool tool)
        {
            // A right release changes nothing, and the current shape keeps its state.
            if (button != MouseButtons.Left) return;
            _buttonDown = false;
            Region reg = _currentRegion;
            if (reg == null) return;

            // Tracing a shape under creation on release: with MaxPoints points it completes. If
            // the last point still equals the one before (the mouse has not moved since a point
            // was added), nothing is added, so repeated clicks in place add one point. Otherwise a
            // point is appended at the release position, and later moves drag it.
            if (reg.RegState == RegionState.Creating)
            {
                // full: done; else a following point that the mouse moves until the next press (the
                // last point already follows it while it still repeats the one before)
                if (PointCount(reg) >= reg.MaxPoints) Complete(reg);
                else if (LastPointRepeated(reg)) return;
                else if (reg is Region3D) ((Region3D)reg).AddPoint(To3D(pt));
                else ((Region2D)reg).AddPoint(pt);
                return;
            }
            // Releases that end editing or moving always finish as Completed. A shape in any other
            // state is left alone.
            if (reg.RegState == RegionState.Editing || reg.RegState == RegionState.Moving)
                FinishAction(reg, RegionState.Completed);
        }

        public void HandleMouseDoubleClick(Point pt, MouseButtons button, Tool tool)
        {
            if (button != MouseButtons.Left) return;
            Region reg = _currentRegion;
            if (reg != null && reg.RegState == RegionState.Creating)
            {
                // A double click ends the shape even when it has fewer than MaxPoints points.
                DropRepeatedLastPoint(reg);
                Complete(reg);
                return;
            }
            int index;
            Region over = HitTest(pt, out index);
            // When nothing is being created, only a textual shape reacts to a double click, and it
            // becomes the current shape.
            if (over is TextualRegion)
            {
                _currentRegion = over;
                if (ChangeTextRegionCaption != null) ChangeTextRegionCaption(over);
            }
        }

        #endregion

        public override void Paint(Graphics gr, Rectangle clientRect, PointF pan, double zoom)
        {
            // The zoom is stored so that HitTest uses the zoom of the last paint.
            Zoom = zoom;
            if (_regions == null) return;
            Point p = new Point((int)pan.X, (int)pan.Y);
            // Shapes are painted in list order, so later ones lie on top. HitTest walks the list
            // backwards for the same reason.
            foreach (Region reg in _regions.List)
            {
                if (!reg.IsVisible(_frameDesc)) continue;
                if (reg is Region2D) ((Region2D)reg).Paint2D(gr, clientRect, p, zoom);
                else if (reg is Region3D) ((Region3D)reg).CustomPaint3D(gr, clientRect, p, zoom, _frameDesc);
            }
        }

        #region helpers

        private bool CreateRegion(Tool tool, PointF pt)
        {
            // The parent id stays empty when no handler sets it.
            string parentID = "";
            if (ParentRegionIDNeeded != null) ParentRegionIDNeeded(ref parentID);
            FrameDescriptor desc = new FrameDescriptor();
            desc.Copy(_frameDesc);

            Region reg;
            if (tool == Tool.Nerve)
            {
                // A Nerve starts at the press converted to a 3-D point on this frame. Without such
                // a point, nothing is created.
                float[] pt3D = To3D(new Point((int)pt.X, (int)pt.Y));
                if (pt3D == null) return false;
                reg = Regions.CreateRegionByTool(tool, pt3D, desc, parentID, _pixelSize);
            }
            else
                reg = _regions.CreateRegionByTool(tool, pt, desc, parentID, _pixelSize);
            if (reg == null) return false;

            // The Creating state makes later mouse moves drag the shape's last point.
            reg.RegState = RegionState.Creating;
            _regions.Add(reg);
            _regions.ExclusiveSelect(reg);
            _currentRegion = reg;
            if (RegionAction != null) RegionAction(reg, RegionState.Creating);
            return true;
        }

        private void Complete(Region reg)
        {
            // The shape's own completion event fires before the action is finished. A textual
            // shape then asks for its caption.
            reg.FireCompleted();
            FinishAction(reg, RegionState.Completed);
            if (reg is TextualRegion && ChangeTextRegionCaption != null) ChangeTextRegionCaption(reg);
        }

        private void FinishAction(Region reg, RegionState state)
        {
            // Clearing the edit index means the next press starts with no control point held.
            reg.FireActionFinished(state);
            _editIndex = -1;
            if (RegionAction != null) RegionAction(reg, state);
        }

        private void SetLastPoint(Region reg, Point pt)
        {
            if (reg is Region3D) ((Region3D)reg).SetLastPoint(To3D(pt));
            else ((Region2D)reg).SetLastPoint(pt);
        }

        private static int PointCount(Region reg)
        {
            // The points of a 3-D shape are the rows of an n×3 array, so the count is the length
            // of the first dimension.
            if (reg is Region3D) return ((Region3D)reg).Points.GetLength(0);
            return ((Region2D)reg).Points.Length;
        }

        /// <summary>
        /// The release before a double click left a following point on the last one; it goes
        /// before the shape is ended.
        /// </summary>
        private static void DropRepeatedLastPoint(Region reg)
        {
            // This does nothing at two points or fewer, so a shape is never cut below two points.
            if (PointCount(reg) <= 2 || !LastPointRepeated(reg)) return;
            if (reg is Region2D)
            {
                Region2D reg2D = (Region2D)reg;
                // Example: points A,B,C,C become A,B,C.
                Point[] fewer = new Point[reg2D.Points.Length - 1];
                System.Array.Copy(reg2D.Points, fewer, fewer.Length);
                reg2D.Points = fewer;
            }
            else if (reg is Region3D)
            {
                Region3D reg3D = (Region3D)reg;
                // Array.Copy reads a 2-D array row by row, so copying (n-1)*3 elements takes every
                // row but the last. With 4 points, that is 9 values.
                float[,] fewer = new float[reg3D.Points.GetLength(0) - 1, 3];
                System.Array.Copy(reg3D.Points, fewer, fewer.Length);
                reg3D.Points = fewer;
            }
        }

        private static bool LastPointRepeated(Region reg)
        {
            int n = PointCount(reg);
            // A single point has nothing before it to repeat.
            if (n < 2) return false;
            if (reg is Region2D)
            {
                Point[] pts = ((Region2D)reg).Points;
                return pts[n - 1] == pts[n - 2];
            }
            float[,] p = ((Region3D)reg).Points;
            // All three coordinates are compared for exact equality.
            return p[n - 1, 0] == p[n - 2, 0] && p[n - 1, 1] == p[n - 2, 1] && p[n - 1, 2] == p[n - 2, 2];
        }

        private float[] To3D(Point pt)
        {
            float[] pt3D;
            _regions.ConvertPointTo3D(pt, _frameDesc, out pt3D);
            return pt3D;
        }

        /// <summary>
        /// The top-most shape of the frame under the point; index is the control point under it,
        /// or -1.
        /// </summary>
        private Region HitTest(Point pt, out int index)
        {
            index = -1;
            double zoom = Zoom;
            // Walking from the end finds the shape that was painted last, which is the one on top.
            for (int i = _regions.List.Count - 1; i >= 0; i--)
            {
                Region reg = _regions.List[i];
                if (!reg.IsVisible(_frameDesc)) continue;
                Region2D reg2D = reg as Region2D;
                if (reg2D != null)
                {
                    // Control points are tested before the body, so a press on a point edits the
                    // shape instead of moving it. The index is reset to -1 after a missed point
                    // test because the out value may have been set.
                    if (reg2D.IsOverControlPoint(pt, zoom, out index)) return reg;
                    index = -1;
                    if (reg2D.IsOver(pt)) return reg;
                    continue;
                }
                Region3D reg3D = reg as Region3D;
                if (reg3D != null)
                {
                    if (reg3D.IsOver2DPoint(pt, zoom, out index, _frameDesc)) return reg;
                    index = -1;
                    if (reg3D.IsOver(pt, _frameDesc)) return reg;
                }
            }
            return null;
        }

        private void FireRefresh(Region reg)
        {
            if (RefreshDisplay != null) RefreshDisplay(reg);
        }

        private void Subscribe(Regions regions, bool add)
        {
            if (add)
            {
                regions.Added += OnAdded;
                regions.Edited += OnEdited;
                regions.Moved += OnMoved;
                regions.SelectionChanged += OnSelectionChanged;
                regions.Completed += OnCompleted;
                regions.Removed += OnRemoved;
                regions.ColorChanged += OnColorChanged;
                regions.NameChanged += OnNameChanged;
                regions.ActionCompleted += OnActionCompleted;
                regions.RefreshDisplay += OnRefreshDisplay;
                regions.PictureDataNeeded += OnPictureDataNeeded;
                regions.PictureWidthNeeded += OnPictureWidthNeeded;
                regions.PanoramicPointsNeeded += OnPanoramicPointsNeeded;
                regions.PictureRectangleNeeded += OnPictureRectangleNeeded;
            }
            else
            {
                regions.Added -= OnAdded;
                regions.Edited -= OnEdited;
                regions.Moved -= OnMoved;
                regions.SelectionChanged -= OnSelectionChanged;
                regions.Completed -= OnCompleted;
                regions.Removed -= OnRemoved;
                regions.ColorChanged -= OnColorChanged;
                regions.NameChanged -= OnNameChanged;
                regions.ActionCompleted -= OnActionCompleted;
                regions.RefreshDisplay -= OnRefreshDisplay;
                regions.PictureDataNeeded -= OnPictureDataNeeded;
                regions.PictureWidthNeeded -= OnPictureWidthNeeded;
                regions.PanoramicPointsNeeded -= OnPanoramicPointsNeeded;
                regions.PictureRectangleNeeded -= OnPictureRectangleNeeded;
            }
        }

        private void OnAdded(Region reg) { if (Added != null) Added(reg); }
        private void OnEdited(Region reg) { if (Edited != null) Edited(reg); }
        private void OnMoved(Region reg) { if (Moved != null) Moved(reg); }
        private void OnSelectionChanged(Region reg) { if (SelectionChanged != null) SelectionChanged(reg); }
        private void OnCompleted(Region reg) { if (Completed != null) Completed(reg); }
        private void OnColorChanged(Region reg) { if (ColorChanged != null) ColorChanged(reg); }
        private void OnNameChanged(Region reg) { if (NameChanged != null) NameChanged(reg); }
        private void OnActionCompleted(Region reg) { if (ActionCompleted != null) ActionCompleted(reg); }
        private void OnRefreshDisplay(Region reg) { if (RefreshDisplay != null) RefreshDisplay(reg); }

        private void OnRemoved(Region reg)
        {
            // Forgetting the removed shape keeps later mouse events from acting on it.
            if (reg == _currentRegion) _currentRegion = null;
            if (Removed != null) Removed(reg);
        }

        private void OnPictureDataNeeded(Region reg, ref ushort[,] data)
        {
            // the pixels a shape measures are those of its own frame's picture
            if (PictureDataNeeded != null && reg.FrameDesc.IsEqual(_frameDesc)) PictureDataNeeded(reg, ref data);
        }

        private void OnPictureWidthNeeded(Region reg, ref int width)
        {
            // Unlike the picture data, the width request is passed on for any shape, whatever its
            // frame.
            if (PictureWidthNeeded != null) PictureWidthNeeded(reg, ref width);
        }

        private void OnPanoramicPointsNeeded(Region reg, ref float[,] points)
        {
            if (PanoramicPointsNeeded != null) PanoramicPointsNeeded(reg, ref points);
        }

        private void OnPictureRectangleNeeded(out Rectangle rect)
        {
            // The out value must be assigned even when no handler is attached, so it starts as an
            // empty rectangle.
            rect = new Rectangle();
            if (PictureRectangleNeeded != null) PictureRectangleNeeded(out rect);
        }

        #endregion
    }
}
