/*
 * Lays out and coordinates three linked views of one curved or oblique region: an axial picture
 * view that is handed in from outside and docked into a left panel, a panoramic or oblique picture
 * (otpView), and below it a grid of cross-section pictures (csView) with an editing strip
 * (ctlEditCS). No picture is produced here: every request from otpView or csView becomes a
 * FrameDescriptor carrying the current region's ID and slice type, and is forwarded through the
 * NeedPicture event. Hairline drags on otpView choose the marked cross-section and the axial
 * frame, and axial frame changes move the horizontal hairline back. Window/level, tool, selection
 * and slice thickness are mirrored across the views and kept in the region's PanoramicSettings.
 * AxialView must be assigned before CurrentRegion, because region setup reads the axial frame
 * count and colour. Splitter positions and pan/zoom are written to and read from an ROI as
 * fractions and plain values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using static Quavinia._3DCT.Viewing.Entity.Declarations;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Resources;
using Telerik.WinControls.UI;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.UI.Views
{
	/// <summary>
	/// Summary description for PanoramicView.
	/// </summary>
	public class PanoramicView : BaseViewCtrl
	{
		/// <summary>
		/// Only source of pictures for both otpView and csView; when no handler is attached,
		/// HandleNeedFrame and HandleNeedCSFrame return null.
		/// </summary>
		public event PanoramicPictureDelegate NeedPicture;
		public event BaseDelegate CurrentToolChanged;
		/// <summary>
		/// Raised with a descriptor naming the whole current region (Oblique or Panoramic view),
		/// not the frame descriptor that otpView passed in.
		/// </summary>
		public event PicViewFrameDescOutBoolDelegate CheckSelected;
		public event PicViewFrameDescDelegate SelectionChanged;
		public event ViewTypeWLDelegate NeedDefaultWindowLevel;
		public event BaseDelegate WindowLevelChanged;
		/// <summary>
		/// Relayed from otpView; after the handler returns, the first string is always cleared, so
		/// only the second value reaches the panoramic view.
		/// </summary>
		public event Ref2StringDelegate NeedInfo;
		/// <summary>
		/// Passes on live window/level values while the user is still dragging on otpView.
		/// </summary>
		public event Int2Delegate WindowLevelChanging;

		/// <summary>
		/// Kept so it can be applied again to otpView each time InitializeOTPView configures a new
		/// region.
		/// </summary>
		private Color _rulerColor = Color.Red;
		private Color _hashMarkColor = Color.Green;
		private Color _distanceColor = Color.Blue;

		private bool _isDisplayed = false;
		/// <summary>
		/// Pushed to otpView in the constructor and to both picture views by the ShowOverlay
		/// setter.
		/// </summary>
		private bool _showOverlay = true;
		/// <summary>
		/// Mirrors otpView.ShowRuler; only otpView draws a ruler, csView is never given this flag.
		/// </summary>
		private bool _showRuler = true;

        /// <summary>
        /// Setting the colour updates otpView at once; InitializeOTPView applies it again for every
        /// new region.
        /// </summary>
        public Color RulerColor {
            set {
                _rulerColor = value;
                if (otpView != null)
                    otpView.RulerColor = value;
            }
            get { return _rulerColor; }
        }

		/// <summary>
		/// Supplied by the host through AxialView, which moves it into pnlAxial; many handlers here
		/// read it, so most region work expects it to be set.
		/// </summary>
		private PictureView _axialView = null;
        /// <summary>
        /// True turns off scroll and hairline-drag handling in the views, so movement comes from
        /// outside; during a hairline drag in this mode only the local hairline moves (see the two
        /// Handle...Movement methods). The getter reads the axial view alone and is false without
        /// one.
        /// </summary>
        public bool RemoteMode {
            set {
                if (AxialView != null)
                {
                    AxialView.HandleScrollEvent = !value;
                    AxialView.HandleHairlinesChanging = !value;
                }
                otpView.HandleScrollEvent = !value;
                otpView.HandleHairlinesChanging = !value;
                csView.HandleScrollEvent = !value;
            }
            get {
                if (AxialView != null)
                    return !AxialView.HandleScrollEvent;
                return false;
            }
        }
			

		/// <summary>
		/// Returns the region's own PanoramicStateDescriptor, so writes through it change the
		/// region. Without a region or descriptor a new ViewState comes back each time, and writes
		/// to it are lost.
		/// </summary>
		internal ViewState ViewStateDesc
		{	
			get
			{
				if (_currentRegion != null && _currentRegion.PanoramicSettings != null
					&& _currentRegion.PanoramicSettings.PanoramicStateDescriptor != null)
						return _currentRegion.PanoramicSettings.PanoramicStateDescriptor;
				return new ViewState();
			}
		}

		
        /// <summary>
        /// Write-only; forwarded to both picture views, while each region's own pixel size is
        /// applied separately during region setup.
        /// </summary>
        public SizeF PixelSize {
            set {

                if (csView != null)
                {
                    csView.PixelSize = value;
                }
                if (otpView != null)
                    otpView.PixelSize = value;
            }
        }
        
		
		#region members
		/// <summary>
		/// True from MouseDown to MouseUp on the matching splitter; the MouseMove handlers move the
		/// twin splitter only while the flag is set.
		/// </summary>
		bool horSplitMoving = false;
		bool vertSplitMoving = false;

		/// <summary>
		/// Selected cross-section numbers; the same list is handed to otpView's selection-marks
		/// layer and stored in the region's PanoramicSettings.
		/// </summary>
		private List<int> _csSelection = null;
		private Panoramic _currentRegion = null;
		/// <summary>
		/// Number of interpolated points along the region's curve, cached from the region; it is
		/// the count of cross-section pictures and the upper limit for the vertical hairline.
		/// </summary>
		private int _currentRegionNumPoints;
		/// <summary>
		/// Set to false while InitializeOTPView configures otpView, so HandleNeedFrame returns null
		/// and slice-thickness feedback is ignored during setup.
		/// </summary>
		private bool _handleOtpViewEvents = true;
		/// <summary>
		/// Blocks otpView_SliceThicknessChanged while InitializeOTPView sets otpView.SliceThickness
		/// from the region.
		/// </summary>
		private bool _skipSTChange = false;

		/// <summary>
		/// Remembered so that an axial view assigned later receives the same tool.
		/// </summary>
		private Quavinia.Common.Logic.Entity.Viewing.Tool _currentTool = Common.Logic.Entity.Viewing.Tool.WindowLevel;

		/// <summary>
		/// Last known axial pan and zoom; written to the ROI and put back on the axial view by
		/// InitAxialViewState and InitDisplay.
		/// </summary>
		private PointF _axialPan = new PointF(0, 0);
		private double _axialZoom = 1;
		/// <summary>
		/// Becomes true once axial pan/zoom came from an ROI or from restoring the axial view; it
		/// decides whether WriteToRoi stores axial pan/zoom and whether InitAxialViewState restores
		/// or reapplies.
		/// </summary>
		private bool _axialPicStateSet = false;
		#endregion
		#region Construction and Initialization

		/// <summary>
		/// Wires otpView as the single panoramic picture and csView as the cross-section grid, then
		/// subscribes to their events; the designer defaults set in InitializeComponent are
		/// overridden here.
		/// </summary>
		public PanoramicView()
		{
			InitializeComponent();
			// Only one hairline at a time can be dragged; each direction is handled by its own
			// Moving/Moved handlers below.
			otpView.CanMoveBothHairlines = false;
			
			// Set oblique view settings

			otpView.ShowOverlay = _showOverlay;
			otpView.FrameDesc.View = SliceType.Panoramic;
			// Each splitter has a hidden twin (vertSplit2, horSplit2) that follows the mouse
			// during a drag; the real splitter jumps to the twin's place on MouseUp.
			vertSplit.MouseDown += new MouseEventHandler(vertSplit_MouseDown);
			vertSplit.MouseMove += new MouseEventHandler(vertSplit_MouseMove);
			vertSplit.MouseUp += new MouseEventHandler(vertSplit_MouseUp);
			horSplit.MouseDown += new MouseEventHandler(horSplit_MouseDown);
			horSplit.MouseMove += new MouseEventHandler(horSplit_MouseMove);
			horSplit.MouseUp += new MouseEventHandler(horSplit_MouseUp);
			otpView.View = SliceType.Panoramic;
			otpView.ShowSliceThickness = true;
			otpView.ShowSelection = true;
			otpView.ShowHairlines = true;
			otpView.ShowInfo = true;
			// Picture, window/level, region ID, curve points, hairline, slice thickness, selection
			// and info requests from otpView all come back through these handlers.
			otpView.PictureNeeded += new PictureNeededDelegate(otpView_PictureNeeded);
            otpView.WindowLevelChanging += new Int2Delegate(otpView_WindowLevelChanging);
			otpView.ForeColor = Color.Yellow;
			otpView.WindowLevelChanged +=new BaseDelegate(otpView_WindowLevelChanged);
			otpView.ParentRegionIDNeeded += new ParentRegionIDDelegate(otpView_ParentRegionIDNeeded);
			otpView.PanoramicPointsNeeded += new Region3DPanoramicPointsDelegate(otpView_PanoramicPointsNeeded);
			otpView.HorizontalHairlinesMoving += new ControlIntDelegate(otpView_HorizontalHairlinesMoving);
			otpView.VerticalHairlinesMoving += new ControlIntDelegate(otpView_VerticalHairlinesMoving);
			otpView.HorizontalHairlinesMoved += new ControlIntDelegate(otpView_HorizontalHairlinesMoved);
			otpView.VerticalHairlinesMoved += new ControlIntDelegate(otpView_VerticalHairlinesMoved);
			otpView.SliceThicknessChanged += new SliceThicknessChangedDelegate(otpView_SliceThicknessChanged);
			otpView.SelectionChanged += new PicViewFrameDescDelegate(otpView_SelectionChanged);
			otpView.CheckSelected += new PicViewFrameDescOutBoolDelegate(otpView_CheckSelected);
			otpView.NeedInfo += new Ref2StringDelegate(otpView_NeedInfo);
			// Orientation letters drawn on the top and right edges of the panoramic picture.
			otpView.TopMark = "S";
			otpView.RightMark = "L";
			otpView.ShowHairlineHeight = true;

			// Set cross section view settings
			csView.FixedDimensions = true;
			// A fixed 3 by 3, read-only grid that draws distance, marks the centre and shows
			// regions; the rows and columns are replaced from the region's csViewState later.
			csView.Rows = 3; csView.Columns = 3;
			csView.Editable = false;
			csView.DisplayDistance = true;
			csView.DisplaySelection = false;
			csView.ShowZoom = false;
			csView.ViewStateDesc.VType = ViewType.CrossSection;
			// Gives csView its own cross-section state; csView_FrameDescAndViewStateNeeded builds
			// a separate copy for each picture request.
			csView.ViewStateDesc.csViewState = new CSViewState();
			csView.PictureNeeded += new PictureNeededDelegate(csView_PictureNeeded);
			csView.FrameDescAndViewStateNeeded += new SelectedPicFrameDescAndViewStateNeeded(csView_FrameDescAndViewStateNeeded);
			csView.MarkedPictureChanged += new BaseDelegate(csView_MarkedPictureChanged);
			csView.ParentRegionIDNeeded += new ParentRegionIDDelegate(csView_ParentRegionIDNeeded);
			csView.SelectedCSPictureChanged += new SwitchOrSelectionDelegate(csView_SelectedCSPictureChanged);
            // Used to open the select/unselect context menu; see csView_MouseUp.
            csView.MouseUp += new MouseEventHandler(csView_MouseUp);

			csView.MarkCenter = true;
            csView.ShowRegions = true;
			ctlEditCS.CSViewSettingsChanged += new CSViewStateDelegate(ctlEditCS_CSViewSettingsChanged);
            csSelectAllItem.Click += new EventHandler(csSelectAllItem_Click);
            csUnselectAllItem.Click += new EventHandler(csUnselectAllItem_Click);
		}
        /// <summary>
        /// Only relays the live values; nothing is stored until otpView_WindowLevelChanged.
        /// </summary>
        void otpView_WindowLevelChanging(int win, int lev)
        {
            if (WindowLevelChanging != null)
                WindowLevelChanging(win, lev);
        }
        /// <summary>
        /// Shows the window value of whichever view is being dragged, otpView first, then the axial
        /// view; 0 when no drag is in progress.
        /// </summary>
        public override int TempWindow
        {
            get
            {
                if (otpView.WLChangingInProgress)
                    return otpView.TempWindow;
                else if (AxialView != null && AxialView.WLChangingInProgress)
                    return AxialView.TempWindow;
                else return 0;
            }
        }
        /// <summary>
        /// Same choice as TempWindow, for the level value.
        /// </summary>
        public override int TempLevel
        {
            get
            {
                if (otpView.WLChangingInProgress)
                    return otpView.TempLevel;
                else if (AxialView != null && AxialView.WLChangingInProgress)
                    return AxialView.TempLevel;
                else return 0;
            }
        }
        /// <summary>
        /// True while either otpView or the axial view is in a window/level drag.
        /// </summary>
        public override bool WLChangingInProgress
        {
            get
            {
                return otpView.WLChangingInProgress ||
                    (_axialView != null && _axialView.WLChangingInProgress);
            }
        }
        #region Properties

        /// <summary>
        /// Pass-through to the cross-section editing strip.
        /// </summary>
        public List<CSViewState> CSPredefinedSettings
        {
            get { return ctlEditCS.PredefinedSettings; }
            set { ctlEditCS.PredefinedSettings = value; }
        }

        /// <summary>
        /// Applied both to the editing strip's thickness text and to csView's picture numbers, so
        /// the two stay consistent.
        /// </summary>
        public bool RoundCSThicknessDisplay
        {
            get { return ctlEditCS.RoundCSThicknessDisplay; }
            set { 
                ctlEditCS.RoundCSThicknessDisplay = value;
                csView.RoundPicNumberDisplay = value;
            }
        }

        #endregion //Properties

        #endregion //Construction and Initialization

        #region Control methods

        /// <summary>
        /// Replaces the designer's English menu texts with localized strings before the base load
        /// runs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            csSelectAllItem.Text = LanguageManager.GetString("SelectAll");
            csUnselectAllItem.Text = LanguageManager.GetString("UnselectAll");

            base.OnLoad(e);
        }

		/// <summary>
		/// Builds the state and descriptor for cross-section number ordinalNumber. The state is a
		/// copy of ViewStateDesc, so csView cannot write back into the region's descriptor through
		/// it. A current region is expected, since the descriptor's RegionID comes from it.
		/// </summary>
		private void csView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc,
			out ViewState vs)
		{
			vs = new ViewState();
			vs.Copy(ViewStateDesc);

			// The top-level step is replaced with the one in csViewState, which
			// ctlEditCS_CSViewSettingsChanged updates directly.
			if (_currentRegion != null && _currentRegion.PanoramicSettings != null)
			{
				// This value might have been changed directly on the PictureView
				// so we have to refetch the result
				vs.SliceThicknessStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
			}
			desc = new FrameDescriptor();
			desc.RegionID = _currentRegion.RegionID;
			desc.FrameNumber = ordinalNumber;
            // Oblique regions ask for CrossSectionOblique pictures, all other regions for
            // CrossSection; the same rule recurs throughout this class.
            desc.View = _currentRegion is Oblique ? SliceType.CrossSectionOblique : SliceType.CrossSection;
		}
		/// <summary>
		/// csView's request already holds the region and view from
		/// csView_FrameDescAndViewStateNeeded, so it is passed on unchanged.
		/// </summary>
		private void csView_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture pictrue)
		{
			pictrue = HandleNeedCSFrame(desc, vs);
		}

		/// <summary>
		/// otpView's request is given the region ID and slice type inside HandleNeedFrame.
		/// </summary>
		private void otpView_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture pictrue)
		{
			pictrue = HandleNeedFrame(desc, vs);
		}

		/// <summary>
		/// Lets the host fill both info strings, then empties the first one.
		/// </summary>
		private void otpView_NeedInfo(ref string value1, ref string value2)
		{
			if (NeedInfo != null)
				NeedInfo(ref value1, ref value2);

			value1 = "";
		}

        private void csUnselectAllItem_Click(object sender, EventArgs e)
        {
            csView.UnselectAllPictures();
        }

        private void csSelectAllItem_Click(object sender, EventArgs e)
        {
            csView.SelectAllPictures();
        }

        /// <summary>
        /// Opens the Select all / Unselect all menu on a right click, but only when csView has
        /// regions and none of them is selected. The click point is moved from csView coordinates
        /// into this control's by adding csView.Location, then into screen coordinates.
        /// </summary>
        private void csView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && csView.Regions != null
                  && !(csView.Regions.HasSelected))
            {
                Point location = new Point(e.X + csView.Location.X, e.Y + csView.Location.Y);
                location = this.PointToScreen(location);
                
                menuCrossSections.Show(location);
            }
        }
        
        /// <summary>
        /// Sends the new selection through CrossSectionSelection, which also stores it in the
        /// region, then shows the same numbers as horizontal marks on the panoramic picture.
        /// </summary>
        private void csView_SelectedCSPictureChanged(ORView sender, int ordinalNumber)
		{
			CrossSectionSelection = csView.SelectedPictures;
			otpView.SelectionMarksLayer.HorizontalMarksList = _csSelection;
			otpView.RefreshAll();
		}

		/// <summary>
		/// Redraws the axial view (when present), the panoramic view and every cross-section
		/// picture.
		/// </summary>
		public void RefreshAll()
		{
			if (_axialView != null)
				_axialView.RefreshAll();
			otpView.RefreshAll();
			csView.RefreshPictures();
		}
		private void otpView_SelectionMarksNeeded(ref List<int> marksList, SliceType marksView)
		{
			if (marksView == SliceType.CrossSection || marksView == SliceType.CrossSectionOblique)
			{
				marksList = csView.SelectedPictures;
			}

		}
		/// <summary>
		/// sel stays false when no handler is attached or no region is current; the handler is
		/// asked about the whole region, not the single frame.
		/// </summary>
		private void otpView_CheckSelected(PictureView sender,FrameDescriptor frameDesc,out bool sel)
		{
			sel = false;
			if (CheckSelected != null && _currentRegion != null)
			{
				FrameDescriptor frameDesc2 = new FrameDescriptor();
				frameDesc2.RegionID = _currentRegion.RegionID;
			    frameDesc2.View = _currentRegion is Oblique ? SliceType.Oblique : SliceType.Panoramic;
				CheckSelected(sender,frameDesc2,out sel);
			}
		}

		/// <summary>
		/// The descriptor always carries frame number 1, since the panoramic or oblique view holds
		/// a single picture; the sender is invalidated after listeners update their selection.
		/// </summary>
		private void otpView_SelectionChanged(PictureView sender, FrameDescriptor frameDesc)
		{
			if (SelectionChanged != null)
			{
				FrameDescriptor frameDesc2 = new FrameDescriptor();
				frameDesc2.RegionID = _currentRegion.RegionID;
				frameDesc2.FrameNumber = 1; // We suppose that on extruded view there is one picture
				frameDesc2.View = _currentRegion is Oblique ? SliceType.Oblique : SliceType.Panoramic;
				SelectionChanged(sender,frameDesc2);
				sender.Invalidate();
			}
		}

		/// <summary>
		/// True only for a current region whose Type string equals "panoramic" in any letter case;
		/// oblique and all other types give false.
		/// </summary>
		public bool ShowNerveTool()
		{
			if (_currentRegion == null)
				return false;
			switch (_currentRegion.Type.ToLower())
			{
				case "panoramic":
					return true;
			}
			return false;
		}
		
		#endregion //Control methods

		#region Public methods
		/// <summary>
		/// Copies each field from the editing strip into the region's existing csViewState instead
		/// of replacing the object, so other holders of that object see the change. The
		/// cross-section to mark is computed before anything changes and marked again after the
		/// grid is rebuilt. Without a region, pictureNumber stays 0 and only the rows and columns
		/// are applied.
		/// </summary>
		private void ctlEditCS_CSViewSettingsChanged(CSViewState csViewDesc)
		{
			int pictureNumber = 0;
			if (_currentRegion != null)
			{
				// Distance along the curve turned into a picture number, rounded:
				// CrossSectionCurrent 12.0 with pixel width 0.4 gives 30.
				pictureNumber = Convert.ToInt32(Math.Round(_currentRegion.CrossSectionCurrent	/((Region)_currentRegion).PixelSize.Width));
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns = csViewDesc.NumberOfColumns;
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.Height = csViewDesc.Height;
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfRows = csViewDesc.NumberOfRows;
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep = csViewDesc.PitchStep;
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep = csViewDesc.SliceThicknessStep;
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.Width = csViewDesc.Width;
                // Keeps the top-level step equal to the cross-section step, which the csView
                // picture requests read.
                _currentRegion.PanoramicSettings.PanoramicStateDescriptor.SliceThicknessStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
                // Height is in the region's units, the hairline in pixels: a height of 20 with a
                // pixel height of 0.4 draws a 50-pixel hairline.
                otpView.HairlineHeight = csViewDesc.Height / ((Region)_currentRegion).PixelSize.Height;
                otpView.Refresh();

				// NumAllPictures is assigned only when the point count differs; otherwise
				// RefreshPictures redraws the existing grid with the new settings.
				if (_currentRegionNumPoints != csView.NumAllPictures)
					csView.NumAllPictures = _currentRegionNumPoints;
				else
					csView.RefreshPictures();
				int pitchStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep;
				// Sets the picture spacing that HandleVerticalHairlinesMovement uses to snap the
				// vertical hairline.
				csView.PictureStep = pitchStep;
				
				csView.ViewStateDesc.SliceThicknessStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
				// csView gets the values of the region's cross-section state through Copy, not a
				// shared reference.
				csView.ViewStateDesc.csViewState.Copy(_currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState);
			}
			csView.Rows = csViewDesc.NumberOfRows;
			csView.Columns = csViewDesc.NumberOfColumns;
			

			// Marks again the cross-section that was current before the grid changed, then returns
			// focus to the grid.
			SetCurrentFrameOnCrossSectionView(pictureNumber);
			((ORView)csView).Focus();
			if (_axialView != null)
				_axialView.RefreshAll();
		}
		
		/// <summary>
		/// Ignored during InitializeOTPView. The thickness is stored in region units as
		/// ObliqueThickness and as a whole number of pixels: 2.0 with pixel width 0.4 gives a step
		/// of 5 (Convert.ToInt32 rounds to the nearest integer). The step reaches the region only
		/// when it has a state descriptor.
		/// </summary>
		private void otpView_SliceThicknessChanged(object sender,float sliceThicnkess)
		{
			if (_handleOtpViewEvents)
			{
				if (_skipSTChange)
					return;
				if (_currentRegion != null)
				{
					PanoramicSettingsDescriptor desc = _currentRegion.PanoramicSettings;
					desc.ObliqueThickness = sliceThicnkess;
					_currentRegion.PanoramicSettings = desc;
					ViewStateDesc.SliceThicknessStep = Convert.ToInt32(sliceThicnkess / ((Region)_currentRegion).PixelSize.Width);
					if (otpView != null && otpView.ViewStateDesc != null)
						otpView.ViewStateDesc.SliceThicknessStep = ViewStateDesc.SliceThicknessStep;
					otpView.SliceThickness = sliceThicnkess;
					otpView.RefreshAll();
				}
			}
		}

		/// <summary>
		/// During a drag; RemoteMode then only moves the hairline locally.
		/// </summary>
		private void otpView_VerticalHairlinesMoving(Control sender, int value)
		{
			HandleVerticalHairlinesMovement(sender, value, true);
		}
        
		/// <summary>
		/// The drag has ended, so the cross-section is always updated.
		/// </summary>
		private void otpView_VerticalHairlinesMoved(Control sender, int value)
		{
			HandleVerticalHairlinesMovement(sender, value, false);
		}

		/// <summary>
		/// Clamps the hairline to 1..point count, then snaps it to the cross-section grid, whose
		/// pictures sit at 1, 1+step, 1+2*step and so on. With PictureStep 4, value 7 gives m 2,
		/// which is not above 2, so it becomes 5; value 8 gives m 3 and becomes 9. A region with no
		/// points clamps to 1. Views other than Oblique or Panoramic are ignored.
		/// </summary>
		private void HandleVerticalHairlinesMovement(Control sender, int value, bool inProgress)
		{
			bool remoteUpdate = !RemoteMode || !inProgress;
			PictureView pictureView = (PictureView)sender;
			switch (pictureView.View)
			{
				case SliceType.Oblique:
				case SliceType.Panoramic:					
					value = Math.Max(1, Math.Min(_currentRegionNumPoints, value));
					int m = (value - 1) % csView.PictureStep;
					if (m != 0)
					{
						if (m > (csView.PictureStep / 2))
							value = value + (csView.PictureStep - m);
						else
							value = value - m;
					}

					// Outside remote mode, or when the drag is over, the snapped value becomes the
					// marked cross-section; in remote mode mid-drag only otpView's hairline moves.
					if (remoteUpdate)
					{
					    SetCurrentFrameOnCrossSectionView(value);						
					}
					else
					{
						int value2 = Math.Min(_currentRegionNumPoints, value);
						value2 = Math.Max(0, value2);
						otpView.VerticalHairlinePosition = value2;
	                    otpView.Refresh();
					}
					break;
			}
		}

		private void otpView_HorizontalHairlinesMoving(Control sender, int value)
		{
			HandleHorizontalHairlineMovement(sender, value, true);
		}

		private void otpView_HorizontalHairlinesMoved(Control sender, int value)
		{
			HandleHorizontalHairlineMovement(sender, value, false);
		}

		/// <summary>
		/// Clamps the horizontal hairline to the axial frame range 1..NumFrames and, when updating,
		/// makes that row the axial view's current frame; this path needs an axial view.
		/// </summary>
		private void HandleHorizontalHairlineMovement(Control sender, int value, bool inProgress)
		{
			bool remoteUpdate = !RemoteMode || !inProgress;
            PictureView pictureView = (PictureView)sender;
			switch (pictureView.View)
			{
				case SliceType.Oblique:
				case SliceType.Panoramic:					
					value = Math.Max(1, Math.Min(_axialView.NumFrames, value));
                    // Same remote rule as for the vertical hairline: in remote mode mid-drag only
                    // otpView's hairline is moved.
                    if (remoteUpdate)
				    {
                        _axialView.FrameNumber = value;
                        csView.Refresh();
				    }
				    else
				    {
                        otpView.HorizontalHairlinePosition = value;
                        otpView.Refresh();
				    }
					break;
			}
		}

		/// <summary>
		/// Returns the region's interpolated curve points; panoramicPts is left as passed when no
		/// region is current.
		/// </summary>
		private void otpView_PanoramicPointsNeeded(Region reg, ref float[,] panoramicPts)
		{
			if (_currentRegion != null)
			{
				_currentRegion.GetRegionInterpolatedPoints(out panoramicPts);
			}
		}

		private void otpView_ParentRegionIDNeeded(ref string parentRegionID)
		{
			if (CurrentRegion != null)
				parentRegionID = CurrentRegion.RegionID;
		}

		/// <summary>
		/// Takes the new window/level from otpView, stores it in the region when it differs, then
		/// applies it to ViewStateDesc, csView and the axial view before raising
		/// WindowLevelChanged.
		/// </summary>
		private void otpView_WindowLevelChanged()
		{
			if (_currentRegion != null)
			{
				Panoramic region = _currentRegion;
				ViewState vs = region.PanoramicSettings.PanoramicStateDescriptor;
				if (vs.Window != otpView.ViewStateDesc.Window || vs.Level != otpView.ViewStateDesc.Level)
				{
					region.PanoramicSettings.PanoramicStateDescriptor.Window = otpView.ViewStateDesc.Window;
					region.PanoramicSettings.PanoramicStateDescriptor.Level = otpView.ViewStateDesc.Level;
				}
			}
			// When the region has a descriptor this is the same object just updated; otherwise it
			// writes to a temporary ViewState.
			ViewStateDesc.Window = otpView.ViewStateDesc.Window;
			ViewStateDesc.Level = otpView.ViewStateDesc.Level;
			csView.SetWindowLevel(ViewStateDesc.Window, ViewStateDesc.Level);
			AxialView.SetWindowLevel(ViewStateDesc.Window, ViewStateDesc.Level);
			if (WindowLevelChanged != null)
				WindowLevelChanged();
			otpView.Invalidate();
		}
		#endregion //Event handling methods

		#region Private methods

		/// <summary>
		/// Handles frame needs
		/// </summary>
		/// <param name="desc"></param>
		private Picture HandleNeedCSFrame(FrameDescriptor desc, ViewState vs)
		{
			if (_currentRegion == null)
				return null;
            if (NeedPicture != null)
            {
                Picture pic;
                NeedPicture(desc, vs, out pic);
                return pic;
            }
			return null;
		}
		/// <summary>
		/// Returns null while InitializeOTPView has events off, so otpView does not ask for a
		/// picture mid-setup. The descriptor is copied, so otpView's own descriptor is not changed,
		/// and the copy gets the current region's ID and Oblique or Panoramic view.
		/// </summary>
		private Picture HandleNeedFrame(FrameDescriptor desc, ViewState vs)
		{
			if (_handleOtpViewEvents == false)
				return null;
			if (_currentRegion == null)
				return null;
            if (NeedPicture != null)
            {
				Picture pic;
                FrameDescriptor desc2 = new FrameDescriptor();
                desc2.Copy(desc);
                desc2.View = _currentRegion is Oblique ? SliceType.Oblique : SliceType.Panoramic;
				desc2.RegionID = this._currentRegion.RegionID;

                NeedPicture(desc2, vs, out pic);
                return pic;
            }
			return null;
		}
		private void csView_ParentRegionIDNeeded(ref string parentRegionID)
		{
			if (_currentRegion != null)
				parentRegionID = _currentRegion.RegionID;
		}

		/// <summary>
		/// Keeps the region and hairlines in step with the marked cross-section. 0 is not a valid
		/// picture, so it is reset to 1 and nothing else is done. Otherwise the picture number
		/// becomes a distance: picture 30 with pixel width 0.4 stores CrossSectionCurrent 12.0. The
		/// vertical hairline is clamped to 0..point count.
		/// </summary>
		private void csView_MarkedPictureChanged()
		{
			int curFrame = csView.MarkedPicture;
			if (curFrame == 0)
			{
				csView.MarkedPicture = 1;
				return;
			}
			if (_currentRegion == null)
				return;
			Panoramic region = _currentRegion;
			float value = (float)(curFrame * ((Region)region).PixelSize.Width);
			region.CrossSectionCurrent = value;
			int value2 = Math.Min(_currentRegionNumPoints, curFrame);
			value2 = Math.Max(0, value2);
            otpView.VerticalHairlinePosition = value2;
            otpView.Refresh();
            csView.Refresh();
			if (_axialView != null)
				_axialView.Refresh();
		}

		/// <summary>
		/// Read from the region's state descriptor, false for a new ViewState; setting it also
		/// reaches csView and otpView. ViewStateDesc never returns null, so both null checks on it
		/// always pass.
		/// </summary>
		public bool Mip
		{
			get
			{
				if (ViewStateDesc != null)
					return ViewStateDesc.Mip;
				return false;
			}
			set
			{
				if (ViewStateDesc != null)
				{
					ViewStateDesc.Mip = value;
					if (csView != null && csView.ViewStateDesc != null)
						csView.ViewStateDesc.Mip = value;
					if (otpView != null && otpView.ViewStateDesc != null)
						otpView.ViewStateDesc.Mip = value;
				}
			}
		}

		
		private void csView_NeedPicture(ORView sender, int ordinalNumber, ref FrameDescriptor desc,
			ref ViewState vs, out Picture pic)
		{

			if (NeedPicture != null)
			{
				vs.Mip = ViewStateDesc.Mip;

				FrameDescriptor desc2 = new FrameDescriptor();
				desc2.RegionID = _currentRegion.RegionID;
				desc2.FrameNumber = ordinalNumber;
                desc2.View = _currentRegion is Oblique ? SliceType.CrossSectionOblique : SliceType.CrossSection;
				NeedPicture(desc2, vs, out pic);
			}
			else
			{
				pic = null;
			}

			desc.View = _currentRegion is Oblique ? SliceType.CrossSectionOblique : SliceType.CrossSection;
			desc.FrameNumber = ordinalNumber;
		}

		/// <summary>
		/// Marks the given picture in the grid and redraws it; callers pass a cross-section number,
		/// not a distance.
		/// </summary>
		private void SetCurrentFrameOnCrossSectionView(int currentCrossSection)
		{
			csView.MarkedPicture = currentCrossSection;
			csView.Refresh();
		}
		/// <summary>
		/// One descriptor per selected cross-section, in csView's selection order, with the
		/// region's ID and matching cross-section view. Gives null without a region or a selection
		/// list, and an empty list for an empty selection.
		/// </summary>
		public List<FrameDescriptor> GetCrossSectionSelection()
		{
			if (_currentRegion == null)
				return null;
			List<int> csSelection = csView.SelectedPictures;
			if (csSelection != null)
			{
				List<FrameDescriptor> descList = new List<FrameDescriptor>();
				FrameDescriptor frameDesc = null;
				foreach (int frameNumber in csSelection)
				{
					frameDesc = new FrameDescriptor();
                    frameDesc.View = _currentRegion is Oblique ? SliceType.CrossSectionOblique : SliceType.CrossSection;
					frameDesc.FrameNumber = frameNumber;
					frameDesc.RegionID = _currentRegion.RegionID;
					descList.Add(frameDesc);
				}
				return descList;
			}
			return null;
		}

		/// <summary>
		/// Asks again for the panoramic picture at otpView's current frame and view using the
		/// region's state; HandleNeedFrame fills in region and slice type.
		/// </summary>
		public void RotatePanoramic()
		{
			FrameDescriptor frameDesc = new FrameDescriptor();

			frameDesc.FrameNumber = otpView.FrameNumber;
			frameDesc.View = otpView.View;
			
			
			
			otpView.Picture = HandleNeedFrame(frameDesc,ViewStateDesc);
			otpView.Refresh();
		}

		/// <summary>
		/// Stores the axial view's pan and zoom in the cache, but does not set _axialPicStateSet.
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
		/// Window and Level are read from otpView, which receives every window/level change made in
		/// this control.
		/// </summary>
		public int Window
		{
			get
			{
				return otpView.Window;
			}
		}

		public int Level
		{
			get
			{
				return otpView.Level;
			}
		}

		#endregion //Private methods

		/// <summary>
		/// Gets or sets the AxialView property
		/// </summary>
		public PictureView AxialView
		{
			// Changing the axial view first drops the handlers on the old one. The new view gets
			// the region ID and Panoramic or Oblique location, is moved out of its current parent
			// into pnlAxial and docked to fill it, and gets the current tool. It must already have
			// a parent, because it is removed from value.Parent.Controls.
			get {return _axialView;}
			set
			{
				if (this._axialView != null)
				{
					// A new delegate built from the same method compares equal, so -= removes the
					// earlier subscription.
					_axialView.CurrentFrameChanged -= new BaseDelegate(_axialView_CurrentFrameChanged);
					_axialView.PictureZoomChanged -= new BaseDelegate(_axialView_PictureZoomChanged);
					_axialView.PicturePanChanged -= new BaseDelegate(_axialView_PicturePanChanged);
					_axialView.WindowLevelChanged -= new BaseDelegate(_axialView_WindowLevelChanged);
					
				}
				this._axialView = value;
				if (value != null)
				{
					if (this._currentRegion != null)
						AxialView.FrameDesc.RegionID = _currentRegion.RegionID;

					(value).AxialLocation = AxialPanelLocation.Panoramic;
					if (_currentRegion != null && _currentRegion is Oblique)
						(value).AxialLocation = AxialPanelLocation.Oblique;
					
					_axialView.CurrentFrameChanged += new BaseDelegate(_axialView_CurrentFrameChanged);
					_axialView.PicturePanChanged += new BaseDelegate(_axialView_PicturePanChanged);
					_axialView.PictureZoomChanged += new BaseDelegate(_axialView_PictureZoomChanged);
					_axialView.WindowLevelChanged +=new BaseDelegate(_axialView_WindowLevelChanged);
					value.Parent.Controls.Remove(value);
					value.Parent  = this.pnlAxial;
					value.Dock = DockStyle.Fill;
					value.Size = new Size(10, 10);
					this.pnlAxial.Controls.Add(value);
					// Lays out the panels again so the new axial view fits the left panel at once.
					SetViewSizes();
					_axialView.CurrentTool = _currentTool;
				}
			}
		}
		
		/// <summary>
		/// The axial view's window/level is applied to csView and otpView and stored in the
		/// region's descriptor, so all three views show the same values.
		/// </summary>
		private void _axialView_WindowLevelChanged()
		{
			int window = _axialView.Window;
			int level = _axialView.Level;
			csView.SetWindowLevel(window,level);
			otpView.SetWindowLevel(window,level);
			if (_currentRegion != null)
			{
				Panoramic region = _currentRegion;
				region.PanoramicSettings.PanoramicStateDescriptor.Window = window;
				region.PanoramicSettings.PanoramicStateDescriptor.Level = level;
			}
			otpView.Invalidate();
			this.AxialView.Refresh();
		}

		/// <summary>
		/// Keeps the zoom cache current so WriteToRoi stores it without asking the view.
		/// </summary>
		private void _axialView_PictureZoomChanged()
		{
			if (_axialView != null)
				_axialZoom = _axialView.Zoom;
		}

		/// <summary>
		/// Keeps the pan cache current in the same way.
		/// </summary>
		private void _axialView_PicturePanChanged()
		{
			if (_axialView != null)
				_axialPan = _axialView.Pan;
		}

		/// <summary>
		/// The axial slice number, or 0 when no axial view is assigned.
		/// </summary>
		public int CurrentFrameNumber
		{
			get
			{	
				if (_axialView != null)
					return _axialView.FrameNumber;
				return 0;
			}
		}
		/// <summary>
		/// A new axial slice moves otpView's horizontal hairline to the same row and redraws every
		/// cross-section picture.
		/// </summary>
		private void _axialView_CurrentFrameChanged()
		{
			if (_currentRegion == null)
				return;
			otpView.HorizontalHairlinePosition = _axialView.FrameNumber;
			otpView.Refresh();
			csView.RefreshPictures();
		}
		protected override void OnResize(EventArgs e)
		{
			// The layout is computed before the base resize runs, so children get their sizes from
			// the current splitter positions.
			SetViewSizes();
			base.OnResize(e);
		}
		/// <summary>
		/// The left panel runs from x = 0 to the vertical splitter. otpView fills the space to its
		/// right down to the horizontal splitter, the editing strip sits just below, and csView
		/// takes the rest. Example: width 491 with the vertical splitter at x = 200, 5 wide, puts
		/// otpView at x = 205 with width 286.
		/// </summary>
		private void SetViewSizes()
		{
			pnlAxial.Location = new Point(0, 0);
			pnlAxial.Size = new Size(vertSplit.Left , this.Height);
			if (this._axialView != null)
            {
				_axialView.Size = new Size(this.pnlAxial.Width, this.pnlAxial.Height);
            }
            otpView.Location = new Point(vertSplit.Left + vertSplit.Width, 0);
			otpView.Size = new Size(this.Width - (vertSplit.Left + vertSplit.Width), horSplit.Top);
			ctlEditCS.Location = new Point(otpView.Left, horSplit.Top + horSplit.Height);
			ctlEditCS.Size = new Size(otpView.Width, ctlEditCS.Height);
			csView.Location = new Point(otpView.Left, horSplit.Top + horSplit.Height + ctlEditCS.Height);
			csView.Size = new Size(otpView.Width, this.Height - (horSplit.Top + horSplit.Height)
				- ctlEditCS.Height);
		}

		/// <summary>
		/// Ends the drag: the real splitter takes the twin's place, the twin is hidden and the
		/// views are laid out again.
		/// </summary>
		private void horSplit_MouseUp(object sender, MouseEventArgs e)
		{
			if (horSplitMoving)
			{
				this.horSplitMoving = false;
				horSplit.Location = horSplit2.Location;
				horSplit2.Visible = false;
				SetViewSizes();
			}
		}

		/// <summary>
		/// e.Y is relative to the splitter, so its top is added; the twin stays at least 50 pixels
		/// from the top and bottom edges. With height 278, a drag to 260 stops at 228. DoEvents
		/// lets the repaints show during the drag.
		/// </summary>
		private void horSplit_MouseMove(object sender, MouseEventArgs e)
		{
			if (horSplitMoving)
			{
				horSplit2.Location = new Point(horSplit.Location.X,
					Math.Min(Math.Max(50, horSplit.Location.Y + e.Y), this.Height - 50));
				horSplit.Refresh();
				vertSplit.Refresh();
				if (_axialView != null)
					_axialView.Refresh();
				otpView.Refresh();
				csView.Refresh();
				ctlEditCS.Refresh();
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Starts a drag: the twin is shown above the other controls and follows the mouse from now
		/// on.
		/// </summary>
		private void horSplit_MouseDown(object sender, MouseEventArgs e)
		{
			horSplit.Focus();
			this.horSplitMoving = true;
			horSplit2.Visible = true;
			horSplit2.BringToFront();
			horSplit2.Refresh();
		}

		/// <summary>
		/// Besides moving the vertical splitter, the horizontal splitter and its twin are moved to
		/// start just right of it and resized, since they span only the right-hand side.
		/// </summary>
		private void vertSplit_MouseUp(object sender, MouseEventArgs e)
		{
			if (vertSplitMoving)
			{
				this.vertSplitMoving = false;
				vertSplit.Location = vertSplit2.Location;
				vertSplit2.Visible = false;
				horSplit.Location = new Point(vertSplit.Left + vertSplit.Width,
					horSplit.Top);
				horSplit.Size = new Size(this.Width - horSplit.Left + horSplit.Width,
					horSplit.Height);
				horSplit2.Location = horSplit.Location;
				horSplit2.Size = horSplit.Size;
				SetViewSizes();
			}
		}

		/// <summary>
		/// Same as the horizontal case along X: the twin stays 50 pixels from the left and right
		/// edges.
		/// </summary>
		private void vertSplit_MouseMove(object sender, MouseEventArgs e)
		{
			if (vertSplitMoving)
			{
				vertSplit2.Location = new Point(
					Math.Min(Math.Max(50, vertSplit.Location.X + e.X), this.Width - 50),
					vertSplit.Location.Y);
				vertSplit.Refresh();
				horSplit.Refresh();
				if (_axialView != null)
					_axialView.Refresh();
				otpView.Refresh();
				csView.Refresh();
				ctlEditCS.Refresh();
                Application.DoEvents();
			}
		}

		/// <summary>
		/// Starts a vertical drag in the same way as horSplit_MouseDown.
		/// </summary>
		private void vertSplit_MouseDown(object sender, MouseEventArgs e)
		{
			vertSplit.Focus();
			this.vertSplitMoving = true;
			vertSplit2.Visible = true;
			vertSplit2.BringToFront();
			vertSplit2.Refresh();
		}

		/// <summary>
		/// Sets the Regions property
		/// </summary>
		public Regions Regions
		{
			set
			{
				// Each view is given the regions collection only once; while a view already has
				// one, later values are ignored.
				if (otpView.Regions == null && value != null)
					otpView.Regions = value;
				if (csView.Regions == null && value != null)
					csView.Regions = value;
			}
		}

		/// <summary>
		/// Gets or sets the CrossSectionSelection property
		/// </summary>
		public List<int> CrossSectionSelection
		{
			// Reads the selection back from csView, which may differ from the cached _csSelection
			// once the user changes it.
			get {return (List<int>)csView.SelectedPictures; }
			set
			{
				// The same list instance is kept here, shown in csView and stored in the region's
				// settings, so all three stay the same object.
				_csSelection = value;
				csView.SelectedPictures = value; 
				Panoramic region = _currentRegion;
				if (region != null)
				    region.PanoramicSettings.CrossSectionSelection = _csSelection;

			}
		}

		public List<int> DisplayedCrossSections
		{
			get {return (List<int>) csView.DisplayedPictures;}
		}

		/// <summary>
		/// Switching regions first saves otpView's pan and zoom into the previous region and moves
		/// the region event handlers. The cross-section grid is set up before the panoramic view,
		/// since InitializeOTPView needs the point count and selection that InitializeCSView loads.
		/// On a region's first display otpView is restored to its default position and that
		/// pan/zoom is recorded in the region.
		/// </summary>
		public Panoramic CurrentRegion
		{
			get {return _currentRegion;}
			set
			{
				// Remove on previous region
				otpView.Picture = null;
				if (_currentRegion != null)
				{
					_currentRegion.ActionCompleted -= new RegionDelegate(_currentRegion_ActionCompleted);
					_currentRegion.PanoramicSettingsChanged -= new RegionDelegate(_currentRegion_PanoramicSettingsChanged);
                    _currentRegion.ColorChanged -= new RegionDelegate(_currentRegion_ColorChanged);
					_currentRegion.PanoramicSettings.PanoramicStateDescriptor.Pan =
						otpView.Pan;
					_currentRegion.PanoramicSettings.PanoramicStateDescriptor.Zoom =
						otpView.Zoom;
					
				}
				this._currentRegion = value;
				if (value != null)
				{
					if (AxialView != null)
					{
						if (_currentRegion is Oblique)
							AxialView.FrameDesc.AxialLocation = AxialPanelLocation.Oblique;
						else
							AxialView.FrameDesc.AxialLocation = AxialPanelLocation.Panoramic;
						AxialView.FrameDesc.RegionID = value.RegionID;
					}
					_currentRegion.ActionCompleted += new RegionDelegate(_currentRegion_ActionCompleted);
					_currentRegion.PanoramicSettingsChanged += new RegionDelegate(_currentRegion_PanoramicSettingsChanged);
                    _currentRegion.ColorChanged += new RegionDelegate(_currentRegion_ColorChanged);
					InitializeCSView();
					InitializeOTPView();
					
					if(_currentRegion.FirstDisplay)
					{
						otpView.Restore();
						
						// No Pan and Zoom specified - creating them
						if (this._currentRegion.PanoramicSettings.PanoramicStateDescriptor == null)
						{
							this._currentRegion.PanoramicSettings.PanoramicStateDescriptor = new ViewState();
							this._currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState = new CSViewState();
						}
						this._currentRegion.PanoramicSettings.PanoramicStateDescriptor.Pan = otpView.Pan;
						this._currentRegion.PanoramicSettings.PanoramicStateDescriptor.Zoom = otpView.Zoom;
						_currentRegion.FirstDisplay = false;
					}
				}
			}
		}

		/// <summary>
		/// Makes sure the region has a state descriptor, then loads point count, selection and
		/// cross-section settings. Step and thickness go to csView in region units: PitchStep 5
		/// with pixel width 0.4 gives a step of 2.0.
		/// </summary>
		private void InitializeCSView()
		{
			ViewState vsInitial = new ViewState();

			if (_currentRegion.PanoramicSettings.PanoramicStateDescriptor != null)
				vsInitial = _currentRegion.PanoramicSettings.PanoramicStateDescriptor;
			else
			{
				this._currentRegion.PanoramicSettings.PanoramicStateDescriptor = new ViewState();
				this._currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState = new CSViewState();
			}

			_currentRegionNumPoints = _currentRegion.NumInterpolatedPoints;
		    _csSelection = _currentRegion.PanoramicSettings.CrossSectionSelection;
			// Saved here and written back after NumAllPictures is set, so the value from before
			// the grid is rebuilt is the one marked.
			float crossSectionCurrent = _currentRegion.CrossSectionCurrent;
			ctlEditCS.PixelSize = ((Region)_currentRegion).PixelSize;
			ctlEditCS.CSViewStateDesc = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState;
			csView.SetWindowLevel(vsInitial.Window, vsInitial.Level);
			if (_axialView != null)
				_axialView.SetWindowLevel(vsInitial.Window, vsInitial.Level);

			csView.MarkColor = ((Region)_currentRegion).ForeColor;
			csView.Columns = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns;
			csView.Rows = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfRows;
			csView.Step = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep * ((Region)_currentRegion).PixelSize.Width;
			csView.Thickness = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep * ((Region)_currentRegion).PixelSize.Width;
            int pitchStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep;
			csView.StartValue = 0;
			
			csView.ViewStateDesc.Mip = ViewStateDesc.Mip;

			// The order of initializing below is important!!

			csView.NumAllPictures = _currentRegionNumPoints;
			_currentRegion.CrossSectionCurrent = crossSectionCurrent;
			csView.PictureStep = pitchStep;
			// The cast truncates, unlike Math.Round in ctlEditCS_CSViewSettingsChanged: 29.75
			// gives 29 here but 30 there.
			SetCurrentFrameOnCrossSectionView((int)(_currentRegion.CrossSectionCurrent/((Region)_currentRegion).PixelSize.Width));
			csView.SelectedPictures = _csSelection;
		}

		/// <summary>
		/// Configures otpView for the current region with picture requests and slice-thickness
		/// feedback turned off, then turns them back on before frame, pan and zoom are applied. It
		/// returns early without a state descriptor, which InitializeCSView always creates first.
		/// The slice-thickness step comes from ObliqueThickness in pixels, rounded.
		/// </summary>
		private void InitializeOTPView()
		{
			ViewState vsInitial = new ViewState();
			if (_currentRegion is Oblique)
				vsInitial.VType = ViewType.Oblique;
			else
				vsInitial.VType = ViewType.Panoramic;
			if (_currentRegion.PanoramicSettings.PanoramicStateDescriptor != null)
			{
				vsInitial = _currentRegion.PanoramicSettings.PanoramicStateDescriptor;
				vsInitial.SliceThicknessStep = Convert.ToInt32(_currentRegion.PanoramicSettings.ObliqueThickness/((Region)_currentRegion).PixelSize.Width);
			}
			else
			{
				return;
			}
			this._handleOtpViewEvents = false;
			_skipSTChange = true;
			otpView.View = StudyManager.SliceTypeFromString(((Region)_currentRegion).Type);
			otpView.FrameDesc.RegionID = _currentRegion.RegionID;
			otpView.ForeColor = ((Region)_currentRegion).ForeColor;
            otpView.RulerColor = _rulerColor;
			otpView.PixelSize = ((Region)_currentRegion).PixelSize;
			otpView.SliceThickness = _currentRegion.PanoramicSettings.ObliqueThickness;
            
			otpView.ViewStateDesc.Copy(vsInitial);
			_skipSTChange = false;
			// One panoramic or oblique picture per region, so the frame count and number are both
			// 1.
			otpView.NumFrames = 1;
			_handleOtpViewEvents = true;
			otpView.FrameNumber = 1;
			otpView.Pan = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.Pan;
			otpView.Zoom = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.Zoom;

			// The horizontal hairline ranges over the axial slices and the vertical one over the
			// curve points; it is placed at the current axial slice and cross-section.
			otpView.SetHairlines(_axialView.NumFrames,_currentRegionNumPoints);
			otpView.SetHairlinesColor(_axialView.ForeColor, ((Region)_currentRegion).ForeColor);
			otpView.SetHairlinesPosition(_axialView.FrameNumber , (int)(_currentRegion.CrossSectionCurrent/((Region)_currentRegion).PixelSize.Width));
			// Same region-units-to-pixels conversion as in ctlEditCS_CSViewSettingsChanged.
			otpView.HairlineHeight = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.Height/ ((Region)_currentRegion).PixelSize.Height;
			otpView.SelectionMarksLayer.HorizontalMarksList = _csSelection;
			otpView.SelectionMarksLayer.HorizontalColor = Color.Gold;
			otpView.Refresh();
		}

        /// <summary>
        /// A new region colour is applied to the panoramic picture, its vertical hairline and the
        /// cross-section marks; the horizontal hairline keeps the axial view's colour.
        /// </summary>
        private void _currentRegion_ColorChanged(Region region)
        {
            if (region == null)
                return;
            otpView.ForeColor = region.ForeColor;            
            otpView.SetHairlinesColor(_axialView.ForeColor, region.ForeColor);
            otpView.Invalidate();
            csView.MarkColor = region.ForeColor;
            csView.Invalidate();
        }

		private void _currentRegion_PanoramicSettingsChanged(Region region)
		{
			// Settings changes only need the panoramic picture redrawn.
			otpView.Refresh();
		}

		/// <summary>
		/// Event handler for the current regions ActionCompleted event
		/// </summary>
		/// <param name="region"></param>
		private void _currentRegion_ActionCompleted(Region region)
		{
			if (_currentRegion == null)
				return;
			_currentRegionNumPoints = _currentRegion.NumInterpolatedPoints;
			otpView.SetHairlines(_axialView.NumFrames, _currentRegionNumPoints);
			otpView.SetHairlinesPosition(_axialView.FrameNumber , (int)(_currentRegion.CrossSectionCurrent/((Region)_currentRegion).PixelSize.Width));
			otpView.RefreshAll();
			List<int> csSelection = (List<int>)csView.SelectedPictures;
			if (_currentRegionNumPoints != csView.NumAllPictures)
				csView.NumAllPictures = _currentRegionNumPoints;
			else
				csView.RefreshPictures();
			int pitchStep = _currentRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep;
			csView.PictureStep = pitchStep;
			SetCurrentFrameOnCrossSectionView((int)(_currentRegion.CrossSectionCurrent/((Region)_currentRegion).PixelSize.Width));
			csView.SelectedPictures = csSelection;
			otpView.Refresh();

		}


		/// <summary>
		/// Applies an outside window/level to every view and stores it in the region's descriptor,
		/// without raising WindowLevelChanged.
		/// </summary>
		public void SetWindowLevel(int window, int level)
		{
			if (AxialView != null)
				AxialView.SetWindowLevel(window, level);
			csView.SetWindowLevel(window, level);
			otpView.SetWindowLevel(window, level);
			if (_currentRegion != null)
			{
                Panoramic region = _currentRegion;
				region.PanoramicSettings.PanoramicStateDescriptor.Window = window;
				region.PanoramicSettings.PanoramicStateDescriptor.Level = level;
			}
			otpView.Invalidate();
			if (AxialView != null)
				AxialView.Refresh();
		}

		/// <summary>
		/// Get prefers the axial view's own tool. Set raises CurrentToolChanged only when the value
		/// differs, but always pushes it to all views.
		/// </summary>
		public Tool CurrentTool
		{
			get { if (_axialView != null) return _axialView.CurrentTool;return _currentTool;}
			set
			{
				bool curToolChanged = value != _currentTool;
				_currentTool = value;
				if (curToolChanged)
					if (CurrentToolChanged != null)
						CurrentToolChanged();
				if (_axialView != null)
					_axialView.CurrentTool = _currentTool;
				otpView.CurrentTool = _currentTool;
				csView.CurrentTool = _currentTool;
			}
		}

		/// <summary>
		/// Nothing is written for a null ROI. Axial pan/zoom are written only after
		/// _axialPicStateSet. Splitters are stored as fractions of their travel: width 491,
		/// splitter 5 wide at x = 243 gives 243/486 = 0.5.
		/// </summary>
		public void WriteToRoi(ROI regOfInterest)
		{
            if (regOfInterest == null)
                return;
			if (_axialView != null)
                SaveState();
       
			regOfInterest.AddParam(RoiParams.PanoramicZoom, otpView.Zoom);
			regOfInterest.AddParam(RoiParams.PanoramicPanX, otpView.Pan.X);
			regOfInterest.AddParam(RoiParams.PanoramicPanY, otpView.Pan.Y);
			if (_axialPicStateSet)
			{
				regOfInterest.AddParam(RoiParams.PanoramicAxialPanX, _axialPan.X);
				regOfInterest.AddParam(RoiParams.PanoramicAxialPanY, _axialPan.Y);
				regOfInterest.AddParam(RoiParams.PanoramicAxialZoom, _axialZoom);
			}
			double vertSplit = (double)this.vertSplit.Location.X/(double)(this.Width - this.vertSplit.Width);
			regOfInterest.AddParam(RoiParams.PanoramicVerticalSplit, vertSplit);

			double horSplit = (double)this.horSplit.Location.Y/(double)(this.Height - this.horSplit.Height);
			regOfInterest.AddParam(RoiParams.PanoramicHorizontalSplit, horSplit);
		}

		/// <summary>
		/// Each position defaults to 0.5 and is clamped to 0.1..0.9, so a saved 0.95 becomes 0.9
		/// and, at width 491, puts the vertical splitter at x = 437. Twins and the horizontal
		/// splitter follow, as in vertSplit_MouseUp.
		/// </summary>
		public void InitSplitters(ROI regOfInterest)
		{
            double vertSplit = Convert.ToSingle(regOfInterest.GetValue(RoiParams.PanoramicVerticalSplit, 0.5));
            double horSplit = Convert.ToSingle(regOfInterest.GetValue(RoiParams.PanoramicHorizontalSplit, 0.5));

			vertSplit = Math.Min(0.9, Math.Max(0.1, vertSplit));
			horSplit = Math.Min(0.9, Math.Max(0.1, horSplit));
			this.vertSplit.Location = new Point((int)((this.Width - this.vertSplit.Width) * vertSplit), 0);
			this.vertSplit.Size = new Size(this.vertSplit.Width, this.Height);
			this.vertSplit2.Location = this.vertSplit.Location;
			this.vertSplit2.Size = this.vertSplit.Size;
			this.horSplit.Location = new Point(this.vertSplit.Left+this.vertSplit.Width,
				(int)((this.Height - this.horSplit.Height) * horSplit));
			this.horSplit.Size = new Size(this.Width - this.horSplit.Left+this.horSplit.Width,
				this.horSplit.Height);
			this.horSplit2.Location = this.horSplit.Location;
			this.horSplit2.Size = this.horSplit.Size;

			SetViewSizes();
		}

		/// <summary>
		/// Splitters are placed first. Axial pan/zoom are loaded when any of their three keys
		/// exists, with missing ones defaulting to 0 and 1, and _axialPicStateSet is turned on.
		/// Ruler and overlay change only when their keys are present.
		/// </summary>
		public void InitDisplay(ROI regOfInterest)
		{
			InitSplitters(regOfInterest);
			
			if (!regOfInterest.IsMissing(RoiParams.PanoramicAxialPanX) ||
                !regOfInterest.IsMissing(RoiParams.PanoramicAxialPanY) ||
                !regOfInterest.IsMissing(RoiParams.PanoramicAxialZoom))
			{
                _axialPan = new PointF(Convert.ToSingle(regOfInterest.GetValue(RoiParams.PanoramicAxialPanX, 0f)),
                    Convert.ToSingle(regOfInterest.GetValue(RoiParams.PanoramicAxialPanY, 0f)));
                _axialZoom = Convert.ToDouble(regOfInterest.GetValue(RoiParams.PanoramicAxialZoom, 1d));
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
			RefreshAll();
			
		}

		/// <summary>
		/// Puts otpView back to its default pan and zoom through Restore.
		/// </summary>
		internal void SetOriginalPositionAndSize()
		{
			otpView.Restore();
		}
		
		/// <summary>
		/// On the first call the axial view is restored and its pan/zoom captured. On later calls
		/// the cached pan/zoom from SaveState or the ROI are put back on it.
		/// </summary>
		internal void InitAxialViewState()
		{
			if (this._axialView != null)
			{
				if (!this._axialPicStateSet)
				{
					this._axialView.Restore();
					this._axialPan = this._axialView.Pan;
					this._axialZoom = this._axialView.Zoom;
					this._axialPicStateSet = true;
				}
				else
				{
                    
					this._axialView.Pan = this._axialPan;
					this._axialView.Zoom = this._axialZoom;	
                    
				}
			}
		}

		public bool IsDisplayed
		{
		    get {return _isDisplayed; }
		    set {_isDisplayed = value; }	     
		}

		/// <summary>
		/// Applies to both otpView and csView; the axial view keeps its own setting.
		/// </summary>
		public bool ShowOverlay
		{
			get { return _showOverlay; }
			set 
			{ 
				_showOverlay = value;
                otpView.ShowOverlay = value;
                csView.ShowOverlay = value;
			}
		}

        /// <summary>
        /// Delegates to otpView; false when there is none.
        /// </summary>
        public bool ShowTooltip
        {
            get
            {
                if (otpView != null)
                    return otpView.ShowTooltip;
                return false;
            }
            set
            {
                if (otpView != null)
                    otpView.ShowTooltip = value;
            }
        }
		/// <summary>
		/// Only otpView draws a ruler, so only it is told.
		/// </summary>
		public bool ShowRuler
		{
			get { return _showRuler; }
			set
			{
				_showRuler = value;
				otpView.ShowRuler = value;
			}
		}

	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		// Disposes designer components only when called from Dispose(true); child controls are
		// disposed by the base class.
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanoramicView));
		Quavinia.Common.Logic.Entity.Viewing.ViewState csViewState1 = new Quavinia.Common.Logic.Entity.Viewing.ViewState();
		Quavinia._3DCT.Viewing.UI.Layers.SelectionMarks selectionMarks1 = new Quavinia._3DCT.Viewing.UI.Layers.SelectionMarks();
		this.pnlAxial = new System.Windows.Forms.Panel();
            this.vertSplit2 = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
            this.vertSplit = new Quavinia.Common.Controls.CustomControls.VerticalSplitter();
			this.horSplit2 = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
			this.horSplit = new Quavinia.Common.Controls.CustomControls.HorizontalSplitter();
			this.csView = new Quavinia._3DCT.Viewing.UI.Views.CSView();
			this.otpView = new Quavinia._3DCT.Viewing.UI.Views.OTPView();
			this.menuCrossSections = new Quavinia.Common.Controls.CustomControls.ContextMenu();
			this.ctlEditCS = new Quavinia._3DCT.Viewing.UI.Panels.CSEdit();
            this.csSelectAllItem = new Telerik.WinControls.UI.RadMenuItem();
            this.csUnselectAllItem = new Telerik.WinControls.UI.RadMenuItem();
			this.SuspendLayout();
			//
			// pnlAxial
			//
			this.pnlAxial.Location = new System.Drawing.Point(15, 24);
			this.pnlAxial.Name = "pnlAxial";
			this.pnlAxial.Size = new System.Drawing.Size(186, 236);
			this.pnlAxial.TabIndex = 0;
			//
			// vertSplit2
			//
            this.vertSplit2.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.vertSplit2.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this.vertSplit2.Location = new System.Drawing.Point(404, 110);
			this.vertSplit2.Name = "vertSplit2";
			this.vertSplit2.Size = new System.Drawing.Size(5, 150);
			this.vertSplit2.TabIndex = 6;
			this.vertSplit2.Visible = false;
			//
			// vertSplit
			//
            this.vertSplit.BackColor = System.Drawing.Color.Gray;
			this.vertSplit.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this.vertSplit.Location = new System.Drawing.Point(393, 110);
			this.vertSplit.Name = "vertSplit";
			this.vertSplit.Size = new System.Drawing.Size(5, 150);
			this.vertSplit.TabIndex = 5;
			//
			// horSplit2
			//
			this.horSplit2.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.horSplit2.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.horSplit2.Location = new System.Drawing.Point(217, 160);
			this.horSplit2.Name = "horSplit2";
			this.horSplit2.Size = new System.Drawing.Size(150, 5);
			this.horSplit2.TabIndex = 4;
			this.horSplit2.Visible = false;
			//
			// horSplit
			//
           this.horSplit.BackColor = System.Drawing.Color.Gray;
			this.horSplit.Cursor = System.Windows.Forms.Cursors.SizeNS;
			this.horSplit.Location = new System.Drawing.Point(217, 149);
			this.horSplit.Name = "horSplit";
			this.horSplit.Size = new System.Drawing.Size(150, 5);
			this.horSplit.TabIndex = 3;
			//
			// menuCrossSections
			//
			this.menuCrossSections.Items.AddRange(new Telerik.WinControls.RadItem[] {this.csSelectAllItem, this.csUnselectAllItem});
			//
			// ctlEditCS
			//
			this.ctlEditCS.BackColor = System.Drawing.Color.Gray;
			this.ctlEditCS.Location = new System.Drawing.Point(149, 171);
			this.ctlEditCS.Name = "ctlEditCS";
			this.ctlEditCS.Size = new System.Drawing.Size(218, 70);
			this.ctlEditCS.TabIndex = 7;
			//
			// csView
			//
			this.csView.BackColor = System.Drawing.Color.FromArgb(255, 192, 128);
			this.csView.Columns = 5;
			this.csView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.WindowLevel;
			this.csView.Cursor = System.Windows.Forms.Cursors.Default;
			this.csView.DataSet = Quavinia._3DCT.Viewing.UI.Views.ORDataSet.Default;
			this.csView.DisplayDistance = true;
			this.csView.DisplaySelection = true;
			this.csView.Editable = true;
			this.csView.FirstVisible = 0;
			this.csView.FixedDimensions = false;
			this.csView.FixedRows = false;
			this.csView.Location = new System.Drawing.Point(226, 130);
			this.csView.MarkCenter = false;
			this.csView.MarkColor = System.Drawing.Color.White;
			this.csView.MarkedPicture = -1;
			this.csView.Name = "csView";
			this.csView.NumAllPictures = 0;
			this.csView.NumPictures = 0;
			this.csView.PictureStep = 1;
			this.csView.Pitch = 0.4f;
			this.csView.PixelSize = new System.Drawing.SizeF(0.4f, 0.4f);
			this.csView.Regions = null;
			this.csView.Rows = 3;
			this.csView.Selectable = true;
			this.csView.SelectedPictures = ((System.Collections.Generic.List<int>)(resources.GetObject("csView.SelectedPictures")));
			this.csView.ShowInfo = true;
			this.csView.ShowOverlay = true;
			this.csView.ShowPatientInfo = false;
			this.csView.ShowRegions = false;
			this.csView.ShowZoom = true;
			this.csView.Size = new System.Drawing.Size(233, 130);
			this.csView.StartValue = 1;
			this.csView.Step = 1f;
			this.csView.TabIndex = 2;
			this.csView.Thickness = 0.4f;
			csViewState1.Level = 0;
			csViewState1.Mip = false;
			csViewState1.VType = Quavinia.Common.Logic.Entity.Viewing.ViewType.CrossSection;
			csViewState1.Window = 0;
			this.csView.ViewStateDesc = csViewState1;
			//
			// otpView
			//
			this.otpView.Angle = 0;
			this.otpView.BackColor = System.Drawing.Color.Silver;
			this.otpView.CurrentTool = Quavinia.Common.Logic.Entity.Viewing.Tool.WindowLevel;
			this.otpView.ForeColor = System.Drawing.Color.Green;
			this.otpView.FrameNumber = 1;
			this.otpView.HairlineHeight = 0;
			this.otpView.HorizontalHairlinePosition = 0;
			this.otpView.Location = new System.Drawing.Point(226, 3);
			this.otpView.Name = "otpView";
			this.otpView.NumFrames = 1;
			this.otpView.Pan = ((System.Drawing.PointF)(resources.GetObject("otpView.Pan")));
			this.otpView.Picture = null;
			this.otpView.PixelSize = new System.Drawing.SizeF(0.4f, 0.4f);
			this.otpView.Regions = null;
			this.otpView.RightMark = "";
			selectionMarks1.Bitmap = null;
			selectionMarks1.HorizontalColor = System.Drawing.Color.Blue;
			selectionMarks1.HorizontalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks1.HorizontalMarksList")));
			selectionMarks1.Location = new System.Drawing.Point(0, 0);
			selectionMarks1.PictureSize = new System.Drawing.Size(0, 0);
			selectionMarks1.Size = new System.Drawing.Size(0, 0);
			selectionMarks1.VerticalColor = System.Drawing.Color.Red;
			selectionMarks1.VerticalMarksList = ((System.Collections.Generic.List<int>)(resources.GetObject("selectionMarks1.VerticalMarksList")));
			selectionMarks1.Visible = false;
			selectionMarks1.VoxelSizeRatio = new System.Drawing.SizeF(1f, 1f);
			selectionMarks1.Zoom = 1;
			this.otpView.SelectionMarksLayer = selectionMarks1;
			this.otpView.ShowBBLayer = false;
			this.otpView.ShowHairlineHeight = false;
			this.otpView.ShowHairlines = true;
			this.otpView.ShowInfo = false;
			this.otpView.ShowOverlay = true;
			this.otpView.ShowRotation = false;
			this.otpView.ShowRuler = true;
			this.otpView.ShowSelection = true;
			this.otpView.ShowSliceThickness = true;
			this.otpView.ShowTooltip = false;
			this.otpView.Size = new System.Drawing.Size(233, 121);
			this.otpView.SkipDraw = false;
			this.otpView.SliceThickness = 0.4f;
			this.otpView.TabIndex = 1;
			this.otpView.TopMark = "";
			this.otpView.VerticalHairlinePosition = 0;
			this.otpView.View = DICOMLib.SliceType.None;
			this.otpView.Zoom = 1;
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
            // PanoramicView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this.ctlEditCS);
			this.Controls.Add(this.vertSplit2);
			this.Controls.Add(this.vertSplit);
			this.Controls.Add(this.horSplit2);
			this.Controls.Add(this.horSplit);
			this.Controls.Add(this.csView);
			this.Controls.Add(this.otpView);
			this.Controls.Add(this.pnlAxial);
			this.Name = "PanoramicView";
			this.Size = new System.Drawing.Size(491, 278);
			this.ResumeLayout(false);

	}
	#endregion
            /// <summary>
            /// Holds the externally supplied axial view; SetViewSizes sizes it from the vertical
            /// splitter.
            /// </summary>
            private System.Windows.Forms.Panel pnlAxial;
            private OTPView otpView;
            private CSView csView;
            private HorizontalSplitter horSplit;
            /// <summary>
            /// Hidden twin of horSplit that follows the mouse during a drag.
            /// </summary>
            private HorizontalSplitter horSplit2;
            private VerticalSplitter vertSplit;
            /// <summary>
            /// Hidden twin of vertSplit that follows the mouse during a drag.
            /// </summary>
            private VerticalSplitter vertSplit2;
            /// <summary>
            /// Editing strip for cross-section rows, columns, size, pitch and thickness; its
            /// changes arrive through CSViewSettingsChanged.
            /// </summary>
            private Panels.CSEdit ctlEditCS;
            private Quavinia.Common.Controls.CustomControls.ContextMenu menuCrossSections;
            private RadMenuItem csSelectAllItem;
            private RadMenuItem csUnselectAllItem;
	}
}
