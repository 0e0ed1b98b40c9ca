/*
 * Displays one slice of a CT study by painting a stack of drawing layers: the picture, regions,
 * hairlines, selection marks, bounding-box marks, rulers, a rotation handle and an overlay. Frame
 * changes from the scroll bar, the mouse wheel or the FrameNumber setter are clamped, pushed into
 * the layers, and turned into a PictureNeeded request to the host for the Picture to show. Window,
 * level, zoom, pan and the slice-thickness step live in one shared ViewState that painting,
 * coordinate conversion and window/level handling all read. A mouse press is offered to overlay,
 * rotation, hairlines, the window/level tool and regions in that order, and the winner is
 * remembered so the drag and the release reach the same component. Most layer callbacks are
 * re-raised as this control's own events, with the control passed as sender.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using DICOMLib;
using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Drawing.Layers;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Controls;
using Quavinia.Common.Controls.Forms;
using Quavinia.Common.CustomData;
using System.Linq;
using Telerik.WinControls.UI;
using Quavinia.Common.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// Every field initialiser in the class runs before the constructor body, which is why the
    /// constructor can attach handlers to _overlay, _hairlines, _rotation and _bbLayer straight
    /// away.
    /// </summary>
    public class PictureView : BaseViewCtrl
	{
		#region enums
		/// <summary>
		/// Records which component accepted the last mouse press. OnMouseMove with a button held
		/// and OnMouseUp both switch on it, so a drag stays with the component it started on even
		/// when the pointer leaves that component's area.
		/// </summary>
		private enum MouseHandler
		{
			Regions,
			Picture,
			Overlay,
			Hairline,
			Rotation
		}

		#endregion

		#region Contructor and Component Designer generated code
		public PictureView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The wheel hook is released in this Disposed handler rather than in Dispose(bool).
			Disposed += new EventHandler(PictureView_Disposed);
			// Keeps drawing speed
			SetStyle( System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.SupportsTransparentBackColor |
				System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);

			// The overlay gets the same border offset and pen width that DrawBorder uses, so
			// overlay content and the frame line up.
			_overlay.Border = _border;
			_overlay.BorderWidth = _borderWidth;

			// Reading this.Handle inside the constructor makes WinForms create the window handle
			// now. Wheel input then arrives through _wheel_OnMouseWheel rather than through the
			// control's own wheel override.
			_wheel = new Quavinia.Common.Mouse.MouseWheel(this.Handle);
			_wheel.OnMouseWheel += new Quavinia.Common.Mouse.WheelDelegate(_wheel_OnMouseWheel);
			// Both scroll events can lead to HandleScrollChange; which of them acts depends on
			// HandleScrollEvent (see scroll_ValueChanged and scroll_Scroll).
			scroll.Scroll += new System.Windows.Forms.ScrollEventHandler(scroll_Scroll);
			scroll.ValueChanged += new System.EventHandler(scroll_ValueChanged);

			// The overlay pulls its info text and its selected and bad-frame state through these
			// callbacks. The view answers them with its own FrameDesc and passes the questions on
			// to the host events.
			_overlay.NeedInfo += new Quavinia._3DCT.Viewing.UI.Layers.InfoDelegate(_selectionLayer_NeedInfo);
			_overlay.SelectionClicked += new Quavinia._3DCT.Viewing.UI.Layers.SelectionDelegate(_overlay_SelectionClicked);
			_overlay.CheckSelected += new SelectedDelegate(_overlay_CheckSelected);
			_overlay.CheckBadFrame += new SelectedDelegate(_overlay_CheckBadFrame);
			_overlay.BadFrameClicked += new Quavinia._3DCT.Viewing.UI.Layers.SelectionDelegate(_overlay_BadFrameClicked);
			scroll.MouseDown += new MouseEventHandler(scroll_MouseDown);

			// Hairline drags come back as plain positions and are re-raised as the
			// *HairlinesMoving and *HairlinesMoved events, with this control added as sender.
			_hairlines.HorizontalMoved += new IntDelegate(_hairlines_HorizontalMoved);
			_hairlines.VerticalMoved += new IntDelegate(_hairlines_VerticalMoved);
			_hairlines.HorizontalMoving += new IntDelegate(_hairlines_HorizontalMoving);
			_hairlines.VerticalMoving += new IntDelegate(_hairlines_VerticalMoving);
			_hairlines.BothMoved += new Int2Delegate(_hairlines_BothMoved);
			_hairlines.BothMoving += new Int2Delegate(_hairlines_BothMoving);
			// Showing or hiding the scroll bar changes how wide the drawing area is, so the draw
			// rectangle has to be recomputed.
			scroll.VisibleChanged += new EventHandler(scroll_VisibleChanged);
			// The Before* rotation callbacks carry a ref bool that the host may clear to refuse
			// the proposed angle.
			_rotation.BeforeAngleChanged += new Quavinia._3DCT.Viewing.UI.Layers.AngleDelegate(_rotation_BeforeAngleChanged);
			_rotation.AfterAngleChanged += new BaseDelegate(_rotation_AfterAngleChanged);
			_rotation.BeforeAngleChanging += new Quavinia._3DCT.Viewing.UI.Layers.AngleDelegate(_rotation_BeforeAngleChanging);
			_rotation.AngleChanging += new BaseDelegate(_rotation_AngleChanging);

			_bbLayer.NeedBBInfo += new Quavinia._3DCT.Viewing.UI.Layers.BBInfoDelegate(_bbLayer_NeedBBInfo);

			// Default window 2000 and level 1200. They are written straight into the state, so the
			// picture's offset and scaling are only computed when SetWindowLevel later receives
			// different values.
			_viewStateDesc.Window = 2000;
			_viewStateDesc.Level = 1200;
		}

		/// <summary>
		/// Read-only. Changes go through SetWindowLevel, which also rescales the picture.
		/// </summary>
		public int Window
		{
			get { return _viewStateDesc.Window; } 
		}

		public int Level
		{
			get { return _viewStateDesc.Level; } 
		}

		private void _bbLayer_NeedBBInfo(ref COORD_SINGLE[] Pts, ref int BBSize, int FrameNumber)
		{
			// Without a subscriber, Pts and BBSize keep whatever values the layer passed in.
			if (NeedBBInfo != null) NeedBBInfo(ref Pts, ref BBSize, FrameNumber);
		}

		private void _rotation_AngleChanging()
		{
			// Refresh paints synchronously, so the rotated picture keeps up with each step of the
			// angle drag.
			Refresh();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released here; the wheel hook is released in
			// PictureView_Disposed.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// The container is passed to the scroll bar, tooltip and context menu constructors, so
		/// disposing it also disposes them.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Quavinia.Common.Controls.CustomControls.VScrollBar scroll;
		private Quavinia.Common.Controls.CustomControls.ContextMenu menuRegions;
		private Quavinia.Common.Controls.CustomControls.ComboBox cbSliceThickness;
		private Quavinia.Common.Controls.CustomControls.TextBox txtRegionTBox;
		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.scroll = new Quavinia.Common.Controls.CustomControls.VScrollBar(this.components);
			this.scroll.Parent = this;
			this.scroll.Dock = DockStyle.Right;
			this.scroll.Width = 24;
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			//
			// menuRegions
			//
			this.menuRegions = new Quavinia.Common.Controls.CustomControls.ContextMenu(this.components);
			//
			// PictureView
			//
			this.Name = "PictureView";
			
			this.cbSliceThickness = new Quavinia.Common.Controls.CustomControls.ComboBox();
			cbSliceThickness.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			cbSliceThickness.Location = new Point(5, ScrollControlHeight-45);
			cbSliceThickness.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			cbSliceThickness.SelectedIndexChanged += new EventHandler(cbSliceThickness_SelectedIndexChanged);

			this.Controls.Add(cbSliceThickness);

      this.txtRegionTBox = new Quavinia.Common.Controls.CustomControls.TextBox();
      txtRegionTBox.Multiline = true;
      txtRegionTBox.AutoSize = false;
			this.txtRegionTBox.Location = new System.Drawing.Point(128, 120);
      txtRegionTBox.Name = "RichRegionTextBox";
      txtRegionTBox.Text = "";
			this.txtRegionTBox.Size = new System.Drawing.Size(96, 70);
			this.txtRegionTBox.Visible = false;
			this.txtRegionTBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRegionTBox_KeyPress);
			this.txtRegionTBox.Leave += new System.EventHandler(this.txtRegionTBox_Leave);
      this.Controls.Add(txtRegionTBox);
		}
		#endregion

		/// <summary>
		/// Raised by the region Properties menu item, carrying the ShapeRegion that was
		/// right-clicked.
		/// </summary>
		public event ShapeRegDelegate SetWAC;
		/// <summary>
		/// Before-events pass the proposed angle and a ref validity flag that the host can clear to
		/// reject the change.
		/// </summary>
		public event ViewAngleDelegate BeforeAngleChanging;
		public event ViewAngleDelegate BeforeAngleChanged;
		public event PicViewDelegate AfterAngleChanged;
		/// <summary>
		/// Hairline events carry positions reported by the hairline layer, with this control as
		/// sender.
		/// </summary>
		public event ControlInt2Delegate BothHairlinesMoving;
		public event ControlIntDelegate HorizontalHairlinesMoving;
		public event ControlIntDelegate VerticalHairlinesMoving;
		public event ControlIntDelegate HorizontalHairlinesMoved;
		public event ControlIntDelegate VerticalHairlinesMoved;
		public event ControlInt2Delegate BothHairlinesMoved;
		/// <summary>
		/// Asked on every paint while ShowInfo is on, for the left and right info strings shown by
		/// the overlay.
		/// </summary>
		public event Ref2StringDelegate NeedInfo;
		/// <summary>
		/// Raised by SetWindowLevel when fireEvent is true and the values changed, and again when a
		/// window/level drag ends.
		/// </summary>
		public event BaseDelegate WindowLevelChanged;
		public event Int2Delegate WindowLevelChanging;
		public event Entity.MousePositionDelegate Info;
		/// <summary>
		/// The FrameNumber setter calls this with the frame descriptor and view state to get the
		/// Picture for the new frame. With no subscriber the displayed picture stays as it was.
		/// </summary>
		public event Entity.Declarations.PictureNeededDelegate PictureNeeded;
		/// <summary>
		/// Raised when the overlay's selection mark or bad-frame mark is clicked; the Check* events
		/// let the host report the current state.
		/// </summary>
		public event PicViewFrameDescDelegate SelectionChanged;
		public event PicViewFrameDescOutBoolDelegate CheckSelected;
		public event PicViewFrameDescDelegate BadFrameChanged;
		public event PicViewFrameDescOutBoolDelegate CheckBadFrame;
		/// <summary>
		/// Raised from the FrameNumber setter while SkipDraw is true, so repaints that subscribers
		/// trigger fall through to the base painting.
		/// </summary>
		public event BaseDelegate CurrentFrameChanged;
		public event BaseDelegate CurrentToolChanged;
		public event BaseDelegate ChangeRegColor;
		public event Quavinia.Common.Logic.Entity.Drawing.ParentRegionIDDelegate ParentRegionIDNeeded;
		public event Quavinia.Common.Logic.Entity.Drawing.Region3DPanoramicPointsDelegate PanoramicPointsNeeded;
		public event RegionDelegate HUProfileGraphNeeded;
		/// <summary>
		/// Raised by the SliceThickness setter only when the rounded step actually changes.
		/// </summary>
		public event SliceThicknessChangedDelegate SliceThicknessChanged;
		public event NeedBBInfoDelegate NeedBBInfo;
		/// <summary>
		/// Consulted by InitDisplay for a starting window and level before values stored in the ROI
		/// override them.
		/// </summary>
		public event ViewTypeWLDelegate NeedDefaultWindowLevel;
		/// <summary>
		/// Raised after a pan drag moves the picture and after SetZoom changes the zoom.
		/// </summary>
		public event BaseDelegate PicturePanChanged;
		public event BaseDelegate PictureZoomChanged;
		#endregion

		#region Variables
		private bool isDisposed = false;
		/// <summary>
		/// While false, OnForeColorChanged copies the control's ForeColor onto both rulers.
		/// </summary>
		private bool _separateRulerColor = false;
		
		/// <summary>
		/// When true, every ValueChanged of the scroll bar loads the frame. When false, loading
		/// waits for the end of a drag (see scroll_Scroll).
		/// </summary>
		private bool _handleScrollEvent = true;
		/// <summary>
		/// When false, hairline moving events are still forwarded but no synchronous Refresh
		/// follows them.
		/// </summary>
		private bool _handleHairlinesChanging = true;

		public bool HandleScrollEvent
		{
			get { return _handleScrollEvent; }
			set { _handleScrollEvent = value; }
		}
	
		public bool HandleHairlinesChanging
		{
			get { return _handleHairlinesChanging; }
			set { _handleHairlinesChanging = value; }
		}

		/// <summary>
		/// Height of the area the scroll bar runs along: the slice-thickness combo sits at its foot.
		/// </summary>
		private int ScrollControlHeight
		{
			// At InitializeComponent time this is the default control height. The combo is placed
			// 45 pixels above it, and its bottom anchor keeps that gap when the control is
			// resized.
			get { return this.Height; }
		}

		public Color RulerColor
		{
			// Falls back to black when there is no horizontal ruler.
			get 
			{ 
				if(_horizontalRuler != null) 
					return _horizontalRuler.ForeColor;
				return Color.Black; 
			}
			set {}
		}

		/// <summary>
		/// When true, OnPaint fetches the disclaimer text from the language resources on every
		/// paint and hands it to the overlay.
		/// </summary>
		private bool _displayeDisclaimer = false;

		public bool DisplayDisclaimer
		{
			get{ return _displayeDisclaimer;}
			set{_displayeDisclaimer = value;}
		}

		/// <summary>
		/// This feature is only used to help in defining selected colors for axial, coronal, or sagittal panels
		/// </summary>
		/// <param name="horizontalMarksColor"> Selection marks color, left and right </param>
		/// <param name="verticalMarksColor"> Selection marks color, top and bottom</param>
		public void SetSelectionMarksColors(Color horizontalMarksColor, Color verticalMarksColor)
		{
			// The layer can be replaced with null through SelectionMarksLayer, hence the guard.
			if (_selectionMarks == null)
				return;

			_selectionMarks.HorizontalColor = horizontalMarksColor;
			_selectionMarks.VerticalColor = verticalMarksColor;
		}

		/// <summary>
		/// A replacement layer receives VoxelSizeRatio only on the next PixelSize assignment, and
		/// Size only on a Picture assignment that passes the first-picture or panoramic test.
		/// </summary>
		public SelectionMarks SelectionMarksLayer
		{
			get { return _selectionMarks; }
			set { _selectionMarks = value; }
		}
		
		#region _canMoveBothHairlines 
		private bool _canMoveBothHairlines = true;
		/// <summary>
		/// Internal. The value is pushed straight into the hairline layer, which decides whether
		/// both lines can be dragged together.
		/// </summary>
		internal bool CanMoveBothHairlines 
		{
			get { return _canMoveBothHairlines; }
			set 
			{ 
				_canMoveBothHairlines = value;
				if (_hairlines != null)
					_hairlines.EnableBothMoving = value;
			}
		}
		#endregion  

		#region ViewStateDesc 
		/// <summary>
		/// The one state object read by painting, coordinate conversion and window/level. The
		/// setter swaps the whole object, and the same instance is handed to PictureNeeded.
		/// </summary>
		private ViewState _viewStateDesc = new ViewState();
		public ViewState ViewStateDesc 
		{
			get { return _viewStateDesc; }
			set { _viewStateDesc = value; }
		}
		#endregion  

        #region ShowRotation
        private bool _showRotation = false;
        /// <summary>
        /// Setting this does not invalidate, so the change shows at the next paint. It also decides
        /// whether the rotation handle takes part in mouse handling.
        /// </summary>
        public bool ShowRotation
        {
            get { return _showRotation; }
            set { _showRotation = value; }
        }
        #endregion

        #region ShowInfo 
        private bool _showInfo = false;
        /// <summary>
        /// While false, every paint clears the overlay's info strings.
        /// </summary>
        public bool ShowInfo 
        { 
            get { return _showInfo; } 
            set { _showInfo = value; } 
        }
        #endregion  

        #region ShowOverlay
        private bool _showOverlay = true;
        /// <summary>
        /// Master switch: hairlines, selection marks, rulers, the rotation handle and the overlay
        /// itself are painted only while it is true. The setter repaints at once.
        /// </summary>
        public bool ShowOverlay 
        {
            get { return _showOverlay; }
            set { _showOverlay = value; Invalidate(); }
        }
        #endregion

        #region ShowRuler
        private bool _showRuler = true;
        public bool ShowRuler 
        {
            get { return _showRuler; }
            set { _showRuler = value; Invalidate(); }
        }
        #endregion  

        #region ShowBBLayer
        private bool _showBBLayer = false;
        /// <summary>
        /// Painted independently of ShowOverlay.
        /// </summary>
        public bool ShowBBLayer
        {
            get { return _showBBLayer; }
            set { _showBBLayer = value; }
        }
        #endregion  

        #region ShowHairlines 
        private bool _showHairlines = true;
        public bool ShowHairlines
        {
            get	{ return _showHairlines; }
            set	{ _showHairlines = value; }
        }
        #endregion

        #region ShowSliceThickness 
        private bool _showSliceThickness = true;
        /// <summary>
        /// Also decides whether hovering near the bottom-left corner reveals the slice-thickness
        /// combo (see HandlePictureMouseMove).
        /// </summary>
        public bool ShowSliceThickness
        {
            get { return _showSliceThickness; }
            set
            {
                _showSliceThickness = value;
                if (_overlay != null)
                    _overlay.ShowSliceThickness = value;
            }
        }
        #endregion

        #region ShowBadFrame
        private bool _showBadFrame = false;
        public bool ShowBadFrame
        {
            get { return _showBadFrame; }
            set
            {
                _showBadFrame = value;
                if (_overlay != null)
                    _overlay.ShowBadFrame = value;
            }
        }
        #endregion

        #region ShowSelection 
        private bool _showSelection = true;
        public bool ShowSelection
        {
            get { return _showSelection; }
            set
            {
                _showSelection = value;
                if (_overlay != null)
                    _overlay.ShowSelection = value;
            }
        }
        #endregion

        #region SliceThickness 
        /// <summary>
        /// Not stored. The getter returns step × pixel width, e.g. a step of 3 with a pixel width
        /// of 0.4 gives 1.2. It returns 0.4 only when there is no view state.
        /// </summary>
        public float SliceThickness
        {
            get
            {
                if (_viewStateDesc != null)
                    return _viewStateDesc.SliceThicknessStep * PixelSize.Width;
                return 0.4f;
            }
            set
            {
                bool changed = false;
                if (_viewStateDesc != null)
                {
                    // The requested thickness is rounded to a whole number of pixel widths: 1.3 /
                    // 0.4 = 3.25 becomes step 3, and the getter then reports 1.2.
                    int newStep = Convert.ToInt32(value / PixelSize.Width);
                    if (newStep != _viewStateDesc.SliceThicknessStep)
                    {
                        changed = true;
                    }

                    _viewStateDesc.SliceThicknessStep = newStep; 
                }


                // The overlay receives the value as requested, not the rounded one.
                if (_overlay != null) _overlay.SliceThickness = value;
                // Reselects the combo entry lying within 0.001 of the rounded thickness.
                SelectComboItemByValue();

                // Raised after the overlay and combo are updated, and carrying the rounded
                // thickness read back from the getter.
                if(changed) 
                    if(SliceThicknessChanged != null) SliceThicknessChanged(this, this.SliceThickness);
            }
        }
        #endregion  

        #region PixelSize
        /// <summary>
        /// Default pixel size of 0.4 in both directions until a caller sets PixelSize.
        /// </summary>
        private SizeF _pixelSize = new SizeF(0.4f, 0.4f);
        /// <summary>
        /// Pixel size divided by OriginalPixelSize. It scales picture coordinates to screen pixels
        /// in the conversions, pan dragging and text-box placement; e.g. a pixel size twice
        /// OriginalPixelSize gives a ratio of 2, so one picture pixel covers two screen pixels at
        /// zoom 1.
        /// </summary>
        private SizeF _voxelSizeRatio = new SizeF(1f, 1f);
        public SizeF PixelSize
        {
            get { return _pixelSize; }
            set
            {
                _pixelSize = value;
                _voxelSizeRatio = new SizeF(_pixelSize.Width / Picture.OriginalPixelSize, _pixelSize.Height / Picture.OriginalPixelSize);
                // A new pixel size resets the step to 1, so the thickness becomes exactly one
                // pixel width before the overlay and the combo are updated.
                _viewStateDesc.SliceThicknessStep = 1;
                if (_overlay != null)
                {
                    _overlay.SliceThickness = this.SliceThickness;
                }
                if (_hairlines != null)
                {
                    _hairlines.VoxelSizeRatio = _voxelSizeRatio;
                }
                if (_selectionMarks != null)
                {
                    _selectionMarks.VoxelSizeRatio = _voxelSizeRatio;
                }
                if (_bbLayer != null)
                {
                    _bbLayer.VoxelSizeRatio = _voxelSizeRatio;
                }

                // The combo choices are multiples of the pixel width, so they are rebuilt on every
                // change.
                FillSTCombo();
            }
        }
        #endregion

        #region TopMark 
        private string _topMark = "";
        public string TopMark
        {
            get { return _topMark; }
            set
            {
                _topMark = value;
                if (_overlay != null) _overlay.TopMark = _topMark;
            }
        }
        #endregion

        #region RightMark 
        private string _rightMark = "";
        public string RightMark
        {
            get { return _rightMark; }
            set
            {
                _rightMark = value;
                if (_overlay != null) _overlay.RightMark = _rightMark;
            }
        }
        #endregion

        #region View
        /// <summary>
        /// The getter falls back to Axial without a frame descriptor. The setter also updates the
        /// regions layer's own descriptor, which is a separate object created in the Regions
        /// setter.
        /// </summary>
        public SliceType View
        {
            get
            {
                if (_frameDesc != null)
                    return _frameDesc.View;
                return SliceType.Axial;
            }
            set
            {
                if (_frameDesc != null)
                    _frameDesc.View = value;

                if (_regions != null) _regions.FrameDesc.View = value;
            }
        }
        #endregion

        #region AxialLocation 
        /// <summary>
        /// Same pattern as View, falling back to MPR, and keeping the regions layer's descriptor in
        /// step.
        /// </summary>
        public AxialPanelLocation AxialLocation
        {
            get
            {
                if (_frameDesc != null)
                    return _frameDesc.AxialLocation;
                return AxialPanelLocation.MPR;
            }
            set
            {
                if (_frameDesc != null)
                    _frameDesc.AxialLocation = value;

                if (_regions != null) _regions.FrameDesc.AxialLocation = value;
            }
        }
        #endregion

        #region HorizontalRulerText 
        /// <summary>
        /// Write-only. The descriptor goes to the ruler and a copy of the reference is kept in
        /// _hrText.
        /// </summary>
        public RulerTextDescriptor HorizontalRulerText
        {
            set
            {
                _horizontalRuler.RulerText = value;
                _hrText = value;
            }
        }
        #endregion  

        protected override void OnCreateControl()
        {
            // Cursors are loaded once the control exists. Setting ForeColor then runs
            // OnForeColorChanged, which spreads the colour to the overlay, the rulers and the
            // rotation arrow.
            InitCursors();

            this.ForeColor = Color.Green;
            base.OnCreateControl();
        }

        #region Angle 
        /// <summary>
        /// Reads 0 when there is no rotation layer, and writes are dropped in that case.
        /// </summary>
        public double Angle
        {
            get
            {
                if (_rotation != null)
                    return _rotation.Angle;
                return 0d;
            }
            set
            {
                if (_rotation != null)
                    _rotation.Angle = value;
            }
        }
        #endregion
        
        protected override void OnForeColorChanged(EventArgs e)
        {
            // The overlay always follows ForeColor; the rulers follow it only while
            // _separateRulerColor is false.
            _overlay.ForeColor = this.ForeColor;
            if (!_separateRulerColor)
            {
                _horizontalRuler.ForeColor = this.ForeColor;
                _verticalRuler.ForeColor = this.ForeColor;
            }
            if (_rotation != null)
                _rotation.ArrowColor = this.ForeColor;
            base.OnForeColorChanged(e);
        }

        #region CurrentTool 
        /// <summary>
        /// Starts as Pan, so a plain click zooms and a drag pans until another tool is chosen.
        /// </summary>
        private Tool _currentTool = Tool.Pan;
        public Tool CurrentTool
        {
            get { return _currentTool; }
            set
            {
                // CurrentToolChanged fires only when the tool really differs, so assigning the
                // same tool again is silent.
                bool changed = ! (value == this._currentTool);
                this._currentTool = value;
                if (changed)
                {
                    if (CurrentToolChanged != null)
                        CurrentToolChanged();
                }
            }
        }
        #endregion

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // OnResize recomputes the draw rectangle; this only schedules the repaint.
            Invalidate();
        }

        #region NumFrames 
        /// <summary>
        /// Frame numbers are 1-based and run from 1 to NumFrames.
        /// </summary>
        private int _numFrames = 1;
        public int NumFrames
        {
            get { return _numFrames; }
            set
            {
                _numFrames = value;
                // A single frame hides the scroll bar; the VisibleChanged handler then widens the
                // draw rectangle. Small and large change are both 1, so every click or page step
                // moves exactly one frame.
                scroll.Visible = value > 1;
                scroll.Minimum = 1;
                scroll.Maximum = value;
                scroll.SmallChange = 1;
                scroll.LargeChange = 1;
            }
        }
        #endregion
        #endregion

        private Quavinia.Common.Mouse.MouseWheel _wheel = null;
		/// <summary>
		/// _border insets the frame drawn by DrawBorder; _borderWidth is its pen width and is also
		/// part of the horizontal ruler margin.
		/// </summary>
		private int _border = 0;
		private int _borderWidth = 4;

		/// <summary>
		/// Frame number, view, axial location and region id of this panel. The live object is
		/// passed to the host in PictureNeeded and the selection events.
		/// </summary>
		private FrameDescriptor _frameDesc = new FrameDescriptor();
		/// <summary>
		/// When true, the mouse wheel wraps from the last frame to the first and back. InitDisplay
		/// turns it on for Frame views and off otherwise.
		/// </summary>
		private bool _continuousScroll = false;
		/// <summary>
		/// Set during a scroll-bar drag while HandleScrollEvent is false, so intermediate values do
		/// not each load a frame.
		/// </summary>
		private bool _skipScroll = false;

		private MouseHandler _mouseHandler = MouseHandler.Picture;
		// shows should be displayed be hairlines height in slice thickness or not
		private bool _showHairlineHeight = false;
		/// <summary>
		/// Pushed to the hairline layer by the HairlineHeight setter and by the Picture setter.
		/// </summary>
		private float _hairlineHeight = 0f;

		/// <summary>
		/// Layers
		/// </summary>
		private Picture _picture = null;
		/// <summary>
		/// Created lazily on the first non-null Regions assignment and never removed afterwards;
		/// painting and the mouse paths check it for null.
		/// </summary>
		private RegionsLayer _regions = null;
		private HorizontalRuler _horizontalRuler = new HorizontalRuler();
		private VerticalRuler _verticalRuler = new VerticalRuler();
		private Overlay _overlay = new Overlay();
		private Hairlines _hairlines = new Hairlines();
		private RotationLayer _rotation = new RotationLayer();
		private SelectionMarks _selectionMarks = new SelectionMarks();
		private BBLayer _bbLayer = new BBLayer();

		/// <summary>
		/// Drawing area to the left of the scroll bar. It is a 1×1 placeholder until the first
		/// RecalculateSizes.
		/// </summary>
		private Rectangle _drawRec = new Rectangle(1,1,1,1);
		/// <summary>
		/// Clip region matching _drawRec. RecalculateSizes disposes the old one before making a new
		/// one.
		/// </summary>
		private System.Drawing.Region _drawRegion = new System.Drawing.Region();

		private bool _skipDraw = false;

		/// <summary>
		/// Set once a Pan drag has moved the picture; a left release without movement zooms in
		/// instead.
		/// </summary>
		private bool _moved = false;
		private bool _clickedDown = false;
		/// <summary>
		/// Window and level when the press began; the drag computes new values from these and the
		/// distance from the press point, not by stepping from the previous move.
		/// </summary>
		private int _windowStart = 0;
		private int _levelStart = 0;
		/// <summary>
		/// Key of the cursor applied last, so SetCursor skips needless assignments. InitCursors
		/// clears it, so the first SetCursor after loading always applies.
		/// </summary>
		private string _currentCursor = "Pan";
		private Dictionary<string, Cursor> _cursors = new Dictionary<string, Cursor>();



		private bool _showTooltip = false;
		/// <summary>
		/// The tooltip is shown again only when its text changes from this value.
		/// </summary>
		private string _lastTooltip = "";

		/// <summary>
		/// When not empty, this replaces the generated view/frame/zoom text in the overlay.
		/// </summary>
		private string _customInfo = "";


		#region Form Events
		private void PictureView_Disposed(object sender, EventArgs e)
		{
			if (_wheel != null)
			{
				// Unregisters the hook created on the window handle before detaching the handler.
				_wheel.Unregister();
				_wheel.OnMouseWheel -= new Quavinia.Common.Mouse.WheelDelegate(_wheel_OnMouseWheel);
				_wheel = null;
			}
		}

		private void _rotation_AfterAngleChanged()
		{
			if (AfterAngleChanged != null) AfterAngleChanged(this);
		}

		/// <summary>
		/// Without a subscriber, isValid keeps the value the rotation layer passed in.
		/// </summary>
		private void _rotation_BeforeAngleChanging(double changed, ref bool isValid)
		{
			if (BeforeAngleChanging != null)
			{
				BeforeAngleChanging(this, changed, ref isValid);
			}
		}

		private void _rotation_BeforeAngleChanged(double changed, ref bool isValid)
		{
			if (BeforeAngleChanged != null)
			{
				BeforeAngleChanged(this, changed, ref isValid);
			}
		}


		private void scroll_VisibleChanged(object sender, EventArgs e)
		{
			// The scroll bar's visibility changes how wide _drawRec can be.
			RecalculateSizes();
		}
		private void _hairlines_VerticalMoved(int value)
		{
			if (VerticalHairlinesMoved != null)
			{
				VerticalHairlinesMoved(this, value);
			}
		}

		private void _hairlines_HorizontalMoved(int value)
		{
			if (HorizontalHairlinesMoved != null)
			{
				HorizontalHairlinesMoved(this, value);
			}
		}

		private void _hairlines_BothMoving(int horz, int vert)
		{
			if (BothHairlinesMoving != null)
			{
				BothHairlinesMoving(this, horz, vert);
			}
		}

        /// <summary>
        /// This handler and the Moving ones below repaint only when a host subscribes, so the
        /// frames the host moved to are drawn now.
        /// </summary>
        private void _hairlines_BothMoved(int horz, int vert)
        {
            if (BothHairlinesMoved != null)
            {
                BothHairlinesMoved(this, horz, vert);
                Refresh();
            }
        }

		private void _hairlines_VerticalMoving(int value)
		{
			if (VerticalHairlinesMoving != null)
			{
				VerticalHairlinesMoving(this, value);
				// Lets the host stop a synchronous repaint on every movement step, e.g. while it
				// drives several views at once.
				if (_handleHairlinesChanging) 
					Refresh();
			}
		}

		private void _hairlines_HorizontalMoving(int value)
		{
			if (HorizontalHairlinesMoving != null)
			{
				HorizontalHairlinesMoving(this, value);
				if (_handleHairlinesChanging) 
					Refresh();
			}
		}

		private void scroll_MouseDown(object sender, MouseEventArgs e)
		{
			// Closing the text editor this way discards the edited caption; only Enter in the box
			// commits it.
			if (txtRegionTBox.Visible)
				HideRegionTextBox();
			// Moves this control to index 0 of its parent's child list, which puts it at the front
			// of the z-order.
			if (this.Parent.Controls.GetChildIndex(this) != 0) this.Parent.Controls.SetChildIndex(this, 0);

		}

		public FrameDescriptor FrameDesc
		{
			// Returns the live descriptor, so callers that change it change this view's state
			// directly.
			get { return _frameDesc; }
		}

		private void _overlay_CheckSelected(out bool sel)
		{
			// Reports false when the host does not subscribe.
			sel = false;
			if (CheckSelected != null) CheckSelected(this, FrameDesc, out sel);
		}
		private void _overlay_SelectionClicked()
		{
			if (SelectionChanged != null) SelectionChanged(this, FrameDesc);
		}

		private void _overlay_CheckBadFrame(out bool sel)
		{
			sel = false;
			if (CheckBadFrame != null) CheckBadFrame(this, FrameDesc, out sel);
		}

		private void _overlay_BadFrameClicked()
		{
			if (BadFrameChanged != null) BadFrameChanged(this, FrameDesc);
		}

		private void _selectionLayer_NeedInfo(ref string info)
		{
			// One frame gives e.g. "Axial [150%]" for zoom 1.5; several give "Axial: 12 of 300
			// [150%]". The zoom percent is Convert.ToInt32 of zoom × 100, which rounds halves to
			// the nearest even number.
			if (_customInfo == "") 
				if (_numFrames == 1) info = Convert.ToString(_frameDesc.View) + " [" + Convert.ToString(Convert.ToInt32(_viewStateDesc.Zoom * 100)) + "%]";
				else info = Convert.ToString(_frameDesc.View) + ": " + Convert.ToString(_frameDesc.FrameNumber) + " of " + Convert.ToString(_numFrames) + " [" + Convert.ToString(Convert.ToInt32(_viewStateDesc.Zoom * 100)) + "%]";
			else 
				info = _customInfo;
		}

		private void _wheel_OnMouseWheel(int direction, int shift)
		{
			// Does nothing while the scroll bar is hidden, meaning a single frame, or while no
			// picture is loaded.
			if (!scroll.Visible || _picture == null) return;

			// A positive direction steps toward lower frame numbers. Only scroll.Value is changed;
			// its ValueChanged handler loads the frame.
			if (direction > 0)
			{
				if (_continuousScroll)
				{
					// Continuous mode wraps: moving down from frame 1 lands on the last frame,
					// e.g. frame 300 of 300.
					if (scroll.Value - 1 < scroll.Minimum) 
						scroll.Value = scroll.Maximum;
					else
					{
						scroll.Value = Math.Max(scroll.Value - 1, scroll.Minimum);
					}
				}
				else
				{
					scroll.Value = Math.Max(scroll.Value - 1, scroll.Minimum);
				}
			}
			else
			{
				if (_continuousScroll)
				{
					// Wrapping the other way, stepping past the last frame returns to frame 1.
					if (scroll.Value + 1 > scroll.Maximum) 
						scroll.Value = scroll.Minimum;
					else
					{
						scroll.Value = Math.Min(scroll.Value + 1, scroll.Maximum);
					}
				}
				else
				{
					scroll.Value = Math.Min(scroll.Value + 1, scroll.Maximum);
				}
			}
		}

		private void mnuRegDelete_Click(object sender, EventArgs e)
		{
			// Removes whichever region the regions layer currently marks as current.
			this._regions.Regions.Remove(_regions.CurrentRegion); 
		}

		private void mnuRegChangeColor_Click(object sender, EventArgs e)
		{
			// The dialog starts at the region's colour; only OK applies the new one and repaints.
			ColorDialog cd = new ColorDialog();
			cd.Color = _regions.CurrentRegion.ForeColor;
			if (cd.ShowDialog() == DialogResult.OK)
			{
				_regions.CurrentRegion.ForeColor = cd.Color;
				Invalidate();
			}
		}


		private void HandleScrollChange()
		{
			// SkipDraw turns off user painting while the frame changes, so the Refresh inside the
			// FrameNumber setter falls through to the base painting; one full Refresh follows once
			// the flag is cleared.
			SkipDraw = true;
			// Setting FrameNumber writes scroll.Value, which raises ValueChanged and comes back
			// here. This equality check ends that loop.
			if (FrameNumber != scroll.Value)
				FrameNumber = scroll.Value;
			scroll.Refresh();
			SkipDraw = false;
			Refresh();
		}
		#endregion


		#region scroll
		#region ContinuousScroll
		public bool ContinuousScroll
		{
			get { return _continuousScroll; }
			set { _continuousScroll = value; }
		}
		#endregion

		#region Scroll events
		private void scroll_ValueChanged(object sender, EventArgs e)
		{
			// The condition reduces to HandleScrollEvent or not _skipScroll. With
			// HandleScrollEvent off, programmatic changes still load frames; only changes made
			// during a drag are ignored.
			if (_handleScrollEvent || (!_handleScrollEvent && !_skipScroll)) 
				HandleScrollChange();
		}

		/// <summary>
		/// With HandleScrollEvent off, every scroll event except EndScroll sets _skipScroll.
		/// EndScroll clears it and loads the frame the bar stopped on, once.
		/// </summary>
		private void scroll_Scroll(object sender, ScrollEventArgs e)
		{
			if (!_handleScrollEvent)
			{
				if (e.Type != ScrollEventType.EndScroll) 
				{
					_skipScroll = true;
				} 
				else
				{
					_skipScroll = false;
					HandleScrollChange();
				}
			}
		}
		#endregion
		#endregion

		#region Properties
		#region Zoom 
		/// <summary>
		/// The setter does not repaint; callers must invalidate or use ZoomPicture/SetZoom, which
		/// do.
		/// </summary>
		public double Zoom
		{
			get { return _viewStateDesc.Zoom; }
			set
			{
				_viewStateDesc.Zoom = value;
			}
		}
		#endregion

		#region Pan 
		/// <summary>
		/// Same as Zoom: the setter does not repaint.
		/// </summary>
		public PointF Pan
		{
			get { return _viewStateDesc.Pan; }
			set
			{
				_viewStateDesc.Pan = value;
			}
		}
		#endregion

		#region ShowHairlineHeight 
		/// <summary>
		/// Copied to the hairline layer only when the Picture setter updates the layer sizes.
		/// </summary>
		public bool ShowHairlineHeight
		{
			get { return _showHairlineHeight; }
			set { _showHairlineHeight = value; }
		}
		#endregion

		#region HairlineHeight 
		public float HairlineHeight
		{
			get { return _hairlineHeight; }
			set
			{
				_hairlineHeight = value;
				if (_hairlines != null) _hairlines.HairlineHeight = value;
				// Unlike most Show* setters, this one repaints at once.
				Refresh();
			}
		}
		#endregion

		#region Picture 
		public Picture Picture
		{
			get { return _picture; }
			set
			{
				if (value != null)
				{
					// Ruler pixel size and sizes, hairline and selection-mark sizes are set from
					// the first non-null picture, and from every picture while the view is
					// panoramic; otherwise they keep their earlier values.
					if ((_picture == null) || StudyManager.IsPanoramic(View))
					{
						_horizontalRuler.PixelSize = value.PixelSize;
						_verticalRuler.PixelSize = value.PixelSize;
						_horizontalRuler.Width = value.Size.Width;
						_verticalRuler.Height = value.Size.Height;
						_hairlines.Size = new Size(value.Size.Width, value.Size.Height);

						_hairlines.ShowHairlineHeight = _showHairlineHeight;
						_hairlines.HairlineHeight = _hairlineHeight;
						_selectionMarks.Size = new Size(value.Size.Width, value.Size.Height);
						_overlay.SliceThickness = SliceThickness;
					}
				}
				// A null value is stored too; painting then shows only the black background and
				// the border.
				_picture = value;
				// Regions get the view's pixel size, not the picture's, on each assignment.
				if (_regions != null) _regions.PixelSize = _pixelSize;
			}
		}
		#endregion

		#region Regions 
		public Entity.Regions.Regions Regions
		{
			get
			{
				// Null until a non-null collection has been assigned.
				if (_regions == null) return null;
				return _regions.Regions;
			}
			set
			{
				// A null assignment is ignored, so the regions layer cannot be detached through
				// this setter.
				if (value == null) return;
				if (_regions == null)
				{
					// The layer's descriptor is a snapshot of view, frame and region id. View,
					// AxialLocation, FrameNumber and OnPaint keep it in step afterwards.
					FrameDescriptor fd = new FrameDescriptor();
					fd.View = View;
					fd.FrameNumber = FrameNumber;
					fd.RegionID = FrameDesc.RegionID;

					_regions = new RegionsLayer(fd);
					_regions.SelectionChanged += new RegionDelegate(_regions_SelectionChanged);
					_regions.Moved += new RegionDelegate(_regions_Moved);
					_regions.Edited += new RegionDelegate(_regions_Edited);
					_regions.Added += new RegionDelegate(_regions_Added);
					_regions.RightClicked += new RegionPointDelegate(_regions_RightClicked);
					_regions.Completed += new RegionDelegate(_regions_Completed);
					_regions.Removed += new RegionDelegate(_regions_Removed);
					_regions.ColorChanged += new RegionDelegate(_regions_ColorChanged);
					_regions.NameChanged += new RegionDelegate(_regions_NameChanged);
					_regions.PictureDataNeeded += new Entity.Regions.RegionPictureDataDelegate(_regions_PictureDataNeeded);
					_regions.PictureWidthNeeded += new RegionPictureWidthDelegate(_regions_PictureWidthNeeded);
					_regions.ChangeTextRegionCaption += new RegionDelegate(_regions_ChangeTextRegionCaption);
					_regions.ParentRegionIDNeeded += new Quavinia.Common.Logic.Entity.Drawing.ParentRegionIDDelegate(_regions_ParentRegionIDNeeded);
					_regions.PanoramicPointsNeeded += new Quavinia.Common.Logic.Entity.Drawing.Region3DPanoramicPointsDelegate(_regions_PanoramicPointsNeeded);
					_regions.ActionCompleted += new RegionDelegate(_regions_ActionCompleted);
					_regions.SetFrameNumber += new RegionFrameNuberDelegate(_regions_SetFrameNumber);
					_regions.RefreshDisplay += new RegionDelegate(_regions_RefreshDisplay);
				}
				// Each assignment swaps the collection and refreshes pixel size, view and region
				// id; the handlers above are attached only once because the layer is created once.
				_regions.Regions = value;
				_regions.PixelSize = _pixelSize;
				_regions.FrameDesc.View = _frameDesc.View;
				_regions.FrameDesc.RegionID = _frameDesc.RegionID;

			}
		}

		private void _regions_RefreshDisplay(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			// Refresh repaints synchronously, while the handlers that use Invalidate only schedule
			// a paint.
			Refresh();
		}

		private void _regions_SetFrameNumber(int frameNumber, SliceType view)
		{
			// Goes through the FrameNumber setter, so the frame is clamped, the scroll bar moves
			// and the picture is requested again.
			this.FrameNumber = frameNumber;
		}

		private void _regions_ActionCompleted(Quavinia.Common.Logic.Entity.Drawing.Region region)
		{
			Refresh();
		}

		private void _regions_PanoramicPointsNeeded(Quavinia.Common.Logic.Entity.Drawing.Region reg, ref float[,] panoramicPoints)
		{
			 if (PanoramicPointsNeeded != null) PanoramicPointsNeeded(reg, ref panoramicPoints);
		}

		private void _regions_ParentRegionIDNeeded(ref string parentRegionID)
		{
			if (ParentRegionIDNeeded != null) ParentRegionIDNeeded(ref parentRegionID);
		}

		private void _regions_ChangeTextRegionCaption(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			DisplayRegionText();
		}

		private void _regions_NameChanged(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Invalidate();
		}

		private void _regions_ColorChanged(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Invalidate();
		}

		private void _regions_PictureWidthNeeded(Quavinia.Common.Logic.Entity.Drawing.Region reg, ref int PictureWidth)
		{
			// PictureWidth keeps the caller's value when there is no picture or the view does not
			// match.
			if (_picture != null)
			{
				// a nerve asks for the width of the coronal picture it is drawn mirrored across, wherever it was placed
				if (reg is Quavinia._3DCT.Viewing.Entity.Regions.Nerve ? View == SliceType.Coronal : reg.FrameDesc.View == View)
				{
					PictureWidth = _picture.Size.Width;
				}
			}
		}

		private void _regions_PictureDataNeeded(Quavinia.Common.Logic.Entity.Drawing.Region reg, ref ushort[,] PictureData)
		{
			// Rather than filling the ref argument, this gives the current picture's data straight
			// to a ShapeRegion whose view matches; other region types and other views get nothing.
			if (_picture != null)
			{
				if (reg.FrameDesc.View == View)
				{
					if (reg is Entity.Regions.ShapeRegion)
					{
						Entity.Regions.ShapeRegion sr = (Entity.Regions.ShapeRegion)reg;
                        sr.PictureData = _picture.Data;
					}
				}
			}
		}

		// Complete a region
		private void _regions_Completed(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			// Finishing a region returns to Pan, raising CurrentToolChanged if another tool was
			// active.
			this.CurrentTool = Tool.Pan;
		}

		private void _regions_Removed(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Refresh();
		}

		private void ClearContextMenu(Quavinia.Common.Controls.CustomControls.ContextMenu menu)
		{
			// Removing from the last index down keeps the lower indices valid while items go.
			int count = menu.Items.Count();
			for (int i = count - 1; i >= 0; i--)
			{
				menu.Items.RemoveAt(i);
			}
		}

		/// <summary>
		/// Builds the context menu from the list the region supplied; a null list leaves the menu
		/// empty. Each item's Tag holds its RegionManagingItem, which regionMenuItem_Click switches
		/// on.
		/// </summary>
		private void FillRegionsContextMenu(List<Quavinia.Common.Logic.Entity.Drawing.RegionMenuItem> menuItems)
		{
			if (menuItems != null)
			{
				int separatorCounter = 0;
				foreach (Quavinia.Common.Logic.Entity.Drawing.RegionMenuItem rmi in menuItems)
				{
					if (rmi.ItemName == Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.Separator)
					{
						// One counter serves separators at both levels, so every separator name is
						// unique across the whole menu.
						separatorCounter++;
						RadMenuSeparatorItem sep = new RadMenuSeparatorItem();
						sep.Name = "miSeparator" + separatorCounter.ToString();
						this.menuRegions.Items.Add(sep);
					}
					else
					{
						RadMenuItem newItem = new RadMenuItem();
						newItem.Name = rmi.ItemName.ToString();
						newItem.Tag = rmi.ItemName;
						newItem.Text = rmi.ItemCaption;
						newItem.Enabled = rmi.Enabled;
						newItem.CheckOnClick = rmi.CheckOnClick;
						newItem.IsChecked = rmi.Checked;
						if (rmi.SubItems != null)
						{
							int subItemIndex = 0;
							foreach (Quavinia.Common.Logic.Entity.Drawing.RegionMenuItem smi in rmi.SubItems)
							{
								if (smi.ItemName == Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.Separator)
								{
									separatorCounter++;
									RadMenuSeparatorItem sep = new RadMenuSeparatorItem();
									sep.Name = "miSeparator" + separatorCounter.ToString();
									newItem.Items.Add(sep);
								}
								else
								{
									// Counts only the non-separator entries under this parent, so
									// sub-item names get suffixes 1, 2, 3 and stay distinct even
									// when several share an ItemName;
									// HandleRegionNerveDiameterItemClick matches on these names.
									subItemIndex++;
									RadMenuItem subItem = new RadMenuItem();
									subItem.Name = smi.ItemName.ToString() + subItemIndex.ToString(); ;
									subItem.Tag = smi.ItemName;
									subItem.Text = smi.ItemCaption;
									subItem.Enabled = smi.Enabled;
									subItem.CheckOnClick = smi.CheckOnClick;
									subItem.IsChecked = smi.Checked;
									subItem.Click += new EventHandler(regionMenuItem_Click);
									newItem.Items.Add(subItem);
								}
							}
						}
						// Parents with sub-items get the click handler too; the switch on their
						// Tag decides what, if anything, happens.
						newItem.Click += new EventHandler(regionMenuItem_Click);
						this.menuRegions.Items.Add(newItem);
					}
				}
			}
		}

		private void _regions_RightClicked(Quavinia.Common.Logic.Entity.Drawing.Region reg, Point pt)
		{
			// pt is in picture coordinates. GetClient turns it into client pixels and
			// PointToScreen into the screen point where the menu opens.
			Point ptVoxels = GetClient(pt);
			ptVoxels = this.PointToScreen(ptVoxels);

			// Kept for the later insert-point and delete-point commands, which act on where the
			// right click happened rather than on where the menu item is.
			_RegionRightClickedPoint = pt;
			ClearContextMenu(this.menuRegions);

			List<Quavinia.Common.Logic.Entity.Drawing.RegionMenuItem> rmiList; 
			FrameDescriptor frmDesc = new FrameDescriptor();
			frmDesc.View = View;
			frmDesc.FrameNumber = FrameNumber;
			// The region builds its own item list, given the click point, the zoom and a fresh
			// descriptor of this view and frame.
			reg.MenuItems(out rmiList, _RegionRightClickedPoint, _viewStateDesc.Zoom, frmDesc);
			FillRegionsContextMenu(rmiList);

			menuRegions.Show(ptVoxels);
		}

		private void ChangeRegionColor(Quavinia.Common.Logic.Entity.Drawing.Region region)
		{
			if (region == null)
				return;

			ColorDialog cd = new ColorDialog();
			// Only OK changes the colour; this method does not repaint.
			cd.Color = region.ForeColor;
			if (cd.ShowDialog() == DialogResult.OK)
			{
				region.ForeColor = cd.Color;
			}
		}

		private void ChangeRegionName(Quavinia.Common.Logic.Entity.Drawing.Region region)
		{
			if (region == null)
				return;

			string currRegName = region.Name;

			// The dialog is pre-filled with the current name; cancelling keeps it. The dialog is
			// disposed either way.
			InputBoxDialog dlgName = new InputBoxDialog();
			dlgName.Text = "Enter region name";
			dlgName.InputText = currRegName;

			DialogResult res = dlgName.ShowDialog();

			if (res == DialogResult.OK)
			{
				currRegName = dlgName.InputText;
				region.Name = currRegName;
			}
			dlgName.Dispose();
		}

		private void regionMenuItem_Click(object sender, System.EventArgs e)
		{
			RadMenuItem mi = sender as RadMenuItem;
			if (mi == null)
				return;

			// Every case acts on the regions layer's current region, which the right click has
			// just made current.
			switch ((Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem)mi.Tag)
			{
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegName:
					ChangeRegionName(_regions.CurrentRegion);
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegColor:
					ChangeRegionColor(_regions.CurrentRegion);
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuDeleteRegion:
					// Removal goes through the Regions property, so it reaches the same collection
					// the layer paints.
					this.Regions.Remove(_regions.CurrentRegion);
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuInsertRegionPoint:
					HandleRegionInsertPoint();
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuDeleteRegionPoint:
					HandleRegionDeletePoint();
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuEditRegionDescription:
					DisplayRegionText();
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegShowHashmarks:
					if (_regions.CurrentRegion is Entity.Regions.PanoramicRegion)
					{
						// The item's IsChecked is taken as the new state, so the check mark and
						// the region's setting stay together.
						bool showHashmarks = mi.IsChecked;
						HandleRegionShowHashmarks(_regions.CurrentRegion, showHashmarks);
						Invalidate();
					}
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegNerveDiameterChanged:
					if (_regions.CurrentRegion is Entity.Regions.Nerve)
					{
						// Diameter entries are sub-items; their parent holds the sibling list that
						// the handler searches.
						Telerik.WinControls.UI.RadMenuItem topMenuItem = (Telerik.WinControls.UI.RadMenuItem)mi.ParentItem;
						HandleRegionNerveDiameterItemClick(mi, topMenuItem, _regions.CurrentRegion);
						Invalidate();
					}
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegDeleteAllRegions:
					_regions.Regions.RemoveAll();
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegGotoRegion:
					if (this._regions.CurrentRegion != null) this._regions.CurrentRegion.FireGoToRegion();
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegVisible:
					if (this._regions.CurrentRegion != null)
					{
						this._regions.CurrentRegion.Visible = mi.IsChecked;
						Invalidate();
					}
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegProperties:
					if (this._regions.CurrentRegion != null)
					{
						if (_regions.CurrentRegion is Entity.Regions.ShapeRegion)
						{
							Entity.Regions.ShapeRegion sr = (Entity.Regions.ShapeRegion)_regions.CurrentRegion;
							if (SetWAC != null) SetWAC(sr);
						}
					}
					break; 

				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegShowPoints:
					if (this._regions.CurrentRegion != null)
					{
						this._regions.CurrentRegion.ShowControlPoints = mi.IsChecked;
						Invalidate();
					}
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegAngleMeasureUnitChanged:
					HandleRegionAngleMeasureUnitItemClick(_regions.CurrentRegion, mi);
					break;
				case Quavinia.Common.Logic.Entity.Drawing.RegionManagingItem.MenuRegShowHUProfileGraphForRegion:
					HandleShowHUProfileGraph(_regions.CurrentRegion);
					break;
			}
		}

		/// <summary>
		/// Shows graph of hu values along the line (from points from region Line)
		/// </summary>
		/// <param name="region"></param>
		private void HandleShowHUProfileGraph(Quavinia.Common.Logic.Entity.Drawing.Region region)
		{
			if (HUProfileGraphNeeded != null) HUProfileGraphNeeded(region);
		}

		private void HandleRegionAngleMeasureUnitItemClick(Quavinia.Common.Logic.Entity.Drawing.Region reg, RadMenuItem item)
		{
            Entity.Regions.AngleUnit angleMeasureUnit = Entity.Regions.AngleUnit.Degrees;
			// Matches the caption case-insensitively against three names; any other caption leaves
			// the unit as it was, and regions that are not Angle are ignored.
			switch (item.Text.ToLower())
			{
				case "degrees":
                    angleMeasureUnit = Entity.Regions.AngleUnit.Degrees;
					break;
				case "radians":
                    angleMeasureUnit = Entity.Regions.AngleUnit.Radians;
					break;
				case "grads":
					angleMeasureUnit = Entity.Regions.AngleUnit.Grads;
					break;
				default:
					return;// if no found name - return immediately
			}

			if (reg is Entity.Regions.Angle)
			{
				Entity.Regions.Angle angle = (Entity.Regions.Angle)reg;
				angle.AngleMeasureUnit = angleMeasureUnit;
			}
		}

		private void HandleRegionNerveDiameterItemClick(RadMenuItem menuItem, RadMenuItem itemOwner, Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			if (reg == null)
				return;

			foreach (RadMenuItem currentMenuItem in itemOwner.Items)
			{
				// Finds the clicked entry among its siblings by Tag and by the indexed Name given
				// in FillRegionsContextMenu.
				if ((currentMenuItem.Tag == menuItem.Tag) && (currentMenuItem.Name == menuItem.Name))
				{
					string curDiameter = currentMenuItem.Text;
					// Drops the last three characters of the caption and parses the rest as a
					// whole number, e.g. a caption "2 mm" yields 2.
					curDiameter = curDiameter.Remove(curDiameter.Length - 3, 3);
					int diameter = Convert.ToInt16(curDiameter);
					ApplyNerveDiameterToRegion(diameter, reg);
					return;
				}
			}
		}

		private void ApplyNerveDiameterToRegion(int diameter, Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			if (reg == null)
				return;

			// Regions of other types ignore the diameter.
			if (reg is Entity.Regions.Nerve)
			{
				Entity.Regions.Nerve nerve = (Entity.Regions.Nerve)reg;
				nerve.Diameter = diameter;
			}
		}

		/// <summary>
		/// Inserts a new point in the middle of relative line
		/// </summary>
		private void HandleRegionInsertPoint()
		{
			// Inserts at the point stored by the right click. A Panoramic needs only that point; a
			// Nerve also gets the current view and frame. Other region types are left unchanged.
			if (_regions.CurrentRegion is Entity.Regions.Panoramic)
			{
				Entity.Regions.Panoramic panoramicRegion = (Entity.Regions.Panoramic)_regions.CurrentRegion;
				panoramicRegion.InsertPoint(_RegionRightClickedPoint);
				Invalidate();
			}
			else if (_regions.CurrentRegion is Entity.Regions.Nerve)
			{
				Entity.Regions.Nerve nerveRegion = (Entity.Regions.Nerve)_regions.CurrentRegion;
				FrameDescriptor fd = new FrameDescriptor();
				fd.View = View;
				fd.FrameNumber = this.FrameNumber;
				nerveRegion.InsertPoint(_RegionRightClickedPoint, fd);
				Invalidate();
			}
		}

		/// <summary>
		/// Deletes a selected point (that user selected with mouse right click)
		/// </summary>
		private void HandleRegionDeletePoint()
		{
			// Deletes the point near the stored right-click position; the zoom is passed on, and a
			// Nerve again also receives the current view and frame.
			if (_regions.CurrentRegion is Entity.Regions.Panoramic)
			{
				Entity.Regions.Panoramic panoramicRegion = (Entity.Regions.Panoramic)_regions.CurrentRegion;
				panoramicRegion.DeletePoint(_RegionRightClickedPoint, _viewStateDesc.Zoom);
				Invalidate();
			}
			else if (_regions.CurrentRegion is Entity.Regions.Nerve)
			{
				Entity.Regions.Nerve nerveRegion = (Entity.Regions.Nerve)_regions.CurrentRegion;
				FrameDescriptor fd = new FrameDescriptor();
				fd.View = View;
				fd.FrameNumber = this.FrameNumber;
				nerveRegion.DeletePoint(_RegionRightClickedPoint, _viewStateDesc.Zoom, fd);
				Invalidate();
			}
		}

		/// <summary>
		/// Changes HashMarks for a selected Panoramic region
		/// </summary>
		private void HandleRegionShowHashmarks(Quavinia.Common.Logic.Entity.Drawing.Region reg, bool showHashmarks)
		{
			// The caller has already checked that the region is a PanoramicRegion before this
			// cast.
			if (reg == null)
				return;

			Entity.Regions.PanoramicRegion panoramicReg = (Entity.Regions.PanoramicRegion)reg;
			panoramicReg.ShowHashMarks = showHashmarks;
		}

		private void DisplayRegionText()
		{
			// Opens an in-place multiline box over a Text or Label region so its caption can be
			// edited; other region types open nothing.
			if (_regions.CurrentRegion != null)
			{
				if (_regions.CurrentRegion is Entity.Regions.TextualRegion)
				{
					Color c = _regions.CurrentRegion.ForeColor;
					Point[] pr = new Point[2];
					string caption = "";

					if (_regions.CurrentRegion is Entity.Regions.Text)
					{
						Entity.Regions.Text t = (Entity.Regions.Text)_regions.CurrentRegion;
						// Remembered so txtRegionTBox_KeyPress can write the caption back to this
						// region.
						_currentRegion = t;
						pr = t.Points;
						caption = t.Caption;
					}
					else if (_regions.CurrentRegion is Entity.Regions.Label)
					{
						Entity.Regions.Label l = (Entity.Regions.Label)_regions.CurrentRegion;
						_currentRegion = l;
						pr = l.LabelPoints;
						caption = l.Caption;
					}


					Point p = new Point();
					// The same mapping as GetClient with the draw rectangle at the origin: the
					// region's top-left corner in screen pixels. E.g. pan (10, 20), zoom 2, ratio
					// 1 and corners (5, 8) and (15, 4) give (20, 28).
					p.X = (int)((_viewStateDesc.Pan.X + (Math.Min(pr[0].X, pr[1].X)) * _viewStateDesc.Zoom) * _voxelSizeRatio.Width);
					p.Y = (int)((_viewStateDesc.Pan.Y + (Math.Min(pr[0].Y, pr[1].Y)) * _viewStateDesc.Zoom) * _voxelSizeRatio.Height);

					txtRegionTBox.Location = p;
					txtRegionTBox.Font = _currentRegion.TextFont;
                    Graphics g = Graphics.FromHwnd(this.Handle);
					SizeF fsz = g.MeasureString(caption, _currentRegion.TextFont);
					g.Dispose();
					// A Label's box fits the measured caption plus 20 pixels each way. A Text box
					// covers the region's rectangle widened by 1.5 picture pixels, e.g. a width of
					// 10 at zoom 2 and ratio 1 gives 23 pixels.
					if (_currentRegion is Entity.Regions.Label)
						txtRegionTBox.Size = new Size((int)fsz.Width + 20, (int)fsz.Height + 20);
					else
					{
						txtRegionTBox.Size = new Size((int)((Math.Abs(pr[0].X - pr[1].X) + 1.5) * _viewStateDesc.Zoom * _voxelSizeRatio.Width), (int)((Math.Abs(pr[0].Y - pr[1].Y) + 1.5) * _viewStateDesc.Zoom * _voxelSizeRatio.Height));
					}
					txtRegionTBox.Text = caption;
					txtRegionTBox.AutoSize = false;
					txtRegionTBox.ForeColor = c;
					txtRegionTBox.BackColor = Color.Black;
					txtRegionTBox.Multiline = true;

					txtRegionTBox.Visible = true;
					txtRegionTBox.Show();
					// Focus makes Enter and Escape reach the KeyPress handler, and moving focus
					// away later raises Leave, which hides the box.
					txtRegionTBox.Focus();
				}
			}
		}

		private void _regions_Moved(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Refresh();
		}

		private void _regions_SelectionChanged(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Invalidate();
		}

		private void _regions_Added(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Refresh();
		}

		private void _regions_Edited(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			Refresh();
		}
		#endregion


		#region SkipDraw 
		public bool SkipDraw
		{
			get { return _skipDraw; }
			set
			{
				_skipDraw = value;
				// While true, UserPaint and AllPaintingInWmPaint are switched off so the system
				// draws the background, and OnPaint also hands over to the base class.
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, !value);

			}
		}
		#endregion

		#region _OnPaint_ 
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Skipped paints happen while a frame is being swapped (HandleScrollChange and the
			// FrameNumber setter).
			if (SkipDraw) 
			{
				base.OnPaint(e);
				return; 
			}

			// Layers are drawn back to front: picture, regions, hairlines, selection marks,
			// bounding-box marks, rulers, rotation handle, overlay, and last the border, which is
			// drawn even without a picture.
			e.Graphics.Clear(Color.Black);
			if (_picture != null)
			{
				e.Graphics.Clip = _drawRegion;
				bool rotationPainted = false;

				if (_showRotation && _showOverlay)
				{
					// During an active rotation drag the picture is drawn turned by the change
					// since the drag began, e.g. a start angle of 30 and a current angle of 45
					// turn it by 15.
					if (_rotation.CurrentAngleChanging) // rotation.
					{
						rotationPainted = true;
						_picture.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom, _rotation.Angle - _rotation.AngleStartChanging);
					}
				}

				if (!rotationPainted)
					_picture.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);

				if (_regions != null)
				{
					// Copied on every paint so the regions always draw for the region id currently
					// in this view's descriptor.
					_regions.FrameDesc.RegionID = this._frameDesc.RegionID;
					_regions.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
				}
				if (_showHairlines && _showOverlay) _hairlines.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
				if (_showOverlay) _selectionMarks.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
				if (_showBBLayer) _bbLayer.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
				if (_showOverlay && _showRuler)
				{
					_horizontalRuler.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
					Rectangle newRect = _drawRec;
					// Clips the vertical ruler so it stops short of the bottom strip of height
					// overlay border + overlay width.
					newRect.Height -= _overlay.Border + _overlay.Width;
					using (System.Drawing.Region clipRegion = new System.Drawing.Region(newRect))
					{
						e.Graphics.Clip = clipRegion;
						_verticalRuler.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
					}
				}
				// Restores the full drawing clip after the ruler's narrower one.
				e.Graphics.Clip = _drawRegion;
				if (_showRotation && _showOverlay) _rotation.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
                if (_showInfo)
                {
                    string infoLeft = "";
                    string infoRight = "";
                    // Both strings start empty, so without a subscriber the overlay shows no info
                    // text.
                    if (NeedInfo != null) NeedInfo(ref infoLeft, ref infoRight);
                    _overlay.InfoLeft = infoLeft;
                    _overlay.InfoRight = infoRight;
                }
                else
                {
                    _overlay.InfoLeft = "";
                    _overlay.InfoRight = "";
                }
                if (_displayeDisclaimer) _overlay.Disclaimer = Quavinia.Common.Resources.LanguageManager.GetString("DisclaimerMessage");
                if (_showOverlay) _overlay.Paint(e.Graphics, _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom);
            }
			DrawBorder(e.Graphics);
		}
		#endregion

        #region DrawBorder()
        private void DrawBorder(Graphics gr)
		{
			// The rectangle is inset by _border on each side; with _border at 0 it traces the
			// whole draw rectangle with a 4-pixel pen.
			Pen p = new Pen(this.ForeColor);
			p.Width = _borderWidth;
			gr.DrawRectangle(p, _drawRec.Left + _border, _drawRec.Top + _border, _drawRec.Width - 2 * _border, _drawRec.Height - 2 * _border);
			p.Dispose();
		}
		#endregion

		#region RecalculateSizes()
		private void RecalculateSizes()
		{
			int w = 0;
			// The scroll bar's width counts only while it is visible: a client area 524 wide with
			// a visible 24-pixel bar gives a 500-pixel drawing area.
			if (scroll.Visible) w = scroll.Width;
			_drawRec = new Rectangle(0, 0, this.ClientRectangle.Width - w, this.ClientRectangle.Height);
			_drawRegion.Dispose();
			_drawRegion = new System.Drawing.Region(_drawRec);
			_horizontalRuler.ParentHeight = Height;
			// The horizontal ruler keeps clear of the overlay strip, its border and the frame pen.
			_horizontalRuler.Margin = _overlay.Width + _overlay.Border + _borderWidth;
		}
		#endregion

		#region OnResize
		protected override void OnResize(System.EventArgs e)
		{
			// Sizes are recomputed before base.OnResize raises the Resize event, so subscribers
			// already see the new drawing area.
			RecalculateSizes();
			base.OnResize (e);
			if (_overlay != null)
			{
				// The overlay is told where the slice-thickness combo sits and how wide the
				// control is.
				_overlay.STComboRectangle = new Rectangle(cbSliceThickness.Location.X, cbSliceThickness.Location.Y, cbSliceThickness.ClientRectangle.Width, cbSliceThickness.ClientRectangle.Height);
				_overlay.OverlayWidth = this.Width;
				Invalidate();
			}
		}
		#endregion

		#region GetRealFromClient()
		public PointF GetRealFromClient(Point client)
		{
			// Inverse of GetClient. E.g. client x 120, draw origin 0, ratio 1, zoom 2, pan x 20
			// gives 120/2 − 20/2 = 50, and GetClient maps 50 back to 120.
			float x = (float)((client.X - _drawRec.X) / _voxelSizeRatio.Width/ _viewStateDesc.Zoom) - _viewStateDesc.Pan.X / (float)_viewStateDesc.Zoom;
			float y = (float)((client.Y - _drawRec.Y) / _voxelSizeRatio.Height/ _viewStateDesc.Zoom) - _viewStateDesc.Pan.Y / (float)_viewStateDesc.Zoom;
			PointF real = new PointF(x, y);
			return real;
		}

		#endregion

		#region GetClient
		private Point GetClient(Point pt)
		{
			// Screen = (picture × zoom + pan) × ratio + draw origin, so pan is kept in units that
			// the voxel ratio scales; the pan drag divides mouse deltas by that ratio for the same
			// reason.
			int x = (int)(((float)pt.X + this._viewStateDesc.Pan.X / (float)this._viewStateDesc.Zoom) * (float)this._viewStateDesc.Zoom * _voxelSizeRatio.Width + this._drawRec.X);
			int y = (int)(((float)pt.Y + this._viewStateDesc.Pan.Y / (float)this._viewStateDesc.Zoom) * (float)this._viewStateDesc.Zoom * _voxelSizeRatio.Height + this._drawRec.Y);

			Point p = new Point(x, y);

			return p;
		}
		#endregion

		#region MouseEvents
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (this._regions != null)
			{
				// Picture coordinates are cut to integers toward zero before the regions see them.
				PointF ptf = GetRealFromClient(new Point(e.X, e.Y));
				Point pt = new Point((int)ptf.X, (int)ptf.Y);

				this._regions.HandleMouseDoubleClick(pt, e.Button, _currentTool);
			}
			base.OnMouseDoubleClick(e);
		}

        #region OnMouseDown
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if (txtRegionTBox.Visible)
				HideRegionTextBox();

			// Brings this panel to the front of its parent's z-order on every press.
			if (this.Parent.Controls.GetChildIndex(this) != 0) this.Parent.Controls.SetChildIndex(this, 0);

			_clickedDown = true;
			// Starts each press as a picture action; the checks below replace it only if another
			// component claims the press.
			_mouseHandler = MouseHandler.Picture;
			_moved = false;
			_mouseDownClient = new Point(e.X, e.Y);
			_panStart = new PointF(_viewStateDesc.Pan.X, _viewStateDesc.Pan.Y);
			float realX = ((e.X - this._drawRec.X) / _voxelSizeRatio.Width / (float)this._viewStateDesc.Zoom) - this._viewStateDesc.Pan.X / (float)this._viewStateDesc.Zoom;
			float realY = ((e.Y - this._drawRec.Y) / _voxelSizeRatio.Height / (float)this._viewStateDesc.Zoom) - this._viewStateDesc.Pan.Y / (float)this._viewStateDesc.Zoom;

			// The real point is also the fixed point for the next zoom in SetZoom.
			this._mouseDownReal = GetRealFromClient(new Point(e.X, e.Y));

			bool handled = false;

			//
			// Region tools make their own objects, so overlay, rotation and hairlines are skipped for them.
			//
			if (!Tools.IsRegion(_currentTool))
			{
                // Priority is overlay, then rotation handle, then hairlines; the first that
                // reports the press handled keeps it.
                if (_showOverlay)
                {
                    handled = _overlay.HandleMouseDown(this._drawRec, e);

                    if (handled)
                    {
                        this._mouseHandler = MouseHandler.Overlay;
                    }
                }

                if (!handled && _showRotation && _showOverlay)
                {
                    handled = _rotation.HandleMouseDown(e);

                    if (handled)
                    {
                        this._mouseHandler = MouseHandler.Rotation;
                    }
                }


                if (!handled && _showHairlines && _showOverlay)
                {
                    handled = _hairlines.HandleMouseDown(this._drawRec, e);
                    if (handled) this._mouseHandler = MouseHandler.Hairline;
                }
			}

            if (!handled)
            {
                // The window/level tool records the values at press time; the drag later computes
                // new values from them.
                if (this._currentTool == Tool.WindowLevel)
                {
                    this._windowStart = this._viewStateDesc.Window;
                    this._levelStart = this._viewStateDesc.Level;
                    this._mouseHandler = MouseHandler.Picture;
                    handled = true;
                }
            }

			//
			// Let the regions handle the mouse down.
			//
			if (!handled)
			{
				if (CanTakeAction)
				{
					// With a region tool selected, the regions claim the press even when the layer
					// is absent or declines, so the whole drag goes to HandleRegionsMouseMove. An
					// unclaimed press keeps MouseHandler.Picture for pan and zoom.
					handled = ((_regions != null) && _regions.HandleMouseDown(this._mouseDownReal, e.Button, this._currentTool)) || Tools.IsRegion(this._currentTool);

					if (handled)
					{
						this._mouseHandler = MouseHandler.Regions;
					}
				}
			}
			base.OnMouseDown(e);
		}
        #endregion

        #region InitCursors
        private void InitCursors()
		{
			// Cursors load only when the "Pan" resource exists; otherwise the dictionary stays
			// empty. BothHairlines reuses the Pan cursor.
			if (Quavinia.Common.Resources.ResourceManager.GetCursor("Pan") != null)
			{
				_cursors.Add("Default", Cursors.Default);
				_cursors.Add("Pan", Quavinia.Common.Resources.ResourceManager.GetCursor("Pan"));
				_cursors.Add("Region", Quavinia.Common.Resources.ResourceManager.GetCursor("Region"));
				_cursors.Add("EditRegion", Quavinia.Common.Resources.ResourceManager.GetCursor("EditRegion"));
				_cursors.Add("Selection", Quavinia.Common.Resources.ResourceManager.GetCursor("Selection"));
				_cursors.Add("HorizontalHairline", Quavinia.Common.Resources.ResourceManager.GetCursor("HorizontalHairline"));
				_cursors.Add("VerticalHairline", Quavinia.Common.Resources.ResourceManager.GetCursor("VerticalHairline"));
				_cursors.Add("WindowLevel", Quavinia.Common.Resources.ResourceManager.GetCursor("WindowLevel"));
				_cursors.Add("NoAction", Quavinia.Common.Resources.ResourceManager.GetCursor("NoAction"));
				_cursors.Add("Rotation", Quavinia.Common.Resources.ResourceManager.GetCursor("Rotation"));
				_cursors.Add("BothHairlines", Quavinia.Common.Resources.ResourceManager.GetCursor("Pan"));
				_currentCursor = "";

				scroll.Cursor = Cursors.Default;
			}
		}
		#endregion

		#region SetCursor
		private void SetCursor(string id)
		{
			if (_currentCursor != id)
			{
				// Assigns the cursor only when the key differs from the last one applied.
				Cursor = _cursors[id];
				_currentCursor = id;
			}
		}

		private void SetCursor(CursorPosition curPos)
		{
			// Several positions share a cursor: RegionEditProgress, OverRegionPoint and
			// RegionPrepareToCreate all show EditRegion, and None shows Pan.
			switch (curPos)
			{
				case CursorPosition.Default:
					SetCursor("Default");
					break;
				case CursorPosition.None:
					SetCursor("Pan");
					break;
				case CursorPosition.RegionEditProgress:
					SetCursor("EditRegion");
					break;
				case CursorPosition.RegionMovingProgress:
					SetCursor("Region");
					break;
				case CursorPosition.OverRegionPoint:
					SetCursor("EditRegion");
					break;
				case CursorPosition.OverRegion:
					SetCursor("Region");
					break;
				case CursorPosition.RegionPrepareToCreate:
					SetCursor("EditRegion");
					break;
				case CursorPosition.OverSelection:
					SetCursor("Selection");
					break;
				case CursorPosition.OverVerticalHairline:
					SetCursor("VerticalHairline");
					break;
				case CursorPosition.OverHorizontalHairline:
					SetCursor("HorizontalHairline");
					break;
				case CursorPosition.WindowLevel:
					SetCursor("WindowLevel");
					break;
				case CursorPosition.NoAction:
					SetCursor("NoAction");
					break;
				case CursorPosition.Rotation:
					SetCursor("Rotation");
					break;
				case CursorPosition.BothHairlines:
					SetCursor("BothHairlines");
					break;
			}
		}
		#endregion
        #endregion

		private void ProvideInfo(System.Windows.Forms.MouseEventArgs e)
		{
			if (Info != null)
			{
				// Coordinates are cut to whole picture pixels before the pixel value is read;
				// OnMouseMove has already returned when there is no picture.
				PointF real = GetRealFromClient(new Point(e.X, e.Y));
				int x = (int)real.X;
				int y = (int)real.Y;
				int value = _picture.GetPixelValue(x, y);
				Info(View, x, y, value);
			}
		}

		private bool CanTakeAction
		{
			get
			{
				// The shape tools (colour analyzer, length, ellipse, volume) that were limited to
				// some views are not among the tools; every tool acts everywhere.
				return true;
			}
		}
		
		protected override void OnMouseLeave(EventArgs e)
		{
			// Hides the coordinate tooltip once the pointer leaves the panel.
			toolTip.Hide(this);
			base.OnMouseLeave (e);
		}

		#region ShowTooltip
		public bool ShowTooltip
		{
			get { return _showTooltip; }
			set { _showTooltip = value; }
		}
		#endregion

        #region _ShowTooltipInfo
        private void ShowTooltipInfo(Point ptMouse)
		{
			// Shows pixel coordinates 1-based, so a real point (49.7, 10.2) appears as "X: 50, Y:
			// 11".
			if (!this._showTooltip) return;
			PointF real = GetRealFromClient(ptMouse);
			int x = (int)real.X;
			int y = (int)real.Y;
			int value = _picture.GetPixelValue(x, y);

            // For the axial, coronal and sagittal views the raw pixel value is lowered by 1000
            // before it is shown.
            if (View == SliceType.Axial || View == SliceType.Coronal || View == SliceType.Sagittal)
                value -= 1000;

			string newTooltip = "X: " + Convert.ToString(x + 1) +", Y: " + Convert.ToString(y + 1) + ", Value: " + Convert.ToString(value);
			if (_lastTooltip == "") toolTip.IsBalloon = false;
			// The tooltip is shown only when its text changes, so small moves inside the same
			// pixel do not make it flicker.
			if (newTooltip != _lastTooltip)
			{
				toolTip.Show(newTooltip, this, ptMouse.X + 5, ptMouse.Y + 5); 
			}
			_lastTooltip = newTooltip;   		
		}
        #endregion

        #region OnMouseMove
        protected override void OnMouseMove(MouseEventArgs e)
		{
			// Without a picture nothing happens, including the base class handling.
			if (_picture == null)
				return;

			bool showTooltip = false;
			bool handled = false;
			if (!CanTakeAction)
			{
				this.SetCursor(CursorPosition.NoAction);
			}
			else // can take action
			{
				if (this.Parent.Controls.GetChildIndex(this) != 0)	this.Parent.Controls.SetChildIndex(this, 0);
				// Raises Info with the pixel under the pointer on every move that reaches this
				// branch.
				ProvideInfo(e);
				CursorPosition curPos = CursorPosition.None;
				// With no button down the move is a hover: overlay, rotation and hairlines are
				// probed for cursor feedback, then regions unless the window/level tool is active,
				// then the picture area.
				if (e.Button == System.Windows.Forms.MouseButtons.None)
				{
					handled = false;

					if (!Tools.IsRegion(_currentTool))
					{
						// On hover the overlay is probed whatever ShowOverlay says.
						handled = HandleOverlayMouseMove(e, ref curPos);

						if (!handled && _showRotation && _showOverlay)
						{
							handled = HandleRotationMouseMove(e, ref curPos);
						}

						if (!handled && _showHairlines && _showOverlay)
						{
							handled = HandleHairlinesMouseMove(e, ref curPos);
						}
						if (!handled && _currentTool == Tool.Pan)
						{
							// The coordinate tooltip appears only for the Pan tool when no layer
							// claimed the hover.
							ShowTooltipInfo(new Point(e.X, e.Y));
							showTooltip = true;
						}
					}

                    //
                    // Only handle the mouse moves once.
                    //
                    if (!handled && CurrentTool != Tool.WindowLevel)
                    {
                        // Regions are also probed for the non-region tools, so their cursor
                        // feedback works whichever ordinary tool is active.
                        handled = HandleRegionsMouseMove(e, ref curPos);
                    }

					if (!Tools.IsRegion(_currentTool))
					{
						if (!handled)
						{
							// With a region tool active the picture hover code never runs, so the
							// slice-thickness combo is not revealed then.
							this.HandlePictureMouseMove(e, ref curPos);
						}	
					}
				}
				else  // mouse button did not come up.
				{
					if (!_clickedDown) return;// due to OnMouseDown event come to another window;
					// A drag goes only to the component chosen at mouse down, whatever lies under
					// the pointer now.
					switch (_mouseHandler)
					{
						case MouseHandler.Picture:
							this.HandlePictureMouseMove(e, ref curPos);
							break;
						case MouseHandler.Regions:
							HandleRegionsMouseMove(e, ref curPos);
							break;
						case MouseHandler.Hairline:
							if (HandleHairlinesMouseMove(e, ref curPos))
							{
								Invalidate();
							}
							break;
						case MouseHandler.Overlay:
							// Overlay drags just keep the selection cursor; the overlay acts on
							// release.
							curPos = CursorPosition.OverSelection;
							break;
						case MouseHandler.Rotation:
							HandleRotationMouseMove(e, ref curPos);
							curPos = CursorPosition.Rotation;
							break;
					}
				}
				// A right-button drag on regions shows the default cursor instead of the one the
				// regions reported.
				if ((e.Button == System.Windows.Forms.MouseButtons.Right) && (_mouseHandler == MouseHandler.Regions))
				{
					this.SetCursor(CursorPosition.Default);
				}
				else
				{
					this.SetCursor(curPos);
				}
			}
			// The tooltip is hidden unless this very move showed it.
			if (!showTooltip) toolTip.Hide(this);
			base.OnMouseMove (e);
		}
		#endregion

		#region IsProjection
		private bool IsProjection
        {
            get
            {
                // Any view other than axial, coronal or sagittal counts as a projection when
                // WinLev computes window/level steps.
                bool projection =  View != SliceType.Axial && View != SliceType.Coronal &&	View != SliceType.Sagittal;
                return projection;
            }
        }
		#endregion

        #region HandlePictureMouseMove
        private void HandlePictureMouseMove(MouseEventArgs e, ref CursorPosition curPos)
		{
			if (_currentTool == Tool.WindowLevel)
			{
				curPos = CursorPosition.WindowLevel;
			}

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
                if (_currentTool == Tool.WindowLevel)
                {
                    int wndw;
                    int lvl;

                    // New values come from the press-time values and the distance from the press
                    // point. They are set without the event, and the base class's
                    // Start/FinishWindowLevelChanging surround a synchronous repaint.
                    WinLev.GetNextValue(_windowStart, _levelStart, out wndw, out lvl, _mouseDownClient, new Point(e.X, e.Y), IsProjection);
                    this.SetWindowLevel(wndw, lvl, false);
                    StartWindowLevelChanging(wndw, lvl);
                    Refresh();
                    FinishWindowLevelChanging();
                }
				else if (_currentTool == Tool.Pan)
				{
					if ((e.X != _mouseDownClient.X) || (e.Y != _mouseDownClient.Y))
					{
						_moved = true;

						PointF pt1 = new PointF(e.X - _mouseDownClient.X, e.Y - _mouseDownClient.Y);
						pt1.X = pt1.X / this._voxelSizeRatio.Width;
						pt1.Y = pt1.Y / this._voxelSizeRatio.Height;
						// New pan = pan at press + mouse delta / voxel ratio, e.g. a 30-pixel drag
						// with ratio 2 moves pan.X by 15.
						this._viewStateDesc.Pan = new PointF(_panStart.X + pt1.X, _panStart.Y + pt1.Y);

						Invalidate();
						if (PicturePanChanged != null) PicturePanChanged();
					}
				}
			}
			
			if (e.Button == System.Windows.Forms.MouseButtons.None)
			{
				if (_showSliceThickness)
				{
					// The hover zone is the combo's rectangle plus a third of its height, e.g. 20
					// pixels high becomes 26.
					Rectangle r = new Rectangle(cbSliceThickness.Location.X, cbSliceThickness.Location.Y, cbSliceThickness.ClientRectangle.Width, cbSliceThickness.ClientRectangle.Height * 4 / 3);
					bool scrolled = r.Contains(new Point(e.X, e.Y));
					if (scrolled != this.cbSliceThickness.Visible)
					{
						this.cbSliceThickness.Visible = scrolled;
						SelectComboItemByValue();
						// Hands focus back to the panel when the combo hides, so it no longer
						// keeps keyboard input.
						if (!scrolled) this.Focus();
					}
					if (scrolled)
					{
						SetCursor(CursorPosition.Default);
						cbSliceThickness.Cursor = Cursors.Default;
					}
					else SetCursor(CursorPosition.None);
				}
			}
		}
		#endregion

        #region SelectComboItemByValue()
        private void SelectComboItemByValue()
		{
			RadComboBoxItem cbi = new RadComboBoxItem();
			// Selects the first item within 0.001 of SliceThickness. Without a match the current
			// selection stays; the tolerance lets typed values that differ only in rounding still
			// match.
			for (int i = 0; i < cbSliceThickness.Items.Count; i++)
			{
				if (cbSliceThickness.Items.Count > 0)
				{
					cbi = (RadComboBoxItem)cbSliceThickness.Items[i];
					float val = (float)Convert.ToDecimal(((NameValue)cbi.Value).Value);
					//hack for problem: when user change slice thicknes-value from TextBox
					val = Math.Abs(val - SliceThickness);// if difference(in mm) in these values - then 
					if (val < 0.001)
					{
						cbSliceThickness.SelectedItem = cbSliceThickness.Items[i];
						return;
					}
				}
			}

		}
		#endregion

        #region HandleHairlinesMouseMove
        private bool HandleHairlinesMouseMove(MouseEventArgs e, ref CursorPosition mousePos)
		{
			return _hairlines.HandleMouseMove(e.Button, new Point(e.X, e.Y), _drawRec, _viewStateDesc.Pan, _viewStateDesc.Zoom, ref mousePos);
		}
		#endregion

        #region HandleRotationMouseMove
        private bool HandleRotationMouseMove(MouseEventArgs e, ref CursorPosition mousePos)
		{
			// Returns false while the rotation handle is hidden, so the mouse-down path and this
			// move path agree.
			if (!_showRotation) return false;

			return _rotation.HandleMouseMove(e, this._drawRec, ref mousePos);
		}
        #endregion

        #region HandleOverlayMouseMove
        private bool HandleOverlayMouseMove(MouseEventArgs e, ref CursorPosition mousePos)
		{
			return _overlay.HandleMouseMove(new Point(e.X, e.Y), this._drawRec, ref mousePos);
		}
		#endregion

        #region HandleRegionsMouseMove
        private bool HandleRegionsMouseMove(MouseEventArgs e, ref CursorPosition mousePos)
		{
			if (_regions == null)
				return false;

			PointF ptf = GetRealFromClient(new Point(e.X, e.Y));
			// Picture coordinates are cut to integers toward zero, as in the double-click and
			// release handlers.
			Point pt = new Point((int)ptf.X, (int)ptf.Y);
			return _regions.HandleMouseMove(pt, e.Button, this._currentTool, ref mousePos);
		}
        #endregion

        #region OnMouseUp
        private void HandlePictureMouseUp(MouseEventArgs e)
		{
			switch (this._currentTool)
			{
				case Tool.Pan:
					switch (e.Button)
					{
						case System.Windows.Forms.MouseButtons.Left:
							// A left click that did not move zooms in by 0.2; a right click zooms
							// out whether it moved or not.
							if (!this._moved)
							{
								this.ZoomPicture(true);
							}
							break;
						case System.Windows.Forms.MouseButtons.Right:
							this.ZoomPicture(false);
							break;
					}
					break;
				case Tool.WindowLevel:
					if (e.Button == System.Windows.Forms.MouseButtons.Left)
					{
						int wndw = 0;
						int lvl = 0;
						// The drag already stored these values without an event, so when the
						// release point matches the last move SetWindowLevel finds nothing
						// changed; the explicit raise below then announces the final values.
						WinLev.GetNextValue(this._windowStart, this._levelStart, out wndw, out lvl, this._mouseDownClient, new Point(e.X, e.Y), IsProjection);
                        this.SetWindowLevel(wndw, lvl);
                        if (WindowLevelChanged != null) WindowLevelChanged();
                    }
					break;
			}
		}

		private void HandleRotationMouseUp(MouseEventArgs e)
		{
			this._rotation.HandleMouseUp(e, this._drawRec);
		}

		private void HandleRegionsMouseUp(MouseEventArgs e)
		{
			if (this._regions == null)
				return;

			PointF ptf = GetRealFromClient(new Point(e.X, e.Y));
			Point pt = new Point((int)ptf.X, (int)ptf.Y);
			this._regions.HandleMouseUp(pt, e.Button, this._currentTool);
			// Repaints synchronously so the finished region edit shows at once.
			Refresh();
		}

		private void HandleHairlineMouseUp(MouseEventArgs e)
		{
			this._hairlines.HandleMouseUp(e);
		}

		private void HandleOverlayMouseUp(MouseEventArgs e)
		{
			this._overlay.HandleMouseUp(e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if (CanTakeAction)
			{
				// Only releases that follow a press inside this control are handled; the flag is
				// cleared before dispatch.
				if (this._clickedDown)
				{
					this._clickedDown = false;
					switch (this._mouseHandler)
					{
						case MouseHandler.Picture:
							HandlePictureMouseUp(e);
							break;
						case MouseHandler.Regions:
							HandleRegionsMouseUp(e);
							break;
						case MouseHandler.Overlay:
							HandleOverlayMouseUp(e);
							break;
						case MouseHandler.Hairline:
							HandleHairlineMouseUp(e);
							break;
						case MouseHandler.Rotation:
							HandleRotationMouseUp(e);
							break;
					}
				}
			}

			base.OnMouseUp (e);
		}
		#endregion
        #endregion

        #region ZoomPicture()
        protected void ZoomPicture(bool zoomIn)
		{
            double zoom;
			if (zoomIn)
			{
				// Zoom steps by 0.2 with a floor of 0.4 and no upper limit, e.g. zooming out from
				// 0.5 gives 0.3, raised to 0.4.
				zoom = _viewStateDesc.Zoom + 0.2;
			}
			else
			{
				zoom = _viewStateDesc.Zoom - 0.2;
			}
			if (zoom < 0.4) zoom = 0.4;

			SetZoom(zoom);
		}

		private void SetZoom(double newZoom)
		{
			PointF pts = new PointF();

			// Shifts pan so the point under the last press stays where it is on screen: real x 50,
			// zoom 1 → 1.2 and pan 0 give pan.X = −(int)10 = −10, and 50 × 1.2 − 10 = 50 again.
			pts.X = _viewStateDesc.Pan.X - (int)(_mouseDownReal.X * (newZoom - _viewStateDesc.Zoom));
			pts.Y = _viewStateDesc.Pan.Y - (int)(_mouseDownReal.Y * (newZoom - _viewStateDesc.Zoom));
			
			_viewStateDesc.Pan = pts;
			_viewStateDesc.Zoom = newZoom;
			Invalidate();
			if (PictureZoomChanged != null) PictureZoomChanged();
		}
		#endregion

        #region RefreshAll
        public void RefreshAll()
		{
			// Reassigning the same frame runs the setter again, so the picture is requested anew
			// with the current view state and slice-thickness step.
			this.FrameNumber = _frameDesc.FrameNumber;
		}

        #region FrameNumber 
        public int FrameNumber
        {
            get { return _frameDesc.FrameNumber; }
            set
            {
                // Clamps into 1..NumFrames: 0 becomes 1 and 400 with 300 frames becomes 300. With
                // NumFrames below 1 the second check still leaves 1.
                if (value > _numFrames) value = _numFrames;
                if (value < 1) value = 1;

                _frameDesc.FrameNumber = value;
                // Writing the scroll bar raises ValueChanged, and HandleScrollChange then finds
                // the values equal and stops.
                scroll.Value = value;
                if (_bbLayer != null) _bbLayer.FrameNumber = value;
                if (_regions != null)
                {
                    _regions.FrameDesc.FrameNumber = value;
                }


                if (PictureNeeded != null)
                {
                    Picture undercontrol;
                    // The host fills the picture for this descriptor and view state; it is stored
                    // through the Picture setter and painted at once.
                    PictureNeeded(FrameDesc, this.ViewStateDesc, out undercontrol);
                    Picture = undercontrol;
                    Refresh();
                }
                // SkipDraw is saved and restored around CurrentFrameChanged, so a caller that
                // already set it, such as HandleScrollChange, keeps it set.
                bool old = SkipDraw;
                SkipDraw = true;
                if (CurrentFrameChanged != null)
                {
                    CurrentFrameChanged();
                }
                SkipDraw = old;
            }
        }
        #endregion
        #endregion

        #region Restore
        public void Restore()
		{
			// Zoom is reset to 1 and the picture centred; nothing happens without a picture.
			if (_picture == null) return;
			_viewStateDesc.Zoom = 1;
			PointF pts = new PointF();
			// Centring uses the whole control width: width 500 and pixel width 0.8 give 500 / (0.8
			// / 0.4) = 250, and a 200-pixel picture gets pan.X (250 − 200) / 2 = 25.
			pts.X = (int)(((Width / (this._pixelSize.Width / 0.4f))- this._picture.Size.Width) / 2);
			pts.Y = (int)(((Height / (this._pixelSize.Height / 0.4f))- this._picture.Size.Height) / 2);

			_viewStateDesc.Pan = pts;
			Invalidate();
		}
		#endregion

        #region RestoreToFit
        public void RestoreToFit()
		{
			Size sz = _picture.Size;
			float fWidth = sz.Width * _voxelSizeRatio.Width;
			float fHeight = sz.Height * _voxelSizeRatio.Height;
			Rectangle r = this.ClientRectangle;

			// Calculate zoom
			double d1 = (double)r.Width / (double)fWidth;
			// The smaller of the two ratios fits the whole picture: a 500×400 client and a 256×256
			// picture at ratio 1 give min(1.95, 1.56) = 1.56.
			double d2 = (double)r.Height / (double)fHeight;

			_viewStateDesc.Zoom = Math.Min(d1, d2);

			PointF pts = new PointF();
			// Centring follows the same formula as Restore, with the picture size scaled by the
			// new zoom.
			pts.X = (int)((Width / (this._pixelSize.Width / 0.4f) - sz.Width * _viewStateDesc.Zoom) / 2);
			pts.Y = (int)((Height / (this._pixelSize.Height / 0.4f) - sz.Height * _viewStateDesc.Zoom) / 2);

			_viewStateDesc.Pan = pts;
			Invalidate();
		}
		#endregion

        #region SetWindowLevel()
        public void SetWindowLevel(int window, int level)
		{
			// The public overload always asks for the event.
			SetWindowLevel(window, level, true);
		}

		public void SetWindowLevel(int window, int level, bool fireEvent)
		{
			// Nothing happens, and no event fires, when both values are unchanged.
			if (_viewStateDesc.Window != window || _viewStateDesc.Level != level)
			{
				_viewStateDesc.Window = window;
				_viewStateDesc.Level = level;
				if (Picture != null)
				{
					// For views other than RawFrame and Frame the level is raised by 1000 before
					// offset and scaling are computed; the stored level keeps the value the caller
					// passed.
					if ((_viewStateDesc.VType != ViewType.RawFrame) && (_viewStateDesc.VType != ViewType.Frame))
					{
						level += 1000;
					}

					double offset = 0.0;
					double scale = 0.0;
                    // WinLev turns window and level into an offset and scale over the palette's
                    // colour count, which the picture applies to its data.
                    WinLev.GetOffsetScaling(window, level, Palette.NumColors, out offset, out scale);

					Picture.Offset = offset;
					Picture.Scaling = scale;
					Picture.Refresh();
					// Assigning the picture to itself runs its setter again, refreshing the
					// regions' pixel size and, in panoramic views, the layer sizes.
					Picture = Picture;
					Invalidate();
				}

				// The event is raised even when there is no picture to rescale.
				if (fireEvent && (WindowLevelChanged != null)) WindowLevelChanged();
			}
		}
		#endregion

        #region HairlineMethods()
        #region SetHairlinesPosition()
        public void SetHairlinesPosition(int horizontal, int vertical)
		{
			_hairlines.HorizontalPosition = horizontal;
			_hairlines.VerticalPosition = vertical;
			// The position properties below do not repaint; this method sets both and repaints
			// once.
			Refresh();
		}
		#endregion

        #region VerticalHairlinePosition 
        public int VerticalHairlinePosition
        {
            get { return _hairlines.VerticalPosition; }
            set { _hairlines.VerticalPosition = value; }
        }
        #endregion  

        #region HorizontalHairlinePosition 
        public int HorizontalHairlinePosition
        {
            get { return _hairlines.HorizontalPosition; }
            set { this._hairlines.HorizontalPosition = value; }
        }
        #endregion  

        #region SetHairlines()
        public void SetHairlines(int horizontal, int vertical)
		{
			// Frame counts along each hairline direction, stored in the hairline layer.
			_hairlines.HorizontalFrames = horizontal;
			_hairlines.VerticalFrames = vertical;
		}
		#endregion

        #region SetHairlinesColor()
        public void SetHairlinesColor(System.Drawing.Color horizontal, System.Drawing.Color vertical)
		{
			_hairlines.HorizontalColor = horizontal;
			_hairlines.VerticalColor = vertical;
		}
		#endregion
        #endregion

		#region FillSTCombo()
		private void FillSTCombo()
		{
			// Nothing is built until a data parser is available.
			if (ViewParams.CurrentDataParser == null)
				return;

			List<int> datThicknesIndx = StudyView.GetThicknessIndexes(_pixelSize.Width);
			int sel = 0;
			List<NameValue> list = new List<NameValue>();
			for (int i = 0; i < datThicknesIndx.Count; i++)
			{
				// Each option is a thickness index times the pixel width, e.g. indexes 1, 2, 5
				// with 0.4 give 0.4, 0.8 and 2.0, shown with the "0.0#" pattern and " mm".
				float v = datThicknesIndx[i] * _pixelSize.Width;
				NameValue newNv = new NameValue(ViewParams.CurrentDataParser.FormatSingleEx(v, "{0:0.0#}") + " mm", v);
				list.Add(newNv);
				// Exact float match with the current thickness; without one the first option is
				// selected.
				if (v == SliceThickness) sel = i;
			}
			cbSliceThickness.DataSource = list;
			cbSliceThickness.SelectedIndex = sel;
		}
		#endregion

		#region cbSliceThickness_SelectedIndexChanged()
		private void cbSliceThickness_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Assigning SliceThickness rounds it to a step and may raise SliceThicknessChanged;
			// RefreshAll then reloads the frame with that step.
			NameValue nv = (NameValue)cbSliceThickness.SelectedValue;
			if (nv != null)
			{
                SliceThickness = (float)nv.Value;
				_viewStateDesc.SliceThicknessStep = Convert.ToInt32(((float)nv.Value / this.PixelSize.Width));
                RefreshAll();
			}
		}
		#endregion

		#region GetClosestST()
		/// <summary>
		/// Get the closest thickness represented by combo box
		/// Based on results defines the slice thickness to turn
		/// from 1 step to another.
		/// </summary>
		/// <param name="inVal"></param>
		/// <returns></returns>
		public float GetClosestST(int inVal)
		{
			// Starts from one pixel width with a distance of 1000 and keeps the nearest combo
			// value to inVal × pixel width; on a tie the earlier item wins. E.g. inVal 3 with 0.4
			// wants 1.2, and items 0.4, 0.8, 2.0 give 0.8. An empty combo returns one pixel width.
			float res = _pixelSize.Width;
			float diff = 1000;
			float desired = inVal * _pixelSize.Width;
			foreach (RadComboBoxItem ri in cbSliceThickness.Items)
			{
				NameValue nv = (NameValue)ri.Value;
				float newDiff = Math.Abs((float)nv.Value - desired);
				if (newDiff < diff)
				{
					res = (float)nv.Value;
					diff = newDiff;
				}
			}
			return res;
		}

		#endregion

		#region HideRegionTextBox()
		private void HideRegionTextBox()
		{
			// Clears the box without touching the region; only Enter in txtRegionTBox_KeyPress
			// writes a caption.
			this.txtRegionTBox.Text = "";
			this.txtRegionTBox.Visible = false;
			Refresh();
		}
		#endregion

		private void txtRegionTBox_Leave(object sender, EventArgs e)
		{
			// Leaving the box, for example by clicking elsewhere, discards the edit.
			HideRegionTextBox();
		}

		protected override void OnLeave(EventArgs e)
		{
			if (txtRegionTBox.Visible)
				HideRegionTextBox();
			base.OnLeave (e);
		}

		public void SetCustomPictureFrameNumber(int frameNumber)
		{
			if (_regions != null)
			{
				// Changes only the regions layer's frame, not the scroll bar or picture, so
				// regions can be drawn for a frame other than the one shown.
				_regions.FrameDesc.FrameNumber = frameNumber;
			}
		}

		/// <summary>
		/// This additional information will be added to the information provided by the layer in the upper left corner.
		/// You can use it to set the additional info field you may need for a particular case.
		/// </summary>
		/// <param name="customInfo">string representing the information to be displayed in the static corner</param>
		public void SetCustomInfo(string customInfo)
		{
			// Trimmed, so whitespace alone counts as empty and brings back the generated text; a
			// null argument throws.
			_customInfo = customInfo.Trim();
		}

		public void WriteToRoi(Entity.RegionOfInterest.ROI regOfInterest)
		{
			// Only Frame views store their state; other view types leave the ROI unchanged.
			if (ViewStateDesc.VType != ViewType.Frame) return;
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewFrame, FrameNumber);
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewPanX, Pan.X);
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewPanY, Pan.Y);
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewZoom, Zoom); 
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewWindow, Window); 
			regOfInterest.AddParam(Entity.RegionOfInterest.RoiParams.FrameViewLevel, Level); 
		}

		public void InitDisplay(Entity.RegionOfInterest.ROI regOfInterest)
		{
			// Starts from the host's defaults, or 0 and 0 without a subscriber; values stored in
			// the ROI then win.
			int window = 0;
			int level = 0;
			if (NeedDefaultWindowLevel != null)
			{
				NeedDefaultWindowLevel(ViewStateDesc.VType, out window, out level);
			}
			if (ViewStateDesc.VType == ViewType.Frame)
			{
				_continuousScroll = true;
				window = (int)regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewWindow, window);
				level = (int)regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewLevel, level);

				float x = Convert.ToSingle(regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewPanX, _viewStateDesc.Pan.X));
				float y = Convert.ToSingle(regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewPanY, _viewStateDesc.Pan.Y));
				_viewStateDesc.Pan = new PointF(x, y);
				_viewStateDesc.Zoom = Convert.ToDouble(regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewZoom, _viewStateDesc.Zoom));
				// Setting the frame loads its picture before SetWindowLevel below. If window and
				// level equal the current ones, that call changes nothing and the picture keeps
				// its previous scaling.
				FrameNumber = Convert.ToInt32(regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.FrameViewFrame, _frameDesc.FrameNumber));
			}
			else
			{
				_continuousScroll = false;
				window = (int)regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.MPRWindow, window);
				level = (int)regOfInterest.GetValue(Entity.RegionOfInterest.RoiParams.MPRLevel, level);
			}
			// No WindowLevelChanged is raised during initialisation.
			SetWindowLevel(window, level, false);
		}

		private void txtRegionTBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (_currentRegion != null)
			{
				if (_currentRegion is Entity.Regions.TextualRegion)
				{
					Entity.Regions.TextualRegion tr = (Entity.Regions.TextualRegion)_currentRegion;
					// Enter (carriage return) commits the caption; Escape, character 27, discards
					// it. Other keys edit the text normally.
					if (e.KeyChar == '\r')
					{
						tr.Caption = txtRegionTBox.Text;
						HideRegionTextBox();
						_currentRegion = null;
					}
					else if (e.KeyChar == 27)
					{
						HideRegionTextBox();
						_currentRegion = null;
					}
				}
			}
		}

		#region _RegionRightClickedPoint 
		/// <summary>
		/// Picture coordinates of the last right click on a region, used by the insert-point and
		/// delete-point commands.
		/// </summary>
		private Point _RegionRightClickedPoint = new Point();
		#endregion

		#region _currentRegion 
		/// <summary>
		/// The Text or Label region whose caption is being edited; cleared when editing ends with
		/// Enter or Escape.
		/// </summary>
		private Quavinia.Common.Logic.Entity.Drawing.Region _currentRegion = null;
		#endregion  

		#region _hrText 
		private RulerTextDescriptor _hrText = new RulerTextDescriptor();
		#endregion  

		#region _mouseDownClient 
		/// <summary>
		/// Client coordinates of the last press, the origin for pan and window/level drags.
		/// </summary>
		private Point _mouseDownClient = new Point();
		#endregion  

		#region _panStart 
		/// <summary>
		/// Pan at the last press; a pan drag adds the scaled mouse delta to it, not to the current
		/// pan.
		/// </summary>
		private PointF _panStart = new PointF();
		#endregion  

		#region _mouseDownReal 
		/// <summary>
		/// Picture coordinates of the last press, used by SetZoom as the point that stays fixed.
		/// </summary>
		private PointF _mouseDownReal = new PointF();
		#endregion

	}
}
