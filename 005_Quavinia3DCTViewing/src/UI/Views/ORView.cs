/*
 * The grid ("OR") view: NumAllPictures ordinals (1-based) shown as a Rows x Columns grid of
 * pictures, from the ordinal FirstVisible on, every PictureStep-th one. For each cell the host
 * answers FrameDescAndViewStateNeeded (which frame the ordinal names) and PictureNeeded (its
 * picture); ORPicture is the cell. A click on a cell's corner mark selects it (into the study's
 * selection through SelectionChanged when DisplaySelection, else into SelectedPictures), a click
 * elsewhere marks it (MarkedPicture); window/level and pan follow the current tool, the wheel and
 * the scroll bar page through the ordinals, region tools draw on the cell's regions layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.ORView;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Quavinia._3DCT.Viewing.UI.Layers;
using static Quavinia._3DCT.Viewing.Entity.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// Shows a pageable grid of pictures: RefreshPictures turns FirstVisible, PictureStep, Rows and
    /// Columns into a list of cells, LoadCell fills each cell through the host's
    /// FrameDescAndViewStateNeeded and PictureNeeded handlers, and OnPaint draws them using
    /// CellRect for placement and GetCellView for fit, zoom and pan. The single ViewState in
    /// _viewStateDesc is shared by every cell. Its zoom and pan always apply to all cells, and its
    /// window, level, MIP and slab step are copied into each cell unless SeparateViewState is set.
    /// Mouse handlers use CellAt and PictureAt to map client points back to a cell and to picture
    /// coordinates, which region tools need. Both picture handlers must be attached before pictures
    /// are loaded, or the cells stay empty.
    /// </summary>
    public class ORView : BaseViewCtrl
    {
        /// <summary>
        /// Asked during a window/level drag whether the picture is a projection, which changes how
        /// WinLev maps mouse movement.
        /// </summary>
        public event RefBoolDelegate CheckProjection;
        /// <summary>
        /// Consulted by IsSelected only when DisplaySelection is true, so the host owns the
        /// selection state then.
        /// </summary>
        public event IsSelectedORDelegate CheckSelection;
        public event BaseDelegate CurrentToolChanged;
        public event BaseDelegate MarkedPictureChanged;
        public event BaseDelegate WindowLevelChanged;
        public event SelectedPicFrameDescAndViewStateNeeded FrameDescAndViewStateNeeded;
        public event ViewTypeWLDelegate NeedDefaultWindowLevel;
        public event Ref2StringDelegate NeedInfo;
        public event PictureViewStateDelegate NeedPictureViewState;
        public event ParentRegionIDDelegate ParentRegionIDNeeded;
        public event PictureNeededDelegate PictureNeeded;
        public event SwitchOrSelectionDelegate SelectedCSPictureChanged;
        public event SwitchOrSelectionDelegate SelectionChanged;
        public event SliceThicknessChangedDelegate SliceThicknessChanged;

        /// <summary>
        /// Side in pixels of the selection box drawn in each cell's top-right corner.
        /// </summary>
        private const int MarkSize = 10;
        /// <summary>
        /// Pixels taken off each cell's width and height, split across both sides: with 2, each
        /// cell is inset by 1 pixel, leaving a 2-pixel gap between neighbours.
        /// </summary>
        private const int CellGap = 2;

        private VScrollBar scroll = new VScrollBar();
        /// <summary>
        /// Cells currently on screen, in display order; index i of this list always pairs with
        /// CellRect(i).
        /// </summary>
        private List<ORPicture> _cells = new List<ORPicture>();
        private ViewState _viewStateDesc = new ViewState();
        /// <summary>
        /// Local selection as ordinals, used only when DisplaySelection is false; clicks keep it
        /// sorted.
        /// </summary>
        private List<int> _selectedPictures = new List<int>();
        private Quavinia._3DCT.Viewing.Entity.Regions.Regions _regions;
        private Tool _currentTool = Tool.Pan;
        /// <summary>
        /// Ordinals are 1-based; _markedPicture is -1 when nothing is marked.
        /// </summary>
        private int _columns = 3, _rows = 3, _firstVisible = 1, _numAllPictures, _pictureStep = 1, _markedPicture = -1;
        private float _pitch = 0.4f, _thickness = 0.4f, _startValue = 1f, _step = 1f;
        /// <summary>
        /// Used to derive the slab step from Thickness and as the fallback pixel size for region
        /// layers on cells without a picture.
        /// </summary>
        private SizeF _pixelSize = new SizeF(Picture.OriginalPixelSize, Picture.OriginalPixelSize);
        /// <summary>
        /// Drag state captured in OnMouseDown, so later moves are measured against the values at
        /// the moment of the press.
        /// </summary>
        private ORPicture _downCell;
        private Point _downPoint;
        private PointF _panStart;
        private int _windowStart, _levelStart;
        private bool _dragged, _regionAction;

        /// <summary>
        /// Double buffering with user painting keeps the grid from flickering; the scroll bar is
        /// docked right, and GridRect leaves room for it while it is visible.
        /// </summary>
        public ORView()
        {
            BackColor = Color.Black;
            ForeColor = Color.Yellow;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            scroll.Dock = DockStyle.Right;
            scroll.Minimum = 0;
            scroll.SmallChange = 1;
            scroll.Scroll += new ScrollEventHandler(scroll_Scroll);
            Controls.Add(scroll);
            MouseWheel += new MouseEventHandler(ORView_MouseWheel);
        }

        #region Properties
        public bool DisplayDistance { get; set; }
        /// <summary>
        /// When true, selection is read through CheckSelection and reported through
        /// SelectionChanged; when false, it lives in SelectedPictures.
        /// </summary>
        public bool DisplaySelection { get; set; } = true;
        public bool Editable { get; set; } = true;
        public bool FixedDimensions { get; set; }
        public bool FixedRows { get; set; }
        public bool MarkCenter { get; set; }
        /// <summary>
        /// When false, neither the scroll bar nor the wheel moves FirstVisible.
        /// </summary>
        public bool HandleScrollEvent { get; set; } = true;
        public bool Selectable { get; set; } = true;
        /// <summary>
        /// When true, each picture keeps the window, level, MIP and slab step its host supplies,
        /// and SetWindowLevel does not recolour the cells.
        /// </summary>
        public bool SeparateViewState { get; set; }
        public bool ShowInfo { get; set; } = true;
        public bool ShowOverlay { get; set; } = true;
        public bool ShowPatientInfo { get; set; }
        public bool ShowRegions { get; set; }
        public bool ShowZoom { get; set; }
        public bool RoundPicNumberDisplay { get; set; }
        public ORDataSet DataSet { get; set; }
        public Color MarkColor { get; set; } = Color.Red;

        public int Columns
        {
            get { return _columns; }
            // Clamped to at least 1; Relayout may then recompute Rows from the new cell width.
            set { _columns = Math.Max(1, value); Relayout(); }
        }

        public int Rows
        {
            get { return _rows; }
            // Relayout recomputes rows from the control size unless FixedDimensions or FixedRows
            // is set, so the value set here holds only in those cases.
            set { _rows = Math.Max(1, value); Relayout(); }
        }

        /// <summary>The first ordinal shown (0 reads as 1).</summary>
        public int FirstVisible
        {
            get { return _firstVisible; }
            // RefreshPictures resets it to 1 when it lies beyond NumAllPictures.
            set { _firstVisible = Math.Max(1, value); RefreshPictures(); }
        }

        public int NumPictures
        {
            get { return _cells.Count; }
            // Ignores the value; the count comes from the grid size and the ordinals that remain.
            set { }
        }

        public int NumAllPictures
        {
            get { return _numAllPictures; }
            // Negative counts become 0, which leaves the grid empty.
            set { _numAllPictures = Math.Max(0, value); RefreshPictures(); }
        }

        public int PictureStep
        {
            get { return _pictureStep; }
            set { _pictureStep = Math.Max(1, value); RefreshPictures(); }
        }

        /// <summary>The marked (current) ordinal, -1 for none.</summary>
        public int MarkedPicture
        {
            get { return _markedPicture; }
            // Only repaints; MarkedPictureChanged is raised for mouse clicks alone.
            set { _markedPicture = value; Invalidate(); }
        }

        public float Pitch
        {
            get { return _pitch; }
            set { _pitch = value; }
        }

        /// <summary>Slab thickness in mm; the pictures are combined over that many voxels.</summary>
        public float Thickness
        {
            get { return _thickness; }
            set
            {
                _thickness = value;
                // Slab step = thickness over pixel width, rounded and at least 1: 1.2 mm at 0.4 mm
                // gives 3; 0.1 mm gives 0, raised to 1; a zero pixel width gives 1.
                int stepCount = _pixelSize.Width > 0 ? (int)Math.Round(value / _pixelSize.Width) : 1;
                _viewStateDesc.SliceThicknessStep = Math.Max(1, stepCount);
                RefreshPictures();
            }
        }

        /// <summary>Distance of ordinal 1 and between ordinals, shown when DisplayDistance.</summary>
        public float StartValue
        {
            get { return _startValue; }
            set { _startValue = value; }
        }

        public float Step
        {
            get { return _step; }
            set { _step = value; }
        }

        public SizeF PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; }
        }

        public Tool CurrentTool
        {
            get { return _currentTool; }
            set
            {
                // CurrentToolChanged fires only on an actual change, so setting the same tool
                // again is silent.
                bool changed = value != _currentTool;
                _currentTool = value;
                if (changed && CurrentToolChanged != null) CurrentToolChanged();
            }
        }

        public Quavinia._3DCT.Viewing.Entity.Regions.Regions Regions
        {
            get { return _regions; }
            set { _regions = value; RefreshPictures(); }
        }

        public ViewState ViewStateDesc
        {
            get { return _viewStateDesc; }
            // Null is replaced by a fresh ViewState, so _viewStateDesc is never null.
            set { _viewStateDesc = value ?? new ViewState(); RefreshPictures(); }
        }

        public List<int> SelectedPictures
        {
            // Both directions copy the list, so callers can't alter the view's selection without
            // going through the setter.
            get { return new List<int>(_selectedPictures); }
            set { _selectedPictures = value == null ? new List<int>() : new List<int>(value); Invalidate(); }
        }

        /// <summary>The ordinals in the grid now.</summary>
        public List<int> DisplayedPictures
        {
            get
            {
                List<int> list = new List<int>();
                foreach (ORPicture cell in _cells) list.Add(cell.OrdinalNumber);
                return list;
            }
        }
        #endregion

        #region Pictures
        public void AddPicture()
        {
            AddPictures(1);
        }

        public void AddPictures(int count)
        {
            // New ordinals are appended after the last one; existing ordinals keep their numbers.
            _numAllPictures += count;
            RefreshPictures();
        }

        public void RemovePicture(int ordinal)
        {
            // Ordinals above the removed one shift down by one, so the local selection is
            // renumbered: {2, 5, 7} minus 5 becomes {2, 6}.
            if (ordinal < 1 || ordinal > _numAllPictures) return;
            _numAllPictures--;
            _selectedPictures.Remove(ordinal);
            for (int i = 0; i < _selectedPictures.Count; i++)
                if (_selectedPictures[i] > ordinal) _selectedPictures[i]--;
            RefreshPictures();
        }

        public void RefreshPictures()
        {
            RefreshPictures(true, true);
        }

        /// <summary>
        /// Rebuilds the cells from FirstVisible; reload asks the host for the pictures again,
        /// redraw repaints.
        /// </summary>
        public void RefreshPictures(bool reload, bool redraw)
        {
            // Upper bound on cells; fewer are made when the ordinals run out.
            int count = _rows * _columns;
            // Jumps back to the start when FirstVisible lies past the end; Max(1, …) keeps it at 1
            // when there are no pictures.
            if (_firstVisible > Math.Max(1, _numAllPictures)) _firstVisible = 1;
            List<ORPicture> old = _cells;
            _cells = new List<ORPicture>();
            for (int i = 0; i < count; i++)
            {
                // Example: FirstVisible 4, step 2 and a 3 x 3 grid give ordinals 4, 6, …, 20,
                // stopping early at NumAllPictures.
                int ordinal = _firstVisible + i * _pictureStep;
                if (ordinal > _numAllPictures) break;
                // Without reload, a cell that already holds a picture for this ordinal is reused,
                // so a resize or scroll doesn't ask the host again.
                ORPicture cell = old.Find(c => c.OrdinalNumber == ordinal && c.Picture != null);
                if (cell == null || reload)
                    cell = LoadCell(ordinal);
                _cells.Add(cell);
            }
            // Cells that left the grid get Refresh called.
            foreach (ORPicture cell in old)
                if (!_cells.Contains(cell)) cell.Refresh();
            UpdateScroll();
            if (redraw) Invalidate();
        }

        private ORPicture LoadCell(int ordinal)
        {
            ORPicture cell = new ORPicture();
            cell.OrdinalNumber = ordinal;
            // Without both handlers the cell keeps only its ordinal and is painted with no
            // picture.
            if (FrameDescAndViewStateNeeded == null || PictureNeeded == null) return cell;
            FrameDescriptor desc;
            ViewState vs;
            FrameDescAndViewStateNeeded(ordinal, out desc, out vs);
            if (vs == null) vs = new ViewState();
            // The shared window, level, MIP and slab step override whatever the host's per-frame
            // state carried.
            if (!SeparateViewState)
            {
                vs.Window = _viewStateDesc.Window;
                vs.Level = _viewStateDesc.Level;
                vs.Mip = _viewStateDesc.Mip;
                vs.SliceThicknessStep = _viewStateDesc.SliceThicknessStep;
            }
            Picture pic;
            PictureNeeded(desc, vs, out pic);
            // With separate state, the host is given the picture to apply its own state to it.
            if (pic != null && SeparateViewState && NeedPictureViewState != null)
                NeedPictureViewState(desc, pic);
            cell.FrameDesc = desc;
            cell.Picture = pic;
            // A regions layer is made only when regions are set and the host named a frame;
            // otherwise mouse region tools skip this cell.
            if (_regions != null && desc != null)
            {
                RegionsLayer layer = new RegionsLayer(cell.FrameDesc);
                layer.Regions = _regions;
                layer.Edited += reg => Invalidate();   // a region changed (e.g. a nerve's diameter): the cells draw it anew, as PictureView does
                layer.PixelSize = pic != null ? pic.PixelSize : _pixelSize;
                cell.RegLayer = layer;
                // Forwarded unchanged to the view's own ParentRegionIDNeeded handler.
                cell.ParentRegionIDNeeded += new ParentRegionIDDelegate(cell_ParentRegionIDNeeded);
            }
            return cell;
        }

        private void cell_ParentRegionIDNeeded(ref string parentRegionID)
        {
            if (ParentRegionIDNeeded != null) ParentRegionIDNeeded(ref parentRegionID);
        }

        public void SelectAllPictures()
        {
            _selectedPictures.Clear();
            // Selects every stepped ordinal: with 10 pictures and step 3 that is 1, 4, 7, 10. It
            // fills only the local list, and the change event gets -1 instead of one ordinal.
            for (int o = 1; o <= _numAllPictures; o += _pictureStep) _selectedPictures.Add(o);
            if (SelectedCSPictureChanged != null) SelectedCSPictureChanged(this, -1);
            Invalidate();
        }

        public void UnselectAllPictures()
        {
            _selectedPictures.Clear();
            if (SelectedCSPictureChanged != null) SelectedCSPictureChanged(this, -1);
            Invalidate();
        }
        #endregion

        #region Display
        public void SetWindowLevel(int window, int level)
        {
            // Unchanged values return early, so no event-driven repaint loop occurs.
            if (_viewStateDesc.Window == window && _viewStateDesc.Level == level) return;
            _viewStateDesc.Window = window;
            _viewStateDesc.Level = level;
            // With separate state the values are only stored; the cells' colouring is left as it
            // is.
            if (!SeparateViewState)
            {
                // As in PictureView, every view but the frame views shifts the level by 1000.
                if (_viewStateDesc.VType != ViewType.RawFrame && _viewStateDesc.VType != ViewType.Frame)
                    level += 1000;
                double offset, scaling;
                WinLev.GetOffsetScaling(window, level, Palette.NumColors, out offset, out scaling);
                foreach (ORPicture cell in _cells)
                {
                    // 3D pictures are skipped and keep their own mapping.
                    if (cell.Picture == null || cell.Picture.Is3D) continue;
                    cell.Picture.Offset = offset;
                    cell.Picture.Scaling = scaling;
                    cell.Picture.Refresh();
                }
            }
            Invalidate();
        }

        public void SetOriginalPositionAndSize()
        {
            // Zoom 1 means "fit to cell", since GetCellView multiplies the fit factor by this
            // zoom.
            _viewStateDesc.Zoom = 1.0;
            _viewStateDesc.Pan = new PointF(0, 0);
            Invalidate();
        }

        private Rectangle GridRect
        {
            get { return new Rectangle(0, 0, ClientSize.Width - (scroll.Visible ? scroll.Width : 0), ClientSize.Height); }
        }

        private Rectangle CellRect(int index)
        {
            Rectangle grid = GridRect;
            // Integer division leaves any remainder pixels unused at the right and bottom: width
            // 600 and 3 columns give w 200, and index 4 (column 1, row 1) starts at x 201 with
            // width 198.
            int w = grid.Width / _columns, h = grid.Height / _rows;
            return new Rectangle(grid.X + (index % _columns) * w + CellGap / 2, grid.Y + (index / _columns) * h + CellGap / 2,
                w - CellGap, h - CellGap);
        }

        /// <summary>Zoom and pan that fit the cell's picture into its rectangle, times the view's zoom and pan.</summary>
        private void GetCellView(ORPicture cell, Rectangle rect, out double zoom, out PointF pan)
        {
            // Empty or zero-sized pictures get zoom 1 and no pan.
            zoom = 1; pan = new PointF(0, 0);
            if (cell.Picture == null || cell.Picture.Size.Width == 0 || cell.Picture.Size.Height == 0) return;
            SizeF ratio = cell.Picture.VoxelSizeRatio.Width > 0 ? cell.Picture.VoxelSizeRatio : new SizeF(1, 1);
            // The fit factor scales the picture so its larger side fills the cell: 256 x 256 in a
            // 198 x 198 cell with ratio 1 gives about 0.773.
            double fit = Math.Min(rect.Width / (cell.Picture.Size.Width * ratio.Width), rect.Height / (cell.Picture.Size.Height * ratio.Height));
            zoom = fit * _viewStateDesc.Zoom;
            // Centres the scaled picture and adds the shared pan; in the example above the
            // centring offset is 0 because the picture fills the width exactly.
            pan = new PointF((float)((rect.Width / ratio.Width - cell.Picture.Size.Width * zoom) / 2 + _viewStateDesc.Pan.X),
                             (float)((rect.Height / ratio.Height - cell.Picture.Size.Height * zoom) / 2 + _viewStateDesc.Pan.Y));
            // Stored on the cell so a pan drag can convert mouse movement by this cell's zoom; the
            // pan is truncated to whole pixels.
            cell.Zoom = zoom;
            cell.Pan = new Point((int)pan.X, (int)pan.Y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics gr = e.Graphics;
            gr.Clear(BackColor);
            using (Pen border = new Pen(Color.DimGray))
            using (Pen mark = new Pen(MarkColor, 2))
            using (Brush text = new SolidBrush(ForeColor))
            {
                for (int i = 0; i < _cells.Count; i++)
                {
                    ORPicture cell = _cells[i];
                    Rectangle rect = CellRect(i);
                    // Clipping keeps each picture, its regions and the centre line inside its own
                    // cell; the clip is reset before the border so the frame and overlay can draw.
                    gr.SetClip(rect);
                    double zoom; PointF pan;
                    GetCellView(cell, rect, out zoom, out pan);
                    if (cell.Picture != null) cell.Picture.Paint(gr, rect, pan, zoom);
                    if (ShowRegions && cell.RegLayer != null) cell.RegLayer.Paint(gr, rect, pan, zoom);
                    if (MarkCenter)
                        gr.DrawLine(mark, rect.X + rect.Width / 2, rect.Y, rect.X + rect.Width / 2, rect.Bottom);
                    gr.ResetClip();
                    // The marked ordinal gets the 2-pixel mark colour, others a grey frame.
                    gr.DrawRectangle(cell.OrdinalNumber == _markedPicture ? mark : border, rect);
                    // With the overlay off, labels and selection boxes are hidden, and OnMouseUp
                    // stops treating the corner as a selection box.
                    if (!ShowOverlay) continue;
                    gr.DrawString(CellLabel(cell.OrdinalNumber, zoom), Font, text, rect.X + 2, rect.Y + 2);
                    if (Selectable)
                    {
                        Rectangle box = MarkRect(rect);
                        if (IsSelected(cell.OrdinalNumber)) gr.FillRectangle(text, box);
                        else gr.DrawRectangle(Pens.Gray, box);
                    }
                }
                // Host-supplied text sits in the bottom corners of the grid, left-aligned and
                // right-aligned.
                if (ShowInfo && NeedInfo != null)
                {
                    string left = "", right = "";
                    NeedInfo(ref left, ref right);
                    Rectangle grid = GridRect;
                    gr.DrawString(left, Font, text, 2, grid.Bottom - Font.Height - 2);
                    SizeF size = gr.MeasureString(right, Font);
                    gr.DrawString(right, Font, text, grid.Right - size.Width - 2, grid.Bottom - Font.Height - 2);
                }
            }
        }

        private string CellLabel(int ordinal, double zoom)
        {
            string label;
            if (DisplayDistance)
            {
                // Example: start 1, step 0.5 and ordinal 5 give 3.0 and the label "3.0 mm"; with
                // rounding the label is "3" with no unit.
                float distance = _startValue + (ordinal - 1) * _step;
                label = RoundPicNumberDisplay ? Math.Round(distance).ToString() : distance.ToString("0.0") + " mm";
            }
            else
                label = ordinal.ToString();
            // Appends the effective zoom as a percentage, e.g. 0.773 shows as " [77%]".
            if (ShowZoom) label += " [" + Convert.ToInt32(zoom * 100) + "%]";
            return label;
        }

        private static Rectangle MarkRect(Rectangle cell)
        {
            // Inset 3 pixels from the cell's top-right corner.
            return new Rectangle(cell.Right - MarkSize - 3, cell.Y + 3, MarkSize, MarkSize);
        }

        private bool IsSelected(int ordinal)
        {
            if (!DisplaySelection) return _selectedPictures.Contains(ordinal);
            bool selected = false;
            if (CheckSelection != null) CheckSelection(this, ordinal, ref selected);
            return selected;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Relayout();
        }

        private void Relayout()
        {
            // Rows are chosen so cells come out about square: a 600 x 400 grid with 3 columns
            // gives 200-pixel cells and 2 rows. It is skipped before the control has a width.
            if (!FixedDimensions && !FixedRows && _columns > 0 && Width > 0)
            {
                int cell = Math.Max(1, GridRect.Width / _columns);
                _rows = Math.Max(1, GridRect.Height / cell);
            }
            // Reload is false, so cells that still fit keep their pictures.
            RefreshPictures(false, true);
        }

        private void UpdateScroll()
        {
            int perPage = Math.Max(1, _rows * _columns);
            // Number of stepped positions, rounded up: 10 pictures at step 3 give 4.
            int total = _pictureStep > 0 ? (_numAllPictures + _pictureStep - 1) / _pictureStep : 0;
            // The bar shows only when the positions don't fit on one page.
            scroll.Visible = total > perPage;
            scroll.Maximum = Math.Max(0, total - 1);
            // A WinForms scroll bar tops out at Maximum - LargeChange + 1, so a page-sized
            // LargeChange stops the thumb at the last full page.
            scroll.LargeChange = perPage;
            scroll.SmallChange = _columns;
            int value = (_firstVisible - 1) / _pictureStep;
            scroll.Value = Math.Min(Math.Max(0, value), scroll.Maximum);
        }

        private void ScrollTo(int pictureIndex)
        {
            int total = (_numAllPictures + _pictureStep - 1) / _pictureStep;
            // Clamped so the last page is full where possible: 20 positions and 9 cells allow
            // indexes 0 to 11.
            pictureIndex = Math.Max(0, Math.Min(pictureIndex, Math.Max(0, total - _rows * _columns)));
            // Converts a position back to an ordinal: index 2 at step 3 gives ordinal 7.
            int first = pictureIndex * _pictureStep + 1;
            if (first != _firstVisible) FirstVisible = first;
        }

        private void scroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (HandleScrollEvent) ScrollTo(e.NewValue);
        }

        private void ORView_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!HandleScrollEvent || e.Delta == 0) return;
            // Each wheel event moves one row, whatever the delta size: away from the user goes
            // back, towards the user goes forward.
            ScrollTo((_firstVisible - 1) / _pictureStep - Math.Sign(e.Delta) * _columns);
        }
        #endregion

        #region Mouse
        private int CellAt(Point pt)
        {
            // Gaps between cells and empty grid space return -1.
            for (int i = 0; i < _cells.Count; i++)
                if (CellRect(i).Contains(pt)) return i;
            return -1;
        }

        private PointF PictureAt(int index, Point pt)
        {
            ORPicture cell = _cells[index];
            Rectangle rect = CellRect(index);
            double zoom; PointF pan;
            GetCellView(cell, rect, out zoom, out pan);
            SizeF ratio = cell.Picture != null && cell.Picture.VoxelSizeRatio.Width > 0 ? cell.Picture.VoxelSizeRatio : new SizeF(1, 1);
            // Inverse of the mapping in GetCellView: subtract the cell origin, undo the voxel
            // ratio, subtract the pan and divide by the zoom.
            return new PointF((float)(((pt.X - rect.X) / ratio.Width - pan.X) / zoom), (float)(((pt.Y - rect.Y) / ratio.Height - pan.Y) / zoom));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus lets wheel events reach this control.
            Focus();
            int index = CellAt(e.Location);
            _downCell = index >= 0 ? _cells[index] : null;
            _downPoint = e.Location;
            _panStart = _viewStateDesc.Pan;
            _windowStart = _viewStateDesc.Window;
            _levelStart = _viewStateDesc.Level;
            _dragged = false;
            _regionAction = false;
            // Region tools take the press only on an editable view with regions shown and a layer
            // on the cell; the layer's answer decides whether the following moves and release
            // belong to it.
            if (_downCell != null && Editable && ShowRegions && _downCell.RegLayer != null && Tools.IsRegion(_currentTool))
            {
                _regionAction = _downCell.RegLayer.HandleMouseDown(PictureAt(index, e.Location), e.Button, _currentTool);
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.None) return;
            // More than 2 pixels of combined horizontal and vertical travel counts as a drag,
            // after which the release no longer selects or marks.
            if (Math.Abs(e.X - _downPoint.X) + Math.Abs(e.Y - _downPoint.Y) > 2) _dragged = true;
            if (_regionAction && _downCell != null)
            {
                CursorPosition pos = CursorPosition.None;
                Point pic = Point.Round(PictureAt(_cells.IndexOf(_downCell), e.Location));
                _downCell.RegLayer.HandleMouseMove(pic, e.Button, _currentTool, ref pos);
                Invalidate();
            }
            else if (e.Button == MouseButtons.Left && _currentTool == Tool.WindowLevel)
            {
                int window, level;
                bool projection = false;
                if (CheckProjection != null) CheckProjection(ref projection);
                // Computed from the values at the press, not incrementally, so the result depends
                // only on the total mouse offset.
                WinLev.GetNextValue(_windowStart, _levelStart, out window, out level, _downPoint, e.Location, projection);
                SetWindowLevel(window, level);
                StartWindowLevelChanging(window, level);
                FinishWindowLevelChanging();
            }
            else if (e.Button == MouseButtons.Left && _currentTool == Tool.Pan && _downCell != null)
            {
                // Mouse movement is divided by the pressed cell's zoom: at zoom 2, a 10-pixel move
                // adds 5 to the pan.
                _viewStateDesc.Pan = new PointF((float)(_panStart.X + (e.X - _downPoint.X) / _downCell.Zoom),
                                                (float)(_panStart.Y + (e.Y - _downPoint.Y) / _downCell.Zoom));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int index = _downCell != null ? _cells.IndexOf(_downCell) : -1;
            // A region gesture ends here and skips the click handling below.
            if (_regionAction && index >= 0)
            {
                _downCell.RegLayer.HandleMouseUp(Point.Round(PictureAt(index, e.Location)), e.Button, _currentTool);
                _regionAction = false;
                Invalidate();
                return;
            }
            // Only a finished window/level drag raises WindowLevelChanged; a plain click with that
            // tool falls through to selecting or marking.
            if (e.Button == MouseButtons.Left && _currentTool == Tool.WindowLevel && _dragged)
            {
                if (WindowLevelChanged != null) WindowLevelChanged();
                return;
            }
            // Only an undragged left click that started on a cell goes on; the ordinal is taken
            // from the pressed cell, not from where the button was released.
            if (e.Button != MouseButtons.Left || _dragged || index < 0) return;
            int ordinal = _downCell.OrdinalNumber;
            if (Selectable && ShowOverlay && MarkRect(CellRect(index)).Contains(e.Location))
            {
                // The study's selection is told the cell's place in the stepped sequence.
                int sequence = (ordinal - 1) / _pictureStep + 1;
                if (DisplaySelection)
                {
                    if (SelectionChanged != null) SelectionChanged(this, sequence);
                }
                else
                {
                    // Toggles the ordinal: removes it if present, adds it otherwise.
                    if (!_selectedPictures.Remove(ordinal)) _selectedPictures.Add(ordinal);
                    _selectedPictures.Sort();
                    if (SelectedCSPictureChanged != null) SelectedCSPictureChanged(this, ordinal);
                }
                Invalidate();
            }
            else if (ordinal != _markedPicture)
            {
                _markedPicture = ordinal;
                if (MarkedPictureChanged != null) MarkedPictureChanged();
                Invalidate();
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int index = CellAt(e.Location);
            // Double clicks go to the regions layer under the same conditions as a region press.
            if (index >= 0 && Editable && ShowRegions && _cells[index].RegLayer != null && Tools.IsRegion(_currentTool))
            {
                _cells[index].RegLayer.HandleMouseDoubleClick(Point.Round(PictureAt(index, e.Location)), e.Button, _currentTool);
                Invalidate();
            }
        }
        #endregion

        #region ROI
        /// <summary>
        /// Reads this view's window, level, columns, pitch, thickness and MIP from the ROI's
        /// parameters of its view type; a missing value keeps the view's own (window and level:
        /// the default the view asks for).
        /// </summary>
        public void InitDisplay(ROI roi)
        {
            // Window and level come first from the host's default for the view type, then from the
            // ROI, so the ROI overrides and the default fills gaps.
            if (roi == null) return;
            RoiParams[] keys = RoiKeys();
            if (keys == null) return;
            int window = _viewStateDesc.Window, level = _viewStateDesc.Level;
            if (NeedDefaultWindowLevel != null) NeedDefaultWindowLevel(_viewStateDesc.VType, out window, out level);
            window = Convert.ToInt32(roi.GetValue(keys[0], window));
            level = Convert.ToInt32(roi.GetValue(keys[1], level));
            // Columns is written to the field directly; the Relayout at the end recomputes the
            // rows and rebuilds the cells once.
            _columns = Math.Max(1, Convert.ToInt32(roi.GetValue(keys[2], _columns)));
            // Only the axial, coronal and sagittal key sets have pitch, slab thickness and MIP
            // entries.
            if (keys.Length > 3)
            {
                _pitch = Convert.ToSingle(roi.GetValue(keys[3], _pitch));
                // Written to the field, not through Thickness, so the slab step in the view state
                // is not recomputed here.
                _thickness = Convert.ToSingle(roi.GetValue(keys[4], _thickness));
                _viewStateDesc.Mip = Convert.ToBoolean(roi.GetValue(keys[5], _viewStateDesc.Mip));
            }
            SetWindowLevel(window, level);
            Relayout();
        }

        public void InitDisplayWithRoi()
        {
            // Rebuilds the layout without reading any ROI values.
            Relayout();
        }

        public void WriteToRoi(ROI roi)
        {
            if (roi == null) return;
            RoiParams[] keys = RoiKeys();
            if (keys == null) return;
            // Writes the same keys, in the same order, that InitDisplay reads.
            roi.AddParam(keys[0], _viewStateDesc.Window);
            roi.AddParam(keys[1], _viewStateDesc.Level);
            roi.AddParam(keys[2], _columns);
            if (keys.Length > 3)
            {
                roi.AddParam(keys[3], _pitch);
                roi.AddParam(keys[4], _thickness);
                roi.AddParam(keys[5], _viewStateDesc.Mip);
            }
        }

        private RoiParams[] RoiKeys()
        {
            // Keys are ordered window, level, columns, pitch, slab thickness, MIP; other view
            // types get null, and InitDisplay and WriteToRoi then do nothing.
            switch (_viewStateDesc.VType)
            {
                case ViewType.Axial:
                    return new[] { RoiParams.AxialWindow, RoiParams.AxialLevel, RoiParams.AxialColumns, RoiParams.AxialPitch, RoiParams.AxialST, RoiParams.AxialMIP };
                case ViewType.Coronal:
                    return new[] { RoiParams.CoronalWindow, RoiParams.CoronalLevel, RoiParams.CoronalColumns, RoiParams.CoronalPitch, RoiParams.CoronalST, RoiParams.CoronalMIP };
                case ViewType.Sagittal:
                    return new[] { RoiParams.SagittalWindow, RoiParams.SagittalLevel, RoiParams.SagittalColumns, RoiParams.SagittalPitch, RoiParams.SagittalST, RoiParams.SagittalMIP };
                case ViewType.Selected:
                    return new[] { RoiParams.SelectedWindow, RoiParams.SelectedLevel, RoiParams.SelectedColumns };
                case ViewType.RawFrame:
                    return new[] { RoiParams.RawFrameWindow, RoiParams.RawFrameLevel, RoiParams.RawFrameColumns };
                default:
                    return null;
            }
        }
        #endregion
    }
}
