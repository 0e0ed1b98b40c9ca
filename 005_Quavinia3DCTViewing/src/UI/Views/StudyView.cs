/*
 * A WinForms user control that shows one study through several image views: axial, coronal,
 * sagittal, raw frame, selected pictures, MPR, frame, panoramic, TMJ cross-section and 3D. The
 * constructor subscribes to each view's request events (picture, frame descriptor and view state,
 * info text, default window level) and its change notifications. The handlers answer requests
 * through shared helpers such as GetViewState and HandleViewNeedInfo, or raise the control's own
 * events such as WindowLevelChanged and SliceThicknessChanged. Slice thickness set in one plane
 * view is pushed to the MPR view, and MPR thickness changes are pushed back to the matching plane
 * view. Properties such as IsRemoteStudy and Mip read the shared fields _study, _currentView and
 * _remoteStudy and apply one value to several views at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using static Quavinia._3DCT.Viewing.Entity.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// This component handles the image visual area, can handle multipe images
    /// </summary>
    public partial class StudyView : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Container used by the designer-generated code; it starts as null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Palette for the control; the constructor switches it to grayscale before any view is
        /// wired.
        /// </summary>
        private Palette _palette = new Palette();
        private Color axialColor = Color.FromArgb(102, 255, 239);
        private Color coronalColor = Color.FromArgb(255, 106, 76);
        private Color sagittalColor = Color.FromArgb(85, 164, 255);
        /// <summary>
        /// Backing value for Display3D; the property setter only stores it and does nothing else.
        /// </summary>
        private bool _display3D = false;

        /// <summary>
        /// Created in the constructor; the control answers its data requests (nerve points,
        /// panoramic points, study dimensions, pixel size and so on) through the _NCTManager_*
        /// handlers.
        /// </summary>
        private Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManager _NCTManager = null;

        /// <summary>
        /// Changed only through the IsRemoteStudy setter, which also pushes the value to the study
        /// and to the views.
        /// </summary>
        bool _remoteStudy = false;
        /// <summary>
        /// Backing value for NerveEnabled; the setter only stores it.
        /// </summary>
        bool _nerveEnabled = true;

        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        private string _currentFilter = "";
        private List<Quavinia._3DCT.Viewing.Entity.Filter> _filters = new List<Quavinia._3DCT.Viewing.Entity.Filter>();

        /// <summary>
        /// Region of interest, created together with the control instead of on demand.
        /// </summary>
        Quavinia._3DCT.Viewing.Entity.RegionOfInterest.ROI _regionOfInterest = new Quavinia._3DCT.Viewing.Entity.RegionOfInterest.ROI();

        #endregion

        #region Public Fields

        /// <summary>
        /// Stays null until a study is assigned; handlers such as
        /// selectedView_FrameDescAndViewStateNeeded dereference it without a check, so they assume
        /// a study is loaded.
        /// </summary>
        Quavinia._3DCT.Viewing.Entity.Study _study = null;
        /// <summary>
        /// Starts as MPR, so mprView_MPRVisibleNeeded answers true at first and
        /// HasDefaultViewSettings answers false.
        /// </summary>
        ViewType _currentView = ViewType.MPR;

        /// <summary>
        /// Copied into each view's ShowOverlay in the constructor; because bool is a value type,
        /// changing this field later does not update the views.
        /// </summary>
        bool _showOverlay = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public StudyView()
        {
            // Must run first, because it creates every child view that the rest of the constructor
            // subscribes to and configures.
            InitializeComponent();

            _palette.SetGrayscale();

            // The selected view gets three rows here; its column count is set together with the
            // other grid views at the end of the constructor.
            selectedView.Rows = 3;

            // Initalize the eventhandler with the View
            //
            axialView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            // Each plane view has its own frame handler, because that handler fixes the slice type
            // (Axial here) in the frame descriptor it returns.
            axialView.FrameDescAndViewStateNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.SelectedPicFrameDescAndViewStateNeeded(axialView_FrameDescAndViewStateNeeded);
            axialView.WindowLevelChanged += new BaseDelegate(axialView_WindowLevelChanged);
            axialView.CurrentToolChanged += new BaseDelegate(axialView_CurrentToolChanged);
            // The three plane views, the selected view and the MPR-style selection check all share
            // orView_CheckSelection; the raw frame view uses its own check.
            axialView.CheckSelection += new IsSelectedORDelegate(orView_CheckSelection);
            axialView.SelectionChanged += new SwitchOrSelectionDelegate(view_SelectionChanged);
            // Each view has its own NeedInfo handler, so that a view-specific slice type is passed
            // to HandleViewNeedInfo.
            axialView.NeedInfo += new Ref2StringDelegate(axialView_NeedInfo);
            axialView.ShowPatientInfo = true;
            axialView.ShowRegions = true;
            axialView.ShowOverlay = _showOverlay;
            // Tags the view state with the view type, so that shared handlers such as
            // view_NeedDefaultWindowLevel can tell the views apart.
            axialView.ViewStateDesc.VType = ViewType.Axial;
            axialView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            // Thickness changes go to view_SliceThicknessChanged, which uses the sender to pick
            // the matching MPR plane.
            axialView.SliceThicknessChanged += new SliceThicknessChangedDelegate(view_SliceThicknessChanged);
            axialView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The coronal view is wired the same way as the axial view, with coronal-specific
            // frame and info handlers.
            coronalView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            coronalView.FrameDescAndViewStateNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.SelectedPicFrameDescAndViewStateNeeded(coronalView_FrameDescAndViewStateNeeded);
            coronalView.WindowLevelChanged += new BaseDelegate(coronalView_WindowLevelChanged);
            coronalView.CurrentToolChanged += new BaseDelegate(coronalView_CurrentToolChanged);
            coronalView.CheckSelection += new IsSelectedORDelegate(orView_CheckSelection);
            coronalView.SelectionChanged += new SwitchOrSelectionDelegate(view_SelectionChanged);
            coronalView.NeedInfo += new Ref2StringDelegate(coronalView_NeedInfo);
            coronalView.ShowPatientInfo = true;
            coronalView.ShowRegions = true;
            coronalView.ShowOverlay = _showOverlay;
            coronalView.ViewStateDesc.VType = ViewType.Coronal;
            coronalView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            coronalView.SliceThicknessChanged += new SliceThicknessChangedDelegate(view_SliceThicknessChanged);
            coronalView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The sagittal view follows the same pattern, with sagittal-specific frame and info
            // handlers.
            sagittalView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            sagittalView.FrameDescAndViewStateNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.SelectedPicFrameDescAndViewStateNeeded(sagittalView_FrameDescAndViewStateNeeded);
            sagittalView.WindowLevelChanged += new BaseDelegate(sagittalView_WindowLevelChanged);
            sagittalView.CurrentToolChanged += new BaseDelegate(sagittalView_CurrentToolChanged);
            sagittalView.CheckSelection += new IsSelectedORDelegate(orView_CheckSelection);
            sagittalView.SelectionChanged += new SwitchOrSelectionDelegate(view_SelectionChanged);
            sagittalView.NeedInfo += new Ref2StringDelegate(sagittalView_NeedInfo);
            sagittalView.ShowPatientInfo = true;
            sagittalView.ShowRegions = true;
            sagittalView.ShowOverlay = _showOverlay;
            sagittalView.ViewStateDesc.VType = ViewType.Sagittal;
            sagittalView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            sagittalView.SliceThicknessChanged += new SliceThicknessChangedDelegate(view_SliceThicknessChanged);
            sagittalView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The raw frame view has no SliceThicknessChanged subscription. It adds
            // CheckProjection and uses its own selection check.
            rawFrameView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            rawFrameView.FrameDescAndViewStateNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.SelectedPicFrameDescAndViewStateNeeded(rawFrameView_FrameDescAndViewStateNeeded);
            rawFrameView.CurrentToolChanged += new BaseDelegate(rawFrameView_CurrentToolChanged);
            rawFrameView.CheckSelection += new IsSelectedORDelegate(rawFrameView_CheckSelection);
            rawFrameView.SelectionChanged += new SwitchOrSelectionDelegate(view_SelectionChanged);
            rawFrameView.WindowLevelChanged += new BaseDelegate(rawFrameView_WindowLevelChanged);
            rawFrameView.CheckProjection += new RefBoolDelegate(rawFrameView_CheckProjection);
            rawFrameView.NeedInfo += new Ref2StringDelegate(rawFrameView_NeedInfo);
            rawFrameView.ShowPatientInfo = true;
            rawFrameView.ShowRegions = true;
            rawFrameView.ShowOverlay = _showOverlay;
            rawFrameView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            rawFrameView.ViewStateDesc.VType = ViewType.RawFrame;
            rawFrameView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The selected view has no handler of its own for thickness. Its picture and frame
            // handlers are attached further down, after the MPR view is wired.
            selectedView.WindowLevelChanged += new BaseDelegate(selectedView_WindowLevelChanged);
            selectedView.CurrentToolChanged += new BaseDelegate(selectedView_CurrentToolChanged);
            selectedView.CheckSelection += new IsSelectedORDelegate(orView_CheckSelection);
            selectedView.CheckProjection += new RefBoolDelegate(selectedView_CheckProjection);
            selectedView.SelectionChanged += new SwitchOrSelectionDelegate(view_SelectionChanged);
            selectedView.CheckSelection += new IsSelectedORDelegate(orView_CheckSelection);
            selectedView.NeedInfo += new Ref2StringDelegate(selectedView_NeedInfo);
            selectedView.ShowPatientInfo = true;
            selectedView.DisplayDistance = false;
            selectedView.ShowRegions = true;
            selectedView.ShowOverlay = _showOverlay;
            selectedView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            // With SeparateViewState set, the selected view asks for each picture's view state
            // through NeedPictureViewState instead of sharing one state.
            selectedView.NeedPictureViewState += new PictureViewStateDelegate(selectedView_NeedPictureViewState);
            selectedView.ViewStateDesc.VType = ViewType.Selected;
            selectedView.SeparateViewState = true;

            // The MPR view uses different delegate types for selection (CheckSelected /
            // SelectionDelegate). It also exposes extra requests: mouse-position Info, WAC
            // regions, HU profile graphs, and whether it is visible or current.
            mprView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            mprView.CheckSelected += new CheckSelectedDelegate(PicView_CheckSelected);
            mprView.SelectionChanged += new SelectionDelegate(PicView_SelectionChanged);
            mprView.CurrentToolChanged += new BaseDelegate(mprView_CurrentToolChanged);
            mprView.Info += new Quavinia._3DCT.Viewing.Entity.MousePositionDelegate(mprView_Info);
            mprView.WindowLevelChanged += new BaseDelegate(mprView_WindowLevelChanged);
            mprView.CurrentFrameChanged += new ViewFrameDelegate(mprView_CurrentFrameChanged);
            mprView.SetWAC += new ShapeRegDelegate(mprView_SetWAC);
            // MPR thickness changes come back through mprView_SliceThicknessChanged, which updates
            // the matching plane view; view_SliceThicknessChanged handles the opposite direction.
            mprView.SliceThicknessChanged += new SliceThicknessChangedDelegate2(mprView_SliceThicknessChanged);
            mprView.MPRVisibleNeeded += new RefBoolDelegate(mprView_MPRVisibleNeeded);
            mprView.HUProfileGraphNeeded += new RegionDelegate(mprView_HUProfileGraphNeeded);
            mprView.NeedInfo += new Ref2StringDelegate(mprView_NeedInfo);
            mprView.Rotated += new BaseDelegate(mprView_Rotated);
            mprView.ShowOverlay = _showOverlay;
            mprView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            mprView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);
            mprView.AmICurrentView += new RefBoolDelegate(mprView_AmICurrentView);

            // The selected view's frames come from the study selection list; see
            // selectedView_FrameDescAndViewStateNeeded.
            selectedView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            selectedView.FrameDescAndViewStateNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.SelectedPicFrameDescAndViewStateNeeded(selectedView_FrameDescAndViewStateNeeded);
            selectedView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);

            // The frame view also reports bad frames, through CheckBadFrame and BadFrameChanged,
            // alongside selection.
            frameView.PictureNeeded += new Quavinia._3DCT.Viewing.Entity.Declarations.PictureNeededDelegate(view_PictureNeeded);
            frameView.CheckSelected += new PicViewFrameDescOutBoolDelegate(frameView_CheckSelected);
            frameView.CheckBadFrame += new PicViewFrameDescOutBoolDelegate(frameView_CheckBadFrame);
            frameView.CurrentToolChanged += new BaseDelegate(frameView_CurrentToolChanged);
            frameView.SelectionChanged += new PicViewFrameDescDelegate(frameView_SelectionChanged);
            frameView.BadFrameChanged += new PicViewFrameDescDelegate(frameView_BadFrameChanged);
            frameView.WindowLevelChanged += new BaseDelegate(frameView_WindowLevelChanged);
            frameView.ShowSliceThickness = false;
            frameView.ShowHairlines = false;
            frameView.ShowInfo = true;
            // Reuses the raw frame view's info handler, so the frame view's info text is built for
            // SliceType.Frame.
            frameView.NeedInfo += new Ref2StringDelegate(rawFrameView_NeedInfo);
            frameView.View = DICOMLib.SliceType.Frame;
            frameView.ShowOverlay = _showOverlay;
            frameView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            frameView.ViewStateDesc.VType = ViewType.Frame;
            frameView.DisplayDisclaimer = true;
            frameView.ShowBadFrame = true;
            frameView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The panoramic view requests its pictures through its own NeedPicture handler instead
            // of the shared view_PictureNeeded.
            panoramicView.NeedPicture += new PanoramicPictureDelegate(panoramicView_NeedPicture);
            panoramicView.CheckSelected += new PicViewFrameDescOutBoolDelegate(PicView_CheckSelected);
            panoramicView.SelectionChanged += new PicViewFrameDescDelegate(PicView_SelectionChanged);
            panoramicView.ShowOverlay = _showOverlay;
            panoramicView.NeedDefaultWindowLevel += new ViewTypeWLDelegate(view_NeedDefaultWindowLevel);
            panoramicView.WindowLevelChanged += new BaseDelegate(panoramicView_WindowLevelChanged);
            panoramicView.NeedInfo += new Ref2StringDelegate(panoramicView_NeedInfo);
            panoramicView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // The TMJ view shares the panoramic selection handlers (PicView_*) but has its own
            // picture, window level and info handlers.
            tmjView.NeedPicture += new PanoramicPictureDelegate(tmjView_NeedPicture);
            tmjView.SelectionChanged += new PicViewFrameDescDelegate(PicView_SelectionChanged);
            tmjView.CheckSelected += new PicViewFrameDescOutBoolDelegate(PicView_CheckSelected);
            tmjView.WindowLevelChanged += new BaseDelegate(tmjView_WindowLevelChanged);
            tmjView.NeedInfo += new Ref2StringDelegate(tmjView_NeedInfo);
            tmjView.ShowOverlay = _showOverlay;
            tmjView.WindowLevelChanging += new Int2Delegate(view_WindowLevelChanging);

            // event handling for 3D
            view3D.HairlineMoved += new ThreeFloatDelegate(view3D_HairlineMoved);
            // The 3D view reports its own events (hairline moves, presets, window level, loading
            // and selection outcomes), each handled separately.
            view3D.PresetChanged += new PresetDelegate(view3D_PresetChanged);
            view3D.WLChanged += new Int2Delegate(view3D_WLChanged);
            view3D.Displayed += new BaseDelegate(view3D_Displayed);
            view3D.CurrentToolChanged += new BaseDelegate(view3D_CurrentToolChanged);
            view3D.Closed += new BaseDelegate(view3D_Closed);
            view3D.PictureSelected += new Sel3DDelegate(view3D_PictureSelected);
            view3D.LoadingCanceled += new BaseDelegate(view3D_LoadingCanceled);
            view3D.SelectionFailed += new BaseDelegate(view3D_SelectionFailed);

            // The nerve manager gets no data of its own here; every piece of data it needs is
            // requested back from this control through the events wired below.
            _NCTManager = new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManager();
            _NCTManager.NervePointsNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerNervePointsAndRadiusDelegate(_NCTManager_NervePointsNeeded);
            _NCTManager.PanoramicPointsNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerPanoramicPointsDelegate(_NCTManager_PanoramicPointsNeeded);
            _NCTManager.StudyDimensionNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerStudyDimenstionsDelegate(_NCTManager_StudyDimensionNeeded);
            _NCTManager.CurrentAxialFrameNumberNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerCurrentAxialFrameNumberDelegate(_NCTManager_CurrentAxialFrameNumberNeeded);
            _NCTManager.StudyPixelSizeNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerPixelSizeDelegate(_NCTManager_StudyPixelSizeNeeded);
            _NCTManager.CrossSectionPointsNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerCrossSectionPointsDelegate(_NCTManager_CrossSectionPointsNeeded);
            _NCTManager.PanoramicSettingsNeeded += new Quavinia._3DCT.Viewing.Entity.NerveManagement.NCTManagerPanoramicSettingsDelegate(_NCTManager_PanoramicSettingsNeeded);

            // The three plane views, the selected view and the raw frame view all get three
            // columns.
            axialView.Columns = 3;
            coronalView.Columns = 3;
            sagittalView.Columns = 3;
            selectedView.Columns = 3;
            rawFrameView.Columns = 3;
        }

        #endregion // Constructor

        #region Event Handlers

        /// <summary>
        /// Reads the CurrentView property, whereas mprView_MPRVisibleNeeded reads the _currentView
        /// field directly.
        /// </summary>
        private void mprView_AmICurrentView(ref bool value)
        {
            value = (CurrentView == ViewType.MPR);
        }

        /// <summary>
        /// Passes the two window-level values from any view straight to this control's
        /// WindowLevelChanging subscribers; the null check skips the call when no one is
        /// subscribed.
        /// </summary>
        private void view_WindowLevelChanging(int val1, int val2)
        {
            if (WindowLevelChanging != null)
                WindowLevelChanging(val1, val2);
        }

        /// <summary>
        /// Passes the MPR region on to the shared HU profile graph routine.
        /// </summary>
        private void mprView_HUProfileGraphNeeded(Quavinia.Common.Logic.Entity.Drawing.Region reg)
        {
            HandleShowRegionHUProfileGraph(reg);
        }

        /// <summary>
        /// Turns a failed 3D picture selection into this control's Selection3DFailed event.
        /// </summary>
        private void view3D_SelectionFailed()
        {
            if (Selection3DFailed != null)
                Selection3DFailed();
        }

        /// <summary>
        /// The MPR view counts as visible only when the current view is exactly MPR; the
        /// single-plane views (Axial, Coronal, Sagittal) answer false.
        /// </summary>
        private void mprView_MPRVisibleNeeded(ref bool value)
        {
            value = (_currentView == ViewType.MPR);
        }

        /// <summary>
        /// Maps the sender to a plane. For example, 2.5 from coronalView becomes
        /// mprView.SetSliceThickness(2.5, Coronal). Any other sender skips the MPR update, but the
        /// event below is still raised.
        /// </summary>
        private void view_SliceThicknessChanged(object sender, float val)
        {
            if (sender.Equals(axialView))
                mprView.SetSliceThickness(val, DICOMLib.SliceType.Axial);
            else if (sender.Equals(coronalView))
                mprView.SetSliceThickness(val, DICOMLib.SliceType.Coronal);
            else if (sender.Equals(sagittalView))
                mprView.SetSliceThickness(val, DICOMLib.SliceType.Sagittal);

            if (SliceThicknessChanged != null)
                SliceThicknessChanged();
        }

        /// <summary>
        /// Reverse direction of view_SliceThicknessChanged: the MPR plane type picks the plane view
        /// to update. Other slice types change no view, but the event is still raised.
        /// </summary>
        private void mprView_SliceThicknessChanged(DICOMLib.SliceType viewType, float val)
        {
            switch (viewType)
            {
                case DICOMLib.SliceType.Coronal:
                    coronalView.Thickness = val;
                    break;

                case DICOMLib.SliceType.Axial:
                    axialView.Thickness = val;
                    break;

                case DICOMLib.SliceType.Sagittal:
                    sagittalView.Thickness = val;
                    break;
            }

            if (SliceThicknessChanged != null)
                SliceThicknessChanged();
        }

        /// <summary>
        /// The ordinal is one-based while the selection index is zero-based, so ordinal 1 reads
        /// selection entry 0. This handler needs _study to be set.
        /// </summary>
        private void selectedView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            _study.Selection.GetPicData(ordinalNumber - 1, ref desc);
            vs = GetViewState(desc);
        }

        /// <summary>
        /// Unlike the selected view, the ordinal is used as the frame number as it is, with no
        /// offset. The same holds for the three plane handlers below.
        /// </summary>
        private void rawFrameView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            desc.FrameNumber = ordinalNumber;
            desc.View = DICOMLib.SliceType.Frame;
            vs = GetViewState(desc);
        }

        private void sagittalView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            desc.FrameNumber = ordinalNumber;
            desc.View = DICOMLib.SliceType.Sagittal;
            vs = GetViewState(desc);
        }

        private void coronalView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            desc.FrameNumber = ordinalNumber;
            desc.View = DICOMLib.SliceType.Coronal;
            vs = GetViewState(desc);
        }

        private void axialView_FrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs)
        {
            desc = new FrameDescriptor();
            desc.FrameNumber = ordinalNumber;
            desc.View = DICOMLib.SliceType.Axial;
            vs = GetViewState(desc);
        }

        /// <summary>
        /// The TMJ view reports its info as a cross-section slice.
        /// </summary>
        private void tmjView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.CrossSection, ref value1, ref value2);
        }

        private void panoramicView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.Panoramic, ref value1, ref value2);
        }

        private void selectedView_NeedInfo(ref string value1, ref string value2)
        {
            // The selected view passes SliceType.None, since it has no single plane type.
            HandleViewNeedInfo(DICOMLib.SliceType.None, ref value1, ref value2);
        }

        private void rawFrameView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.Frame, ref value1, ref value2);
        }

        private void sagittalView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.Sagittal, ref value1, ref value2);
        }

        private void coronalView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.Coronal, ref value1, ref value2);
        }

        private void mprView_NeedInfo(ref string value1, ref string value2)
        {
            // The MPR view reports its info with the same slice type as the axial view.
            HandleViewNeedInfo(DICOMLib.SliceType.Axial, ref value1, ref value2);
        }

        private void axialView_NeedInfo(ref string value1, ref string value2)
        {
            HandleViewNeedInfo(DICOMLib.SliceType.Axial, ref value1, ref value2);
        }

        /// <summary>
        /// The panoramic and TMJ window level changes are both forwarded to this control's
        /// WindowLevelChanged event.
        /// </summary>
        private void panoramicView_WindowLevelChanged()
        {
            if (WindowLevelChanged != null)
                WindowLevelChanged();
        }

        private void tmjView_WindowLevelChanged()
        {
            if (WindowLevelChanged != null)
                WindowLevelChanged();
        }

        #endregion // Event Handlers

        #region Public Methods

        /// <summary>
        /// Explicit accessors that store subscribers in the _remotePanoramicFrameNeeded delegate
        /// field, not in a compiler-generated one.
        /// </summary>
        public event Quavinia._3DCT.Viewing.Entity.RemotePanoramicFrameNeededDelegate RemotePanoramicFrameNeeded
        {
            add
            {
                _remotePanoramicFrameNeeded += value;
            }
            remove
            {
                _remotePanoramicFrameNeeded -= value;
            }
        }

        /// <summary>
        /// Same pattern as RemotePanoramicFrameNeeded, backed by _remoteCrossSectionFrameNeeded.
        /// </summary>
        public event Quavinia._3DCT.Viewing.Entity.RemoteCrossSectionFrameNeededDelegate RemoteCrossSectionFrameNeeded
        {
            add
            {
                _remoteCrossSectionFrameNeeded += value;
            }
            remove
            {
                _remoteCrossSectionFrameNeeded -= value;
            }
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it stores the value,
        /// copies it to the study if one is loaded, and then sets each view's working mode.
        /// </summary>
        public bool IsRemoteStudy
        {
            set
            {
                if ( _remoteStudy != value )
                {
                    _remoteStudy = value;

                    if (_study != null)
                        _study.IsRemote = value;

                    SetViewsWorkingMode();
                }
            }

            get { return _remoteStudy; }
        }

        /// <summary>
        /// The setter writes to both views. The getter returns the TMJ value when tmjView exists,
        /// else the panoramic value, else false.
        /// </summary>
        public bool RoundCSThicknessDisplay
        {
            set
            {
                if (panoramicView != null)
                    panoramicView.RoundCSThicknessDisplay = value;

                if (tmjView != null)
                    tmjView.RoundCSThicknessDisplay = value;
            }

            get
            {
                bool roundCSThicknessDisplay = false;

                if (panoramicView != null)
                    roundCSThicknessDisplay = panoramicView.RoundCSThicknessDisplay;

                if (tmjView != null)
                    roundCSThicknessDisplay = tmjView.RoundCSThicknessDisplay;

                return roundCSThicknessDisplay;
            }
        }

        /// <summary>
        /// Returns null when there is no panoramic view; the setter then does nothing.
        /// </summary>
        public System.Collections.Generic.List<Quavinia.Common.Logic.Entity.Viewing.CSViewState> PanoramicCSPredefinedSettings
        {
            set
            {
                if (panoramicView != null)
                    panoramicView.CSPredefinedSettings = value;
            }

            get
            {
                System.Collections.Generic.List<Quavinia.Common.Logic.Entity.Viewing.CSViewState> csPredefinedSettings = null;

                if (panoramicView != null)
                    csPredefinedSettings = panoramicView.CSPredefinedSettings;

                return csPredefinedSettings;
            }
        }

        /// <summary>
        /// Same as PanoramicCSPredefinedSettings, but for the TMJ cross-section view.
        /// </summary>
        public System.Collections.Generic.List<Quavinia.Common.Logic.Entity.Viewing.CSViewState> TMJCSPredefinedSettings
        {
            set
            {
                if (tmjView != null)
                    tmjView.CSPredefinedSettings = value;
            }

            get
            {
                System.Collections.Generic.List<Quavinia.Common.Logic.Entity.Viewing.CSViewState> csPredefinedSettings = null;

                if (tmjView != null)
                    csPredefinedSettings = tmjView.CSPredefinedSettings;

                return csPredefinedSettings;
            }
        }

        #region SetViewsWorkingMode
        /// <summary>
        /// Set the working mode for the views (local/remote).
        /// </summary>
        private void SetViewsWorkingMode()
        {
            // setting working mode for MPR
            mprView.RemoteMode = _remoteStudy;

            // setting working mode for panoramic view
            panoramicView.RemoteMode = _remoteStudy;

            // setting working mode for CS view
            tmjView.RemoteMode = _remoteStudy;

            // disable scrolling for image slices ( using data from cache,
            // in remote mode the frames are not from cache)
            axialView.HandleScrollEvent = ( ! _remoteStudy );
            coronalView.HandleScrollEvent = ( ! _remoteStudy );
            sagittalView.HandleScrollEvent = ( ! _remoteStudy );
            // The raw frame view and the selected view keep their scroll handling as it is.
            frameView.HandleScrollEvent = ( ! _remoteStudy );
        }
        #endregion

        #region Display3D
        /// <summary>
        /// Display 3D property
        /// </summary>
        public bool Display3D
        {
            set
            {
                _display3D = value;
            }

            get
            {
                return _display3D;
            }
        }
        #endregion // display 3D

        /// <summary>
        /// True only when the current view is TMJ, Oblique or Panoramic; the TMJLeft and TMJRight
        /// variants answer false.
        /// </summary>
        public bool HasDefaultViewSettings
        {
            get
            {
                bool defaultView = ( _currentView == ViewType.TMJ ||
                                     _currentView == ViewType.Oblique ||
                                     _currentView == ViewType.Panoramic );
                return defaultView;
            }
        }

        /// <summary>
        /// False when no study is loaded; otherwise it is the study's IsReconstructed flag.
        /// </summary>
        public bool HasViewSettings
        {
            get
            {
                bool hasViewSettings = false;
                if ( _study != null )
                {
                    hasViewSettings = _study.IsReconstructed;
                }
                return hasViewSettings;
            }
        }

        /// <summary>
        /// Gets/sets the current state regarding Mip (Maximum intensity projection) in current view
        /// If mip is on on a MPR view, then mip will be set on all 3 view
        /// Mip is disabled on 3D Volume view !
        /// </summary>
        public bool Mip
        {
            // Reads MIP from the view that backs the current view type. The 3D, raw frame,
            // selected and TMJ side views with no case here fall to the default and answer false.
            get
            {
                bool isMip = false;
                switch (CurrentView)
                {
                    // Get the MIP of the panoramic view 
                    //
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        if (panoramicView != null)
                            isMip = panoramicView.ViewStateDesc.Mip;
                        break;

                    // Get the MIP of the cross section view 
                    //
                    case ViewType.TMJ:
                    case ViewType.TMJRight:
                    case ViewType.TMJLeft:
                        if (tmjView != null)
                            isMip = tmjView.ViewStateDesc.Mip;
                        break;

                    // Get the MIP of the MPR views 
                    //
                    case ViewType.MPR:
                        // For MPR, MIP is read from the MPR view itself rather than from its plane
                        // views.
                        isMip = mprView.Mip;
                        break;

                    // Get the MIP of the MPR views 
                    //
                    case ViewType.Axial:
                        isMip = axialView.ViewStateDesc.Mip;
                        break;

                    // Get the MIP of the MPR views 
                    //
                    case ViewType.Coronal:
                        isMip = coronalView.ViewStateDesc.Mip;
                        break;

                    // Get the MIP of the MPR views 
                    //
                    case ViewType.Sagittal:
                        isMip = sagittalView.ViewStateDesc.Mip;
                        break;

                    default:
                        isMip = false;
                        break;
                }
                return isMip;
            }

            // Writes go to the view that backs the current view type. For example, with
            // CurrentView Coronal and value true, the MPR view and all three plane view states get
            // MIP true. Views with no case change nothing, but RefreshAll still runs.
            set
            {
                switch (CurrentView)
                {
                    // Set the MIP on the panoramic view 
                    //
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        // Unlike the getter, the setter also requires a view state to be present
                        // before writing MIP.
                        if (panoramicView != null && panoramicView.ViewStateDesc != null)
                            panoramicView.Mip = value;
                        break;

                    // Set the MIP on the cross section view 
                    //
                    case ViewType.TMJ:
                    case ViewType.TMJRight:
                    case ViewType.TMJLeft:
                        if (tmjView != null && tmjView.ViewStateDesc != null)
                            tmjView.Mip = value;
                        break;

                    // Set the MIP on the MPR views 
                    //
                    case ViewType.MPR:
                    case ViewType.Axial:
                    case ViewType.Coronal:
                    case ViewType.Sagittal:
                        mprView.Mip = value;
                        axialView.ViewStateDesc.Mip = value;
                        coronalView.ViewStateDesc.Mip = value;
                        sagittalView.ViewStateDesc.Mip = value;
                        break;
                }
                // Runs for every view type, including ones that changed nothing above.
                RefreshAll();
            }
        }

        /// <summary>
        /// Returns the MPR view's rotation matrix, whatever the current view is.
        /// </summary>
        public double[] RotationMatrix
        {
            get
            {
                return mprView.RotationMatrix;
            }
        }

        #endregion // Public Methods

        /// <summary>
        /// Enables or disables the nerve tube.
        /// </summary>
        public bool NerveEnabled
        {
            // Only stores the flag; nothing in this setter updates the nerve manager or the views.
            set
            {
                _nerveEnabled = value;
            }

            get
            {
                return _nerveEnabled;
            }
        }
    }
}
