/*
 * Lays out three PictureView slice views and a 3D panel as four panes around two draggable
 * splitters, and keeps them in step as one multiplanar display. Frame changes, hairline drags,
 * window/level, tool and rotation events from each view are handled here and passed on to the
 * other two views. Picture, info, selection and visibility queries are forwarded outward through
 * this control's own events. A shared 3x3 rotation matrix is updated through native calls, and a
 * rotation is kept only while the resulting tilt stays within a limit. InitDisplay restores
 * layout, frames, pan/zoom, rotation and window/level from a ROI parameter store, and WriteToRoi
 * writes them back, so frame counts should be set through SlicesX/Y/Z before InitDisplay.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quavinia.Common.Logic.Entity.Drawing;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Declarations;
using System.Runtime.InteropServices;

using Quavinia._3DCT.Viewing.Entity.Regions;
using static Quavinia._3DCT.Viewing.Entity.Declarations;
using DICOMLib;



namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// Class that encapsulates MPR views
    /// </summary>
    public partial class MPRView : UserControl 
    {
		/// <summary>
		/// Fires when MprView is needed
		/// </summary>
		public event PictureNeededDelegate PictureNeeded;

		/// <summary>
		/// Fires when shape region must be added
		/// </summary>
		public event ShapeRegDelegate SetWAC;

		/// <summary>
		/// Fires when frame changed
		/// </summary>
		public event ViewFrameDelegate CurrentFrameChanged;

		/// <summary>
		/// Fires when window/level changed
		/// </summary>
		public event BaseDelegate WindowLevelChanged;
		
		/// <summary>
		/// Fires when position of mouse cursor changed.
		/// It is used to display info about pixels under mouse (minimap).
		/// </summary>
		public event Quavinia._3DCT.Viewing.Entity.MousePositionDelegate Info;
		
		/// <summary>
		/// Fires when hairline position is changed
		/// </summary>
		public event SelectionDelegate SelectionChanged;

		/// <summary>
		/// Fires when it is necessary to check if frame is selected 
		/// </summary>
		public event CheckSelectedDelegate CheckSelected;

		/// <summary>
		/// Fires when tool is changed
		/// </summary>
		public event BaseDelegate CurrentToolChanged;

		/// <summary>
		/// Fires when string for point is needed
		/// </summary>
		public event Ref2StringDelegate NeedInfo;

		/// <summary>
		/// Fires when tilt is changed
		/// </summary>
		public event BaseDelegate Rotated;

		/// <summary>
		/// Fires when default window/level is needed
		/// </summary>
		public event ViewTypeWLDelegate NeedDefaultWindowLevel;

		/// <summary>
		/// Fires when slice thickness is changed (set) in views
		/// </summary>
		public event SliceThicknessChangedDelegate2 SliceThicknessChanged;

		/// <summary>
		/// Fires when visibility of MPR view is needed. We need this for optimization (we don't need to update 
		/// unvisible view)
		/// </summary>
		public event RefBoolDelegate MPRVisibleNeeded;
		
		/// <summary>
		/// Fires when HUProfile Graph info is needed
		/// </summary>
		public event Quavinia.Common.Logic.Entity.Drawing.RegionDelegate HUProfileGraphNeeded;

				/// <summary>
		/// Fires when window level needed
		/// </summary>
		public event Int2Delegate WindowLevelChanging;

		/// <summary>
		/// Fires when to find out if current view is current one
		/// </summary>
		public event RefBoolDelegate AmICurrentView;
		
		/// <summary>
		/// Asks AmICurrentView subscribers whether this control is the current view; with no
		/// subscriber the answer stays true, so code gated on it still runs.
		/// </summary>
		private bool IAmCurrentView
		{ get {
			bool result = true;
			if (AmICurrentView != null)
				AmICurrentView(ref result);
			return result;
		}}

		/// <summary>
		/// Holds the MIP flag; Mip reads it here, and its setter also mirrors the value into each
		/// view's own ViewStateDesc.
		/// </summary>
		ViewState _viewStateDesc = new ViewState();
		/// <summary>
		/// Cached axial zoom and pan. WriteToRoi saves these cached values rather than the live
		/// axial view's, so they are current only after SaveAxialState, InitDisplay, or a pan/zoom
		/// change seen while MPRVisibleNeeded reports true.
		/// </summary>
		double _axialZoom = 1;
		PointF _axialPan = new PointF(0,0);
		bool _showOverlay = true;
		/// <summary>
		/// Shared 3x3 rotation matrix of nine doubles. It is reset to identity by the constructor
		/// and RestoreTilt, changed by accepted rotations in UpdateRotationMatrix, and written by
		/// WriteToRoi as nine ';'-separated numbers.
		/// </summary>
		double[] _rotationMatrix = new double[9];
		/// <summary>
		/// Optional 3D view hosted in pnl3D; ShowOverlay and CurrentTool forward to it only when it
		/// is set.
		/// </summary>
		_3DView view3D = null;

		/// <summary>
		/// Tool applied to all views; the CurrentTool setter compares against it to decide whether
		/// to raise CurrentToolChanged.
		/// </summary>
		Tool _currentTool = Tool.Pan;

		/// <summary>
		/// Last value given to Regions; the setter passes the same instance to all three views.
		/// </summary>
		Regions _regions = null;

		/// <summary>
		/// Class ctor
		/// </summary>
		public MPRView()
		{
			InitializeComponent(); 
            // InitializeComponent sets View to Axial on all three views, so the types are
            // reassigned here. The field named coronalView receives SliceType.Sagittal and
            // sagittalView receives SliceType.Coronal, and every switch on SliceType below follows
            // this pairing.
            axialView.View = SliceType.Axial;
            coronalView.View = SliceType.Sagittal;
            sagittalView.View = SliceType.Coronal;

			// All three views share the same handlers, which tell the views apart by the sender's
			// View type rather than by reference.
			PictureView[] views = new PictureView[]{axialView, coronalView, sagittalView};
			for (int i = 0; i < 3; i++)
			{
				views[i].PictureNeeded += new PictureNeededDelegate(view_PictureNeeded);
			
				views[i].SelectionChanged += new PicViewFrameDescDelegate(view_SelectionChanged);
			
				views[i].CheckSelected += new PicViewFrameDescOutBoolDelegate(view_CheckSelected);

				views[i].Info += new Quavinia._3DCT.Viewing.Entity.MousePositionDelegate(view_Info);

				views[i].HorizontalHairlinesMoving += new ControlIntDelegate(view_HorizontalHairlinesMoving);
				views[i].VerticalHairlinesMoving += new ControlIntDelegate(view_VerticalHairlinesMoving);
				views[i].BothHairlinesMoving += new ControlInt2Delegate(view_BothHairlinesMoving);

				views[i].HorizontalHairlinesMoved += new ControlIntDelegate(view_HorizontalHairlinesMoved);
				views[i].VerticalHairlinesMoved += new ControlIntDelegate(view_VerticalHairlinesMoved);
				views[i].BothHairlinesMoved += new ControlInt2Delegate(view_BothHairlinesMoved);

				views[i].SetWAC += new ShapeRegDelegate (View_SetWAC);
				views[i].BeforeAngleChanging += new ViewAngleDelegate(view_BeforeAngleChanging);
				views[i].BeforeAngleChanged += new ViewAngleDelegate(view_BeforeAngleChanged);
				views[i].AfterAngleChanged += new PicViewDelegate(view_AfterAngleChanged);
			
				views[i].SliceThicknessChanged += new SliceThicknessChangedDelegate(view_SliceThicknessChanged);

				views[i].HUProfileGraphNeeded += new Quavinia.Common.Logic.Entity.Drawing.RegionDelegate(view_HUProfileGraphNeeded);

				// Each view gets rulers and rotation display, and takes the overlay flag from the
				// field's initial value of true.
				views[i].ShowRuler = true;
				views[i].ShowRotation = true;
				views[i].ShowOverlay = ShowOverlay;
			}
			#region Event handlers
			// Frame, window/level and tool changes are wired per view, because each of these
			// handlers knows which view raised it and which two others to update.
			sagittalView.CurrentFrameChanged += new BaseDelegate(sagittalView_CurrentFrameChanged);
			axialView.CurrentFrameChanged += new BaseDelegate(axialView_CurrentFrameChanged);
			coronalView.WindowLevelChanged += new BaseDelegate(coronalView_WindowLevelChanged);
			coronalView.CurrentFrameChanged += new BaseDelegate(coronalView_CurrentFrameChanged);
			axialView.WindowLevelChanged += new BaseDelegate(axialView_WindowLevelChanged);
			sagittalView.WindowLevelChanged += new BaseDelegate(sagittalView_WindowLevelChanged);
			axialView.CurrentToolChanged += new BaseDelegate(axialView_CurrentToolChanged);
			coronalView.CurrentToolChanged += new BaseDelegate(coronalView_CurrentToolChanged);
			sagittalView.CurrentToolChanged += new BaseDelegate(sagittalView_CurrentToolChanged);
			((BaseViewCtrl)sagittalView).WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);
			((BaseViewCtrl)axialView).WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);
			((BaseViewCtrl)coronalView).WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);
			// Only coronalView's info requests are relayed outward through NeedInfo; axialView's
			// go to a handler that leaves both strings as passed in.
			coronalView.NeedInfo += new Ref2StringDelegate(view_NeedInfo);
			axialView.NeedInfo += new Ref2StringDelegate(axialView_NeedInfo);
			// Axial pan and zoom changes refresh the cached _axialPan and _axialZoom that
			// WriteToRoi saves.
			axialView.PicturePanChanged += new BaseDelegate(axialView_PicturePanChanged);
			axialView.PictureZoomChanged += new BaseDelegate(axialView_PictureZoomChanged);

			// Each real splitter is dragged with mouse down, move and up. The second splitter of
			// each pair stays hidden except during a drag, when it shows where the real one will
			// land.
			vertSplit.MouseDown += new MouseEventHandler(vertSplit_MouseDown);
			vertSplit.MouseMove += new MouseEventHandler(vertSplit_MouseMove);
			vertSplit.MouseUp += new MouseEventHandler(vertSplit_MouseUp);
			vertSplit2.Visible = false;
			horSplit2.Visible = false;

			horSplit.MouseDown += new MouseEventHandler(horSplit_MouseDown);
			horSplit.MouseMove += new MouseEventHandler(horSplit_MouseMove);
			horSplit.MouseUp += new MouseEventHandler(horSplit_MouseUp);
			#endregion

			// Orientation letters drawn at the top and right edges of each view.
			axialView.TopMark = "A";
			axialView.RightMark = "L";
			
			coronalView.TopMark = "S";
			coronalView.RightMark = "L";
			coronalView.ShowInfo = true;

			sagittalView.TopMark = "S";
			sagittalView.RightMark = "A";
			// Starts with the identity matrix, so IsOriginalMatrix stays true until a rotation is
			// accepted or InitDisplay loads a stored matrix.
			SetOriginalMatrix(ref _rotationMatrix);
		}

 
        /// <summary>
		/// 
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		private void axialView_NeedInfo(ref string value1, ref string value2)
		{
			if (!IAmCurrentView)
				return;
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="win"></param>
		/// <param name="lev"></param>
		private void view_WindowLevelChanging(int win, int lev)
		{
			// Relays live window/level drags from any of the three views, passing on the values
			// being applied.
			if (WindowLevelChanging != null)
				WindowLevelChanging(win, lev);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reg"></param>
		private void view_HUProfileGraphNeeded(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			if (HUProfileGraphNeeded != null)
				HUProfileGraphNeeded(reg);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="value"></param>
		private void view_VerticalHairlinesMoved(Control sender, int value)
		{
			// The cast throws InvalidCastException for a sender that is not a PictureView. The
			// sender's slice type then decides which other view follows the dropped vertical
			// hairline.
			PictureView view = (PictureView)sender;
			switch (view.View)
			{
			case SliceType.Axial:
				// Axial and Sagittal-type senders both drive sagittalView's frame. The value is
				// clamped to 1..sagittalView.NumFrames, so 0 becomes 1, and 999 with 300 frames
				// becomes 300.
				value = Math.Max(1, Math.Min(sagittalView.NumFrames, value));
				sagittalView.FrameNumber = value;
				break;
			case SliceType.Sagittal:
				value = Math.Max(1, Math.Min(sagittalView.NumFrames, value));
				sagittalView.FrameNumber = value;
				break;
			case SliceType.Coronal:
				// For the Coronal-type sender the value is inverted while clamping. With
				// coronalView.NumFrames = 200, value 50 gives 200 - 50 + 1 = 151; value 0 gives
				// Min(201, 200) = 200; value 250 gives -49, which is raised to 1.
				value = Math.Max(1, Math.Min(coronalView.NumFrames- value + 1, coronalView.NumFrames));
				coronalView.FrameNumber = value;
				break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="value"></param>
		private void view_HorizontalHairlinesMoved(Control sender, int value)
		{
			// On a horizontal hairline drop, the axial view drives coronalView's frame, while the
			// Sagittal- and Coronal-type views both drive the axial frame. Each value is clamped
			// to the target's 1..NumFrames, without inversion.
			PictureView view = (PictureView)sender;
			switch (view.View)
			{
			case SliceType.Axial:
				value = Math.Max(1, Math.Min(coronalView.NumFrames, value));
				coronalView.FrameNumber = value;
				break;
			case SliceType.Sagittal:
				value = Math.Max(1, Math.Min(axialView.NumFrames, value));
				axialView.FrameNumber = value;
				break;
			case SliceType.Coronal:
				value = Math.Max(1, Math.Min(axialView.NumFrames, value));
				axialView.FrameNumber = value;
				break;
			}
		}

		/// <summary>
		/// Determines if MPR in remote mode
		/// If so, MPR doesn't handle events about changing frame, window/level
		/// </summary>
		public bool RemoteMode
		{
			// The getter reads only axialView and relies on the setter keeping all three views in
			// agreement.
			get {return !axialView.HandleScrollEvent;}
			set 
			{
				// Remote mode turns off scroll handling and live hairline handling in every view.
				// With HandleHairlinesChanging false, the Moving handlers below only move the
				// sender's hairline instead of changing frames.
				axialView.HandleScrollEvent = !value;
				coronalView.HandleScrollEvent = !value;
				sagittalView.HandleScrollEvent = !value;

				axialView.HandleHairlinesChanging = !value;
				coronalView.HandleHairlinesChanging = !value;
				sagittalView.HandleHairlinesChanging = !value;
			}
		}
		#region USELESS
	
		/// <summary>
		/// 
		/// </summary>
		private void axialView_PictureZoomChanged()
		{
			// Caches the axial zoom only when an MPRVisibleNeeded subscriber reports true; with no
			// subscriber nothing is cached.
			if (MPRVisibleNeeded != null)
			{
				bool result = true;
				MPRVisibleNeeded(ref result);
				if (result)
					_axialZoom = axialView.Zoom;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void axialView_PicturePanChanged()
		{
			// Same rule as the zoom handler, applied to the axial pan.
			if (MPRVisibleNeeded != null)
			{
				bool result = true;
				MPRVisibleNeeded(ref result); 
				if (result)
					_axialPan = axialView.Pan;
			}
		}
		#endregion
        
		/// <summary>
		/// Handler for event für slice thickness changing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="sliceThickness"></param>
		private void view_SliceThicknessChanged(object sender, float sliceThickness)
        {
            // A null sender passes the cast and is then stopped by the null check. A view with no
            // FrameDesc is also skipped, because its FrameDesc slice type is what gets reported.
            PictureView view = (PictureView)sender;
            if (view != null && view.FrameDesc!= null)
                if (SliceThicknessChanged != null)
                    SliceThicknessChanged(view.FrameDesc.View,sliceThickness);
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reg"></param>
		private void View_SetWAC(ShapeRegion reg)
		{
			if (SetWAC != null)
				SetWAC(reg);
		}

		/// <summary>
		/// Determines if MIP is active
		/// </summary>
		public bool Mip
		{
			get
			{
				// Reads the flag from this control's own ViewState, and returns false when that
				// state is null.
				if (_viewStateDesc != null)
					return _viewStateDesc.Mip;
                else return false;
					
			}
			set
			{
				// Writes the flag into each view's ViewStateDesc only when axialView has one. This
				// control's own state is updated whenever it is non-null.
				if (axialView != null && axialView.ViewStateDesc != null)
				{
					axialView.ViewStateDesc.Mip = value;
					coronalView.ViewStateDesc.Mip = value;
					sagittalView.ViewStateDesc.Mip = value;
				}
				if (_viewStateDesc != null)
					_viewStateDesc.Mip = value;
			}
		}

		internal ViewState ViewStateDesc
		{
			get { return _viewStateDesc; }
			set { _viewStateDesc = value; }
		}

		/// <summary>
		/// Gets or sets current zoom for axial view
		/// </summary>
		public double AxialZoom
		{
			get { return _axialZoom;}
			set { _axialZoom = value;}
		}
		/// <summary>
		/// Gets or sets current pan for axial view
		/// </summary>
		public PointF AxialPan
		{
			get { return _axialPan;}
			set { _axialPan = value;}
		}

		/// <summary>
		/// Determines if overlay should be shown
		/// </summary>
		public bool ShowOverlay
		{
			get { return _showOverlay;}
			set
			{
				// The field is stored first, then the value is pushed to every view that exists
				// and to the 3D view if one is hosted.
				_showOverlay = value;
				if (axialView != null)
					axialView.ShowOverlay = value;
				if (coronalView != null)
					coronalView.ShowOverlay = value;
				if (sagittalView != null)
					sagittalView.ShowOverlay = value;
				if (view3D != null)
					view3D.ShowOverlay = value;
			}
		}

		/// <summary>
		/// Handler after rotation
		/// </summary>
		/// <param name="sender"></param>
		private void view_AfterAngleChanged(PictureView sender)
		{
			// Refreshes all three views after a rotation, starting with the view that was rotated.
			// It then raises Rotated so listeners can read the new RotationMatrix.
			switch (sender.View)
			{
			case SliceType.Axial:
				axialView.RefreshAll();
				coronalView.RefreshAll();
				sagittalView.RefreshAll();
				break;
			case SliceType.Sagittal:
				coronalView.RefreshAll();
				sagittalView.RefreshAll();
				axialView.RefreshAll();
				break;
			case SliceType.Coronal:
				sagittalView.RefreshAll();
				coronalView.RefreshAll();
				axialView.RefreshAll();
				break;
			}
			if (Rotated != null)
				Rotated();
		}

		/// <summary>
		/// Restores tilt for all views
		/// </summary>
		public void RestoreTilt()
		{

			// Replaces _rotationMatrix with a new identity array, so an array obtained earlier
			// from RotationMatrix keeps its old values. All angles then go back to 0 and every
			// view is refreshed.
			SetOriginalMatrix(ref _rotationMatrix);
			axialView.Angle = 0;
			coronalView.Angle = 0;
			sagittalView.Angle = 0;

			axialView.RefreshAll();
			coronalView.RefreshAll();
			sagittalView.RefreshAll();

			if (Rotated != null)
				Rotated();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rotMatrix"></param>
		private void SetOriginalMatrix(ref double[] rotMatrix)
		{
			// Allocates a fresh array rather than overwriting the old one, which is why the
			// parameter is ref. The nine values form the 3x3 identity, with ones at indices 0, 4
			// and 8.
			rotMatrix = new double[9];
			rotMatrix[0] = 1;
			rotMatrix[1] = 0;
			rotMatrix[2] = 0;
			rotMatrix[3] = 0;
			rotMatrix[4] = 1;
			rotMatrix[5] = 0;
			rotMatrix[6] = 0;
			rotMatrix[7] = 0;
			rotMatrix[8] = 1;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsOriginalMatrix()
		{
			// Compares each of the nine entries with the identity using a tolerance of 0.01. A
			// matrix with 0.995 in place of a 1 therefore still counts as original.
			double[] matrix = new double[9];
			SetOriginalMatrix(ref matrix);
			bool result = true;
			for (int i = 0; i < 9; i++)
			{
				result = result && (Math.Abs(matrix[i] - _rotationMatrix[i]) < 0.01);
			}
			return result;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deltaAngle"></param>
		/// <param name="isValid"></param>
		private void view_BeforeAngleChanged(PictureView sender, double deltaAngle, ref bool isValid)
		{
			// The during-drag and end-of-drag angle events run the same check. Each delta is
			// tested and, if accepted, folded into the shared matrix; the verdict goes back to the
			// view through isValid.
			UpdateRotationMatrix(deltaAngle, sender.View, ref isValid);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deltaAngle"></param>
		/// <param name="isValid"></param>
		private void view_BeforeAngleChanging (PictureView sender, double deltaAngle, ref bool isValid)
		{
			UpdateRotationMatrix(deltaAngle, sender.View, ref isValid);
		}

		/// <summary>
		/// Gets rotation matrix for all views
		/// </summary>
		public double[] RotationMatrix
		{ get { return _rotationMatrix;} }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="angle"></param>
		/// <param name="view"></param>
		/// <param name="isValid"></param>
		private void UpdateRotationMatrix(double angle, SliceType view, ref bool isValid)
		{
			// Works on a copy, so a rejected rotation leaves _rotationMatrix unchanged.
			double[] matrix = new double[9];
			for (int i = 0; i < 9; i++)
				matrix[i] = _rotationMatrix[i];


			// Picks the axis index passed to native code from the sender's type: 2 for Axial, 1
			// for Sagittal, 0 for Coronal.
			int direction = 0;
			switch (view)
			{
			case SliceType.Axial:
				direction = 2;
				break;
			case SliceType.Sagittal:
				direction = 1;
				break;
			case SliceType.Coronal:
				direction = 0;
				break;
			}

			// The copy is pinned so that the pointer handed to native code stays valid while the
			// garbage collector runs. Each handle pinned here is freed before the method returns.
			GCHandle hMatrix = GCHandle.Alloc(matrix, GCHandleType.Pinned);
			IntPtr ptr = Marshal.UnsafeAddrOfPinnedArrayElement(matrix, 0);
			double angleD = (double)angle;
			// Native call that rotates the copied matrix in place by the given angle about the
			// chosen axis.
			QuaviniaDeclarations.Update3DMatrix(ptr, angleD, direction);

			double angleX = 0;
			double angleY = 0;
			double angleZ = 0;
			// Converts the rotated matrix into three angles; only angleZ is tested below.
			int n = QuaviniaDeclarations.Mat2Angles(ptr, ref angleX, ref angleY, ref angleZ);
			// Accepts the rotation only while angleZ stays below pi/6 (about 30 degrees) in
			// magnitude. For example, 0.4 rad is accepted, while 0.6 rad is rejected and the
			// shared matrix is left as it was.
			if (Math.Abs(angleZ) < Math.PI / 6)
			{
				isValid = true;
				
				hMatrix.Free();
				// Copies the accepted result into the existing _rotationMatrix array element by
				// element, so references obtained from RotationMatrix see the new values.
				hMatrix = GCHandle.Alloc(_rotationMatrix, GCHandleType.Pinned);
				ptr = Marshal.UnsafeAddrOfPinnedArrayElement(_rotationMatrix, 0);
				for (int i = 0; i < 9; i++)
					_rotationMatrix[i] = matrix[i];

			}
			else
			{
				isValid = false;
			}
			
			// Releases whichever handle is held at this point.
			hMatrix.Free();

		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
		private void view_NeedInfo(ref string value1, ref string value2)
		{
			
			// Passes the info strings to outside listeners, which may rewrite both.
			if (NeedInfo != null)
				NeedInfo(ref value1, ref value2);
		}

		/// <summary>
		/// 
		/// </summary>
		public bool WLChangingInProgress
		{get { return axialView.WLChangingInProgress || coronalView.WLChangingInProgress || sagittalView.WLChangingInProgress;}}

		/// <summary>
		/// Gets temp value for window
		/// </summary>
		public int TempWindow
		{
			// Returns the in-progress window from the first view found dragging, checked in the
			// order axial, coronal, sagittal; returns 0 when no drag is in progress.
			get 
			{
				if (axialView.WLChangingInProgress)
					return axialView.TempWindow;

				else if (coronalView.WLChangingInProgress)
					return coronalView.TempWindow;

				else if (sagittalView.WLChangingInProgress)
					return sagittalView.TempWindow;

				else return 0;
			}
		}

		/// <summary>
		/// Gets temp value for level
		/// </summary>
		public int TempLevel
		{
			// Same priority as TempWindow; returns 0 when no view is changing window/level.
			get 
			{
				if (axialView.WLChangingInProgress)
					return axialView.TempLevel;

				else if (coronalView.WLChangingInProgress)
					return coronalView.TempLevel;

				else if (sagittalView.WLChangingInProgress)
					return sagittalView.TempLevel;

				else return 0;
			}
		}

		/// <summary>
		/// Determines if rulers are on
		/// </summary>
		public bool ShowRuler
		{
			// The getter reports only axialView's flag; the setter applies the value to all three
			// views.
			get { return axialView.ShowRuler; }
			set 
			{
				axialView.ShowRuler = value;
				coronalView.ShowRuler = value;
				sagittalView.ShowRuler = value;
			}
		}

		/// <summary>
		/// Current frame for axial view
		/// </summary>
		public int CurrentAxialFrame
		{ get {return axialView.FrameNumber;} }

		/// <summary>
		/// Current frame for sagittal view
		/// </summary>
		public int CurrentSagittalFrame
		{ get {return sagittalView.FrameNumber;} }

		/// <summary>
		/// Current frame for coronal view
		/// </summary>
		public int CurrentCoronalFrame
		{ get {return coronalView.FrameNumber;} }

		/// <summary>
		/// Handler for 'moved' hairline movement in both directions
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="horz"></param>
		/// <param name="vert"></param>
		private void view_BothHairlinesMoved(Control sender, int horz, int vert)
		{
			// A finished move always updates the other views' frames, whatever the RemoteMode
			// setting.
			HandleBothHairlineMovement(sender, horz, vert, false);
		}

		/// <summary>
		/// Handler for event "both hairlines moved" (both inProgress and accomplished)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="horz"></param>
		/// <param name="vert"></param>
		/// <param name="inProgress"></param>
		private void HandleBothHairlineMovement(Control sender, int horz, int vert, bool inProgress)
        {
			// redoFrames is always true after a finished move. During a drag it is true only when
			// the sender handles hairline changes itself, that is, when RemoteMode is off.
			PictureView view = (PictureView)sender;
            bool redoFrames = !inProgress || view.HandleHairlinesChanging; //to avoid redoing frames in 'inProgress' mode. in 'accomplished' mode let' it do
            
            //---To avoid multiple scrolls and then refresh
            if (redoFrames)
            {
				// Drawing is suspended while two frame numbers change, so each view draws once
				// after both are set rather than once per change.
				coronalView.SkipDraw = true;
				axialView.SkipDraw = true;
				sagittalView.SkipDraw = true;
            }
            int slice1, slice2, slice3;

            switch (view.View)
            {
                case SliceType.Axial:
                    // Axial sender: the horizontal value picks coronalView's frame and the
                    // vertical value picks sagittalView's, both clamped. When frames are not
                    // redone, only the axial hairlines move.
                    slice1 = Math.Max(1, Math.Min(coronalView.NumFrames, horz));
                    slice2 = Math.Max(1, Math.Min(sagittalView.NumFrames, vert));
                    if (redoFrames)
                    {
                        coronalView.FrameNumber = slice1;
                        sagittalView.FrameNumber = slice2;
                    }
                    else
                    {
                        axialView.SetHairlinesPosition(slice1, slice2);
                    }
                    break;
                case SliceType.Sagittal:
                    // Sagittal-type sender (coronalView): the horizontal value picks the axial
                    // frame and the vertical value picks sagittalView's frame.
                    slice3 = Math.Max(1, Math.Min(axialView.NumFrames, horz));
                    slice2 = Math.Max(1, Math.Min(sagittalView.NumFrames, vert));
                    if (redoFrames)
                    {
                        axialView.FrameNumber = slice3;
                        sagittalView.FrameNumber = slice2;
                    }
                    else
                    {
                        coronalView.SetHairlinesPosition(slice3, slice2);
                    }
                    break;
                case SliceType.Coronal:
                    slice3 = Math.Max(1, Math.Min(axialView.NumFrames, horz));
                    // Coronal-type sender: the vertical value is inverted as in the
                    // single-hairline handlers, and inverted back when only the hairline moves.
                    // With 200 frames, vert 50 gives slice1 = 151 and a hairline at 200 - 151 + 1
                    // = 50.
                    slice1 = Math.Max(1, Math.Min(coronalView.NumFrames - vert + 1, coronalView.NumFrames));
                    if (redoFrames)
                    {
                        axialView.FrameNumber = slice3;
                        coronalView.FrameNumber = slice1;
                    }
                    else
                    {
                        sagittalView.SetHairlinesPosition(slice3, coronalView.NumFrames - slice1 + 1);
                    }
                    break;
            }
            //---To avoid multiple scrolls and then refresh
            if (redoFrames)
            {
                // Drawing resumes, and each view is refreshed once with its new frame.
                coronalView.SkipDraw = false;
				axialView.SkipDraw = false;
                sagittalView.SkipDraw = false;
                axialView.Refresh();
                coronalView.Refresh();
                sagittalView.Refresh();
            }
		}

		/// <summary>
		/// Handler for event 'hairlines moving' in both directions
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="horz"></param>
		/// <param name="vert"></param>
		private void view_BothHairlinesMoving(Control sender, int horz, int vert)
		{
			// Live drag: frames change only when the sender handles hairline changes, as decided
			// by redoFrames.
			HandleBothHairlineMovement(sender, horz, vert, true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="value"></param>
		private void view_HorizontalHairlinesMoving(Control sender, int value)
		{
			// The dragged value is clamped as for a drop. If the sender handles hairline changes,
			// the target frame follows live; otherwise only the sender's hairline moves, with its
			// other coordinate taken from another view's current frame.
			PictureView view = (PictureView)sender;

			switch (view.View)
			{
			case SliceType.Axial:
				value = Math.Max(1, Math.Min(coronalView.NumFrames, value));
				if (view.HandleHairlinesChanging)
					coronalView.FrameNumber = value;
				else
					axialView.SetHairlinesPosition(value, sagittalView.FrameNumber);
				break;
			case SliceType.Sagittal:
				value = Math.Max(1, Math.Min(axialView.NumFrames, value));
				if (view.HandleHairlinesChanging)
					axialView.FrameNumber = value;
				else 
					coronalView.SetHairlinesPosition(value, sagittalView.FrameNumber);
				break;
			case SliceType.Coronal:
				// Coronal-type sender: its vertical coordinate is rebuilt from coronalView's frame
				// by the same inversion, so frame 151 of 200 gives 50.
				value = Math.Max(1, Math.Min(axialView.NumFrames, value));
				if (view.HandleHairlinesChanging)
					axialView.FrameNumber = value;
				else
					sagittalView.SetHairlinesPosition(value, coronalView.NumFrames - coronalView.FrameNumber + 1);
				break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="value"></param>
		private void view_VerticalHairlinesMoving(Control sender, int value)
		{
			// Vertical drag uses the same choice between live frame change and hairline-only move.
			// Axial and Sagittal-type senders target sagittalView; the Coronal-type sender targets
			// coronalView with the inverted value.
			PictureView view = (PictureView)sender;
			switch (view.View)
			{
			case SliceType.Axial:
				value = Math.Max(1, Math.Min(sagittalView.NumFrames, value));
				if (view.HandleHairlinesChanging)
					sagittalView.FrameNumber = value;
				else
					axialView.SetHairlinesPosition(coronalView.FrameNumber, value);
				break;
			case SliceType.Sagittal:
				value = Math.Max(1, Math.Min(sagittalView.NumFrames, value));
				if (view.HandleHairlinesChanging)
					sagittalView.FrameNumber = value;
				else 
					coronalView.SetHairlinesPosition(axialView.FrameNumber, value);
				break;
			case SliceType.Coronal:
				value = Math.Max(1, Math.Min(coronalView.NumFrames - value + 1, coronalView.NumFrames));
				if (view.HandleHairlinesChanging)
					coronalView.FrameNumber = value;
				else
					sagittalView.SetHairlinesPosition(axialView.FrameNumber, coronalView.NumFrames - value + 1);
				break;
			}
		}
		#region INTERFACE PROPS
		/// <summary>
		/// Gets or sets 3DView
		/// </summary>
		public _3DView View3D
		{set 
		{
			// A non-null view is moved into pnl3D and fills the panel; setting null only clears
			// the field.
			view3D = value;
			if (value != null)
			{
				view3D.Parent = pnl3D;
				view3D.Dock = DockStyle.Fill;
				view3D.Visible = true;
					

			}
		}
		get { return view3D;}
		}

		/// <summary>
		/// Gets Coronal PictureView
		/// </summary>
		public PictureView CoronalView
		{get{return coronalView;}}

		/// <summary>
		/// Gets Sagittal PictureView
		/// </summary>
		public PictureView SagittalView
		{get{return sagittalView;}}

		/// <summary>
		/// Axial PictureView
		/// </summary>
		public PictureView AxialView
		{
			get{return axialView;}
 			set
			{
				if (value != null)
				{
					// Prepares the incoming view for use here: its region ID is cleared, it is
					// placed as an MPR axial panel, and it is given the shared tool.
					value.FrameDesc.RegionID = "";
					value.AxialLocation = AxialPanelLocation.MPR;
                    value.CurrentTool = _currentTool;
					// Removes the view from its current parent, which must be non-null, before
					// adding it here. Docking is turned off so the view is placed by explicit
					// location and size.
					value.Parent.Controls.Remove(value);
					value.Size = new Size(10, 10);
					value.Dock = DockStyle.None;
					value.Parent = this;
					this.Controls.Add(value);
                    SetViewSizes();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		public int GetFrameNumber(SliceType view)
		{
			// Maps the slice type to the view that holds it: Sagittal is held by coronalView and
			// Coronal by sagittalView; any other value returns 1.
			switch (view)
			{
			case SliceType.Axial:
				return axialView.FrameNumber;
			case SliceType.Sagittal:
				return coronalView.FrameNumber;
			case SliceType.Coronal:
				return sagittalView.FrameNumber;
			default: return 1;
			}
		}
		#endregion

		/// <summary>
		/// 
		/// </summary>
		private void axialView_WindowLevelChanged()
		{
			// Axial window/level is copied to the other two views only when this control is the
			// current view; the sagittal and coronal handlers copy unconditionally. Listeners are
			// notified in every case.
			if (IAmCurrentView)
			{
				coronalView.SetWindowLevel(axialView.Window, axialView.Level, false);
				sagittalView.SetWindowLevel(axialView.Window, axialView.Level, false);
			}
			if (WindowLevelChanged != null)
			{
				WindowLevelChanged();
			}
			axialView.Refresh();
		}

		/// <summary>
		/// 
		/// </summary>
		private void sagittalView_WindowLevelChanged()
		{
			axialView.SetWindowLevel(sagittalView.Window, sagittalView.Level, false);
			coronalView.SetWindowLevel(sagittalView.Window, sagittalView.Level, false);
			if (WindowLevelChanged != null)
			{
				WindowLevelChanged();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void coronalView_WindowLevelChanged()
		{
			axialView.SetWindowLevel(coronalView.Window, coronalView.Level, false);
			sagittalView.SetWindowLevel(coronalView.Window, coronalView.Level, false);
			if (WindowLevelChanged != null)
			{
				WindowLevelChanged();
			}
			coronalView.Invalidate();
		}

		#region Props
		/// <summary>
		/// Window
		/// </summary>
		public int Window
		{get{return coronalView.Window;}}

		/// <summary>
		/// Level
		/// </summary>
		public int Level
		{get{return coronalView.Level;}}
		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="vt"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="value"></param>
		private void view_Info(SliceType vt, int x, int y, int value)
		{
			if (Info != null)
				Info (vt, x, y, value);
		}

		/// <summary>
		/// Determines if tooltips are on
		/// </summary>
		public bool ShowTooltip
		{
            get
            {
                // Before axialView exists, the getter returns false and the setter does nothing.
                if (axialView != null)
                    return axialView.ShowTooltip;
                else return false;
            }
			
			set
			{
                if (axialView == null)
                    return;
				axialView.ShowTooltip = value;
				coronalView.ShowTooltip = value;
				sagittalView.ShowTooltip = value;
			}
		}
		
		/// <summary>
		/// Pixel size: resolution for all views
		/// </summary>
		public System.Drawing.SizeF PixelSize
		{
			// The getter reads axialView only; the setter gives all three views the same pixel
			// size.
			get { return axialView.PixelSize; }
			set
			{
				axialView.PixelSize = value;
				sagittalView.PixelSize = value;
				coronalView.PixelSize = value; 
			}
		}


		/// <summary>
		/// Handler for current tool changing in sagittal view
		/// </summary>
		private void sagittalView_CurrentToolChanged()
		{
			// Routing a view's tool change through CurrentTool pushes the tool to the other views
			// and to the 3D view.
			CurrentTool = sagittalView.CurrentTool;

		}

		/// <summary>
		/// Handler for current tool changing in coronal view
		/// </summary>
		private void coronalView_CurrentToolChanged()
		{
			CurrentTool = coronalView.CurrentTool;

		}

		/// <summary>
		/// Handler for current tool changing in axial view
		/// </summary>
		private void axialView_CurrentToolChanged()
		{
			CurrentTool = axialView.CurrentTool;
		}
		

		/// <summary>
		/// Handler for frame changing in coronal view
		/// </summary>
		private void coronalView_CurrentFrameChanged()
		{
			// After coronalView's frame changes, the axial hairlines take the coronal and sagittal
			// frames. sagittalView's hairlines take the axial frame and the inverted coronal
			// frame, so frame 151 of 200 shows at 50. The event reports SliceType.Sagittal, the
			// type this view holds.
			axialView.SetHairlinesPosition(coronalView.FrameNumber, sagittalView.FrameNumber);
			sagittalView.SetHairlinesPosition(axialView.FrameNumber,coronalView.NumFrames - coronalView.FrameNumber + 1);
			if (CurrentFrameChanged != null)
				CurrentFrameChanged(SliceType.Sagittal, coronalView.FrameNumber);
		}

		/// <summary>
		/// Handler for frame changing in axial view
		/// </summary>
		private void axialView_CurrentFrameChanged()
		{
			// After the axial frame changes, the hairlines in the other two views are recomputed
			// using the new axial frame.
			coronalView.SetHairlinesPosition(axialView.FrameNumber, sagittalView.FrameNumber);
			sagittalView.SetHairlinesPosition(axialView.FrameNumber,coronalView.NumFrames - coronalView.FrameNumber + 1);
			if (CurrentFrameChanged != null)
				CurrentFrameChanged(SliceType.Axial, axialView.FrameNumber); 
		}

		/// <summary>
		/// Handler for frame changing in sagittal view
		/// </summary>
		private void sagittalView_CurrentFrameChanged()
		{
			// sagittalView's frame change moves only the hairlines in the axial view and
			// coronalView, using its frame as their vertical coordinate; the event reports
			// SliceType.Coronal.
			axialView.SetHairlinesPosition(coronalView.FrameNumber, sagittalView.FrameNumber);
			coronalView.SetHairlinesPosition(axialView.FrameNumber, sagittalView.FrameNumber);

			if (CurrentFrameChanged != null)
				CurrentFrameChanged(SliceType.Coronal, sagittalView.FrameNumber); 
		}


		/// <summary>
		/// Changes current view type and frame depending on ROI and receives both images
		/// </summary>
        /// <param name="reg"></param>
		public void GoToRegion(Quavinia.Common.Logic.Entity.Drawing.Region reg)
		{
			// Moves the view holding the region's slice type to the region's frame; the axial
			// frame is set only when it differs. Any other slice type leaves every view unchanged.
			switch (reg.FrameDesc.View)
			{
			case SliceType.Axial:
				if(axialView.FrameNumber != reg.FrameDesc.FrameNumber)
					axialView.FrameNumber = reg.FrameDesc.FrameNumber;
				break;
			case SliceType.Sagittal:
                coronalView.FrameNumber = reg.FrameDesc.FrameNumber;
				break;
			case SliceType.Coronal:
				sagittalView.FrameNumber = reg.FrameDesc.FrameNumber;
				break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="desc"></param>
		/// <param name="sel"></param>
		private void view_CheckSelected(PictureView sender, Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor desc, out bool sel)
		{
			// sel starts false, so it has a value when no listener answers.
			sel = false;
			if (CheckSelected != null)
			{
				CheckSelected(sender, desc, out sel);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="view"></param>
		/// <param name="horizontalMarks"></param>
		/// <param name="verticalMarks"></param>
		public void SetSelectionMarks(SliceType view, List<int> horizontalMarks, List<int> verticalMarks)
		{
			// Uses the same slice-type-to-view mapping as GetFrameNumber, and hands the lists over
			// as given.
			switch (view)
			{
			case SliceType.Axial:
				axialView.SelectionMarksLayer.HorizontalMarksList = horizontalMarks;
				axialView.SelectionMarksLayer.VerticalMarksList = verticalMarks;
				break;
			case SliceType.Sagittal:
				coronalView.SelectionMarksLayer.HorizontalMarksList = horizontalMarks;
				coronalView.SelectionMarksLayer.VerticalMarksList = verticalMarks;
				break;
			case SliceType.Coronal:
				sagittalView.SelectionMarksLayer.HorizontalMarksList = horizontalMarks;
				sagittalView.SelectionMarksLayer.VerticalMarksList = verticalMarks;
				break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="frameDesc"></param>
		private void view_SelectionChanged(PictureView sender, FrameDescriptor frameDesc)
		{
			// The sender is repainted only when a listener has been notified of the change.
			if (SelectionChanged != null)
			{
				SelectionChanged(sender, frameDesc);

			
				sender.Invalidate();
			}
		}
		/// <summary>
		/// Overrides resize event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			// Views are laid out before the base class raises Resize. Splitters keep their
			// absolute X and Y across resizes and are only stretched to the new size; their
			// fractional positions are recomputed only by InitSplitters.
			SetViewSizes();
			base.OnResize (e);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="regOfInterest"></param>
		private void InitSplitters(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.ROI regOfInterest)
		{
			// Takes the parent's size first, so Parent must be set. Stored split fractions default
			// to 0.5.
			this.Size = this.Parent.Size;
			double vertSplitPos = ViewParams.USDataParser.GetSingle(Convert.ToString(regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRVerticalSplit ,0.5)));
			double horSplitPos = ViewParams.USDataParser.GetSingle(Convert.ToString(regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRHorizontalSplit, 0.5)));
			// Fractions are clamped to 0.1..0.9 and scaled over the size less the splitter
			// thickness. With Width 493, splitter width 5 and fraction 0.5, X = (493 - 5) * 0.5 =
			// 244.
			vertSplitPos = Math.Min(0.9, Math.Max(0.1, vertSplitPos));
			horSplitPos = Math.Min(0.9, Math.Max(0.1, horSplitPos));
			vertSplit.Location = new System.Drawing.Point((int)((this.Width - vertSplit.Width) * vertSplitPos),0);
			vertSplit.Size = new System.Drawing.Size(vertSplit.Width, this.Height);
            // The hidden drag splitters copy the real ones, so a drag starts from the real
            // position.
            vertSplit2.Location = vertSplit.Location;
            vertSplit2.Size = vertSplit.Size;
			horSplit.Location = new System.Drawing.Point(0,(int)((this.Height - horSplit.Height) * horSplitPos));
			horSplit.Size = new System.Drawing.Size(this.Width, horSplit.Height);
            horSplit2.Location = horSplit.Location;
            horSplit2.Size = horSplit.Size;
		}

		/// <summary>
		/// 
		/// </summary>
		private void SetViewSizes()
		{
			// The four panes sit around the splitters: coronalView top-left, sagittalView
			// top-right, axialView bottom-left, and the 3D panel bottom-right. With Width 493,
			// Height 408, vertSplit at X 244 (width 5) and horSplit at Y 201 (height 5):
			// coronalView is 244x201, sagittalView is 244x201 at (249, 0), axialView is 244x202 at
			// (0, 206), and pnl3D is 244x202 at (249, 206).
			coronalView.Location = new Point(0, 0);
            coronalView.Size = new Size(vertSplit.Location.X, horSplit.Location.Y);
            sagittalView.Location = new Point(vertSplit.Location.X + vertSplit.Width, 0); 
            sagittalView.Size = new Size(this.Width - (vertSplit.Location.X + vertSplit.Width),coronalView.Height);
            axialView.Location = new Point(0, horSplit.Location.Y + horSplit.Height);
            axialView.Size = new Size(coronalView.Width, this.Height - (horSplit.Location.Y + horSplit.Height));

			pnl3D.Location = new Point(sagittalView.Left, axialView.Top);
			pnl3D.Size = new Size(sagittalView.Width, axialView.Height);
			// Splitters are stretched last, so they span the full current size.
			SetSplitters();
		}

		/// <summary>
		/// 
		/// </summary>
		private void SetSplitters()
		{
			// Keeps each splitter's offset along its own axis, pins it to the control's edge and
			// stretches it across the control; the hidden drag splitters follow.
			vertSplit.Location = new Point(vertSplit.Location.X, 0);
            vertSplit.Size = new Size(vertSplit.Width, this.Height);
            vertSplit2.Location = vertSplit.Location;
            vertSplit2.Size = vertSplit.Size;
            horSplit.Location = new Point(0, horSplit.Location.Y);
            horSplit.Size = new Size(this.Width, horSplit.Height);
            horSplit2.Location = horSplit.Location;
            horSplit2.Size = horSplit.Size;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="desc"></param>
		/// <param name="vs"></param>
		/// <param name="pic"></param>
		private void view_PictureNeeded(FrameDescriptor desc, ViewState vs, out Picture pic)
		{
			// pic stays null when no listener supplies a picture.
			pic = null;
			if (PictureNeeded != null)
				PictureNeeded(desc, vs, out pic);
		}

		#region Implementation

		/// <summary>
		/// Gets or sets current tool
		/// </summary>
		public Tool CurrentTool
		{
			get
			{
				return _currentTool;
			}
			set
			{
				// The change is detected before assignment. Views and the 3D view always receive
				// the value, but CurrentToolChanged fires only on a real change. Because
				// _currentTool is set before the views, a view handler that calls back with the
				// same tool finds nothing changed.
				bool res = (_currentTool != value);
				_currentTool = value;
				axialView.CurrentTool = value;
				coronalView.CurrentTool = value;
				sagittalView.CurrentTool = value;
				if (view3D != null)
					view3D.CurrentTool = value;
				if (res)
				{
					if (CurrentToolChanged != null)
						CurrentToolChanged();
				}
			}
		}

		/// <summary>
		/// Number of frames in sagittal view
		/// </summary>
		public int SlicesX
		{
			set
			{
				// These frame counts bound the clamping in the hairline handlers and the default
				// frames in InitDisplay. SlicesX goes to sagittalView, SlicesY to coronalView and
				// SlicesZ to axialView.
				sagittalView.NumFrames = value;
			}
		}

		/// <summary>
		/// Number of frames in coronal view
		/// </summary>
		public int SlicesY
		{
			set
			{
					coronalView.NumFrames = value;
			}
		}

		/// <summary>
		/// Number of frames in axial view
		/// </summary>
		public int SlicesZ
		{
			set
			{
				axialView.NumFrames = value;
			}
		}
		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="axial"></param>
		/// <param name="sagittal"></param>
		/// <param name="coronal"></param>
		public void SetColors(Color axial, Color sagittal, Color coronal)
		{
			// Each view's ForeColor is its own color, while its hairlines and selection marks use
			// the colors of the other two views; for example, axialView's hairlines use the
			// coronal and sagittal colors.
			axialView.ForeColor = axial; 
			coronalView.ForeColor = coronal; 
			sagittalView.ForeColor = sagittal;
			sagittalView.SetHairlinesColor(axial, coronal);
			axialView.SetHairlinesColor(coronal, sagittal);
			coronalView.SetHairlinesColor(axial, sagittal);

			axialView.SetSelectionMarksColors(sagittal, coronal);
			coronalView.SetSelectionMarksColors(sagittal, axial);
			sagittalView.SetSelectionMarksColors(coronal, axial);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="regOfInterest"></param>
		public void InitDisplay(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.ROI regOfInterest)
		{
			// Layout comes first, so the views have sizes before frames, pan and zoom are
			// restored.
			InitSplitters(regOfInterest);
			SetViewSizes();

			//--restoring MPR rotation matrix
			if(!regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRRotationMatrix))
			{
				// Reads the ';'-separated numbers written by WriteToRoi into a fresh array,
				// parsing them with the same USDataParser used for formatting.
				string matrixStr = (string)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRRotationMatrix, "");
				char[] sep = new char[]{';'}; 
				string[] strings = matrixStr.Split(sep);
				_rotationMatrix = new double[9];
				for(int i=0;i<strings.Length;i++)
				{
					_rotationMatrix[i] = ViewParams.USDataParser.GetDouble(strings[i]);
				}
			
				double angleV = 0;
				double angleH = 0;
				double angleP = 0;
				// Pinned for the native conversion and freed right after it.
				GCHandle hMatrix = GCHandle.Alloc(_rotationMatrix, GCHandleType.Pinned);
				IntPtr ptr = Marshal.UnsafeAddrOfPinnedArrayElement(_rotationMatrix, 0);

				int n = QuaviniaDeclarations.Mat2XYZAngles(ptr, ref angleV, ref angleH, ref angleP);
				hMatrix.Free();

				// Native angles come back in radians and are converted to degrees with a fixed
				// sign per view: axial takes -angleP, coronalView takes -angleV and sagittalView
				// takes +angleH. For example, angleP = pi/12 gives an axial angle of -15.
				double angle = -1 * angleP * 180 / Math.PI;
				axialView.Angle = angle;

				angle = -1 * angleV * 180 / Math.PI;
				coronalView.Angle = angle;

				angle = angleH * 180 / Math.PI;
				sagittalView.Angle = angle;
			}
			
			// Hairline ranges come from the other views' frame counts, so SlicesX/Y/Z must already
			// be set.
			sagittalView.SetHairlines(axialView.NumFrames, coronalView.NumFrames);
			axialView.SetHairlines(coronalView.NumFrames, sagittalView.NumFrames);
			coronalView.SetHairlines(axialView.NumFrames, sagittalView.NumFrames);
			// A missing frame key defaults to the middle frame by integer division; for example,
			// 301 frames gives 150.
			sagittalView.FrameNumber = (int)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalFrame, sagittalView.NumFrames / 2); 
			axialView.FrameNumber = (int)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialFrame, axialView.NumFrames / 2);
			coronalView.FrameNumber = (int)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalFrame, coronalView.NumFrames / 2);
			axialView.SliceThickness = (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxSliceThickness, axialView.SliceThickness);
			coronalView.SliceThickness = (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCorSliceThickness, coronalView.SliceThickness);
			sagittalView.SliceThickness = (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagSliceThickness, sagittalView.SliceThickness);
			// Pan and zoom are restored only when all three of a view's keys are present;
			// otherwise the view is reset with Restore. The axial branch also updates the cached
			// _axialZoom and _axialPan that WriteToRoi saves.
			if(regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanX) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanY) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialZoom))
			{
				axialView.Restore();
			}
			else
			{
				axialView.Pan = new PointF((float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanX, 0), (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanY, 0));
				axialView.Zoom =  (double)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialZoom, 1);
				_axialZoom = axialView.Zoom;
				_axialPan = axialView.Pan;
			}
			if (regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanX) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanY) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalZoom))
			{
				sagittalView.Restore();
			}
			else
			{
				sagittalView.Pan = new PointF((float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanX, 0), (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanY, 0));
				sagittalView.Zoom =  (double)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalZoom, 1);
			}

			if (regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanX) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanY) || regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalZoom))
			{
				coronalView.Restore();
			}
			else
			{
				coronalView.Pan = new PointF((float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanX, 0), (float)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanY, 0));
				coronalView.Zoom =  (double)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalZoom, 1);
			}

			if (!regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.ShowRuler))
				ShowRuler = (bool)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.ShowOverlay, true);

			if (!regOfInterest.IsMissing(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.ShowOverlay))
				ShowOverlay = (bool)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.ShowOverlay, true);

			//--defaulting
			int win = 0;
			int lev = 0;
			// Window/level starts at 0/0, is replaced by a listener's default for ViewType.MPR,
			// and is then replaced by any stored MPRWindow and MPRLevel.
			if (NeedDefaultWindowLevel != null)
			{
				NeedDefaultWindowLevel(ViewType.MPR, out win, out lev);
			}
			//--restoring window/level
			
			win = (int)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRWindow, win);
			lev = (int)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRLevel, lev);
			SetWindowLevel(win, lev);

			
			// ShowRuler is applied again from its own key, defaulting to true, after the
			// conditional assignment above.
			ShowRuler = (bool)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.ShowRuler, true);
			Mip = (bool)regOfInterest.GetValue(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRMIP, false);
			// A final refresh of all three views once every setting is in place.
			RefreshAll();
		}

		/// <summary>
		/// Regions for all views
		/// </summary>
		public Regions Regions
		{
			get { return _regions; }
			set
			{
				axialView.Regions = value;
				coronalView.Regions = value;
				sagittalView.Regions = value;
				_regions = value;
			}
		}

		/// <summary>
		/// Force all views to refresh
		/// </summary>
		public void RefreshAll()
		{
			axialView.RefreshAll();
			coronalView.RefreshAll();
			sagittalView.RefreshAll();
		}

		/// <summary>
		/// Sets window/level for all views
		/// </summary>
		/// <param name="window"></param>
		/// <param name="level"></param>
		public void SetWindowLevel(int window, int level)
		{
			// The two-argument overload is applied to each view in turn.
			axialView.SetWindowLevel(window, level);
			coronalView.SetWindowLevel(window, level);
			sagittalView.SetWindowLevel(window, level);
		}

		/// <summary>
		/// 
		/// </summary>
		public void SetOriginalPositionAndSize()
		{
			axialView.Restore();
			coronalView.Restore();
			sagittalView.Restore();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="regOfInterest"></param>
		public void WriteToRoi(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.ROI regOfInterest)
		{
			// Axial pan and zoom come from the cached fields, while coronal and sagittal values
			// are read live; window and level are taken from sagittalView.
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialFrame, axialView.FrameNumber);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanX, _axialPan.X);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialPanY, _axialPan.Y);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxialZoom, _axialZoom);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRAxSliceThickness, axialView.SliceThickness);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalFrame, coronalView.FrameNumber);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanX, coronalView.Pan.X);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalPanY, coronalView.Pan.Y);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCoronalZoom, coronalView.Zoom);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRCorSliceThickness, coronalView.SliceThickness);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalFrame, sagittalView.FrameNumber);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanX, sagittalView.Pan.X);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalPanY, sagittalView.Pan.Y);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagittalZoom, sagittalView.Zoom);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRSagSliceThickness, sagittalView.SliceThickness);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRWindow, sagittalView.Window);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRLevel, sagittalView.Level);
			// The nine values are joined with ';' and no trailing separator, matching the split in
			// InitDisplay.
			string matrixStr = "";
			for (int k = 0; k <= 8; k++)
			{
				matrixStr += ViewParams.USDataParser.FormatDouble(_rotationMatrix[k]);
				if (k < 8) matrixStr += ";";
			}

			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRRotationMatrix, matrixStr);
			
			// Stores each splitter position as a fraction of the free width or height, the inverse
			// of InitSplitters: X 244 with Width 493 and splitter width 5 gives 244 / 488 = 0.5.
			double vertSplitLocation = ((double)vertSplit.Location.X) / (((double)this.Width) - vertSplit.Width);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRVerticalSplit, vertSplitLocation);

			double horSplitLocation = ((double)horSplit.Location.Y) / (((double)this.Height) - horSplit.Height);
			regOfInterest.AddParam(Quavinia._3DCT.Viewing.Entity.RegionOfInterest.RoiParams.MPRHorizontalSplit, horSplitLocation);

		}

		#region Splitters' events
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void horSplit_MouseUp(object sender, MouseEventArgs e)
		{
				// Acts only after a drag began on this splitter: the drop position is copied to
				// the real splitter, the drag splitter is hidden and the panes are laid out again.
				if (horSplitMoving)
				{
					horSplitMoving = false;
					horSplit.Location = horSplit2.Location;
					horSplit2.Visible = false;
					SetViewSizes();
				}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void horSplit_MouseMove(object sender, MouseEventArgs e)
		{
			if (horSplitMoving)
			{
				// e.Y is relative to the real splitter, which stays put during the drag, so the
				// drag splitter goes to the real splitter's Y plus that offset, clamped to
				// 50..Height-50; Y 201 with e.Y -30 gives 171. DoEvents lets the repaints appear
				// while the mouse is still moving.
				horSplit2.Location = new Point(horSplit.Location.X, Math.Min(Math.Max(50, horSplit.Location.Y + e.Y), this.Height - 50));
				horSplit.Refresh();
				vertSplit.Refresh();
				axialView.Refresh();
				coronalView.Refresh();
				sagittalView.Refresh();
				Application.DoEvents();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void horSplit_MouseDown(object sender, MouseEventArgs e)
		{
			// Starts a drag: sets the flag and shows the drag splitter on top of the views.
			horSplit.Focus();
				horSplitMoving = true;
				horSplit2.Visible = true;
				horSplit2.BringToFront(); 
				horSplit2.Refresh();
			
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void vertSplit_MouseUp(object sender, MouseEventArgs e)
		{
			if (vertSplitMoving)
			{
				vertSplitMoving = false;
				vertSplit.Location = vertSplit2.Location;
				vertSplit2.Visible = false;
				SetViewSizes();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void vertSplit_MouseMove(object sender, MouseEventArgs e)
		{
			if (vertSplitMoving)
			{
				// Same as the horizontal drag, using X and Width instead of Y and Height.
				vertSplit2.Location = new Point(Math.Min(Math.Max(50, vertSplit.Location.X + e.X), this.Width - 50), vertSplit.Location.Y);
				vertSplit.Refresh();
				horSplit.Refresh();
				axialView.Refresh();
				coronalView.Refresh();
				sagittalView.Refresh();
				Application.DoEvents();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void vertSplit_MouseDown(object sender, MouseEventArgs e)
		{
			vertSplit.Focus();
			vertSplitMoving = true;
			vertSplit2.Visible = true;
			vertSplit2.BringToFront();
			vertSplit2.Refresh();
		}
		/// <summary>
		/// Drag flags are set on mouse down and cleared on mouse up; the mouse-move handlers act
		/// only while a flag is set.
		/// </summary>
		bool horSplitMoving = false;
		bool vertSplitMoving = false;

		//Axial state
		bool _axialStateSaved = false;

		/// <summary>
		/// Saves axial state (zoom, pan)
		/// </summary>
		internal void SaveAxialState()
		{
			// Copies the live axial zoom and pan into the cache and marks it saved, which enables
			// RestoreAxialState.
			_axialZoom = axialView.Zoom;
			_axialPan = new PointF(axialView.Pan.X, axialView.Pan.Y);
			_axialStateSaved = true;
		}

		/// <summary>
		/// 
		/// </summary>
		internal void RestoreAxialState()
		{
			// Does nothing until a state has been saved. Otherwise it puts back zoom and pan and
			// applies coronalView's window/level to the axial view.
			if (!_axialStateSaved)
				return;
			else
			{
				axialView.Zoom = _axialZoom;
				axialView.Pan = new PointF(_axialPan.X, _axialPan.Y);
				axialView.Invalidate();
				axialView.SetWindowLevel(coronalView.Window, coronalView.Level);
			}
			
		}
		#endregion

		/// <summary>
		/// Uses the same mapping as GetFrameNumber: Sagittal thickness goes to coronalView and
		/// Coronal thickness to sagittalView.
		/// </summary>
		internal void SetSliceThickness(float val, SliceType sliceType)
		{
			switch (sliceType)
			{
				case SliceType.Axial:
					axialView.SliceThickness = val;
					break;
				case SliceType.Sagittal:
					coronalView.SliceThickness = val;
					break;
				case SliceType.Coronal:
					sagittalView.SliceThickness = val;
					break;
			}
		}

		/// <summary>
		/// Delegate for setting frame number of a view
		/// </summary>
		/// <param name="vt"></param>
		/// <param name="frameNumber"></param>
		public delegate void SetFrameNumberDelegate(SliceType vt, int frameNumber);
	}
}
#pragma warning restore 1591
