/*
 * Hosts the study viewer's region events, view switching and study open/close logic. Region
 * collection events are relayed to outer listeners, and nerve and panoramic-family changes are
 * also passed to the nerve manager. Changing CurrentView saves the outgoing view's state and moves
 * the single axial view control between mprView and the panoramic or TMJ host. It then shows
 * exactly one child control and applies region-of-interest settings. A study is opened locally, or
 * remotely and later switched to local mode, by wiring Study events to this control's events. Once
 * cross-sections exist, Initialized → SetInitialDisplay → InitDisplayBase restores the saved view
 * from _regionOfInterest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Telerik.WinControls.UI;
using Quavinia.Common.Data;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;
using Quavinia.Common.CustomData;
using RegionOfInterest = Quavinia._3DCT.Viewing.Entity.RegionOfInterest;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public partial class StudyView : UserControl
    {
        #region Event Handlers

        /// <summary>
        /// Supplies the data needed to draw a nerve in the given frame.
        /// </summary>
        /// <param name="nerveID">The nerve being drawn.</param>
        /// <param name="desc">The frame the nerve is drawn in.</param>
        /// <param name="foreColor">The color of the nerve.</param>
        /// <param name="nctDisplayData">The resulting display data.</param>
        private void Regions_NerveDisplayDataNeeded(string nerveID, FrameDescriptor desc, Color foreColor, out NCTDisplayData nctDisplayData)
        {
            // The defaults (empty region ID, axial frame 0, zero width and height) are what the
            // nerve manager receives for views outside the panoramic and TMJ families, such as
            // Axial or Sagittal. The early returns below leave nctDisplayData null and skip the
            // manager entirely.
            nctDisplayData = null;
            string regionID = "";
            int axialFrame = 0;
            float width = 0f;
            float height = 0f;

            // Panoramic-family frames take their region from the descriptor first and then from
            // the region shown in panoramicView. With neither available, no display data is
            // produced.
            if (desc.View == SliceType.Panoramic || desc.View == SliceType.CrossSection ||
                desc.View == SliceType.Oblique || desc.View == SliceType.CrossSectionOblique)
            {
                if (desc.RegionID != "")
                    regionID = desc.RegionID;
                else if (panoramicView.CurrentRegion != null)
                    regionID = panoramicView.CurrentRegion.RegionID;
                else
                    return;
            }

            // Cross-sections also need the size of the cross-section view state and the MPR's
            // current axial frame. If no region is found under regionID, width, height and
            // axialFrame stay 0 and the manager is still called.
            if (desc.View == SliceType.CrossSection || desc.View == SliceType.CrossSectionOblique)
            {
                Panoramic pan = (Panoramic)_study.Regions.GetRegionByID(regionID);
                if (pan != null)
                {
                    width = pan.PanoramicSettings.PanoramicStateDescriptor.csViewState.Width;
                    height = pan.PanoramicSettings.PanoramicStateDescriptor.csViewState.Height;
                    axialFrame = mprView.CurrentAxialFrame;
                }
            }

            // The TMJ family follows the same region lookup as the panoramic family, but falls
            // back to tmjView's current region.
            if (desc.View == SliceType.TMJLeft || desc.View == SliceType.CrossSectionTMJLeft ||
                desc.View == SliceType.TMJRight || desc.View == SliceType.CrossSectionTMJRight)
            {
                if (desc.RegionID != "")
                    regionID = desc.RegionID;
                else if (tmjView.CurrentRegion != null)
                    regionID = tmjView.CurrentRegion.RegionID;
                else
                    return;
            }

            // A TMJ region keeps separate panoramic settings per side, so the cross-section view
            // picks Left or Right to read that side's cross-section width and height.
            if (desc.View == SliceType.CrossSectionTMJLeft || desc.View == SliceType.CrossSectionTMJRight)
            {
                TMJPoints side = TMJPoints.None;
                if (desc.View == SliceType.CrossSectionTMJLeft)
                    side = TMJPoints.Left;
                else if (desc.View == SliceType.CrossSectionTMJRight)
                    side = TMJPoints.Right;

                TMJ tmj = (TMJ)_study.Regions.GetRegionByID(regionID);
                if (tmj != null)
                {
                    width = tmj.GetPanoramicSettings(side).PanoramicStateDescriptor.csViewState.Width;
                    height = tmj.GetPanoramicSettings(side).PanoramicStateDescriptor.csViewState.Height;
                    axialFrame = mprView.CurrentAxialFrame;
                }
            }

            // A null nctDisplayData from the manager would throw here; the Coronal flip assumes
            // the manager always fills it.
            _NCTManager.GetNerveDisplay(nerveID, desc, regionID, axialFrame, width, height, foreColor, out nctDisplayData);
            // Coronal frames are drawn mirrored, so the nerve overlay is flipped to line up with
            // the picture.
            if (desc.View == SliceType.Coronal)
                nctDisplayData.Flip = true;
        }

        /// <summary>
        /// After the selected view action has been completed, we need to update the pictures
        /// and any other information displayed.
        /// </summary>
        /// <param name="reg">The region being acted upon.</param>
        private void Regions_ActionCompleted(Region reg)
        {
            // Passing true makes HandleRegionChanged also update the study, rebuild panoramic
            // pictures and raise RegionEdited, not just inform the nerve manager.
            HandleRegionChanged(reg, true);
        }

        /// <summary>
        /// The nerve manager is told about Nerve or PanoramicRegion changes; other region types
        /// skip that step. When actionCompleted is false, nothing further happens.
        /// </summary>
        private void HandleRegionChanged(Region reg, bool actionCompleted)
        {
            if (reg is Nerve)
            {
                _NCTManager.HandleNerveRegionChange(reg.RegionID);
            }
            else if (reg is PanoramicRegion)
            {
                _NCTManager.HandlePanoramicRegionChange(reg.RegionID);
            }
            // Study update and picture rebuild run before RegionEdited, so listeners see the
            // finished state.
            if (actionCompleted)
            {
                if (reg is PanoramicRegion)
                {
                    _study.HandlePanoramicRegionChanged(reg.RegionID);
                    HandlePanoramicPictureModified(reg);
                }

                // Send to any container for updating.
                if (RegionEdited != null)
                    RegionEdited(reg);
            }
        }

        /// <summary>
        /// Relays the collection's cleared notification unchanged to RegionsCleared listeners.
        /// </summary>
        private void Regions_Cleared()
        {
            if (RegionsCleared != null)
                RegionsCleared();
        }

        /// <summary>
        /// When a panoramic or TMJ region has been completed, we need to jump (go) to it.
        /// </summary>
        /// <param name="reg">Region which was completed.</param>
        private void Regions_Completed(Region reg)
        {
            // Completing a panoramic or TMJ region switches the display to it through GoToRegion.
            // Completing a nerve asks the container to reset the tool through SetPanTool. Other
            // region types do nothing here.
            if (reg is Panoramic || reg is TMJ)
            {
                GoToRegion(reg);
            }
            else if (reg is Nerve)
            {
                if (SetPanTool != null)
                    SetPanTool();
            }
        }

        /// <summary>
        /// Handling this event means the name changed. 
        /// </summary>
        /// <param name="reg"></param>
        private void Regions_NameChanged(Region reg)
        {
            // Relays the region whose name changed, unchanged, to RegionNameChanged listeners.
            if (RegionNameChanged != null)
                RegionNameChanged(reg);
        }

        /// <summary>
        /// Handling this event means the color changed. 
        /// </summary>
        /// <param name="reg"></param>
        private void Regions_ColorChanged(Region reg)
        {
            // Relays the region whose color changed, unchanged, to RegionColorChanged listeners.
            if (RegionColorChanged != null)
                RegionColorChanged(reg);
        }

        /// <summary>
        /// Takes every frame belonging to a removed panoramic-family region out of the selection:
        /// its own view(s) and each axial frame shown in that region's axial panel. SwitchSelection
        /// is only called after IsSelected returns true, so each call here removes a selected
        /// frame. A null region is ignored.
        /// </summary>
        private void HandleSelectionOnPanoramicRegionRemoved(Region reg)
        {
            if (reg == null)
                return;

            FrameDescriptor fd = new FrameDescriptor();
            fd.RegionID = reg.RegionID;

            // Oblique is tested before Panoramic. If Oblique regions also pass the Panoramic test,
            // this order is what gives them SliceType.Oblique.
            if(reg is Oblique)
            {
                fd.View = SliceType.Oblique;
            }
            else if (reg is Panoramic)
            {
                fd.View = SliceType.Panoramic;
            }
            else if (reg is TMJ)
            {
                // A TMJ region has two views. The left view is checked here on the same
                // descriptor, then View is switched to TMJRight so the shared check below handles
                // the right side.
                fd.View = SliceType.TMJLeft;
                if (_study.Selection.IsSelected(fd))
                    _study.SwitchSelection(fd);
                fd.View = SliceType.TMJRight;
            }

            if (_study.Selection.IsSelected(fd))
                _study.SwitchSelection(fd);

            // Frame numbers run from 1 to NumFrames inclusive. For example, NumFrames = 3 checks
            // axial frames 1, 2 and 3. A fresh descriptor is built for each frame so no field
            // carries over from the previous iteration.
            for (int num = 1; num <= _study.NumFrames; num++)
            {
                fd = new FrameDescriptor();
                fd.View = SliceType.Axial;
                fd.RegionID = reg.RegionID;
                fd.FrameNumber = num;

                // AxialLocation tells which host's axial panel the frame was selected in. A region
                // that is none of the three types leaves it at its default.
                if(reg is Panoramic)
                {
                    fd.AxialLocation = AxialPanelLocation.Panoramic;
                }
                else if (reg is Oblique)
                {
                    fd.AxialLocation = AxialPanelLocation.Oblique;
                }
                else if (reg is TMJ)
                {
                    fd.AxialLocation = AxialPanelLocation.TMJ;
                }
                if (_study.Selection.IsSelected(fd))
                    _study.SwitchSelection(fd);
            }
        }

        /// <summary>
        /// Handling this event means the region was removed from the collection. But that
        /// doesn't mean someone is removing it from the collection. It may have been removed
        /// due to a SetSettings call to the regions.
        /// </summary>
        /// <param name="reg"></param>
        private void Regions_Removed(Region reg)
        {
            // A removed Panoramic or TMJ region that is currently on screen sends the display back
            // to MPR. The CurrentView setter then saves its state and returns the axial view to
            // mprView. Selections tied to the region are cleared in every panoramic-family case.
            if (reg is PanoramicRegion)
            {
                if (reg is Panoramic)
                {
                    // The check uses the _currentView field, so both Panoramic and Oblique count
                    // as showing panoramicView.CurrentRegion.
                    _NCTManager.HandlePanoramicRegionChange(reg.RegionID);
                    if ((_currentView == ViewType.Panoramic ||
                         _currentView == ViewType.Oblique) &&
                            reg.Equals(panoramicView.CurrentRegion))
                    {
                        CurrentView = ViewType.MPR;
                    }
                }
                else if (reg is TMJ)
                {
                    if (_currentView == ViewType.TMJ &&
                            reg.Equals(tmjView.CurrentRegion))
                    {
                        CurrentView = ViewType.MPR;
                    }
                }
                HandleSelectionOnPanoramicRegionRemoved(reg);
            }
            else if (reg is Nerve)
            {
                // The nerve manager is told the nerve is gone, so its display data for that ID can
                // be dropped or rebuilt.
                _NCTManager.HandleNerveRegionChange(reg.RegionID);
            }
            else
            {
                // Any other region drawn on a cross-section is redrawn by the host that shows it.
                // CrossSection and CrossSectionOblique belong to panoramicView; the remaining
                // cross-section types belong to tmjView.
                if (StudyManager.IsCrossSection(reg.FrameDesc.View))
                {
                    if(reg.FrameDesc.View == SliceType.CrossSection || reg.FrameDesc.View == SliceType.CrossSectionOblique)
                        panoramicView.RefreshAll();
                    else
                        tmjView.RefreshAll();
                }
            }
            // All four fixed views are invalidated whatever the region type, so a removed drawing
            // disappears before RegionRemoved listeners run.
            selectedView.Invalidate();
            axialView.Invalidate();
            coronalView.Invalidate();
            sagittalView.Invalidate();
            if (RegionRemoved != null)
                RegionRemoved(reg);
        }

        /// <summary>
        /// Passes the newly added region on to any listener.
        /// </summary>
        /// <param name="reg">Region being added.</param>
        private void Regions_Added(Region reg)
        {
            if (RegionAdded != null)
                RegionAdded(reg);
        }
        #endregion Event Handlers

        #region StudyView Public Functions

        /// <summary>
        /// Retrieves any overridden window / level. If not found, it is calculated
        /// from the given study parameters.
        /// </summary>
        /// <param name="vt"></param>
        /// <param name="win"></param>
        /// <param name="lev"></param>
        public void GetDefaultWindowLevel(ViewType vt, out int win, out int lev)
        {
            // Set the defaults
            win = 2000;
            // The 2000/1200 defaults only survive when no NeedDefaultWindowLevel handler is
            // attached and there is no study. An attached handler must assign both out values,
            // even when it reports wasHandled false.
            lev = 1200;

            bool wasHandled = false;

            if (NeedDefaultWindowLevel != null)
            {
                NeedDefaultWindowLevel(vt, out win, out lev, out wasHandled);
            }
            if (!wasHandled && (_study != null))
            {
                // The window spans the full stored data range and the level sits at its midpoint.
                // For example, Max 3000 and Min -1000 give win 4000 and lev 1000, and lev becomes
                // 0 for a reconstructed study. The integer division truncates: 3001 and -1000 give
                // lev 1000.
                int highLimit = Convert.ToInt32(_study.GetParameter(StudyParameter.MaxValue));
                int lowLimit = Convert.ToInt32(_study.GetParameter(StudyParameter.MinValue));

                win = highLimit - lowLimit;
                lev = (highLimit + lowLimit) / 2;
                if (_study.IsReconstructed)
                {
                    lev = lev - 1000;   // compensate on the fly conversion done by the SetPixel routine in DataLogic code.
                }
            }
        }

        /// <summary>
        /// This function is the first step after cross-sections have been calculated.
        /// All pictures are calculated at this point. Notify so that user can initialize
        /// anything they might need after the study is fully open.
        /// </summary>
        public void Initialized()
        {
            // InitStart and InitEnd bracket SetInitialDisplay, so listeners can suspend and resume
            // their own updates around the first display.
            if (InitStart != null)
                InitStart();

            SetInitialDisplay();

            if (InitEnd != null)
                InitEnd();
        }

        /// <summary>
        /// Restores the view saved in the region of interest. 3D falls back to MPR when Display3D
        /// is off. Panoramic, Oblique and TMJ fall back to MPR when the stored region ID no longer
        /// finds a region. Any missing ROI value leaves that setting unchanged.
        /// </summary>
        private void InitDisplayBase()
        {
            // Default to the MPR view if there is no roi.
            if (!_regionOfInterest.IsMissing(RegionOfInterest.RoiParams.CurrentView))
            {
                // Handled later.
                ViewType vt = (ViewType)_regionOfInterest.GetValue(RegionOfInterest.RoiParams.CurrentView, ViewType.MPR);
                string id = Convert.ToString(_regionOfInterest.GetValue(RegionOfInterest.RoiParams.CurrentRegionID,""));
                Region reg = _study.Regions.GetRegionByID(id);

                switch (vt)
                {
                    case ViewType._3D:
                        if ((vt == ViewType._3D) && (!Display3D))
                        {
                            vt = ViewType.MPR;
                        }
                        break;
                    case ViewType.Panoramic:
                        if (reg == null)
                        {
                            vt = ViewType.MPR;
                        }
                        break;
                    case ViewType.Oblique:
                        if (reg == null)
                        {
                            vt = ViewType.MPR;
                        }
                        break;
                    case ViewType.TMJ:
                        if (reg == null)
                        {
                            vt = ViewType.MPR;
                        }
                        break;
                }

                // Region-based views are entered through GoToRegion with the found region, because
                // those hosts need a current region. Every other view type is set directly.
                switch (vt)
                {
                    case ViewType.Panoramic:
                    case ViewType.TMJ:
                    case ViewType.Oblique:
                        GoToRegion(reg);
                        break;
                    default:
                        CurrentView = vt;
                        break;
                }
            }

            if (!_regionOfInterest.IsMissing(RegionOfInterest.RoiParams.ShowRuler))
                ShowRuler = (bool)_regionOfInterest.GetValue(RegionOfInterest.RoiParams.ShowRuler, true);

            if (!_regionOfInterest.IsMissing(RegionOfInterest.RoiParams.ShowOverlay))
                ShowOverlay = (bool)_regionOfInterest.GetValue(RegionOfInterest.RoiParams.ShowOverlay, true);
        }

        public void SetInitialDisplay()
        {
            // The filter is restored before any view initializes, so the views can pick up
            // _currentFilter when they build their pictures.
            if (!_regionOfInterest.IsMissing(RegionOfInterest.RoiParams.CurrentFilter))
            {
                _currentFilter = (string)_regionOfInterest.GetValue(RegionOfInterest.RoiParams.CurrentFilter, "");
            }
            // Reconstructed studies use the six volume-based views, and other studies use the raw
            // frame and frame views. selectedView is initialized in both cases. InitDisplayBase
            // runs last because switching the view reaches ViewDisplayedCompletely, which expects
            // these views already initialized.
            if (StudyManager.IsReconstructed(Study.StudyType))
            {
                mprView.InitDisplay(_regionOfInterest);
                axialView.InitDisplay(_regionOfInterest);
                coronalView.InitDisplay(_regionOfInterest);
                sagittalView.InitDisplay(_regionOfInterest);
                panoramicView.InitDisplay(_regionOfInterest);
                tmjView.InitDisplay(_regionOfInterest);
            }
            else
            {
                rawFrameView.InitDisplay(_regionOfInterest);
                frameView.InitDisplay(_regionOfInterest);
            }
            selectedView.InitDisplay(_regionOfInterest);
            InitDisplayBase();
        }

        /// <summary>
        /// Assume that the selected view is displayed, and get its window
        /// and level values. This should be called before ChangeViewing is done.
        /// </summary>
        /// <param name="window">current window of selected view.</param>
        /// <param name="level">current level of selected view.</param>
        public void GetSelectedWindowLevel(out int window, out int level)
        {
            // Both values are read from selectedView regardless of CurrentView.
            window = selectedView.ViewStateDesc.Window;
            level = selectedView.ViewStateDesc.Level;
        }

        public bool Initialized3D
        {
            get
            {
                // True for any load state other than None, which includes a 3D load still in
                // progress. IsDisplayed3D below is true only for the Displayed state.
                return (view3D.LoadState != LoadingState.None);
            }
        }

        public bool IsDisplayed3D
        {
            get
            {
                return (view3D.LoadState == LoadingState.Displayed);
            }
        }

        /// <summary>
        /// Hands the study cube to the 3D view. The 3D view is first given the overlay flag, the
        /// ROI settings, the 2D hairline positions and the MPR rotation matrix, so it starts at the
        /// same position and tilt as the 2D views. The result is OpenStudy's return value.
        /// </summary>
        public bool BeginDisplay3D()
        {
            // The cube is passed by reference as an Array, together with the cube dimensions and
            // the voxel sizes read from the study parameters.
            Array data = (Array)Study.Cube;
            float coronal, sagittal, axial;

            view3D.ShowOverlay = _showOverlay;
            view3D.InitView(_regionOfInterest);

            // Init hair lines
            GetHairlines(out coronal, out sagittal, out axial);

            view3D.InitHairlines(axial, coronal, sagittal);
            view3D.InitTilt(mprView.RotationMatrix);
            bool ret = view3D.OpenStudy(
                ref data,
                (int)Study.GetParameter(StudyParameter.CubeSizeX),
                (int)Study.GetParameter(StudyParameter.CubeSizeY),
                (int)Study.GetParameter(StudyParameter.CubeSizeZ),
                Convert.ToSingle(Study.GetParameter(StudyParameter.VoxelSizeX)),
                Convert.ToSingle(Study.GetParameter(StudyParameter.VoxelSizeY)),
                Convert.ToSingle(Study.GetParameter(StudyParameter.VoxelSizeZ)),
                false);
            return ret;
        }

        #endregion StudyView Public Functions

        #region StudyView Properties

        /// <summary>
        /// Retrieve or Set the current tool for the displayed view.
        /// </summary>
        public Tool CurrentTool
        {
            get
            {
                // Oblique shares panoramicView with Panoramic. A view type not listed here reads
                // as Tool.Pan, and setting the tool for it does nothing.
                switch (CurrentView)
                {
                    case ViewType.MPR: return mprView.CurrentTool;
                    case ViewType.Axial: return axialView.CurrentTool;
                    case ViewType.Coronal: return coronalView.CurrentTool;
                    case ViewType.Sagittal: return sagittalView.CurrentTool;
                    case ViewType.Selected: return selectedView.CurrentTool;
                    case ViewType.Frame: return frameView.CurrentTool;
                    case ViewType.RawFrame: return rawFrameView.CurrentTool;
                    case ViewType.Panoramic: return panoramicView.CurrentTool;
                    case ViewType.Oblique: return panoramicView.CurrentTool;
                    case ViewType.TMJ: return tmjView.CurrentTool;
                    case ViewType._3D: return view3D.CurrentTool;
                }
                return Tool.Pan;
            }
            set
            {
                switch (CurrentView)
                {
                    case ViewType.MPR: mprView.CurrentTool = value; break;
                    case ViewType.Axial: axialView.CurrentTool = value; break;
                    case ViewType.Coronal: coronalView.CurrentTool = value; break;
                    case ViewType.Sagittal: sagittalView.CurrentTool = value; break;
                    case ViewType.Selected: selectedView.CurrentTool = value; break;
                    case ViewType.Frame: frameView.CurrentTool = value; break;
                    case ViewType.RawFrame: rawFrameView.CurrentTool = value; break;
                    case ViewType.Panoramic: panoramicView.CurrentTool = value; break;
                    case ViewType.Oblique: panoramicView.CurrentTool = value; break;
                    case ViewType.TMJ: tmjView.CurrentTool = value; break;
                    case ViewType._3D: view3D.CurrentTool = value; break;
                } 
            }
        }

        /// <summary>
        /// Sets the currently displayed view.
        /// </summary>
        public ViewType CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                // The leaving view saves its state only on a real change. CurrentViewChanged and
                // ViewChanged still run when the same view is set again, which refreshes the
                // display.
                if (value != _currentView)
                    CurrentViewChanging();
                // The old value is captured before assignment so CurrentViewChanged can tell where
                // the axial view control is coming back from.
                ViewType oldView = _currentView;
                _currentView = value;
                CurrentViewChanged(oldView);
                if (ViewChanged != null)
                    ViewChanged();           
            }
        }

        /// <summary>
        /// This function clears the selection if it is going away, and releases the
        /// memory used while the panoramic view is going away.
        /// </summary>
        private void CurrentViewChanging()
        {
            // Runs while _currentView still holds the view being left. Coronal, sagittal and axial
            // views refresh their pictures with both flags false and then release memory.
            // Panoramic, Oblique and TMJ save their state and drop their current region, so
            // Regions_Removed no longer matches a region that is off screen.
            switch (_currentView)
            {
                case ViewType.MPR:
                    mprView.SaveAxialState();
                    break;
                case ViewType.Coronal:
                    coronalView.RefreshPictures(false, false);
                    MemoryManager.ReleaseMemory();
                    break;
                case ViewType.Sagittal:
                    sagittalView.RefreshPictures(false, false);
                    MemoryManager.ReleaseMemory();
                    break;
                case ViewType.Axial:
                    axialView.RefreshPictures(false, false);
                    MemoryManager.ReleaseMemory();
                    break;
                case ViewType.Panoramic:
                    panoramicView.SaveState();
                    panoramicView.CurrentRegion = null;
                    break;
                case ViewType.Oblique:
                    panoramicView.SaveState();
                    panoramicView.CurrentRegion = null;       
                    break;
                case ViewType.TMJ:
                    tmjView.SaveState();
                    tmjView.CurrentRegion = null;
                    break;
                case ViewType.Selected:
                    break;
                case ViewType._3D:
                    break;
            }
        }

        /// <summary>
        /// Change the display to the newly added control. The currently visible control
        /// needs to be set to not visible.
        /// </summary>
        /// <param name="oldView">The previously displayed view.</param>
        private void CurrentViewChanged(ViewType oldView)
        {
            // A single axial view control is shared: mprView holds it, and panoramicView or
            // tmjView borrow it while shown. Leaving the panoramic family for a view outside it
            // returns the control to mprView and restores the axial state saved by SaveAxialState.
            // Moving between Panoramic and Oblique leaves the control where it is.
            if ((oldView == ViewType.Panoramic || oldView == ViewType.Oblique) &&
                (_currentView != ViewType.Panoramic &&
                 _currentView != ViewType.Oblique))
            {
                // Remove the axial view from the panaoramic view
                if (panoramicView.AxialView != null)
                {
                    // Put in mpr
                    mprView.AxialView = panoramicView.AxialView;
                    // Take out of panoramic
                    panoramicView.AxialView = null;
                    // Restore pan, zoom, and windowLevel
                    mprView.RestoreAxialState();
                    mprView.AxialView.RefreshAll();
                }
            }

            // Leaving TMJ for any other view returns the borrowed axial view to mprView in the
            // same way.
            if (oldView == ViewType.TMJ)
            {
                if (_currentView != ViewType.TMJ)
                {
                    // Remove the axial view from the tmj view
                    if (tmjView.AxialView != null)
                    {
                        // Put in mpr
                        mprView.AxialView = tmjView.AxialView;
                        // Take out of tmj
                        tmjView.AxialView = null;
                        // Restore pan, zoom, and windowLevel
                        mprView.RestoreAxialState();
                        mprView.AxialView.RefreshAll();
                    }
                }
            }

            Control newView = null;
            switch (_currentView)
            {
                // In MPR the axial view shows hairlines and hides info, the reverse of how the
                // panoramic and TMJ hosts set it.
                case ViewType.MPR:
                    mprView.AxialView.ShowHairlines = true;
                    mprView.AxialView.ShowInfo = false;
                    mprView.View3D = view3D;
                    newView = mprView;
                    break;
                case ViewType.Axial: newView = axialView; break;
                case ViewType.Coronal: newView = coronalView; break;
                case ViewType.Sagittal: newView = sagittalView; break;
                case ViewType.Selected: newView = selectedView; 
                    selectedView.RefreshPictures(true, false); break;
                // view3D is also handed to mprView in the MPR case, so its Parent may be another
                // control. It is hidden and re-parented here before being shown full size.
                case ViewType._3D:
                    view3D.Visible = false;
                    if (view3D.Parent != this)
                    {
                        view3D.Parent = this;
                    }
                    newView = view3D;
                    break;
                // Coming from Oblique, panoramicView already holds the axial view. Otherwise the
                // axial view is taken from mprView with hairlines off and info on, then refreshed.
                case ViewType.Panoramic:
                    if(oldView == ViewType.Oblique)
                        newView = panoramicView;
                    else
                    {
                        panoramicView.AxialView = mprView.AxialView;
                        newView = panoramicView;
                        panoramicView.AxialView.ShowHairlines = false;
                        panoramicView.AxialView.ShowInfo = true;
                        panoramicView.AxialView.RefreshAll();
                    }
                    break;
                // Mirrors the Panoramic case: Panoramic and Oblique share panoramicView and its
                // borrowed axial view.
                case ViewType.Oblique:
                    if (oldView == ViewType.Panoramic)
                        newView = panoramicView;
                    else
                    {
                        panoramicView.AxialView = mprView.AxialView;
                        newView = panoramicView;
                        panoramicView.AxialView.ShowHairlines = false;
                        panoramicView.AxialView.ShowInfo = true;
                        panoramicView.AxialView.RefreshAll();
                    }
                    break;
                // When the axial view is borrowed for TMJ, it gets the same hairline and info
                // settings as in panoramicView.
                case ViewType.TMJ:
                    if (oldView == ViewType.TMJ)
                        newView = tmjView;
                    else
                    {
                        tmjView.AxialView = mprView.AxialView;
                        newView = tmjView;
                        tmjView.AxialView.ShowHairlines = false;
                        tmjView.AxialView.ShowInfo = true;
                        tmjView.AxialView.RefreshAll();
                    }
                    break;
                case ViewType.Frame:
                    newView = frameView; break;
                case ViewType.RawFrame:
                    newView = rawFrameView; break;
            }

            // A view type with no matching control leaves newView null, and the loop below then
            // hides every child control.
            if (newView != null)
            {
                newView.Dock = DockStyle.Fill;
                newView.Visible = true;
            }

            // Every other direct child is hidden, so at most one view is visible at a time.
            foreach (Control c in this.Controls)
            {
                if (!c.Equals(newView))
                    c.Visible = false;
            }
            
            // ROI-dependent initialization runs only after the new control is docked and visible.
            // The tool is then reset to Pan on every view change through the CurrentTool setter,
            // which now routes to the new view.
            ViewDisplayedCompletely();
            CurrentTool = Tool.Pan;
        }

        /// <summary>
        /// Splitter positions come from the ROI only on the first display (the IsDisplayed flag),
        /// so later switches keep whatever the user set. The axial view state is reinitialized
        /// every time, because the axial view control has just been handed over.
        /// </summary>
        private void ViewDisplayedCompletely()
        {
            switch (_currentView)
            {
                case ViewType.Axial:
                    axialView.InitDisplayWithRoi();
                    break;
                case ViewType.Coronal:
                    coronalView.InitDisplayWithRoi();
                    break;
                case ViewType.Sagittal:
                    sagittalView.InitDisplayWithRoi();
                    break;
                case ViewType.Panoramic:
                case ViewType.Oblique:
                    if(!panoramicView.IsDisplayed)
                    {
                        panoramicView.InitSplitters(_regionOfInterest);
                        panoramicView.IsDisplayed = true;
                    }
                    panoramicView.InitAxialViewState();
                    break;
                case ViewType.TMJ:
                    if (!tmjView.IsDisplayed)
                    {
                        tmjView.InitSplitters(_regionOfInterest);
                        tmjView.IsDisplayed = true;
                    }
                    tmjView.InitAxialViewState();
                    break;
                case ViewType.Selected:
                    break;
                case ViewType._3D:
                    break;
            }
        } 

        #endregion StudyView Properties

        #region Control interaction

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }
        #endregion control interaction

        #region Remote Study
        /// <summary>
        /// For remote display, this opens up the study so that the display pieces understand
        /// what to expect.
        /// </summary>
        /// <param name="studyParameters"></param>
        public void OpenRemoteStudy(List<NameValue> studyParameters)
        {
            // Only a remote viewer opens a study this way, and null parameters leave the existing
            // study untouched. Only the remote frame requests and SelectionChanged are wired here.
            // The loading and selection events are wired later, in _study_AfterStudyOpen.
            if (!_remoteStudy)
                return;

            if (studyParameters == null)
                return;

            _study = new Study();
            _study.IsRemote = _remoteStudy;
            _study.SetRemoteStudyParameters(studyParameters);
            _study.RemotePanoramicFrameNeeded += new RemotePanoramicFrameNeededDelegate(_study_RemotePanoramicFrameNeeded);
            _study.RemoteCrossSectionFrameNeeded += new RemoteCrossSectionFrameNeededDelegate(_study_RemoteCrossSectionFrameNeeded);
            _study.SelectionChanged += new BaseDelegate(_study_SelectionChanged);
        }
        #endregion Remote Study

        #region Local/Remote switch holder
        /// <summary>
        /// In the case of a remote study, we remove and replace the remote event handlers.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public OpenStudyResult SwitchToLocalMode(string fileName)
        {
            // Does nothing and returns None unless the viewer is remote. Remote frame requests are
            // unhooked and AfterStudyOpen is hooked before OpenStudy, so the local events get
            // wired once the file has opened on the same Study object.
            OpenStudyResult ret = OpenStudyResult.None;
            if (_remoteStudy)
            {
                _study.RemoteCrossSectionFrameNeeded -= new RemoteCrossSectionFrameNeededDelegate(_study_RemoteCrossSectionFrameNeeded);
                _study.RemotePanoramicFrameNeeded -= new RemotePanoramicFrameNeededDelegate(_study_RemotePanoramicFrameNeeded);
            
                _study.AfterStudyOpen += new BaseDelegate(_study_AfterStudyOpen);
                
                ret = _study.OpenStudy(fileName);
            }
            return ret;
        }
        #endregion Local/Remote switch holder
        
        #region StudyView Study Functions

        public OpenStudyResult OpenStudy(string fileName)
        {
            // The previous study is replaced without being closed here, so callers should call
            // CloseStudy first. In remote mode the new study stays unopened and None is
            // returned.
            _study = new Study();
            OpenStudyResult ret = OpenStudyResult.None;
            if (!_remoteStudy)
            {
                // Events are wired before OpenStudy so header parsing, frame loading progress and
                // cancel requests reach listeners during the open itself.
                _study.FrameLoaded += new FrameLoadedDelegate(_study_FrameLoaded);
                _study.LoadingStopped += new BaseDelegate(_study_LoadingStopped);
                _study.OneSelectionChanged += new Quavinia._3DCT.Viewing.Entity.SelectionDelegate(_study_OneSelectionChanged);
                _study.SelectionChanged += new BaseDelegate(_study_SelectionChanged);
                _study.IsOpeningCanceled += new RefBoolDelegate(_study_IsOpeningCanceled);
                _study.BeforeStudyOpen += new BaseDelegate(_study_BeforeStudyOpen);
                _study.ParseHeader += new ParseHeaderDelegate(_study_ParseHeader);
                
                ret = _study.OpenStudy(fileName);
            }
            return ret;
        }

        /// <summary>
        /// Relays header parsing progress (group ID, name, index and total) unchanged to
        /// ParseHeader listeners.
        /// </summary>
        void _study_ParseHeader(ushort groupID, string groupName, int groupNumber, int totalGroups)
        {
            if (ParseHeader != null)
                ParseHeader(groupID, groupName, groupNumber, totalGroups);
        }

        /// <summary>
        /// StudyOpened is raised first, then the local loading and selection events are attached.
        /// SelectionChanged is not added here because OpenRemoteStudy already attached it to this
        /// Study.
        /// </summary>
        void _study_AfterStudyOpen()
        {
            if (StudyOpened != null)
                StudyOpened();
            _study.FrameLoaded += new FrameLoadedDelegate(_study_FrameLoaded);
            _study.LoadingStopped += new BaseDelegate(_study_LoadingStopped);
            _study.OneSelectionChanged += new Quavinia._3DCT.Viewing.Entity.SelectionDelegate(_study_OneSelectionChanged);
            _study.IsOpeningCanceled += new RefBoolDelegate(_study_IsOpeningCanceled);
            _study.BeforeStudyOpen += new BaseDelegate(_study_BeforeStudyOpen);
            _study.ParseHeader += new ParseHeaderDelegate(_study_ParseHeader);
        }

        /// <summary>
        /// Relays the study's notice that opening is about to begin.
        /// </summary>
        void _study_BeforeStudyOpen()
        {
            if (BeforeStudyOpen != null)
                BeforeStudyOpen();
        }

        /// <summary>
        /// The flag is passed by reference, so a listener setting it to true is seen by the study.
        /// </summary>
        void _study_IsOpeningCanceled(ref bool isCanceled)
        {
            if (IsOpeningCanceled != null)
                IsOpeningCanceled(ref isCanceled);
        }

        /// <summary>
        /// Relays the study's notice that frame loading stopped.
        /// </summary>
        void _study_LoadingStopped()
        {
            if (LoadingStopped != null)
                LoadingStopped();
        }

        /// <summary>
        /// cancel is passed by reference, so a FrameLoaded listener can stop loading part way
        /// through.
        /// </summary>
        void _study_FrameLoaded(int frameNumber, int totalFrames, ref bool cancel)
        {
            if (FrameLoaded != null)
                FrameLoaded(frameNumber, totalFrames, ref cancel);
        }
        
        /// <summary>
        /// Forwards the remote cross-section request to _remoteCrossSectionFrameNeeded. frameData
        /// stays null when no handler is set.
        /// </summary>
        void _study_RemoteCrossSectionFrameNeeded(float[,] panoramicPoints,
            float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
            float thickness, int axFrameNumber, int height, double[] rotationMatrix, 
            bool isOriginalRotMatrix, bool mip, out ushort[,] frameData)
        {
            frameData = null;
            if (_remoteCrossSectionFrameNeeded != null)
            {
                _remoteCrossSectionFrameNeeded(panoramicPoints,
                    offsetCurvePoints1, offsetCurvePoints2, 
                    thickness, axFrameNumber, height, rotationMatrix,
                    isOriginalRotMatrix, mip, out frameData);
            }
        }

        /// <summary>
        /// Forwards the remote panoramic request to _remotePanoramicFrameNeeded. frameData stays
        /// null when no handler is set.
        /// </summary>
        void _study_RemotePanoramicFrameNeeded(float[,] panoramicPoints,
            float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
            float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out ushort[,] frameData)
        {
            frameData = null;
            if (_remotePanoramicFrameNeeded != null)
            {
                _remotePanoramicFrameNeeded(panoramicPoints,
                    offsetCurvePoints1, offsetCurvePoints2,
                    thickness, rotationMatrix, isOriginalRotMatrix, mip, out frameData);
            }
        }
        #endregion StudyView Study Functions

        #region general 3D Functions

        /// <summary>
        /// Closes the study through the parameterless overload.
        /// </summary>
        public void CloseStudy(bool saveRoi)
        {
            CloseStudy();
        }
        
        #region 

        /// <summary>
        /// The 3D view is closed before the study whose cube it was given. _study is then null,
        /// which GetDefaultWindowLevel allows for.
        /// </summary>
        public void CloseStudy()
        {
            if (view3D != null)
            {
                view3D.CloseStudy();
            }

            if (_study != null)
            {
                _study.CloseStudy();
            }
            _study = null;
        }

        /// <summary>
        /// Set the current window and level for the currently displayed control.
        /// </summary>
        /// <param name="window">Window input from the instrument panel.</param>
        /// <param name="level">Level input from the instrument panel.</param>
        public void SetWindowLevel(int window, int level)
        {
            // Panoramic and Oblique both route to panoramicView. The 3D view has no case, so
            // window and level are not applied to it here.
            switch (CurrentView)
            {
                case ViewType.MPR: mprView.SetWindowLevel(window, level); break;
                case ViewType.Axial: axialView.SetWindowLevel(window, level); break;
                case ViewType.Coronal: coronalView.SetWindowLevel(window, level); break;
                case ViewType.Sagittal: sagittalView.SetWindowLevel(window, level); break;
                case ViewType.Selected: selectedView.SetWindowLevel(window, level); break;
                case ViewType.Frame: frameView.SetWindowLevel(window, level); break;
                case ViewType.RawFrame: rawFrameView.SetWindowLevel(window, level); break;
                case ViewType.Panoramic:
                case ViewType.Oblique:
                    panoramicView.SetWindowLevel(window, level); break;
                case ViewType.TMJ:
                    tmjView.SetWindowLevel(window, level);
                    break;
            }
        }
        #endregion
        #endregion
    }
}
