using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using DICOMLib;
using Telerik.WinControls.UI;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Drawing.Layers;
using Quavinia._3DCT.Viewing.Entity.Regions;
using static Quavinia._3DCT.Viewing.Entity.Declarations;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;

using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Resources;
using Quavinia.Common.Controls.CustomControls;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia._3DCT.Viewing.UI.Panels;
namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// Composite view for one TMJ region, with paired left and right sub-views; it overrides the
    /// temporary window/level members of BaseViewCtrl so they report whichever child view is being
    /// dragged.
    /// </summary>
    public class TMJView : BaseViewCtrl
    {
        #region Class variables

        #region ROI values

        /// <summary>
        /// Only stored and returned through IsDisplayed; no other member of this class reads it.
        /// </summary>
        private bool _isDisplayed = false;
        /// <summary>
        /// Cached overlay flag; the constructor pushes its initial true to both OTP views, and the
        /// ShowOverlay setter pushes later values to all four child views.
        /// </summary>
        private bool _showOverlay = true;
        /// <summary>
        /// Cached ruler flag, mirrored to the two OTP views only by ShowRuler.
        /// </summary>
        private bool _showRuler = true;
        #endregion
        /// <summary>
        /// Records which cross-section grid opened the context menu on right mouse up; the Select
        /// all and Unselect all handlers act on that grid and then reset this to None, so a menu
        /// click that no grid opened does nothing.
        /// </summary>
        private TMJPoints _mouseUpCS = TMJPoints.None;
        /// <summary>
        /// Fallback tool returned by CurrentTool when no axial view is attached, and the value the
        /// setter compares against to decide whether CurrentToolChanged fires.
        /// </summary>
        private Tool _currentTool = Tool.None;

        private List<int> _csSelectionLeft = null;
        private List<int> _csSelectionRight = null;

        /// <summary>
        /// Number of interpolated curve points on each side; this is the upper bound for
        /// cross-section numbers and vertical hairline positions, set by InitializeCSView and
        /// refreshed by _currentRegion_ActionCompleted.
        /// </summary>
        private int _currentRegionNumPointsLeft;
        private int _currentRegionNumPointsRight;

        /// <summary>
        /// Starts true so HandleOtpSliceThicknessChanged ignores everything until InitializeOTPView
        /// has assigned the view's SliceThickness and cleared it; a slice thickness set during
        /// initialization is therefore not copied back into the region.
        /// </summary>
        private bool _skipSTChange = true;
        /// <summary>
        /// It is important to process OTP view events after all the necessary
        /// information is available, because at the moment we do not have
        /// a better way to know, which view is the active one (see frame desc
        /// on the PictureView and ROI)
        /// </summary>
        private bool _handleOtpViewEvents = false;
        #endregion

        #region Class properties

        /// <summary>
        /// Region whose left and right curves feed every sub-view; almost every handler returns
        /// early or skips work while it is null.
        /// </summary>
        private TMJ _currentRegion = null;

        /// <summary>
        /// External picture view supplied through AxialView; the setter reparents it into pnlAxial
        /// and hooks its frame and window/level events.
        /// </summary>
        private PictureView _axialView = null;

        /// <summary>
        /// Cached axial pan and zoom, filled by SaveState, InitAxialViewState or InitDisplay and
        /// written to the ROI by WriteToRoi only once _axialPicStateSet is true.
        /// </summary>
        private PointF _axialPan = new PointF(0, 0);
        private double _axialZoom = 1;
        /// <summary>
        /// False until the axial pan and zoom have been taken from the view or read from an ROI;
        /// InitAxialViewState uses it to choose between restoring the view and re-applying the
        /// cache.
        /// </summary>
        private bool _axialPicStateSet = false;

        #endregion
        /// <summary>
        /// Drag flags for the three splitters: MouseDown sets them, MouseMove moves the matching
        /// ghost splitter only while they are true, and MouseUp commits the ghost position and
        /// clears them.
        /// </summary>
        bool horSplitMoving = false;
        bool vertSplitLeftMoving = false;
        bool vertSplitRightMoving = false;
        #region Events

        /// <summary>
        /// Only source of pictures for the OTP views and the grids; with no subscriber,
        /// HandleNeedFrame and HandleNeedCSFrame return null.
        /// </summary>
        public event PanoramicPictureDelegate NeedPicture;
        public event BaseDelegate CurrentToolChanged;
        /// <summary>
        /// Raised with a fresh descriptor that names only the side's TMJ slice type and the region
        /// ID, so the subscriber decides whether that OTP view counts as selected.
        /// </summary>
        public event PicViewFrameDescOutBoolDelegate CheckSelected;
        public event PicViewFrameDescDelegate SelectionChanged;
        public event ViewTypeWLDelegate NeedDefaultWindowLevel;
        public event BaseDelegate WindowLevelChanged;
        /// <summary>
        /// Lets an outer subscriber fill both info strings; the OTP handlers then overwrite the
        /// first one with the side name.
        /// </summary>
        public event Ref2StringDelegate NeedInfo;
        /// <summary>
        /// Relayed unchanged from either OTP view while a window/level drag is in progress.
        /// </summary>
        public event Int2Delegate WindowLevelChanging;

        #endregion

        #region View settings

        /// <summary>
        /// Pushes one pixel size to all four child views that exist.
        /// </summary>
        public SizeF PixelSize
        {
            set
            {
                // OTP callbacks are muted while the sizes are assigned, so a picture request or
                // left slice thickness change raised meanwhile is dropped; the flag ends up true
                // whatever it was before.
                _handleOtpViewEvents = false;
                if (csViewLeft != null)
                    csViewLeft.PixelSize = value;
                if (otpViewLeft != null)
                    otpViewLeft.PixelSize = value;
                if (csViewRight != null)
                    csViewRight.PixelSize = value;
                if (otpViewRight != null)
                    otpViewRight.PixelSize = value;
                _handleOtpViewEvents = true;
            }
        }

        /// <summary>
        /// Returns the left side's panoramic view state, which also serves as the shared state for
        /// both sides elsewhere in this class; without a region or descriptor it returns a new
        /// ViewState on each call, so writes made to that fallback are not kept.
        /// </summary>
        internal ViewState ViewStateDesc
        {
            get
            {
                if (_currentRegion != null && _currentRegion.GetPanoramicSettings(TMJPoints.Left) != null &&
                    _currentRegion.GetPanoramicSettings(TMJPoints.Left).PanoramicStateDescriptor != null)
                    return _currentRegion.GetPanoramicSettings(TMJPoints.Left).PanoramicStateDescriptor;
                else
                    return new ViewState();
            }
        }

        public int Window
        {
            get
            {
                return otpViewLeft.Window;
            }
        }

        public int Level
        {
            get
            {
                return otpViewRight.Level;
            }
        }

        /// <summary>
        /// Remote mode is read back from the axial view's scroll handling and is false when no
        /// axial view is attached; while it is on, in-progress hairline drags only move the dragged
        /// hairline and do not navigate (see the two hairline handlers).
        /// </summary>
        public bool RemoteMode
        {
            get
            {
                if (AxialView != null)
                    return !AxialView.HandleScrollEvent;
                else
                    return false;
            }
            set
            {
                if (AxialView != null)
                {
                    AxialView.HandleScrollEvent = !value;
                    AxialView.HandleHairlinesChanging = !value;
                }
                // The OTP views also lose hairline change handling, while the cross-section grids
                // only lose scroll handling.
                otpViewLeft.HandleScrollEvent = !value;
                otpViewLeft.HandleHairlinesChanging = !value;
                otpViewRight.HandleScrollEvent = !value;
                otpViewRight.HandleHairlinesChanging = !value;
                csViewLeft.HandleScrollEvent = !value;
                csViewRight.HandleScrollEvent = !value;
            }
        }

        /// <summary>
        /// The getter reads the shared left-side state; the setter writes the same flag into that
        /// state and into each child view's own state that exists.
        /// </summary>
        public bool Mip
        {
            get
            {
                return ViewStateDesc.Mip;
            }
            set
            {
                if (ViewStateDesc != null)
                    ViewStateDesc.Mip = value;
                if (csViewLeft != null && csViewLeft.ViewStateDesc != null)
                    csViewLeft.ViewStateDesc.Mip = value;
                if (csViewRight != null && csViewRight.ViewStateDesc != null)
                    csViewRight.ViewStateDesc.Mip = value;
                if (otpViewLeft != null && otpViewLeft.ViewStateDesc != null)
                    otpViewLeft.ViewStateDesc.Mip = value;
                if (otpViewRight != null && otpViewRight.ViewStateDesc != null)
                    otpViewRight.ViewStateDesc.Mip = value;
            }
        }

        /// <summary>
        /// The assigned value is not stored here; the setter refreshes both OTP views and then
        /// writes each side's existing panoramic settings back to the region, if those settings
        /// have a state descriptor.
        /// </summary>
        public string Filter
        {
            set
            {
                if (otpViewLeft != null && otpViewLeft.ViewStateDesc != null)
                    otpViewLeft.RefreshAll();
                if (otpViewRight != null && otpViewRight.ViewStateDesc != null)
                    otpViewRight.RefreshAll();
                if (_currentRegion != null)
                {
                    PanoramicSettingsDescriptor settingsLeft = _currentRegion.GetPanoramicSettings(TMJPoints.Left);
                    if (settingsLeft != null && settingsLeft.PanoramicStateDescriptor != null)
                        _currentRegion.SetPanoramicSettings(settingsLeft, TMJPoints.Left);
                    PanoramicSettingsDescriptor settingsRight = _currentRegion.GetPanoramicSettings(TMJPoints.Right);
                    if (settingsRight != null && settingsRight.PanoramicStateDescriptor != null)
                        _currentRegion.SetPanoramicSettings(settingsRight, TMJPoints.Right);
                }
            }
        }

        /// <summary>
        /// The axial view may be absent, but the four child views are always expected to exist;
        /// grids use RefreshPictures rather than RefreshAll.
        /// </summary>
        public void RefreshAll()
        {
            if (_axialView != null)
                _axialView.RefreshAll();
            otpViewLeft.RefreshAll();
            otpViewRight.RefreshAll();
            csViewLeft.RefreshPictures();
            csViewRight.RefreshPictures();
        }

        public bool IsDisplayed
        {
            get
            {
                return _isDisplayed;
            }
            set
            {
                _isDisplayed = value;
            }
        }

        /// <summary>
        /// The cached flag goes to all four child views; the axial view is not touched.
        /// </summary>
        public bool ShowOverlay
        {
            get
            {
                return _showOverlay;
            }
            set
            {
                _showOverlay = value;
                otpViewLeft.ShowOverlay = value;
                otpViewRight.ShowOverlay = value;
                csViewLeft.ShowOverlay = value;
                csViewRight.ShowOverlay = value;
            }
        }

        /// <summary>
        /// Reads the axial view's current frame, so an axial view has to be attached first.
        /// </summary>
        public int CurrentFrameNumber
        {
            get
            {
                return _axialView.FrameNumber;
            }
        }

        /// <summary>
        /// Reading reflects the left OTP view only; writing sets both OTP views.
        /// </summary>
        public bool ShowTooltip
        {
            get
            {
                if (otpViewLeft != null)
                    return otpViewLeft.ShowTooltip;
                else
                    return false;
            }
            set
            {
                if (otpViewLeft != null)
                    otpViewLeft.ShowTooltip = value;
                if (otpViewRight != null)
                    otpViewRight.ShowTooltip = value;
            }
        }

        /// <summary>
        /// Only the OTP views carry a ruler, so the grids and the axial view are not touched.
        /// </summary>
        public bool ShowRuler
        {
            get
            {
                return _showRuler;
            }
            set
            {
                _showRuler = value;
                otpViewLeft.ShowRuler = value;
                otpViewRight.ShowRuler = value;
            }
        }

        #endregion

        /// <summary>
        /// Designer container, released in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// InitializeComponent has to run first because every line below sets or subscribes to
        /// controls that it creates.
        /// </summary>
        public TMJView()
        {
            InitializeComponent();

            // Applies the cached overlay default, since the designer values may differ from the
            // field.
            otpViewLeft.ShowOverlay = _showOverlay;
            otpViewRight.ShowOverlay = _showOverlay;

            #region Splitter event handlers

            // Each splitter gets its own down/move/up trio that drives the ghost-splitter drag
            // described at the drag flags.
            vertSplitLeft.MouseDown += new MouseEventHandler(vertSplitLeft_MouseDown);
            vertSplitLeft.MouseMove += new MouseEventHandler(vertSplitLeft_MouseMove);
            vertSplitLeft.MouseUp += new MouseEventHandler(vertSplitLeft_MouseUp);
            vertSplitRight.MouseDown += new MouseEventHandler(vertSplitRight_MouseDown);
            vertSplitRight.MouseMove += new MouseEventHandler(vertSplitRight_MouseMove);
            vertSplitRight.MouseUp += new MouseEventHandler(vertSplitRight_MouseUp);
            horSplit.MouseDown += new MouseEventHandler(horSplit_MouseDown);
            horSplit.MouseMove += new MouseEventHandler(horSplit_MouseMove);
            horSplit.MouseUp += new MouseEventHandler(horSplit_MouseUp);

            #endregion

            #region OTP view initialization

            // The left OTP view shows the TMJLeft slice, labels its top S and its right side L,
            // and reports picture, hairline, info, slice thickness, selection and window/level
            // events to this control.
            otpViewLeft.View = SliceType.TMJLeft;
            otpViewLeft.ShowSliceThickness = false;
            otpViewLeft.ShowHairlines = true;
            otpViewLeft.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(otpViewLeft_PictureNeeded);
            otpViewLeft.ParentRegionIDNeeded += new ParentRegionIDDelegate(otpViewLeft_ParentRegionIDNeeded);
            otpViewLeft.HorizontalHairlinesMoving += new ControlIntDelegate(otpViewLeft_HorizontalHairlinesMoving);
            otpViewLeft.HorizontalHairlinesMoved += new ControlIntDelegate(otpViewLeft_HorizontalHairlinesMoved);
            otpViewLeft.VerticalHairlinesMoving += new ControlIntDelegate(otpViewLeft_VerticalHairlinesMoving);
            otpViewLeft.VerticalHairlinesMoved += new ControlIntDelegate(otpViewLeft_VerticalHairlinesMoved);
            otpViewLeft.NeedInfo += new Quavinia.Common.Declarations.Ref2StringDelegate(otpViewLeft_NeedInfo);
            otpViewLeft.SliceThicknessChanged += new SliceThicknessChangedDelegate(otpViewLeft_SliceThicknessChanged);
            otpViewLeft.ForeColor = Color.Yellow;
            otpViewLeft.ShowSliceThickness = true;
            otpViewLeft.ShowSelection = true;
            otpViewLeft.ShowInfo = true;
            otpViewLeft.TopMark = "S";
            otpViewLeft.RightMark = "L";
            otpViewLeft.SelectionChanged += new PicViewFrameDescDelegate(otpView_SelectionChanged);
            otpViewLeft.CheckSelected += new PicViewFrameDescOutBoolDelegate(otpView_CheckSelected);
            otpViewLeft.ShowHairlineHeight = true;
            // The left view's horizontal ruler runs Medial to Lateral; the right view below uses
            // the reverse order, matching its M right-hand mark.
            RulerTextDescriptor lr = new RulerTextDescriptor("Medial", "Lateral", "", "");
            otpViewLeft.HorizontalRulerText = lr;            
            // Only one hairline can be dragged at a time, so each drag reaches exactly one of the
            // horizontal or vertical handlers.
            otpViewLeft.CanMoveBothHairlines = false;
            otpViewLeft.WindowLevelChanging += new Int2Delegate(otpView_WindowLevelChanging);

            // The right OTP view is set up like the left one, with TMJRight, right mark M and the
            // reversed ruler text.
            otpViewRight.View = SliceType.TMJRight;
            otpViewRight.ShowSliceThickness = false;
            otpViewRight.ShowHairlines = true;

            otpViewRight.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(otpViewRight_PictureNeeded);
            otpViewRight.ParentRegionIDNeeded += new ParentRegionIDDelegate(otpViewRight_ParentRegionIDNeeded);
            otpViewRight.HorizontalHairlinesMoving += new ControlIntDelegate(otpViewRight_HorizontalHairlinesMoving);
            otpViewRight.VerticalHairlinesMoving += new ControlIntDelegate(otpViewRight_VerticalHairlinesMoving);
            otpViewRight.HorizontalHairlinesMoved += new ControlIntDelegate(otpViewRight_HorizontalHairlinesMoved);
            otpViewRight.VerticalHairlinesMoved += new ControlIntDelegate(otpViewRight_VerticalHairlinesMoved);
            otpViewRight.ForeColor = Color.Yellow;
            otpViewRight.NeedInfo += new Quavinia.Common.Declarations.Ref2StringDelegate(otpViewRight_NeedInfo);
            otpViewRight.SliceThicknessChanged += new SliceThicknessChangedDelegate(otpViewRight_SliceThicknessChanged);
            otpViewRight.ShowSliceThickness = true;
            otpViewRight.ShowSelection = true;
            otpViewRight.ShowInfo = true;
            otpViewRight.TopMark = "S";
            otpViewRight.RightMark = "M";
            otpViewRight.SelectionChanged += new PicViewFrameDescDelegate(otpView_SelectionChanged);
            otpViewRight.CheckSelected += new PicViewFrameDescOutBoolDelegate(otpView_CheckSelected);
            otpViewRight.NeedInfo += new Quavinia.Common.Declarations.Ref2StringDelegate(otpViewRight_NeedInfo);
            otpViewRight.ShowHairlineHeight = true;
            lr = new RulerTextDescriptor("Lateral", "Medial", "", "");
            otpViewRight.HorizontalRulerText = lr;
            otpViewRight.CanMoveBothHairlines = false;
            otpViewRight.WindowLevelChanging += new Int2Delegate(otpView_WindowLevelChanging);
            #endregion

            #region Cross-section view initialization

            // Each grid shows a fixed 3 by 3 layout of read-only cross-sections for its side, with
            // its own CSViewState object and the center marked.
            csViewLeft.ViewStateDesc.VType = ViewType.CrossSectionTMJLeft;
            csViewLeft.ViewStateDesc.csViewState = new CSViewState();
            csViewLeft.FixedDimensions = true;
            csViewLeft.Rows = 3;
            csViewLeft.Columns = 3;
            csViewLeft.Editable = false;
            csViewLeft.DisplayDistance = true;
            csViewLeft.DisplaySelection = false;
            csViewLeft.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(csViewLeft_PictureNeeded);
            csViewLeft.FrameDescAndViewStateNeeded += new SelectedPicFrameDescAndViewStateNeeded(csViewLeft_FrameDescAndViewStateNeeded);
            csViewLeft.MarkedPictureChanged += new BaseDelegate(csViewLeft_MarkedPictureChanged);
            // Both grids share one parent-region handler, as the answer is the same current region
            // ID for either side.
            csViewLeft.ParentRegionIDNeeded += new ParentRegionIDDelegate(csView_ParentRegionIDNeeded);
            csViewLeft.SelectedCSPictureChanged += new SwitchOrSelectionDelegate(csViewLeft_SelectedCSPictureChanged);
            
            // Mouse up is watched so a right click can open the select/unselect menu at the
            // cursor.
            csViewLeft.MouseUp += new MouseEventHandler(csViewLeft_MouseUp);
            csViewLeft.MarkCenter = true;
            csViewLeft.ShowZoom = false;
            csViewLeft.ShowRegions = true;

            csViewRight.ViewStateDesc.VType = ViewType.CrossSectionTMJRight;
            csViewRight.ViewStateDesc.csViewState = new CSViewState();

            csViewRight.FixedDimensions = true;
            csViewRight.Rows = 3;
            csViewRight.Columns = 3;
            csViewRight.Editable = false;
            csViewRight.DisplayDistance = true;
            csViewRight.DisplaySelection = false;

            
            csViewRight.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(csViewRight_PictureNeeded);
            csViewRight.FrameDescAndViewStateNeeded += new SelectedPicFrameDescAndViewStateNeeded(csViewRight_FrameDescAndViewStateNeeded);
            csViewRight.MarkedPictureChanged += new BaseDelegate(csViewRight_MarkedPictureChanged);
            csViewRight.ParentRegionIDNeeded += new ParentRegionIDDelegate(csView_ParentRegionIDNeeded);
            csViewRight.SelectedCSPictureChanged += new SwitchOrSelectionDelegate(csViewRight_SelectedCSPictureChanged);
            csViewRight.MouseUp += new MouseEventHandler(csViewRight_MouseUp);
            csViewRight.MarkCenter = true;
            csViewRight.ShowZoom = false;
            csViewRight.ShowRegions = true;
            #endregion

            #region CSEdit event handlers

            // Only the one editor exists, and its change handler applies the same settings to the
            // right side and then the left side.
            ctlEditCSRight.CSViewSettingsChanged += new CSViewStateDelegate(ctlEditCSRight_CSViewSettingsChanged);

            #endregion

            // The two context menu items act on whichever grid _mouseUpCS names.
            csSelectAllItem.Click += new EventHandler(csSelectAllItem_Click);
            csUnselectAllItem.Click += new EventHandler(csUnselectAllItem_Click);
        }

        /// <summary>
        /// Forwards a live window/level drag from either OTP view to outer listeners without
        /// storing it.
        /// </summary>
        private void otpView_WindowLevelChanging(int win, int lev)
        {
            if (WindowLevelChanging != null)
                WindowLevelChanging(win, lev);
        }

        /// <summary>
        /// Reading comes from the editor; writing also tells both grids to round their picture
        /// number display.
        /// </summary>
        public bool RoundCSThicknessDisplay
        {
            get
            {
                return ctlEditCSRight.RoundCSThicknessDisplay;
            }
            set
            {
                ctlEditCSRight.RoundCSThicknessDisplay = value;
                csViewRight.RoundPicNumberDisplay = value;
                csViewLeft.RoundPicNumberDisplay = value;
            }
        }

        /// <summary>
        /// Predefined cross-section layouts are held by the single editor.
        /// </summary>
        public List<CSViewState> CSPredefinedSettings
        {
            get
            {
                return ctlEditCSRight.PredefinedSettings;
            }
            set
            {
                ctlEditCSRight.PredefinedSettings = value;
            }
        }

        /// <summary>
        /// Replaces the designer menu texts with localized strings before the base load runs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            csSelectAllItem.Text = LanguageManager.GetString("SelectAll");
            csUnselectAllItem.Text = LanguageManager.GetString("UnselectAll");

            base.OnLoad(e);
        }

        #region Event handlers

        /// <summary>
        /// The out values are assigned first because C# requires them on every path; with no region
        /// the grid receives an empty descriptor and view state instead of calling
        /// HandleNeedCSViewState.
        /// </summary>
        private void csViewRight_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            vs = new ViewState();
            if (_currentRegion == null)
                return;
            HandleNeedCSViewState(ordinalNumber, out desc, out vs, TMJPoints.Right);
        }

        private void csViewLeft_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            vs = new ViewState();
            if (_currentRegion == null)
                return;
            HandleNeedCSViewState(ordinalNumber, out desc, out vs, TMJPoints.Left);
        }

        /// <summary>
        /// Grid picture requests pass through unchanged, since HandleNeedCSViewState has already
        /// set the region, view type and frame number.
        /// </summary>
        private void csViewRight_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture picture)
        {
            picture = HandleNeedCSFrame(desc, vs);
        }

        private void csViewLeft_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture picture)
        {
            picture = HandleNeedCSFrame(desc, vs);
        }

        /// <summary>
        /// OTP picture requests go through HandleNeedFrame, which adds the side's slice type and
        /// the region ID and honours the event mute flag.
        /// </summary>
        private void otpViewRight_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture pictrue)
        {
            pictrue = HandleNeedFrame(desc, vs, TMJPoints.Right);
        }

        private void otpViewLeft_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture pictrue)
        {
            pictrue = HandleNeedFrame(desc, vs, TMJPoints.Left);
        }

        /// <summary>
        /// Acts only on the grid that opened the menu; when _mouseUpCS is None nothing is
        /// unselected, and the reset stops a later click from reusing a stale side.
        /// </summary>
        private void csUnselectAllItem_Click(object sender, EventArgs e)
        {
            switch (_mouseUpCS)
            {
                case TMJPoints.Left:
                    csViewLeft.UnselectAllPictures();
                    break;
                case TMJPoints.Right:
                    csViewRight.UnselectAllPictures();
                    break;
            }
            _mouseUpCS = TMJPoints.None;
        }

        /// <summary>
        /// Same dispatch as Unselect all, selecting every picture in the grid that opened the menu.
        /// </summary>
        private void csSelectAllItem_Click(object sender, EventArgs e)
        {
            switch (_mouseUpCS)
            {
                case TMJPoints.Left:
                    csViewLeft.SelectAllPictures();
                    break;
                case TMJPoints.Right:
                    csViewRight.SelectAllPictures();
                    break;
            }
            _mouseUpCS = TMJPoints.None;
        }

        /// <summary>
        /// The menu opens only on a right click while no region is selected; e is relative to the
        /// grid, so the grid's location is added to get a point in this control before converting
        /// to screen, e.g. a click at (10, 20) in a grid at (119, 138) becomes (129, 158).
        /// </summary>
        private void csViewRight_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && csViewRight.Regions != null && !csViewRight.Regions.HasSelected)
            {
                Point p = new Point(e.X+csViewRight.Location.X, e.Y+csViewRight.Location.Y);
                p = this.PointToScreen(p);
                menuCrossSections.Show(p);
                _mouseUpCS = TMJPoints.Right;
            }
        }

        /// <summary>
        /// Left grid counterpart of the right grid's handler; it records Left so the menu items act
        /// on this grid.
        /// </summary>
        private void csViewLeft_MouseUp(object sender, MouseEventArgs e)
        {
           
            if (e.Button == MouseButtons.Right && csViewLeft.Regions != null && !csViewLeft.Regions.HasSelected)
            {
                Point p = new Point(e.X + csViewLeft.Location.X, e.Y + csViewLeft.Location.Y);
                p = this.PointToScreen(p);
                menuCrossSections.Show(p);
                _mouseUpCS = TMJPoints.Left;
            }
        }



        #region Picture navigation event handler

        /// <summary>
        /// Outer subscribers may fill both strings first, but value1 is then always replaced with
        /// "Right", so only value2 keeps what they supplied.
        /// </summary>
        private void otpViewRight_NeedInfo(ref string value1, ref string value2)
        {
            if (NeedInfo != null)
                NeedInfo(ref value1, ref value2);
            value1 = "Right";
        }

        /// <summary>
        /// Reports not selected when there is no region or no subscriber; the incoming descriptor
        /// is not forwarded, and the side is chosen by the sender's control name, where any name
        /// other than "otpViewLeft" counts as right.
        /// </summary>
        private void otpView_CheckSelected(PictureView sender, Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor desc, out bool isSelected)
        {
            isSelected = false;
            if (_currentRegion == null)
                return;
            if (CheckSelected != null)
            {
                Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor frameDesc = new Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor();
                if (sender.Name == "otpViewLeft")
                    frameDesc.View = DICOMLib.SliceType.TMJLeft;
                else
                    frameDesc.View = DICOMLib.SliceType.TMJRight;
                frameDesc.RegionID = _currentRegion.RegionID;
                CheckSelected(sender, frameDesc, out isSelected);
            }
        }

        /// <summary>
        /// Builds a new descriptor with frame number 1, because each OTP view holds a single frame
        /// (see InitializeOTPView); it reads the current region's ID, so a region is expected here,
        /// and the sender is repainted after listeners run.
        /// </summary>
        private void otpView_SelectionChanged(PictureView sender, Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor frameDesc)
        {
            if (SelectionChanged != null)
            {
                Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor newFrameDesc = new Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor();
                newFrameDesc.RegionID = _currentRegion.RegionID;
                newFrameDesc.FrameNumber = 1;
                if (sender.Name == "otpViewLeft")
                    newFrameDesc.View = DICOMLib.SliceType.TMJLeft;
                else
                    newFrameDesc.View = DICOMLib.SliceType.TMJRight;
                SelectionChanged(sender, newFrameDesc);
                sender.Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// Applies editor settings to one side: copies the editor fields into the side's stored
        /// cross-section state, stores it, sets the OTP hairline height, resizes or refreshes the
        /// grid, copies the state into the grid, and re-marks the current cross-section; without a
        /// region only the last steps run, and the grid is marked with 0.
        /// </summary>
        private void HandlePanoramicSettingsChanged(CSViewState csViewDesc, TMJPoints tmjPoints, OTPView otpView, CSView csView)
        {
            int csPos = 0;
            if (_currentRegion != null)
            {
                PanoramicSettingsDescriptor region2DParams = _currentRegion.GetPanoramicSettings
                    (tmjPoints);               
                region2DParams.PanoramicStateDescriptor.csViewState.NumberOfColumns = csViewDesc.NumberOfColumns;
                region2DParams.PanoramicStateDescriptor.csViewState.Height = csViewDesc.Height;
                region2DParams.PanoramicStateDescriptor.csViewState.NumberOfRows = csViewDesc.NumberOfRows;
                region2DParams.PanoramicStateDescriptor.csViewState.PitchStep = csViewDesc.PitchStep;
                region2DParams.PanoramicStateDescriptor.csViewState.Pitch = csViewDesc.Pitch;
                region2DParams.PanoramicStateDescriptor.csViewState.SliceThicknessStep = csViewDesc.SliceThicknessStep;
                region2DParams.PanoramicStateDescriptor.csViewState.SliceThickness = csViewDesc.SliceThickness;
                region2DParams.PanoramicStateDescriptor.csViewState.Width = csViewDesc.Width;
                // The OTP slice step is rebuilt from the stored oblique thickness in pixels, e.g.
                // 1.2 mm over a 0.4 mm pixel width gives 3; Convert.ToInt32 rounds halves to even.
                region2DParams.PanoramicStateDescriptor.SliceThicknessStep = Convert.ToInt32(region2DParams.ObliqueThickness / _currentRegion.PixelSize.Width);

                float currentCSPos = _currentRegion.GetCrossSectionCurrent(tmjPoints);
                // The stored cross-section position is in millimetres; dividing by the pixel width
                // gives the picture number, e.g. 8.0 mm / 0.4 = 20.
                csPos = Convert.ToInt32(Math.Round(currentCSPos / _currentRegion.PixelSize.Width));
                _currentRegion.SetPanoramicSettings(region2DParams, tmjPoints);

                // Hairline height is the cross-section height in pixels, e.g. 10 mm over 0.4 mm
                // pixel height gives 25.
                otpView.HairlineHeight = region2DParams.PanoramicStateDescriptor.csViewState.Height / _currentRegion.PixelSize.Height;
                otpView.Refresh();

                if (tmjPoints == TMJPoints.Left)
                {
                    // The picture count is assigned only when it differs; otherwise the grid is
                    // refreshed explicitly so the new settings still show.
                    if (csView.NumAllPictures != _currentRegionNumPointsLeft)
                        csView.NumAllPictures = _currentRegionNumPointsLeft;
                    else
                        csView.RefreshPictures();
                }
                else if (tmjPoints == TMJPoints.Right)
                {
                    if (csView.NumAllPictures != _currentRegionNumPointsRight)
                        csView.NumAllPictures = _currentRegionNumPointsRight;
                    else
                        csView.RefreshPictures();
                }

                int pic = region2DParams.PanoramicStateDescriptor.csViewState.PitchStep;
                csView.PictureStep = pic;

                csView.ViewStateDesc.SliceThicknessStep = region2DParams.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
                // The grid gets its own copy of the stored state rather than the same object,
                // after its thickness step is set.
                csView.ViewStateDesc.csViewState.Copy(region2DParams.PanoramicStateDescriptor.csViewState);

                csView.Rows = region2DParams.PanoramicStateDescriptor.csViewState.NumberOfRows;
                csView.Columns = region2DParams.PanoramicStateDescriptor.csViewState.NumberOfColumns;

            }
            // Runs whether or not a region is set; csPos is 0 when there is none.
            SetCurrentFrameOnCrossSectionView(csPos, tmjPoints);
            
            csView.Focus();
            if (_axialView != null)
                _axialView.RefreshAll();
        }

        /// <summary>
        /// One editor drives both sides, right first and then left.
        /// </summary>
        private void ctlEditCSRight_CSViewSettingsChanged(CSViewState csViewDesc)
        {
            HandlePanoramicSettingsChanged(csViewDesc, TMJPoints.Right, otpViewRight, csViewRight);

            HandlePanoramicSettingsChanged(csViewDesc, TMJPoints.Left, otpViewLeft, csViewLeft);

            // Each grid's marked picture is assigned to itself again after both sides' rows,
            // columns and step have changed.
            csViewLeft.MarkedPicture = csViewLeft.MarkedPicture;
            csViewRight.MarkedPicture = csViewRight.MarkedPicture;
        }

        /// <summary>
        /// Copies a slice thickness from one OTP view to the other: it converts millimetres to a
        /// pixel step, e.g. 2.0 / 0.4 = 5, stores thickness and step for the source side and then
        /// for the other side, and updates each OTP view that exists; it does nothing while
        /// _skipSTChange is set or no region is bound.
        /// </summary>
        private void HandleOtpSliceThicknessChanged(float sliceThickness, TMJPoints tmjPoints)
        {
            if (_skipSTChange)
                return;
            if (_currentRegion != null)
            {
                //otp view variables 
                PictureView otpView, otpView2;
                TMJPoints tmjPoints2;
                if (tmjPoints == TMJPoints.Left)
                {
                    tmjPoints2 = TMJPoints.Right;
                    otpView = otpViewLeft;
                    otpView2 = otpViewRight;
                }
                else
                {
                    tmjPoints2 = TMJPoints.Left;
                    otpView = otpViewRight;
                    otpView2 = otpViewLeft;
                }
                // The step is written into the shared left-side state first, and both sides then
                // take it from there.
                ViewStateDesc.SliceThicknessStep = Convert.ToInt32(sliceThickness / _currentRegion.PixelSize.Width);
                PanoramicSettingsDescriptor region2DParams = _currentRegion.GetPanoramicSettings(
                    tmjPoints);
                region2DParams.ObliqueThickness = sliceThickness;
                region2DParams.PanoramicStateDescriptor.SliceThicknessStep = ViewStateDesc.SliceThicknessStep;
                _currentRegion.SetPanoramicSettings(region2DParams, tmjPoints);
                 
                if (otpView != null && otpView.ViewStateDesc != null)
                {                    
                    otpView.ViewStateDesc.SliceThicknessStep = ViewStateDesc.SliceThicknessStep;
                    otpView.SliceThickness = sliceThickness;
                    otpView.RefreshAll();
                }
                
                region2DParams = _currentRegion.GetPanoramicSettings(
                    tmjPoints2);
                region2DParams.ObliqueThickness = sliceThickness;
                region2DParams.PanoramicStateDescriptor.SliceThicknessStep = ViewStateDesc.SliceThicknessStep;
                _currentRegion.SetPanoramicSettings(region2DParams, tmjPoints2);
                if (otpView2 != null && otpView2.ViewStateDesc != null)
                {
                    otpView2.ViewStateDesc.SliceThicknessStep = ViewStateDesc.SliceThicknessStep;
                    otpView2.SliceThickness = sliceThickness;
                    otpView2.RefreshAll();
                }
            }
        }

        /// <summary>
        /// The right handler relies only on the _skipSTChange check inside the helper, while the
        /// left handler below also checks _handleOtpViewEvents.
        /// </summary>
        private void otpViewRight_SliceThicknessChanged(object sender, float sliceThickness)
        {
            HandleOtpSliceThicknessChanged(sliceThickness, TMJPoints.Right);
        }

        private void otpViewLeft_SliceThicknessChanged(object sender, float sliceThickness)
        {
            if (_handleOtpViewEvents)
                HandleOtpSliceThicknessChanged(sliceThickness, TMJPoints.Left);
        }

        /// <summary>
        /// As on the right side, value1 is always replaced, here with "Left", after outer
        /// subscribers run.
        /// </summary>
        private void otpViewLeft_NeedInfo(ref string value1, ref string value2)
        {
            if (NeedInfo != null)
                NeedInfo(ref value1, ref value2);
            value1 = "Left";
        }

        /// <summary>
        /// Marks the given picture number in the side's grid and repaints it; None changes nothing.
        /// </summary>
        private void SetCurrentFrameOnCrossSectionView(int currentCrossSection, TMJPoints tmjPoints)
        {
            switch (tmjPoints)
            {
                case TMJPoints.Left:
                    csViewLeft.MarkedPicture = currentCrossSection;
                    csViewLeft.Refresh();
                    break;
                case TMJPoints.Right:
                    csViewRight.MarkedPicture = currentCrossSection;
                    csViewRight.Refresh();
                    break;

            }            
        }

        /// <summary>
        /// A horizontal hairline stands for an axial frame number, so the value is clamped to
        /// 1..NumFrames of the axial view, e.g. with 120 frames 0 becomes 1 and 150 becomes 120; an
        /// axial view must be attached.
        /// </summary>
        private void HandleOtpHorizontalHairlineMoving(Control sender, int value, bool inProgress)
        {
            
            // Navigation happens in local mode, and in remote mode only when the drag has
            // finished; during a remote drag only the dragged hairline moves.
            bool axialNavigation = !RemoteMode || !inProgress;

            value = Math.Max(1, Math.Min(_axialView.NumFrames, value));

            if (axialNavigation)
            {
                // Moving the axial frame is what repositions the other OTP hairlines, through
                // _axialView_CurrentFrameChanged when the axial view raises it.
                _axialView.FrameNumber = value;
                csViewLeft.Refresh();
                csViewRight.Refresh();
            }
            else
            {
                PictureView currOTPView = (PictureView)sender;
                currOTPView.HorizontalHairlinePosition = value;
                currOTPView.Refresh();
            }
            
        }

        /// <summary>
        /// A vertical hairline stands for a cross-section number: it is clamped to 1..point count
        /// and snapped to the grid pitch, then either marks the grid (navigation) or only moves the
        /// hairline during a remote drag.
        /// </summary>
        private void HandleOptVerticalHairlinesMoving(Control sender, int value, TMJPoints tmjPoints,
            bool inProgress)
        {
            
            bool CSNavigation = !RemoteMode || 
                !inProgress;
            int pic = 1;
            // With a None side the count stays unclamped and the pitch is 1, so no snapping takes
            // place.
            switch (tmjPoints)
            {
                case TMJPoints.Left:                    
                    value = Math.Max(1, Math.Min(_currentRegionNumPointsLeft, value));                   
                    pic = csViewLeft.PictureStep;
                    break;
                case TMJPoints.Right:                    
                    value = Math.Max(1, Math.Min(_currentRegionNumPointsRight, value));                    
                    pic = csViewRight.PictureStep;
                    break;                
            }
            
            // Snapping keeps positions on 1, 1+pic, 1+2·pic and so on, rounding to the nearest;
            // e.g. with pic 4, 7 gives rem 2 and becomes 5, and 8 gives rem 3 and becomes 9; with
            // pic 1 the remainder is always 0.
            int rem = (value - 1) % pic;
            if (rem != 0)
            {
                if (rem <= pic / 2)
                {
                    value -= rem;
                }
                else
                {
                    value += pic - rem;
                }
            }

           

            if (CSNavigation)
            {
                SetCurrentFrameOnCrossSectionView(value, tmjPoints);
            }
            else
            {
                PictureView currOTPView = (PictureView)sender;
                // Snapping up can pass the point count, e.g. count 12, pic 4 and value 12 gives
                // 13, so the hairline value is clamped again to 0..count.
                int valueWithinRange = 0;
                switch (tmjPoints)
                {
                    case TMJPoints.Left:
                        valueWithinRange = Math.Min(_currentRegionNumPointsLeft, value);                        
                        break;
                    case TMJPoints.Right:
                        valueWithinRange = Math.Min(_currentRegionNumPointsRight, value);                        
                        break;                    
                }
                valueWithinRange = Math.Max(0, valueWithinRange);                
                currOTPView.VerticalHairlinePosition = valueWithinRange;                
                currOTPView.Refresh();
            }
        }

        #region Hairlines related event handlers

        /// <summary>
        /// Each Moving handler passes inProgress true and each Moved handler passes false, which is
        /// what lets remote mode tell a live drag from a finished one.
        /// </summary>
        private void otpViewLeft_VerticalHairlinesMoving(Control sender, int value)
        {
            HandleOptVerticalHairlinesMoving(sender, value, TMJPoints.Left, true);
        }

        private void otpViewLeft_VerticalHairlinesMoved(Control sender, int value)
        {
            HandleOptVerticalHairlinesMoving(sender, value, TMJPoints.Left, false);
        }

        private void otpViewLeft_HorizontalHairlinesMoving(Control sender, int value)
        {
            HandleOtpHorizontalHairlineMoving(sender, value, true);
        }

        private void otpViewLeft_HorizontalHairlinesMoved(Control sender, int value)
        {
            HandleOtpHorizontalHairlineMoving(sender, value, false);
        }

        private void otpViewRight_VerticalHairlinesMoving(Control sender, int value)
        {
            HandleOptVerticalHairlinesMoving(sender, value, TMJPoints.Right, true);
        }

        private void otpViewRight_VerticalHairlinesMoved(Control sender, int value)
        {
            
            HandleOptVerticalHairlinesMoving(sender, value, TMJPoints.Right, false);
        }

        private void otpViewRight_HorizontalHairlinesMoving(Control sender, int value)
        {
            HandleOtpHorizontalHairlineMoving(sender, value, true);
        }

        private void otpViewRight_HorizontalHairlinesMoved(Control sender, int value)
        {
            HandleOtpHorizontalHairlineMoving(sender, value, false);
        }

        #endregion

        /// <summary>
        /// The ref value is left untouched when there is no region.
        /// </summary>
        private void otpViewRight_ParentRegionIDNeeded(ref string parentRegionID)
        {
            if (CurrentRegion != null)
                parentRegionID = CurrentRegion.RegionID;
        }

        private void otpViewLeft_ParentRegionIDNeeded(ref string parentRegionID)
        {
            if (CurrentRegion != null)
                parentRegionID = CurrentRegion.RegionID;
        }
                
        /// <summary>
        /// Forwards the grid's descriptor and state unchanged, returning null when there is no
        /// subscriber.
        /// </summary>
        private Picture HandleNeedCSFrame(FrameDescriptor desc, ViewState vs)
        {
            if (NeedPicture != null)
            {
                Picture pic;
                NeedPicture(desc, vs, out pic);
                return pic;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns null while OTP events are muted, without a region or without a subscriber;
        /// otherwise it fills a new descriptor from the incoming one and sets the side's slice type
        /// and the region ID on that new object only.
        /// </summary>
        private Picture HandleNeedFrame(FrameDescriptor desc, ViewState vs, TMJPoints tmjPoints)
        {
            if (!_handleOtpViewEvents)
                return null;
            if (_currentRegion == null)
                return null;
            if (NeedPicture != null)
            {
                Picture pic;
                Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor frDesc =
                    new Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor();
                frDesc.Copy(desc);
                frDesc.View = tmjPoints == TMJPoints.Left ? DICOMLib.SliceType.TMJLeft :
                    DICOMLib.SliceType.TMJRight;
                frDesc.RegionID = _currentRegion.RegionID;
                NeedPicture(frDesc, vs, out pic);
                return pic;
            }
            else
                return null;
        }        
        #endregion

        #region OTP view's event handlers

        /// <summary>
        /// Both handlers are wired in InitializeComponent and share one routine keyed by side.
        /// </summary>
        private void otpViewLeft_WindowLevelChanged()
        {
            HandleWindowLevelChanged(TMJPoints.Left);
        }

        private void otpViewRight_WindowLevelChanged()
        {
            HandleWindowLevelChanged(TMJPoints.Right);
        }

        /// <summary>
        /// Makes the source OTP view's window/level the common one: it stores it in the shared
        /// state, applies it to both OTP views, both grids and the axial view, notifies listeners,
        /// and writes it into both sides' settings only when the source side's stored value
        /// differs.
        /// </summary>
        private void HandleWindowLevelChanged(TMJPoints tmjPoints)
        {
            if (_currentRegion == null)
                return;
            // The defaults cover a None side, which then behaves like Left.
            PictureView otpView = otpViewLeft, otpView2 = otpViewRight;
            TMJPoints tmjPoints2 = TMJPoints.Left;
            switch (tmjPoints)
            {
                case TMJPoints.Left:
                    otpView = otpViewLeft;
                    otpView2 = otpViewRight;
                    tmjPoints2 = TMJPoints.Right;
                    break;
                case TMJPoints.Right:
                    otpView = otpViewRight;
                    otpView2 = otpViewLeft;
                    tmjPoints2 = TMJPoints.Left;
                    break;
            }

            ViewStateDesc.Window = otpView.ViewStateDesc.Window;
            ViewStateDesc.Level = otpView.ViewStateDesc.Level;

            otpView2.SetWindowLevel(otpView.ViewStateDesc.Window, otpView.ViewStateDesc.Level);
            otpView.SetWindowLevel(otpView.ViewStateDesc.Window, otpView.ViewStateDesc.Level);

            csViewLeft.SetWindowLevel(otpView.ViewStateDesc.Window, otpView.ViewStateDesc.Level);
            csViewRight.SetWindowLevel(otpView.ViewStateDesc.Window, otpView.ViewStateDesc.Level);

            // AxialView is used without a null check here, so an axial view is expected once a
            // region is bound.
            AxialView.SetWindowLevel(ViewStateDesc.Window, ViewStateDesc.Level);

            if (WindowLevelChanged != null)
                WindowLevelChanged();

            otpViewLeft.Invalidate();
            otpViewRight.Invalidate();

            TMJ region = _currentRegion;            
            PanoramicSettingsDescriptor settings;
            settings = region.GetPanoramicSettings(tmjPoints);
            ViewState vs = settings.PanoramicStateDescriptor;
            // The comparison avoids storing both sides' settings again when the stored window and
            // level already match.
            if (vs.Window != otpView.ViewStateDesc.Window || vs.Level != otpView.ViewStateDesc.Level)
            {
                settings.PanoramicStateDescriptor.Window = otpView.ViewStateDesc.Window;
                settings.PanoramicStateDescriptor.Level = otpView.ViewStateDesc.Level;
                region.SetPanoramicSettings(settings, tmjPoints);

                settings = region.GetPanoramicSettings(tmjPoints2);
                settings.PanoramicStateDescriptor.Window = otpView.ViewStateDesc.Window;
                settings.PanoramicStateDescriptor.Level = otpView.ViewStateDesc.Level;
                region.SetPanoramicSettings(settings, tmjPoints2);
            }
        }
        #endregion


        #region CSView's event handlers

        /// <summary>
        /// Syncs the OTP view with a newly marked cross-section: 0 is replaced by 1, and any other
        /// number is stored on the region in millimetres, e.g. 20 × 0.4 = 8.0 mm, and then shown as
        /// the vertical hairline clamped to 0..point count.
        /// </summary>
        private void HandleCsMarkedPictureChanged(TMJPoints tmjPoints, OTPView otpView, CSView csView)
        {
            if (otpView == null || csView == null)
                return;

            int currentCrossSection = csView.MarkedPicture;
            
            if (currentCrossSection == 0)
            {
                
                // Picture numbering here starts at 1, so 0 is turned into the first picture.
                csView.MarkedPicture = 1;
            }
            else
            {
                if (_currentRegion == null)
                    return;

                TMJ region = _currentRegion;
                float newCrossSectionPosition = (float)currentCrossSection * region.PixelSize.Width;
                region.SetCrossSectionCurrent(newCrossSectionPosition, tmjPoints);
                // Only clears the local reference; the region stays bound through _currentRegion.
                region = null;

                int crossSectionPos = 0;

                switch (tmjPoints)
                {
                    case TMJPoints.Left:
                        crossSectionPos = Math.Min(_currentRegionNumPointsLeft, currentCrossSection);
                        break;
                    case TMJPoints.Right:
                        crossSectionPos = Math.Min(_currentRegionNumPointsRight, currentCrossSection);
                        break;
                }
                crossSectionPos = Math.Max(0, crossSectionPos);

                otpView.VerticalHairlinePosition = crossSectionPos;
                otpView.Refresh();

                csView.Refresh();

                if (_axialView != null)
                    _axialView.Refresh();
            }
        }

        /// <summary>
        /// Right grid entry into the shared marked-picture handler, passing its own OTP view and
        /// grid.
        /// </summary>
        private void csViewRight_MarkedPictureChanged()
        {
            HandleCsMarkedPictureChanged(TMJPoints.Right, otpViewRight, csViewRight);
        }

        /// <summary>
        /// Stores the grid's selected picture numbers in the side's settings and shows them as
        /// horizontal selection marks on the matching OTP view; it reads the current region without
        /// a check, so a region is expected.
        /// </summary>
        private void HandleSelectedCSPictureChanged(ORView sender, int ordinalNumber,
            TMJPoints tmjPoints)
        {
            TMJ region = _currentRegion;
            PanoramicSettingsDescriptor settings = region.GetPanoramicSettings(tmjPoints);
            switch (tmjPoints)
            {
                case TMJPoints.Left:      
                    settings.CrossSectionSelection = sender.SelectedPictures;                                   
                    region.SetPanoramicSettings(settings, tmjPoints);
                    // The marks list is read back from the grid through CrossSectionSelectionLeft,
                    // which returns the grid's SelectedPictures.
                    otpViewLeft.SelectionMarksLayer.HorizontalMarksList = CrossSectionSelectionLeft;
                    otpViewLeft.RefreshAll();
                    break;
                case TMJPoints.Right:
                    settings.CrossSectionSelection = sender.SelectedPictures;
                    region.SetPanoramicSettings(settings, tmjPoints);
                    otpViewRight.SelectionMarksLayer.HorizontalMarksList = CrossSectionSelectionRight;
                    otpViewRight.RefreshAll();
                    break;
            }
        }

        private void csViewLeft_SelectedCSPictureChanged(ORView sender, int ordinalNumber)
        {
            HandleSelectedCSPictureChanged(sender, ordinalNumber, TMJPoints.Left);
        }

        private void csViewRight_SelectedCSPictureChanged(ORView sender, int ordinalNumber)
        {
            HandleSelectedCSPictureChanged(sender, ordinalNumber, TMJPoints.Right);
        }

        /// <summary>
        /// Left and right grids share this; the ref value stays as it is without a region.
        /// </summary>
        private void csView_ParentRegionIDNeeded(ref string parentRegionID)
        {
            if (_currentRegion != null)
                    parentRegionID = _currentRegion.RegionID;
        }

        private void csViewLeft_MarkedPictureChanged()
        {   
            HandleCsMarkedPictureChanged(TMJPoints.Left, otpViewLeft, csViewLeft);
        }

        /// <summary>
        /// Builds what a grid needs for one cell: a copy of the shared state with the side's
        /// cross-section thickness step, and a descriptor naming the region, the cell's ordinal as
        /// frame number and the side's cross-section slice type; callers check for a region before
        /// calling.
        /// </summary>
        private void HandleNeedCSViewState(int ordinalNumber, out FrameDescriptor desc,
            out ViewState vs, TMJPoints tmjPoints)
        {
            vs = new ViewState();
            vs.Copy(ViewStateDesc);

            if (_currentRegion != null)
            {
                PanoramicSettingsDescriptor region2DParams = _currentRegion.GetPanoramicSettings(tmjPoints);
                if (region2DParams != null)
                    vs.SliceThicknessStep = region2DParams.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
            }
            desc = new FrameDescriptor();
            desc.RegionID = _currentRegion.RegionID;
            desc.FrameNumber = ordinalNumber;
          
            desc.View = tmjPoints == TMJPoints.Left ? SliceType.CrossSectionTMJLeft :
                SliceType.CrossSectionTMJRight;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Turns a side's selected picture numbers into descriptors carrying the region ID and
        /// cross-section slice type, one per number in grid order; the result is null without a
        /// region or when the grid has no selection list, and an empty list when nothing is
        /// selected.
        /// </summary>
        public List<FrameDescriptor> GetCrossSectionSelection(TMJPoints tmjPoints)
        {
            if (_currentRegion == null)
                return null;
            List<int> selectedPictures = null;
            switch (tmjPoints)
            {
                case TMJPoints.Left:         
                    selectedPictures = csViewLeft.SelectedPictures;
                    break;
                case TMJPoints.Right:
                    selectedPictures = csViewRight.SelectedPictures;
                    break;
            }
            if (selectedPictures != null)
            {
                List<FrameDescriptor> frDescList = new List<FrameDescriptor>();
                foreach (int i in selectedPictures)
                {
                    FrameDescriptor desc = new FrameDescriptor();
                    switch (tmjPoints)
                    {
                        case TMJPoints.Left:
                            desc.View = SliceType.CrossSectionTMJLeft;
                            break;
                        case TMJPoints.Right:
                            desc.View = SliceType.CrossSectionTMJRight;
                            break;
                    }
                    
                    desc.FrameNumber = i;
                    desc.RegionID = _currentRegion.RegionID;
                    frDescList.Add(desc);
                }
                return frDescList;
            }
            else
                return null;
        }

        /// <summary>
        /// Requests fresh pictures for both OTP views using the shared left-side state; if
        /// HandleNeedFrame returns null, for example while events are muted, the view's picture
        /// becomes null.
        /// </summary>
        public void RotatePanoramic()
        {
            FrameDescriptor desc = new Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor();
            desc.FrameNumber = otpViewLeft.FrameNumber;
            desc.View = otpViewLeft.View;
            Picture pic = HandleNeedFrame(desc, ViewStateDesc, TMJPoints.Left);
            otpViewLeft.Picture = pic;
            otpViewLeft.Refresh();

            desc = new Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor();
            desc.FrameNumber = otpViewRight.FrameNumber;
            desc.View = otpViewRight.View;
            pic = HandleNeedFrame(desc, ViewStateDesc, TMJPoints.Right);
            otpViewRight.Picture = pic;
            otpViewRight.Refresh();
        }

        /// <summary>
        /// The getter prefers the axial view's tool, so it can differ from the cached field the
        /// setter compares against.
        /// </summary>
        public Tool CurrentTool
        {
            get
            {
                if (_axialView != null)
                    return _axialView.CurrentTool;
                else
                    return _currentTool;
            }
            set
            {
                // The change event fires only when the value differs from the cached field; the
                // tool is still pushed to every child view either way.
                bool curToolSet = value != _currentTool;
                _currentTool = value;
                if (curToolSet)
                {
                    if (CurrentToolChanged != null)
                        CurrentToolChanged();
                }

                if (_axialView != null)
                    _axialView.CurrentTool = _currentTool;
                otpViewLeft.CurrentTool = _currentTool;
                otpViewRight.CurrentTool = _currentTool;
                csViewLeft.CurrentTool = _currentTool;
                csViewRight.CurrentTool = _currentTool;
            }
        }

        /// <summary>
        /// The region collection is given only to views that have none yet; a null value is
        /// ignored, and a view that already has a collection keeps it.
        /// </summary>
        public Quavinia._3DCT.Viewing.Entity.Regions.Regions Regions
        {
            set
            {
                if (otpViewLeft.Regions == null && value != null)
                    otpViewLeft.Regions = value;
                if (csViewLeft.Regions == null && value != null)
                    csViewLeft.Regions = value;
                if (otpViewRight.Regions == null && value != null)
                    otpViewRight.Regions = value;
                if (csViewRight.Regions == null && value != null)
                    csViewRight.Regions = value;
            }
        }

        public List<int> DisplayedCrossSectionLeft
        {
            get
            {
                return csViewLeft.DisplayedPictures;
            }
        }
        public List<int> DisplayedCrossSectionRight
        {
            get
            {
                return csViewRight.DisplayedPictures;
            }
        }

        /// <summary>
        /// The setter puts the list into the left settings when they exist and then hands the same
        /// list to the left grid.
        /// </summary>
        public List<int> CrossSectionSelectionLeft
        {
            get
            {
                return csViewLeft.SelectedPictures;
            }
            set
            {
                if (_currentRegion != null && _currentRegion.GetPanoramicSettings(TMJPoints.Left) != null)
                {                    
                    PanoramicSettingsDescriptor settings = _currentRegion.GetPanoramicSettings(
                        TMJPoints.Left);
                    settings.CrossSectionSelection = value;
                }
                csViewLeft.SelectedPictures = value;
            }
        }

        public List<int> CrossSectionSelectionRight
        {
            get
            {
                return csViewRight.SelectedPictures;
            }
            set
            {
                if (_currentRegion != null && _currentRegion.GetPanoramicSettings(TMJPoints.Right) != null)
                {
                    PanoramicSettingsDescriptor settings = _currentRegion.GetPanoramicSettings(
                        TMJPoints.Right);
                    settings.CrossSectionSelection = value;
                }
                csViewRight.SelectedPictures = value;
            }
        }

        /// <summary>
        /// Switching regions follows a set order: clear OTP pictures, save the old region's pan and
        /// zoom and unsubscribe, bind the new region and subscribe, initialize the grids before the
        /// OTP views, and on first display restore the OTP views and store their pan and zoom.
        /// </summary>
        public TMJ CurrentRegion
        {
            get
            {
                return _currentRegion;
            }
            set
            {
                // Clearing the pictures first means no old-region image is left when the new
                // region has no stored state and initialization returns early.
                otpViewLeft.Picture = null;
                otpViewRight.Picture = null;
                PanoramicSettingsDescriptor region2DParamsLeft;
                PanoramicSettingsDescriptor region2DParamsRight;
                
                if (_currentRegion != null)
                {
                    // Unsubscribing first stops the old region from calling back into this view
                    // after the switch.
                    _currentRegion.ActionCompleted -= _currentRegion_ActionCompleted;
                    _currentRegion.PanoramicSettingsChanged -= _currentRegion_PanoramicSettingsChanged;
                    _currentRegion.ColorChanged -= _currentRegion_ColorChanged;

                    region2DParamsLeft = _currentRegion.GetPanoramicSettings(TMJPoints.Left);
                    region2DParamsLeft.PanoramicStateDescriptor.Pan = otpViewLeft.Pan;
                    region2DParamsLeft.PanoramicStateDescriptor.Zoom = otpViewLeft.Zoom;
                    _currentRegion.SetPanoramicSettings(region2DParamsLeft, TMJPoints.Left);

                    region2DParamsRight =
                        _currentRegion.GetPanoramicSettings(TMJPoints.Right);
                    region2DParamsRight.PanoramicStateDescriptor.Pan = otpViewRight.Pan;
                    region2DParamsRight.PanoramicStateDescriptor.Zoom = otpViewRight.Zoom;
                    _currentRegion.SetPanoramicSettings(region2DParamsRight, TMJPoints.Right);
                }

                _currentRegion = value;

                if (value != null)
                {
                    if (AxialView != null)
                        AxialView.FrameDesc.RegionID = value.RegionID;
                    _currentRegion.ActionCompleted += _currentRegion_ActionCompleted;
                    _currentRegion.PanoramicSettingsChanged += _currentRegion_PanoramicSettingsChanged;
                    _currentRegion.ColorChanged += _currentRegion_ColorChanged;
                    bool newRegion = _currentRegion.GetPanoramicSettings(TMJPoints.Left).PanoramicStateDescriptor == null;                    

                    BeforeInitializeCSView();                    

                    // Grids are initialized first because InitializeOTPView uses the point counts
                    // they compute and reads the selection they receive for its selection marks.
                    InitializeCSView(TMJPoints.Left);                    
                    InitializeCSView(TMJPoints.Right);
                    

                        InitializeOTPView(TMJPoints.Left);
                        InitializeOTPView(TMJPoints.Right); 
                    

                    // A region shown for the first time gets the OTP views' restored pan and zoom
                    // stored in its settings, and the flag is cleared so later switches reuse the
                    // saved values.
                    if (_currentRegion.FirstDisplay)
                    {
                        otpViewLeft.Restore();
                        otpViewRight.Restore();
                        region2DParamsLeft = _currentRegion.GetPanoramicSettings(TMJPoints.Left);                        
                        region2DParamsLeft.PanoramicStateDescriptor.Pan = otpViewLeft.Pan;
                        region2DParamsLeft.PanoramicStateDescriptor.Zoom = otpViewLeft.Zoom;
                        _currentRegion.SetPanoramicSettings(region2DParamsLeft, TMJPoints.Left);

                        region2DParamsRight =
                            _currentRegion.GetPanoramicSettings(TMJPoints.Right);
                        region2DParamsRight.PanoramicStateDescriptor.Pan = otpViewRight.Pan;
                        region2DParamsRight.PanoramicStateDescriptor.Zoom = otpViewRight.Zoom;
                        _currentRegion.SetPanoramicSettings(region2DParamsRight, TMJPoints.Right);

                        _currentRegion.FirstDisplay = false;
                    }
                }
                if (AxialView != null)
                {
                    // Changing the width twice makes the axial view go through its resize handling
                    // while its final width stays the same.
                    AxialView.Width = AxialView.Width + 1;
                    AxialView.Width = AxialView.Width - 1;
                }
            }
        }

        private void BeforeInitializeCSView()
        {
            PanoramicSettingsDescriptor region2DParamsLeft = _currentRegion.GetPanoramicSettings(TMJPoints.Left);
            PanoramicSettingsDescriptor region2DParamsRight = _currentRegion.GetPanoramicSettings(TMJPoints.Right);
            ViewState vs = new ViewState();

            if (region2DParamsLeft.PanoramicStateDescriptor == null ||
                region2DParamsRight.PanoramicStateDescriptor == null)
                return;
            
        }

        /// <summary>
        /// Sets up one side's grid from the region: counts the curve points, points the shared
        /// editor at the side's state, applies window/level and mark color, sets rows, columns and
        /// step, and restores the marked picture and selection; without a stored descriptor it
        /// returns after counting points.
        /// </summary>
        private void InitializeCSView(TMJPoints tmjPoints)
        {
            if (_currentRegion == null)
                return;

            PanoramicSettingsDescriptor csViewState = _currentRegion.GetPanoramicSettings(
                tmjPoints);
            ORView view;
            CSEdit ctlEditCS;
            int numPictures;
            List<int> csSelection;
            float currentCSPosition = _currentRegion.GetCrossSectionCurrent(tmjPoints);
            // The single editor is loaded on each call, so after the Left then Right calls in
            // CurrentRegion it shows the right side's state.
            ctlEditCS = ctlEditCSRight;
            if (tmjPoints == TMJPoints.Left)
            {
                view = csViewLeft;
                csSelection = csViewState.CrossSectionSelection;
                _currentRegionNumPointsLeft = GetRegionNumPoints(_currentRegion, TMJPoints.Left);
                numPictures = _currentRegionNumPointsLeft;
            }            
            else
            {
                view = csViewRight;
                csSelection = csViewState.CrossSectionSelection;
                _currentRegionNumPointsRight = GetRegionNumPoints(_currentRegion, TMJPoints.Right);
                numPictures = _currentRegionNumPointsRight;
            }
            
            ViewState vs = new ViewState();
            if (csViewState.PanoramicStateDescriptor != null)
            {
                vs = csViewState.PanoramicStateDescriptor;
            }
            else
                return;
            ctlEditCS.PixelSize = _currentRegion.PixelSize;
            ctlEditCS.SmallStepIncrements = true;
            ctlEditCS.CSViewStateDesc = csViewState.PanoramicStateDescriptor.csViewState;
            view.SetWindowLevel(vs.Window, vs.Level);
            if (_axialView != null)
                _axialView.SetWindowLevel(vs.Window, vs.Level);
            view.MarkColor = _currentRegion.ForeColor;

            view.Columns = csViewState.PanoramicStateDescriptor.csViewState.NumberOfColumns;
            view.Rows = csViewState.PanoramicStateDescriptor.csViewState.NumberOfRows;
            // Step is in millimetres: the pitch in pixels times the pixel width, e.g. 3 × 0.4 =
            // 1.2.
            view.Step = csViewState.PanoramicStateDescriptor.csViewState.PitchStep*
                _currentRegion.PixelSize.Width;
            view.StartValue = 0;
            view.ViewStateDesc.Mip = ViewStateDesc.Mip;
            // The picture count is assigned before the marked picture so the restored mark falls
            // inside the new range.
            view.NumAllPictures = numPictures;
            _currentRegion.SetCrossSectionCurrent(currentCSPosition, tmjPoints);
            int pic = csViewState.PanoramicStateDescriptor.csViewState.PitchStep;
            view.PictureStep = pic;
            // The stored millimetre position becomes a picture number by truncating division, e.g.
            // 8.1 / 0.4 = 20.25 gives 20.
            SetCurrentFrameOnCrossSectionView(
                (int)(_currentRegion.GetCrossSectionCurrent(tmjPoints) / _currentRegion.PixelSize.Width)
                ,tmjPoints);
            // Selection is applied last, after the count and step are in place.
            view.SelectedPictures = csSelection;            
        }

        /// <summary>
        /// Initializes the horizontal and vertical hairlines of the otp view.
        /// </summary>
        private void InitializeOTPView(TMJPoints tmjPoints)
        {
            if (_currentRegion == null)
                return;
           
            PanoramicSettingsDescriptor csViewState = _currentRegion.GetPanoramicSettings(
                tmjPoints);
            PictureView otpView;
                       
            if (tmjPoints == TMJPoints.Left)            
                otpView = otpViewLeft;            
            else            
                otpView = otpViewRight;
            // Both mutes are set before any view property changes; if there is no stored
            // descriptor the method returns with events still muted and _skipSTChange still true.
            _handleOtpViewEvents = false;
            _skipSTChange = true;
            
            ViewState vs = new ViewState();
            if (csViewState.PanoramicStateDescriptor != null)
            {
                vs = csViewState.PanoramicStateDescriptor;
            }
            else
                return;
            // This assignment changes the region's stored descriptor itself, since vs refers to it
            // rather than to a copy.
            vs.VType = ViewType.Axial;
            otpView.View = tmjPoints == TMJPoints.Left ? SliceType.TMJLeft :
                SliceType.TMJRight;
            otpView.FrameDesc.RegionID = _currentRegion.RegionID;
            otpView.ForeColor = _currentRegion.ForeColor;
            otpView.PixelSize = _currentRegion.PixelSize;
            // The oblique thickness is rebuilt from the stored step, e.g. 3 × 0.4 = 1.2 mm, so
            // thickness and step agree before the view is given the value.
            if (_currentRegion != null)
                csViewState.ObliqueThickness = _currentRegion.PixelSize.Width * 
                    csViewState.PanoramicStateDescriptor.SliceThicknessStep;
            // This assignment runs while _skipSTChange is still true, so any thickness event it
            // raises is not copied to the other side.
            otpView.SliceThickness = csViewState.ObliqueThickness;
            otpView.ViewStateDesc.Copy(vs);
            _skipSTChange = false;
            otpView.NumFrames = 1;
            // Events are turned back on before FrameNumber is set, so a picture request for the
            // single OTP frame is not dropped.
            _handleOtpViewEvents = true;
            otpView.FrameNumber = 1;
            otpView.Pan = csViewState.PanoramicStateDescriptor.Pan;
            otpView.Zoom = csViewState.PanoramicStateDescriptor.Zoom;            
            // Hairline ranges: axial frames for one axis and the side's curve points for the
            // other; an axial view must be attached.
            otpView.SetHairlines(_axialView.NumFrames, tmjPoints == TMJPoints.Left ?
                _currentRegionNumPointsLeft : _currentRegionNumPointsRight);
            otpView.SetHairlinesColor(_axialView.ForeColor, _currentRegion.ForeColor);
            // Positions come from the current axial frame and the stored cross-section position
            // converted to a picture number.
            otpView.SetHairlinesPosition(_axialView.FrameNumber,
                (int)(_currentRegion.GetCrossSectionCurrent(tmjPoints) / 
                _currentRegion.PixelSize.Width));
            otpView.HairlineHeight = csViewState.PanoramicStateDescriptor.csViewState.Height /
                _currentRegion.PixelSize.Height;
            // The side's grid selection becomes the horizontal marks, which
            // HandleSelectedCSPictureChanged keeps up to date.
            otpView.SelectionMarksLayer.HorizontalMarksList = tmjPoints == TMJPoints.Left ? 
                CrossSectionSelectionLeft : CrossSectionSelectionRight;
            otpView.SelectionMarksLayer.HorizontalColor = Color.Gold;
                        
            otpView.Refresh();
        }

        /// <summary>
        /// Applies a new region color to both OTP views, their hairlines and both grids' marks,
        /// keeping the axial hairline in the axial view's color.
        /// </summary>
        private void _currentRegion_ColorChanged(Quavinia.Common.Logic.Entity.Drawing.Region region)
        {
            if (region == null)
                return;
            otpViewLeft.ForeColor = region.ForeColor;
            otpViewLeft.SetHairlinesColor(_axialView.ForeColor, region.ForeColor);
            otpViewLeft.RefreshAll();

            otpViewRight.ForeColor = region.ForeColor;
            otpViewRight.SetHairlinesColor(_axialView.ForeColor, region.ForeColor);
            otpViewRight.RefreshAll();

            csViewLeft.MarkColor = region.ForeColor;
            csViewLeft.RefreshPictures();
            csViewRight.MarkColor = region.ForeColor;
            csViewRight.RefreshPictures();
        }

        /// <summary>
        /// The interpolated points form a two-dimensional array with one row per point, so the
        /// count is the upper bound of dimension 0 plus one; it is 0 when the region cannot supply
        /// points.
        /// </summary>
        private int GetRegionNumPoints(TMJ tmjRegion, TMJPoints tmjPoints)
        {
            int numPoints = 0;
            float[,] points;
            bool ok = tmjRegion.GetRegionInterpolatedPoints(out points, tmjPoints);
            if (ok)
                numPoints = points.GetUpperBound(0) + 1;
            return numPoints;
        }

        /// <summary>
        /// Only repaints the OTP views, and only while their events are not muted.
        /// </summary>
        private void _currentRegion_PanoramicSettingsChanged(Quavinia.Common.Logic.Entity.Drawing.Region region)
        {
            if (_handleOtpViewEvents)
            {
                otpViewLeft.RefreshAll();
                otpViewRight.RefreshAll();
            }
        }

        /// <summary>
        /// After the region changes, this recomputes both point counts, resets hairline ranges and
        /// positions, resizes or refreshes the grids, restores the pitch and marked picture, and
        /// puts back each grid's selection.
        /// </summary>
        private void _currentRegion_ActionCompleted(Quavinia.Common.Logic.Entity.Drawing.Region region)
        {
            _currentRegionNumPointsLeft = _currentRegion.GetNumberOfInterpolatedPoints(TMJPoints.Left);
            otpViewLeft.SetHairlines(_axialView.NumFrames, _currentRegionNumPointsLeft);
            otpViewLeft.SetHairlinesPosition(_axialView.FrameNumber, (int)(
                _currentRegion.GetCrossSectionCurrent(TMJPoints.Left) / _currentRegion.PixelSize.Width));
            
            otpViewLeft.RefreshAll();

            _currentRegionNumPointsRight = _currentRegion.GetNumberOfInterpolatedPoints(TMJPoints.Right);
            otpViewRight.SetHairlines(_axialView.NumFrames, _currentRegionNumPointsRight);
            otpViewRight.SetHairlinesPosition(_axialView.FrameNumber, (int)(
                _currentRegion.GetCrossSectionCurrent(TMJPoints.Right) / _currentRegion.PixelSize.Width));
            otpViewRight.RefreshAll();

            // Selections are read before the picture count and step are reassigned and written
            // back afterwards, keeping them across the update.
            List<int> csSelectionLeft = csViewLeft.SelectedPictures;
            List<int> csSelectionRight = csViewRight.SelectedPictures;

            if (csViewLeft.NumAllPictures != _currentRegionNumPointsLeft)
                csViewLeft.NumAllPictures = _currentRegionNumPointsLeft;
            else
                csViewLeft.RefreshPictures();

            PanoramicSettingsDescriptor csViewState = _currentRegion.GetPanoramicSettings(TMJPoints.Left);
            int pic = csViewState.PanoramicStateDescriptor.csViewState.PitchStep;
            csViewLeft.PictureStep = pic;
            SetCurrentFrameOnCrossSectionView((int)(_currentRegion.GetCrossSectionCurrent(TMJPoints.Left) / 
                _currentRegion.PixelSize.Width), TMJPoints.Left);
            csViewLeft.SelectedPictures = csSelectionLeft;


            if (csViewRight.NumAllPictures != _currentRegionNumPointsRight)
                csViewRight.NumAllPictures = _currentRegionNumPointsRight;
            else
                csViewRight.RefreshPictures();

            csViewState = _currentRegion.GetPanoramicSettings(TMJPoints.Right);
            pic = csViewState.PanoramicStateDescriptor.csViewState.PitchStep;
            csViewRight.PictureStep = pic;
            SetCurrentFrameOnCrossSectionView((int)(_currentRegion.GetCrossSectionCurrent(TMJPoints.Right) /
                _currentRegion.PixelSize.Width), TMJPoints.Right);
            csViewRight.SelectedPictures = csSelectionRight;

            otpViewLeft.Refresh();
            otpViewRight.Refresh();
        }

        /// <summary>
        /// Attaching an axial view unhooks the previous one, moves the new one into pnlAxial
        /// filling it, and lays out the control again; the new view has to already have a parent,
        /// since it is removed from that parent's controls.
        /// </summary>
        public PictureView AxialView
        {
            get
            {
                return _axialView;
            }
            set
            {
                if (_axialView != null)
                {
                    _axialView.CurrentFrameChanged -= _axialView_CurrentFrameChanged;
                    _axialView.WindowLevelChanged -= _axialView_WindowLevelChanged;
                }
                _axialView = value;
                if (value != null)
                {
                    if (_currentRegion != null)
                        AxialView.FrameDesc.RegionID = _currentRegion.RegionID;
                    value.AxialLocation = AxialPanelLocation.TMJ;                                        
                    _axialView.CurrentFrameChanged += new  BaseDelegate(_axialView_CurrentFrameChanged);
                    _axialView.WindowLevelChanged += new BaseDelegate(_axialView_WindowLevelChanged);
                    value.Parent.Controls.Remove(value);
                    value.Parent = pnlAxial;
                    pnlAxial.Controls.Add(value);
                    value.Dock = DockStyle.Fill;
                    SetViewSizes();
                }
            }
        }

        /// <summary>
        /// An axial window/level change is applied to every child view and stored in both sides'
        /// settings.
        /// </summary>
        private void _axialView_WindowLevelChanged()
        {
            SetWindowLevel(_axialView.Window, _axialView.Level);
        }

        /// <summary>
        /// OTP horizontal hairlines follow the axial frame, and the grids redraw; nothing happens
        /// without a region.
        /// </summary>
        private void _axialView_CurrentFrameChanged()
        {
            if (_currentRegion == null)
                return;
            otpViewLeft.HorizontalHairlinePosition = _axialView.FrameNumber;
            otpViewLeft.Refresh();
            otpViewRight.HorizontalHairlinePosition = _axialView.FrameNumber;
            otpViewRight.Refresh();
            csViewLeft.RefreshPictures();
            csViewRight.RefreshPictures();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Child views are placed by hand from splitter positions, so every resize runs the layout
        /// before the base handler.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            SetViewSizes();
            base.OnResize(e);            
        }

        /// <summary>
        /// Lays out the children from the splitters: the axial panel left of vertSplitLeft, the
        /// right OTP view between the splitters and the left OTP view right of vertSplitRight, both
        /// above horSplit, the editor under horSplit, and each grid under the editor; e.g. width
        /// 843, vertSplitLeft at 280 and vertSplitRight at 560 (both 5 wide) give the right OTP
        /// view x 285 and width 275.
        /// </summary>
        private void SetViewSizes()
        {
            pnlAxial.Location = new System.Drawing.Point(0, 0);
            pnlAxial.Size = new System.Drawing.Size(vertSplitLeft.Left, Height);
           
            otpViewRight.Location = new System.Drawing.Point(vertSplitLeft.Left +
                vertSplitLeft.Width, 0);
            otpViewRight.Size = new System.Drawing.Size(vertSplitRight.Left - (vertSplitLeft.Left +
                     vertSplitLeft.Width), horSplit.Top);

            ctlEditCSRight.Location = new Point(otpViewRight.Left, horSplit.Top + horSplit.Height);
            // The editor keeps its own height, from which the lines below derive the cross-section
            // grid heights.
            ctlEditCSRight.Size = new System.Drawing.Size(Width - otpViewRight.Left, ctlEditCSRight.Height);

                        // With height 380, horSplit at 190 (5 high) and a 70-high editor, the grid
                        // starts at 265 and is 380 − 195 − 70 = 115 high.
                        csViewRight.Location = new System.Drawing.Point(otpViewRight.Left,
                            horSplit.Top +  horSplit.Height + ctlEditCSRight.Height);
                        csViewRight.Size = new System.Drawing.Size(otpViewRight.Width,
                            Height - (horSplit.Top + horSplit.Height) - ctlEditCSRight.Height);
            
            // The left OTP view and its grid take the remaining width to the right edge, e.g. 843
            // − 565 = 278.
            otpViewLeft.Location = new System.Drawing.Point(vertSplitRight.Left +
                vertSplitRight.Width, 0);
            otpViewLeft.Size = new System.Drawing.Size(Width - (vertSplitRight.Left +
                vertSplitRight.Width), horSplit.Top);
            csViewLeft.Location = new System.Drawing.Point(otpViewLeft.Left,
                horSplit.Top + horSplit.Height + ctlEditCSRight.Height);
            csViewLeft.Size = new System.Drawing.Size(otpViewLeft.Width, 
                Height - (horSplit.Top + horSplit.Height) - ctlEditCSRight.Height);

        }               

        #endregion

        #region Methods

        /// <summary>
        /// Applies one window/level to every child view, including the axial view, which must be
        /// attached, and stores it in both sides' settings when a region is bound.
        /// </summary>
        public void SetWindowLevel(int window, int level)
        {
            AxialView.SetWindowLevel(window, level);
            csViewLeft.SetWindowLevel(window, level);
            otpViewLeft.SetWindowLevel(window, level);
            csViewRight.SetWindowLevel(window, level);
            otpViewRight.SetWindowLevel(window, level);
            if (_currentRegion != null)
            {
                TMJ region = _currentRegion;
                PanoramicSettingsDescriptor settings = region.GetPanoramicSettings(TMJPoints.Left);
                settings.PanoramicStateDescriptor.Window = window;
                settings.PanoramicStateDescriptor.Level = level;    
                region.SetPanoramicSettings(settings, TMJPoints.Left);
                settings = region.GetPanoramicSettings(TMJPoints.Right);
                settings.PanoramicStateDescriptor.Window = window;
                settings.PanoramicStateDescriptor.Level = level;
                region.SetPanoramicSettings(settings, TMJPoints.Right);
            }
            otpViewLeft.Invalidate();
            otpViewRight.Invalidate();
            AxialView.Refresh();
        }

        /// <summary>
        /// Saves view layout into the ROI: OTP pan and zoom per side, and splitter positions as
        /// fractions of the free space, e.g. 280 / (843 − 5) ≈ 0.334; axial pan and zoom are added
        /// only once the axial state is known.
        /// </summary>
        public void WriteToRoi(ROI regOfInterest)
        {
            // Refreshes the cached axial pan and zoom from the live view before they are written.
            SaveState();
            if (regOfInterest != null)
            {
                regOfInterest.AddParam(RoiParams.TMJLeftZoom, otpViewLeft.Zoom);
                regOfInterest.AddParam(RoiParams.TMJLeftPanX, otpViewLeft.Pan.X);
                regOfInterest.AddParam(RoiParams.TMJLeftPanY, otpViewLeft.Pan.Y);
                double loc = (double)vertSplitLeft.Location.X / (double)
                    (Width - vertSplitLeft.Width);
                regOfInterest.AddParam(RoiParams.TMJLeftVerticalSplit, loc);

                regOfInterest.AddParam(RoiParams.TMJRightZoom, otpViewRight.Zoom);
                regOfInterest.AddParam(RoiParams.TMJRightPanX, otpViewRight.Pan.X);
                regOfInterest.AddParam(RoiParams.TMJRightPanY, otpViewRight.Pan.Y);
                loc = (double)vertSplitRight.Location.X / (double)
                    (Width - vertSplitRight.Width);
                regOfInterest.AddParam(RoiParams.TMJRightVerticalSplit, loc);

                double loc2 = (double)horSplit.Location.Y / (double)
                    (Height - horSplit.Height);
                regOfInterest.AddParam(RoiParams.TMJHorizontalSplit, loc2);

                if (_axialPicStateSet)
                {
                    regOfInterest.AddParam(RoiParams.TMJAxialPanX, _axialPan.X);
                    regOfInterest.AddParam(RoiParams.TMJAxialPanY, _axialPan.Y);
                    regOfInterest.AddParam(RoiParams.TMJAxialZoom, _axialZoom);
                }
            }
        }        

        /// <summary>
        /// Restores splitter positions from ROI fractions (defaults 0.33, 0.66 and 0.5), each
        /// clamped to 0.1..0.9, and places each ghost splitter on top of its real one; e.g. width
        /// 843 and 0.33 put vertSplitLeft at 276.
        /// </summary>
        public void InitSplitters(ROI regOfInterest)
        {
            double leftS = Convert.ToSingle(regOfInterest.GetValue(RoiParams.TMJLeftVerticalSplit, 0.33));
            double rightS = Convert.ToSingle(regOfInterest.GetValue(
                RoiParams.TMJRightVerticalSplit, 0.66));

            double horS = Convert.ToSingle(regOfInterest.GetValue(RoiParams.TMJHorizontalSplit, 0.5));
            leftS = Math.Min(0.9, Math.Max(0.1, leftS));
            rightS = Math.Min(0.9, Math.Max(0.1, rightS));
            horS = Math.Min(0.9, Math.Max(0.1, horS));

            vertSplitLeft.Location = new Point(
                (int)((Width - vertSplitLeft.Width) * leftS), 0);
            vertSplitLeft.Size = new System.Drawing.Size(vertSplitLeft.Width, Height);

            vertSplitLeft2.Location = vertSplitLeft.Location;
            vertSplitLeft2.Size = vertSplitLeft.Size;

            vertSplitRight.Location = new Point(
                (int)((Width - vertSplitRight.Width) * rightS), 0);
            vertSplitRight.Size = new System.Drawing.Size(vertSplitRight.Width, Height);

            vertSplitRight2.Location = vertSplitRight.Location;
            vertSplitRight2.Size = vertSplitRight.Size;

            // The horizontal splitter starts at the right edge of vertSplitLeft, so it spans both
            // OTP columns and not the axial panel.
            horSplit.Location = new Point(
                vertSplitLeft.Left + vertSplitLeft.Width, (int)((Height - horSplit.Height) * horS));
            horSplit.Size = new Size(this.Width - horSplit.Left +
                 horSplit.Width, horSplit.Height);

            horSplit2.Location = horSplit.Location;
            horSplit2.Size = horSplit.Size;

            SetViewSizes();
        }

        /// <summary>
        /// Restores splitters, then axial pan and zoom, ruler and overlay from the ROI; values that
        /// were never stored keep the current settings.
        /// </summary>
        public void InitDisplay(ROI regOfInterest)
        {
            InitSplitters(regOfInterest);

            // If any of the three axial keys is present, all three are read with defaults of pan 0
            // and zoom 1, and the cache is marked as set so InitAxialViewState re-applies it
            // rather than restoring.
            if (!regOfInterest.IsMissing(RoiParams.TMJAxialPanX) ||
                !regOfInterest.IsMissing(RoiParams.TMJAxialPanY) ||
                !regOfInterest.IsMissing(RoiParams.TMJAxialZoom))
            {
                _axialPan = new PointF(Convert.ToSingle(regOfInterest.GetValue(
                    RoiParams.TMJAxialPanX, 0f)),
                        Convert.ToSingle(regOfInterest.GetValue(
                        RoiParams.TMJAxialPanY, 0f)));
                _axialZoom = Convert.ToDouble(regOfInterest.GetValue(
                    RoiParams.TMJAxialZoom, 1.0));
                if (AxialView != null)
                {
                    AxialView.Pan = _axialPan;
                    AxialView.Zoom = _axialZoom;
                }
                _axialPicStateSet = true;
            }

            if (!regOfInterest.IsMissing(RoiParams.ShowRuler))
                ShowRuler = (bool)regOfInterest.GetValue(RoiParams.ShowRuler, true);
            if (!regOfInterest.IsMissing(RoiParams.ShowOverlay))
                ShowOverlay = (bool)regOfInterest.GetValue(RoiParams.ShowOverlay, true);
        }

        /// <summary>
        /// Commits the drag: the real splitter jumps to the ghost, the ghost hides, and the layout
        /// is redone once.
        /// </summary>
        private void horSplit_MouseUp(object sender, MouseEventArgs e)
        {
            if (horSplitMoving)
            {
                horSplitMoving = false;
                horSplit.Location = horSplit2.Location;
                horSplit2.Visible = false;
                SetViewSizes();
            }
        }

        /// <summary>
        /// e.Y is relative to the splitter, so the ghost goes to the splitter top plus e.Y, clamped
        /// to 50..Height−50, e.g. height 380, top 190 and e.Y −200 give 50; the refreshes and
        /// DoEvents repaint everything while the mouse is held.
        /// </summary>
        private void horSplit_MouseMove(object sender, MouseEventArgs e)
        {
            if (horSplitMoving)
            {
                horSplit2.Location = new Point(horSplit.Location.X,
                    Math.Min(Math.Max(50, horSplit.Location.Y + e.Y), Height - 50));
                horSplit.Refresh();
                vertSplitLeft.Refresh();
                vertSplitRight.Refresh();
                if (_axialView != null)
                    _axialView.Refresh();
                otpViewRight.Refresh();
                csViewRight.Refresh();
                otpViewLeft.Refresh();
                csViewLeft.Refresh();
                ctlEditCSRight.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Starting a drag shows the ghost splitter in front of the other controls; the real
        /// splitter stays put until mouse up.
        /// </summary>
        private void horSplit_MouseDown(object sender, MouseEventArgs e)
        {
            horSplit.Focus();
            horSplitMoving = true;
            horSplit2.Visible = true;
            horSplit2.BringToFront();
            horSplit2.Refresh();
        }

        /// <summary>
        /// After the left splitter moves, horSplit and its ghost are moved to start at the new
        /// right edge of vertSplitLeft before the layout runs.
        /// </summary>
        private void vertSplitLeft_MouseUp(object sender, MouseEventArgs e)
        {
            if (vertSplitLeftMoving)
            {
                vertSplitLeftMoving = false;
                vertSplitLeft.Location = vertSplitLeft2.Location;
                vertSplitLeft2.Visible = false;
                horSplit.Location = new Point(vertSplitLeft.Left + vertSplitLeft.Width,
                    horSplit.Top);
                horSplit.Size = new System.Drawing.Size(this.Width - horSplit.Left +
                     horSplit.Width, horSplit.Height);

                horSplit2.Location = horSplit.Location;
                horSplit2.Size = horSplit.Size;
                SetViewSizes();
            }
        }

        /// <summary>
        /// The ghost stays at least 50 pixels from the left edge and 50 pixels left of
        /// vertSplitRight.
        /// </summary>
        private void vertSplitLeft_MouseMove(object sender, MouseEventArgs e)
        {
            if (vertSplitLeftMoving)
            {
                vertSplitLeft2.Location = new Point(Math.Min(Math.Max(50,
                    vertSplitLeft.Location.X + e.X), vertSplitRight.Left - 50), vertSplitLeft.Location.Y);
                vertSplitLeft.Refresh();
                horSplit.Refresh();
                if (_axialView != null)
                    _axialView.Refresh();
                otpViewRight.Refresh();
                csViewRight.Refresh();
                otpViewLeft.Refresh();
                csViewLeft.Refresh();
                ctlEditCSRight.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Focus moves to the splitter before the ghost is shown, as in the other two MouseDown
        /// handlers.
        /// </summary>
        private void vertSplitLeft_MouseDown(object sender, MouseEventArgs e)
        {
            vertSplitLeft.Focus();
            vertSplitLeftMoving = true;
            vertSplitLeft2.Visible = true;
            vertSplitLeft2.BringToFront();
            vertSplitLeft2.Refresh();
        }

        /// <summary>
        /// Commits the right splitter drag; horSplit keeps its place because it starts at the left
        /// splitter.
        /// </summary>
        private void vertSplitRight_MouseUp(object sender, MouseEventArgs e)
        {
            if (vertSplitRightMoving)
            {
                vertSplitRightMoving = false;
                vertSplitRight.Location = vertSplitRight2.Location;
                vertSplitRight2.Visible = false;
                SetViewSizes();
            }
        }

        /// <summary>
        /// The ghost stays at least 50 pixels right of vertSplitLeft's right edge and 50 pixels
        /// from this control's right edge.
        /// </summary>
        private void vertSplitRight_MouseMove(object sender, MouseEventArgs e)
        {
            if (vertSplitRightMoving)
            {
                vertSplitRight2.Location = new Point(Math.Min(Math.Max(
                    vertSplitLeft.Left + vertSplitLeft.Width + 50, vertSplitRight.Location.X + e.X),
                    Width - 50)
                    , vertSplitRight.Location.Y);
                vertSplitRight.Refresh();
                horSplit.Refresh();
                otpViewRight.Refresh();
                csViewRight.Refresh();
                otpViewLeft.Refresh();
                csViewLeft.Refresh();
                ctlEditCSRight.Refresh();
                Application.DoEvents();
            }
        }

        private void vertSplitRight_MouseDown(object sender, MouseEventArgs e)
        {
            vertSplitRight.Focus();
            vertSplitRightMoving = true;
            vertSplitRight2.Visible = true;
            vertSplitRight2.BringToFront();
            vertSplitRight2.Refresh();
        }

        /// <summary>
        /// Resets both OTP views through their own Restore.
        /// </summary>
        internal void SetOriginalPositionAndSize()
        {
            otpViewRight.Restore();
            otpViewLeft.Restore();
        }

        /// <summary>
        /// Copies the live axial pan and zoom into the cache; without an axial view the cache keeps
        /// its values.
        /// </summary>
        public void SaveState()
        {
            if (_axialView != null)
            {
                _axialPan = _axialView.Pan;
                _axialZoom = _axialView.Zoom;
            }
        }
        /// <summary>
        /// We have to initialize the state of the 
        /// LocalizerView when it is loaded the first
        /// after an ROI file is imported, because it is
        /// then that the super class has to be initialized too.
        /// </summary>
        internal void InitAxialViewState()
        {
            if (_axialView != null)
            {
                if (!_axialPicStateSet)
                {
                    // This is the first time the picture displayed..
                    _axialView.Restore();
                    _axialPan = _axialView.Pan;
                    _axialZoom = _axialView.Zoom;
                    _axialPicStateSet = true;
                }
                else
                {
                    // Later calls put the cached pan and zoom back onto the axial view, for
                    // example after it was shown elsewhere.
                    _axialView.Pan = _axialPan;
                    _axialView.Zoom = _axialZoom;
                }
            }
        }

        /// <summary>
        /// Reports the window being dragged, checking left OTP, right OTP and then axial, and 0
        /// when no drag is in progress.
        /// </summary>
        public override int TempWindow
        {
            get
            {
                if (otpViewLeft.WLChangingInProgress)
                    return otpViewLeft.TempWindow;
                else if (otpViewRight.WLChangingInProgress)
                    return otpViewRight.TempWindow;
                else if (AxialView != null && AxialView.WLChangingInProgress)
                    return AxialView.TempWindow;
                else 
                    return 0;                
            }
        }

        /// <summary>
        /// Same order as TempWindow, returning the level being dragged or 0.
        /// </summary>
        public override int TempLevel
        {
            get
            {
                if (otpViewLeft.WLChangingInProgress)
                    return otpViewLeft.TempLevel;
                else if (otpViewRight.WLChangingInProgress)
                    return otpViewRight.TempLevel;
                else if (AxialView != null && AxialView.WLChangingInProgress)
                    return AxialView.TempLevel;
                else
                    return 0;
            }
        }

        /// <summary>
        /// True while any of the two OTP views or the attached axial view has a window/level drag
        /// in progress.
        /// </summary>
        public override bool WLChangingInProgress
        {
            get
            {
                return otpViewRight.WLChangingInProgress || otpViewLeft.WLChangingInProgress ||
                (AxialView != null && AxialView.WLChangingInProgress);
            }
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on explicit disposal, then lets the base
            // control dispose its children.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TMJView));
            Quavinia.Common.Logic.Entity.Viewing.ViewState viewState1 = new Quavinia.Common.Logic.Entity.Viewing.ViewState();
            SelectionMarks selectionMarks3 = new SelectionMarks();
            Quavinia.Common.Logic.Entity.Viewing.ViewState viewState2 = new Quavinia.Common.Logic.Entity.Viewing.ViewState();
            Quavinia.Common.Logic.Entity.Viewing.ViewState viewState3 = new Quavinia.Common.Logic.Entity.Viewing.ViewState();
            SelectionMarks selectionMarks4 = new SelectionMarks();
            Quavinia.Common.Logic.Entity.Viewing.ViewState viewState4 = new Quavinia.Common.Logic.Entity.Viewing.ViewState();
            PanoramicSettingsDescriptor cSViewState2 = new PanoramicSettingsDescriptor();
            this.vertSplitLeft2 = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.vertSplitLeft = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.csViewRight = new Quavinia._3DCT.Viewing.UI.Views.CSView();
            this.otpViewRight = new Quavinia._3DCT.Viewing.UI.Views.OTPView();
            this.pnlAxial = new System.Windows.Forms.Panel();
            this.vertSplitRight2 = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.vertSplitRight = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.horSplit2 = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
            this.horSplit = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
            this.csViewLeft = new Quavinia._3DCT.Viewing.UI.Views.CSView();
            this.otpViewLeft = new Quavinia._3DCT.Viewing.UI.Views.OTPView();
            this.ctlEditCSRight = new Quavinia._3DCT.Viewing.UI.Panels.CSEdit();
            this.menuCrossSections = new Quavinia.Common.Controls.CustomControls.ContextMenu();
            this.csSelectAllItem = new Telerik.WinControls.UI.RadMenuItem();
            this.csUnselectAllItem = new Telerik.WinControls.UI.RadMenuItem();
            this.SuspendLayout();
            // 
            // vertSplitLeft2
            // 
            this.vertSplitLeft2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.vertSplitLeft2.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplitLeft2.Location = new System.Drawing.Point(102, 118);
            this.vertSplitLeft2.Name = "vertSplitLeft2";
            this.vertSplitLeft2.Size = new System.Drawing.Size(5, 150);
            this.vertSplitLeft2.TabIndex = 13;
            this.vertSplitLeft2.Visible = false;
            // 
            // vertSplitLeft
            // 
            this.vertSplitLeft.BackColor = System.Drawing.Color.Gray;
            this.vertSplitLeft.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplitLeft.Location = new System.Drawing.Point(91, 118);
            this.vertSplitLeft.Name = "vertSplitLeft";
            this.vertSplitLeft.Size = new System.Drawing.Size(5, 150);
            this.vertSplitLeft.TabIndex = 12;
            // 
            // csViewRight
            // 
            this.csViewRight.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.csViewRight.Columns = 5;
            this.csViewRight.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Distance;
            this.csViewRight.Cursor = System.Windows.Forms.Cursors.Default;
            this.csViewRight.DataSet = ORDataSet.Default;
            this.csViewRight.DisplayDistance = true;
            this.csViewRight.DisplaySelection = true;
            this.csViewRight.Editable = true;
            this.csViewRight.FirstVisible = 0;
            this.csViewRight.FixedDimensions = false;
            this.csViewRight.FixedRows = false;
            this.csViewRight.Location = new System.Drawing.Point(119, 138);
            this.csViewRight.MarkCenter = false;
            this.csViewRight.MarkColor = System.Drawing.Color.White;
            this.csViewRight.MarkedPicture = -1;
            this.csViewRight.Name = "csViewRight";
            this.csViewRight.NumAllPictures = 0;
            this.csViewRight.NumPictures = 0;
            this.csViewRight.PictureStep = 1;
            this.csViewRight.Pitch = 0.4F;
            this.csViewRight.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.csViewRight.Regions = null;
            this.csViewRight.Rows = 3;
            this.csViewRight.Selectable = true;
            this.csViewRight.SelectedPictures = ((System.Collections.Generic.List<int>)(resources.GetObject("csViewRight.SelectedPictures")));
            this.csViewRight.SeparateViewState = false;
            this.csViewRight.ShowInfo = true;
            this.csViewRight.ShowOverlay = true;
            this.csViewRight.ShowPatientInfo = false;
            this.csViewRight.ShowRegions = false;
            this.csViewRight.ShowZoom = true;
            this.csViewRight.Size = new System.Drawing.Size(233, 130);
            this.csViewRight.StartValue = 1F;
            this.csViewRight.Step = 1F;
            this.csViewRight.TabIndex = 9;
            this.csViewRight.Thickness = 0.4F;
            viewState1.Level = 0;
            viewState1.Mip = false;
            viewState1.SliceThicknessStep = 1;
            viewState1.VType = Quavinia.Common.Logic.Entity.Viewing.ViewType.CrossSection;
            viewState1.Window = 0;
            this.csViewRight.ViewStateDesc = viewState1;
            // 
            // otpViewRight
            // 
            this.otpViewRight.Angle = 0D;
            this.otpViewRight.BackColor = System.Drawing.Color.Silver;
            this.otpViewRight.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Distance;
            this.otpViewRight.ForeColor = System.Drawing.Color.Green;
            this.otpViewRight.FrameNumber = 1;
            this.otpViewRight.HairlineHeight = 0F;
            this.otpViewRight.HorizontalHairlinePosition = 0;
            this.otpViewRight.Location = new System.Drawing.Point(119, 11);
            this.otpViewRight.Name = "otpViewRight";
            this.otpViewRight.NumFrames = 1;
            this.otpViewRight.Pan = ((System.Drawing.PointF)(resources.GetObject("otpViewRight.Pan")));
            this.otpViewRight.Picture = null;
            this.otpViewRight.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.otpViewRight.Regions = null;
            this.otpViewRight.RightMark = "";
            this.otpViewRight.RulerColor = System.Drawing.Color.Green;
            selectionMarks3.Bitmap = null;
            selectionMarks3.HorizontalColor = System.Drawing.Color.Blue;
            selectionMarks3.HorizontalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks3.HorizontalMarksList")));
            selectionMarks3.Location = new System.Drawing.Point(0, 0);
            selectionMarks3.PictureSize = new System.Drawing.Size(0, 0);
            selectionMarks3.Size = new System.Drawing.Size(0, 0);
            selectionMarks3.VerticalColor = System.Drawing.Color.Red;
            selectionMarks3.VerticalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks3.VerticalMarksList")));
            selectionMarks3.Visible = false;
            selectionMarks3.VoxelSizeRatio = new System.Drawing.SizeF(1F, 1F);
            selectionMarks3.Zoom = 1D;
            this.otpViewRight.SelectionMarksLayer = selectionMarks3;
            this.otpViewRight.ShowBBLayer = false;
            this.otpViewRight.ShowHairlineHeight = false;
            this.otpViewRight.ShowHairlines = true;
            this.otpViewRight.ShowInfo = false;
            this.otpViewRight.ShowOverlay = true;
            this.otpViewRight.ShowRotation = false;
            this.otpViewRight.ShowRuler = true;
            this.otpViewRight.ShowSelection = true;
            this.otpViewRight.ShowSliceThickness = true;
            this.otpViewRight.ShowTooltip = false;
            this.otpViewRight.Size = new System.Drawing.Size(233, 121);
            this.otpViewRight.SkipDraw = false;
            this.otpViewRight.SliceThickness = 0.4F;
            this.otpViewRight.TabIndex = 8;
            this.otpViewRight.TopMark = "";
            this.otpViewRight.VerticalHairlinePosition = 0;
            this.otpViewRight.View = DICOMLib.SliceType.Axial;
            viewState2.Level = 1200;
            viewState2.Mip = false;
            viewState2.SliceThicknessStep = 1;
            viewState2.VType = Quavinia.Common.Logic.Entity.Viewing.ViewType.CrossSection;
            viewState2.Window = 2000;
            this.otpViewRight.ViewStateDesc = viewState2;
            this.otpViewRight.Zoom = 1D;
            this.otpViewRight.WindowLevelChanged += new Quavinia.Common.Declarations.BaseDelegate(this.otpViewRight_WindowLevelChanged);
            // 
            // pnlAxial
            // 
            this.pnlAxial.Location = new System.Drawing.Point(3, 11);
            this.pnlAxial.Name = "pnlAxial";
            this.pnlAxial.Size = new System.Drawing.Size(82, 186);
            this.pnlAxial.TabIndex = 7;
            // 
            // vertSplitRight2
            // 
            this.vertSplitRight2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.vertSplitRight2.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplitRight2.Location = new System.Drawing.Point(382, 32);
            this.vertSplitRight2.Name = "vertSplitRight2";
            this.vertSplitRight2.Size = new System.Drawing.Size(5, 150);
            this.vertSplitRight2.TabIndex = 19;
            this.vertSplitRight2.Visible = false;
            // 
            // vertSplitRight
            // 
            this.vertSplitRight.BackColor = System.Drawing.Color.Gray;
            this.vertSplitRight.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.vertSplitRight.Location = new System.Drawing.Point(371, 32);
            this.vertSplitRight.Name = "vertSplitRight";
            this.vertSplitRight.Size = new System.Drawing.Size(5, 150);
            this.vertSplitRight.TabIndex = 18;
            // 
            // horSplit2
            // 
            this.horSplit2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.horSplit2.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.horSplit2.Location = new System.Drawing.Point(403, 168);
            this.horSplit2.Name = "horSplit2";
            this.horSplit2.Size = new System.Drawing.Size(150, 5);
            this.horSplit2.TabIndex = 17;
            this.horSplit2.Visible = false;
            // 
            // horSplit
            // 
            this.horSplit.BackColor = System.Drawing.Color.Gray;
            this.horSplit.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.horSplit.Location = new System.Drawing.Point(403, 157);
            this.horSplit.Name = "horSplit";
            this.horSplit.Size = new System.Drawing.Size(150, 5);
            this.horSplit.TabIndex = 16;
            // 
            // csViewLeft
            // 
            this.csViewLeft.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.csViewLeft.Columns = 5;
            this.csViewLeft.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Distance;
            this.csViewLeft.Cursor = System.Windows.Forms.Cursors.Default;
            this.csViewLeft.DataSet = ORDataSet.Default;
            this.csViewLeft.DisplayDistance = true;
            this.csViewLeft.DisplaySelection = true;
            this.csViewLeft.Editable = true;
            this.csViewLeft.FirstVisible = 0;
            this.csViewLeft.FixedDimensions = false;
            this.csViewLeft.FixedRows = false;
            this.csViewLeft.Location = new System.Drawing.Point(412, 138);
            this.csViewLeft.MarkCenter = false;
            this.csViewLeft.MarkColor = System.Drawing.Color.White;
            this.csViewLeft.MarkedPicture = -1;
            this.csViewLeft.Name = "csViewLeft";
            this.csViewLeft.NumAllPictures = 0;
            this.csViewLeft.NumPictures = 0;
            this.csViewLeft.PictureStep = 1;
            this.csViewLeft.Pitch = 0.4F;
            this.csViewLeft.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.csViewLeft.Regions = null;
            this.csViewLeft.Rows = 3;
            this.csViewLeft.Selectable = true;
            this.csViewLeft.SelectedPictures = ((System.Collections.Generic.List<int>)(resources.GetObject("csViewLeft.SelectedPictures")));
            this.csViewLeft.SeparateViewState = false;
            this.csViewLeft.ShowInfo = true;
            this.csViewLeft.ShowOverlay = true;
            this.csViewLeft.ShowPatientInfo = false;
            this.csViewLeft.ShowRegions = false;
            this.csViewLeft.ShowZoom = true;
            this.csViewLeft.Size = new System.Drawing.Size(233, 130);
            this.csViewLeft.StartValue = 1F;
            this.csViewLeft.Step = 1F;
            this.csViewLeft.TabIndex = 15;
            this.csViewLeft.Thickness = 0.4F;
            viewState3.Level = 0;
            viewState3.Mip = false;
            viewState3.SliceThicknessStep = 1;
            viewState3.VType = Quavinia.Common.Logic.Entity.Viewing.ViewType.CrossSection;
            viewState3.Window = 0;
            this.csViewLeft.ViewStateDesc = viewState3;
            // 
            // otpViewLeft
            // 
            this.otpViewLeft.Angle = 0D;
            this.otpViewLeft.BackColor = System.Drawing.Color.Silver;
            this.otpViewLeft.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.Distance;
            this.otpViewLeft.ForeColor = System.Drawing.Color.Green;
            this.otpViewLeft.FrameNumber = 1;
            this.otpViewLeft.HairlineHeight = 0F;
            this.otpViewLeft.HorizontalHairlinePosition = 0;
            this.otpViewLeft.Location = new System.Drawing.Point(412, 11);
            this.otpViewLeft.Name = "otpViewLeft";
            this.otpViewLeft.NumFrames = 1;
            this.otpViewLeft.Pan = ((System.Drawing.PointF)(resources.GetObject("otpViewLeft.Pan")));
            this.otpViewLeft.Picture = null;
            this.otpViewLeft.PixelSize = new System.Drawing.SizeF(0.4F, 0.4F);
            this.otpViewLeft.Regions = null;
            this.otpViewLeft.RightMark = "";
            this.otpViewLeft.RulerColor = System.Drawing.Color.Green;
            selectionMarks4.Bitmap = null;
            selectionMarks4.HorizontalColor = System.Drawing.Color.Blue;
            selectionMarks4.HorizontalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks4.HorizontalMarksList")));
            selectionMarks4.Location = new System.Drawing.Point(0, 0);
            selectionMarks4.PictureSize = new System.Drawing.Size(0, 0);
            selectionMarks4.Size = new System.Drawing.Size(0, 0);
            selectionMarks4.VerticalColor = System.Drawing.Color.Red;
            selectionMarks4.VerticalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks4.VerticalMarksList")));
            selectionMarks4.Visible = false;
            selectionMarks4.VoxelSizeRatio = new System.Drawing.SizeF(1F, 1F);
            selectionMarks4.Zoom = 1D;
            this.otpViewLeft.SelectionMarksLayer = selectionMarks4;
            this.otpViewLeft.ShowBBLayer = false;
            this.otpViewLeft.ShowHairlineHeight = false;
            this.otpViewLeft.ShowHairlines = true;
            this.otpViewLeft.ShowInfo = false;
            this.otpViewLeft.ShowOverlay = true;
            this.otpViewLeft.ShowRotation = false;
            this.otpViewLeft.ShowRuler = true;
            this.otpViewLeft.ShowSelection = true;
            this.otpViewLeft.ShowSliceThickness = true;
            this.otpViewLeft.ShowTooltip = false;
            this.otpViewLeft.Size = new System.Drawing.Size(233, 121);
            this.otpViewLeft.SkipDraw = false;
            this.otpViewLeft.SliceThickness = 0.4F;
            this.otpViewLeft.TabIndex = 14;
            this.otpViewLeft.TopMark = "";
            this.otpViewLeft.VerticalHairlinePosition = 0;
            this.otpViewLeft.View = DICOMLib.SliceType.Axial;
            viewState4.Level = 1200;
            viewState4.Mip = false;
            viewState4.SliceThicknessStep = 1;
            viewState4.VType = Quavinia.Common.Logic.Entity.Viewing.ViewType.CrossSection;
            viewState4.Window = 2000;
            this.otpViewLeft.ViewStateDesc = viewState4;
            this.otpViewLeft.Zoom = 1D;
            this.otpViewLeft.WindowLevelChanged += new Quavinia.Common.Declarations.BaseDelegate(this.otpViewLeft_WindowLevelChanged);
            // 
            // ctlEditCSRight
            // 
            this.ctlEditCSRight.BackColor = System.Drawing.Color.Gray;
            this.ctlEditCSRight.Location = new System.Drawing.Point(130, 274);
            this.ctlEditCSRight.Name = "ctlEditCSRight";
            cSViewState2.ObliqueThickness = 0F;
            cSViewState2.PanoramicStateDescriptor = null;
            this.ctlEditCSRight.Size = new System.Drawing.Size(141, 70);
            this.ctlEditCSRight.TabIndex = 20;
            // 
            // menuCrossSections
            // 
            this.menuCrossSections.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.csSelectAllItem,
            this.csUnselectAllItem});
            // 
            // csSelectAllItem
            // 
            this.csSelectAllItem.Name = "csSelectAllItem";
            this.csSelectAllItem.Text = "Select all";
            // 
            // csUnselectAllItem
            // 
            this.csUnselectAllItem.Name = "csUnselectAllItem";
            this.csUnselectAllItem.Text = "Unselect all";
            // 
            // TMJView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.vertSplitRight2);
            this.Controls.Add(this.ctlEditCSRight);
            this.Controls.Add(this.vertSplitRight);
            this.Controls.Add(this.horSplit2);
            this.Controls.Add(this.horSplit);
            this.Controls.Add(this.vertSplitLeft2);
            this.Controls.Add(this.vertSplitLeft);
            this.Controls.Add(this.csViewLeft);
            this.Controls.Add(this.otpViewLeft);
            this.Controls.Add(this.csViewRight);
            this.Controls.Add(this.otpViewRight);
            this.Controls.Add(this.pnlAxial);
            this.Name = "TMJView";
            this.Size = new System.Drawing.Size(843, 380);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Each splitter ending in 2 is a ghost that is hidden except during a drag; the real
        /// splitter moves to it on mouse up.
        /// </summary>
        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplitLeft2;
        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplitLeft;
        private CSView csViewRight;
        private OTPView otpViewRight;
        /// <summary>
        /// Host panel for the external axial view; its bounds are set in SetViewSizes.
        /// </summary>
        private System.Windows.Forms.Panel pnlAxial;
        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplitRight2;
        private Quavinia.Common.Controls.CustomControls.VerticalSplitter vertSplitRight;
        private Quavinia.Common.Controls.CustomControls.HorizontalSplitter horSplit2;
        private Quavinia.Common.Controls.CustomControls.HorizontalSplitter horSplit;
        private CSView csViewLeft;
        private OTPView otpViewLeft;
        /// <summary>
        /// The only cross-section editor, shared by both sides despite its name.
        /// </summary>
        private Quavinia._3DCT.Viewing.UI.Panels.CSEdit ctlEditCSRight;
        /// <summary>
        /// Context menu for selecting or unselecting all pictures in the grid that was
        /// right-clicked.
        /// </summary>
        private Quavinia.Common.Controls.CustomControls.ContextMenu menuCrossSections;
        private Telerik.WinControls.UI.RadMenuItem csSelectAllItem;
        private Telerik.WinControls.UI.RadMenuItem csUnselectAllItem;
        #endregion
    }
}
