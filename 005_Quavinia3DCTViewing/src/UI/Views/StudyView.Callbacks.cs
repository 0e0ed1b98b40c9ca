/*
 * Connects StudyView's child views (MPR, panoramic, TMJ, frame, 3D and selection views) to the
 * study by answering their requests and relaying their events. The _NCTManager_* handlers fill
 * their out parameters from the study's regions. A non-empty ID is looked up in Study.Regions, and
 * an empty ID falls back to the region currently shown in panoramicView or tmjView. Selection code
 * builds FrameDescriptor objects holding a view, a frame number and a region ID, and passes them
 * to _study.Selection.SwitchSelection or PictureSelectionChanged. GetHairlines turns MPR frame
 * numbers into fractions of the cube size for the 3D view, and view3D_HairlineMoved turns
 * fractions back into frames. HandleViewNeedInfo builds overlay text from study parameters, the
 * current filter and the live window/level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Resources;
using Quavinia._3DCT.Viewing.Entity.PanoramicManagement;
using ViewParams = Quavinia._3DCT.Viewing.ViewParams;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Quavinia._3DCT.Viewing.Entity._3D;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    public partial class StudyView : System.Windows.Forms.UserControl
    {
        #region functions


        /// <summary>
        /// Builds descriptors for the frames in a cross-section selection. Oblique views use the
        /// study's oblique region, plain cross-sections use the panoramic region, and TMJ views use
        /// the settings of the left or right side. The result is null when no region is found, when
        /// the region's CrossSectionSelection is null, or for any other slice type. An empty
        /// selection list gives an empty result list.
        /// </summary>
        public List<FrameDescriptor> GetCrossSectionSelection(SliceType view)
        {
            List<FrameDescriptor> res = null;
            switch (view)
            {
                case SliceType.CrossSectionOblique:
                case SliceType.CrossSectionSelectionOblique:
                    Panoramic oblique = panoramicView.CurrentRegion as Panoramic;
                    // The current region of panoramicView is kept only when it is an Oblique. A
                    // null or non-oblique current region is replaced by the study's region looked
                    // up by the type name "Oblique".
                    if (oblique == null)
                        oblique = (Panoramic)this.Study.Regions.GetRegionByType("Oblique");
                    else if (!(oblique is Oblique))
                        oblique = (Panoramic)this.Study.Regions.GetRegionByType("Oblique");
                    if (oblique != null)
                    {
                        List<int> lNumFrames = oblique.PanoramicSettings.CrossSectionSelection;
                        if (lNumFrames != null)
                        {
                            res = new List<FrameDescriptor>();
                            // Each selected number becomes one descriptor tagged
                            // CrossSectionOblique. This holds for both the plain and the selection
                            // variant of the requested view.
                            foreach (int m in lNumFrames)
                            {
                                FrameDescriptor fDesc = new FrameDescriptor();
                                fDesc.View = SliceType.CrossSectionOblique;
                                fDesc.FrameNumber = m;
                                fDesc.RegionID = oblique.RegionID;
                                res.Add(fDesc);
                            }
                        }
                        oblique = null;
                    }
                    return res;

                case SliceType.CrossSection:
                case SliceType.CrossSectionSelection:
                    Panoramic pan = panoramicView.CurrentRegion as Panoramic;
                    // Here the rule is reversed: a current region that is an Oblique is not used
                    // for plain cross-sections, and the "Panoramic" region is looked up instead.
                    if (pan == null)
                        pan = (Panoramic)this.Study.Regions.GetRegionByType("Panoramic");
                    else if (pan is Oblique)
                        pan = (Panoramic)this.Study.Regions.GetRegionByType("Panoramic");
                    if (pan != null)
                    {
                        List<int> lNumFrames = pan.PanoramicSettings.CrossSectionSelection;
                        if (lNumFrames != null)
                        {
                            res = new List<FrameDescriptor>();
                            // Descriptors are tagged CrossSection even when CrossSectionSelection
                            // was requested.
                            foreach (int m in lNumFrames)
                            {
                                FrameDescriptor fDesc = new FrameDescriptor();
                                fDesc.View = SliceType.CrossSection;
                                fDesc.FrameNumber = m;
                                fDesc.RegionID = pan.RegionID;
                                res.Add(fDesc);
                            }
                        }
                        pan = null;
                    }
                    return res;

                case SliceType.CrossSectionTMJLeft:
                case SliceType.CrossSectionTMJRight:
                case SliceType.CrossSectionSelectionTMJLeft:
                case SliceType.CrossSectionSelectionTMJRight:

                    TMJPoints tmjPt;
                    // The left cross-section view and the left selection view both map to
                    // TMJPoints.Left. The two right-side views map to Right.
                    if (view == SliceType.CrossSectionTMJLeft || view == SliceType.CrossSectionSelectionTMJLeft)
                        tmjPt = TMJPoints.Left;
                    else
                        tmjPt = TMJPoints.Right;

                    // tmjView.CurrentRegion is already typed TMJ, so the lookup by type name is
                    // needed only when no region is shown.
                    TMJ tmjReg = tmjView.CurrentRegion;
                    if (tmjReg == null)
                        tmjReg = (TMJ)this.Study.Regions.GetRegionByType("TMJ");

                    if (tmjReg != null)
                    {
                        // Each TMJ side has its own panoramic settings and therefore its own
                        // cross-section selection.
                        PanoramicSettingsDescriptor panTmjSett = tmjReg.GetPanoramicSettings(tmjPt);
                        List<int> lNumFrames = panTmjSett.CrossSectionSelection;
                        panTmjSett = null;
                        if (lNumFrames != null)
                        {
                            res = new List<FrameDescriptor>();

                            foreach (int m in lNumFrames)
                            {
                                FrameDescriptor fDesc = new FrameDescriptor();
                                // The descriptor's view follows the side, so selection views are
                                // reported as the matching plain TMJ cross-section view.
                                if (tmjPt == TMJPoints.Left)
                                    fDesc.View = SliceType.CrossSectionTMJLeft;
                                else
                                    fDesc.View = SliceType.CrossSectionTMJRight;
                                fDesc.FrameNumber = m;
                                fDesc.RegionID = tmjReg.RegionID;
                                res.Add(fDesc);
                            }
                        }
                        tmjReg = null;
                    }

                    return res;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Raises PictureSelectionChanged for a region whose panoramic picture changed, choosing
        /// the view from the region's runtime type. Oblique is tested before Panoramic, so an
        /// oblique region is reported as SliceType.Oblique. A region of any other type still raises
        /// the event once, with View not set here.
        /// </summary>
        private void HandlePanoramicPictureModified(Region reg)
        {
            // A null region raises nothing.
            if (reg == null) return;

            if (PictureSelectionChanged != null)
            {
                FrameDescriptor desc = new FrameDescriptor();
                desc.RegionID = reg.RegionID;

                if (reg is Oblique)
                {
                    desc.View = SliceType.Oblique;
                } else if (reg is Panoramic)
                {
                    desc.View = SliceType.Panoramic;
                } else if (reg is TMJ)
                {
                    // A TMJ region has two panoramic views, so PictureSelectionChanged is raised once for the left side
                    // here and then again for the right side by the shared call below. The same
                    // descriptor object is reused for both calls.
                    desc.View = SliceType.TMJLeft;
                    PictureSelectionChanged(desc);
                    desc.View = SliceType.TMJRight;
                }

                PictureSelectionChanged(desc);
            }
            
        }

        #endregion

        /// <summary>
        /// Passes the MPR's ShapeRegion on to SetWAC subscribers unchanged.
        /// </summary>
        private void mprView_SetWAC(ShapeRegion reg)
        {
            if (SetWAC != null)
                SetWAC(reg);
        }

        /// <summary>
        /// Adds or removes a 3D snapshot in the study selection. The descriptor's region ID is the
        /// 3D state's ID. When selected, the rendered data is wrapped in a Picture sized
        /// state.Width by state.Height, the Picture is stored on the state, and its bitmap is
        /// attached to the descriptor. When deselected, the descriptor carries only the view and
        /// the ID.
        /// </summary>
        private void view3D_PictureSelected(Selection3DState state, bool selected)
        {
            FrameDescriptor desc = new FrameDescriptor();
            desc.View = SliceType._3D;
            desc.RegionID = state.ID;

            if (selected)
            {
                Picture pict = new Picture();
                pict.Is3D = true;
                pict.Size = new Size(state.Width, state.Height);
                pict.SetBitmap(state.Data);

                state.Picture = pict;

                desc.SetPicture(pict.Bitmap);
            }

            // SwitchSelection is called for both selecting and deselecting.
            _study.Selection.SwitchSelection(desc);
        }

        /// <summary>
        /// Child views get their default window/level from GetDefaultWindowLevel, so every view
        /// shares one source of defaults.
        /// </summary>
        private void view_NeedDefaultWindowLevel(Quavinia.Common.Logic.Entity.Viewing.ViewType vt, out int win, out int lev)
        {
            GetDefaultWindowLevel(vt, out win, out lev);
        }

        #region events

        /// <summary>
        /// The view3D_* handlers relay 3D view events to StudyView's own events. Each handler does
        /// nothing when its event has no subscribers.
        /// </summary>
        private void view3D_Closed()
        {
            if (Closed3D != null)
                Closed3D();
        }

        private void view3D_LoadingCanceled()
        {
            if (Canceled3D != null)
                Canceled3D();
        }

        private void view3D_CurrentToolChanged()
        {
            if (CurrentToolChanged != null)
                CurrentToolChanged();
        }

        private void view3D_Displayed()
        {
            if (Displayed3D != null)
                Displayed3D();
        }

        private void view3D_WLChanged(int win, int lev)
        {
            if (WindowLevel3DChanged != null)
                WindowLevel3DChanged(win, lev);
        }
        private void view3D_PresetChanged(Preset3D pr)
        {
            if (Preset3DChanged != null)
                Preset3DChanged(pr);
        }

        /// <summary>
        /// Colors are set and the axial NeedInfo handler is attached before base.OnLoad raises the
        /// Load event, so Load subscribers see views that are already set up. Only the MPR's axial
        /// view is hooked to axialView_NeedInfo here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Assign colors to MPR
            if (mprView != null)
            {
                mprView.SetColors(axialColor, sagittalColor, coronalColor);
                // add handle to view need for overlay info
                if (mprView.AxialView!=null)
                {
                    mprView.AxialView.NeedInfo += new Ref2StringDelegate(axialView_NeedInfo);                                                        
                }
            }
            // assign colors to 3D view
            if (view3D != null)
                view3D.SetColors(axialColor, sagittalColor, coronalColor);

            base.OnLoad(e);
        }

        /// <summary>
        /// After an MPR rotation, Rotated subscribers are notified first. The 3D view then takes
        /// its tilt from mprView.RotationMatrix, and the study finally updates its cube through
        /// HandleCubeRotation.
        /// </summary>
        private void mprView_Rotated()
        {
            if (Rotated != null)
                Rotated();
            view3D.SetTilt(mprView.RotationMatrix);
            _study.HandleCubeRotation();


        }


        #endregion

        #region private functions:
        #region NCTManager Events

        /// <summary>
        /// Answers the NCT manager's request for the panoramic settings behind a cross-section
        /// view. For CrossSection and CrossSectionOblique the region is cast to Panoramic. For the
        /// TMJ cross-sections it is cast to TMJ and the side's settings are taken. panSettings
        /// stays null for other views or when no region is found.
        /// </summary>
        private void _NCTManager_PanoramicSettingsNeeded(SliceType view, string panoramicID, out PanoramicSettingsDescriptor panSettings)
        {
            panSettings = null;
            switch (view)
            {
                case SliceType.CrossSection:
                case SliceType.CrossSectionOblique:
                    Panoramic pan;
                    // Only the empty string selects the current region. A null ID is not equal to
                    // "", so it goes to GetRegionByID.
                    if (panoramicID != "")
                        pan = (Panoramic)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        pan = panoramicView.CurrentRegion;
                    if (pan != null)
                        panSettings = pan.PanoramicSettings;
                    break;
                case SliceType.CrossSectionTMJLeft:
                case SliceType.CrossSectionTMJRight:
                    TMJ tmjReg;
                    // The initial None is always overwritten, because this case group admits only
                    // the left and right views.
                    TMJPoints tmjPt = TMJPoints.None;
                    if (view == SliceType.CrossSectionTMJLeft)
                        tmjPt = TMJPoints.Left;
                    else if (view == SliceType.CrossSectionTMJRight)
                        tmjPt = TMJPoints.Right;
                    if (panoramicID != "")
                        tmjReg = (TMJ)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        tmjReg = tmjView.CurrentRegion;
                    if (tmjReg != null)
                        panSettings = tmjReg.GetPanoramicSettings(tmjPt);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves the region as _NCTManager_PanoramicSettingsNeeded does and asks it for
        /// cross-section points at crossSectionDistance. Panoramic regions also receive the
        /// cross-section view width from their own stored state, while TMJ regions receive the side
        /// instead. The output stays null for other views or when no region is found.
        /// </summary>
        private void _NCTManager_CrossSectionPointsNeeded(SliceType view, string panoramicID, float crossSectionDistance, out float[,] crossSectionPoints)
        {
            crossSectionPoints = null;
            switch (view)
            {
                case SliceType.CrossSection:
                case SliceType.CrossSectionOblique:
                    Panoramic pan;
                    if (panoramicID != "")
                        pan = (Panoramic)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        pan = panoramicView.CurrentRegion;
                    if (pan != null)
                        pan.GetRegionCrossSectionPoints(out crossSectionPoints, crossSectionDistance, pan.PanoramicSettings.PanoramicStateDescriptor.csViewState.Width);
                    break;
                case SliceType.CrossSectionTMJLeft:
                case SliceType.CrossSectionTMJRight:
                    TMJ tmjReg;
                    TMJPoints tmjPt = TMJPoints.None;
                    if (view == SliceType.CrossSectionTMJLeft)
                        tmjPt = TMJPoints.Left;
                    else if (view == SliceType.CrossSectionTMJRight)
                        tmjPt = TMJPoints.Right;
                    if (panoramicID != "")
                        tmjReg = (TMJ)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        tmjReg = tmjView.CurrentRegion;

                    if (tmjReg != null)
                        tmjReg.GetRegionCrossSectionPoints(out crossSectionPoints, crossSectionDistance, tmjPt);

                    break;
                default:
                    break;
            }
        }

        private void _NCTManager_StudyPixelSizeNeeded(out SizeF pixelSize)
        {
            // the pictures' pixel (a reconstructed study's voxel), which the nerve's points are in
            pixelSize = _study.PixelSize;
        }

        /// <summary>
        /// The axial view's current frame is reported as the central frame.
        /// </summary>
        private void _NCTManager_CurrentAxialFrameNumberNeeded(out int centralFrameNumber)
        {
            centralFrameNumber = mprView.AxialView.FrameNumber;
        }

        /// <summary>
        /// Maps an axis letter to the matching cube size: "x" to CubeSizeX, "y" to CubeSizeY and
        /// "z" to CubeSizeZ. Any other string gives 0, including upper-case letters.
        /// </summary>
        private void _NCTManager_StudyDimensionNeeded(out int numFrames, string dimension)
        {
            switch (dimension)
            {
                case "x":
                    numFrames = (int)_study.GetParameter(StudyParameter.CubeSizeX);
                    break;
                case "y":
                    numFrames = (int)_study.GetParameter(StudyParameter.CubeSizeY);
                    break;
                case "z":
                    numFrames = (int)_study.GetParameter(StudyParameter.CubeSizeZ);
                    break;
                default:
                    numFrames = 0;
                    break;
            }
        }

        /// <summary>
        /// Returns the interpolated curve points of a panoramic, oblique or TMJ-side region,
        /// resolved like the other NCT handlers. The output stays null for other views or when no
        /// region is found.
        /// </summary>
        private void _NCTManager_PanoramicPointsNeeded(SliceType view, string panoramicID, out float[,] curveReducedPts)
        {
            curveReducedPts = null;
            switch (view)
            {
                case SliceType.Panoramic:
                case SliceType.Oblique:
                    Panoramic pan;
                    if (panoramicID != "")
                        pan = (Panoramic)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        pan = panoramicView.CurrentRegion;
                    if (pan != null)
                        pan.GetRegionInterpolatedPoints(out curveReducedPts);
                    break;
                case SliceType.TMJLeft:
                case SliceType.TMJRight:

                    TMJ tmjReg;
                    TMJPoints tmjPt = TMJPoints.None;
                    if (view == SliceType.TMJLeft)
                        tmjPt = TMJPoints.Left;
                    else if (view == SliceType.TMJRight)
                        tmjPt = TMJPoints.Right;
                    if (panoramicID != "")
                        tmjReg = (TMJ)this.Study.Regions.GetRegionByID(panoramicID);
                    else
                        tmjReg = tmjView.CurrentRegion;

                    if (tmjReg != null)
                        tmjReg.GetRegionInterpolatedPoints(out curveReducedPts, tmjPt);

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Collects a nerve's stored points, diameter and interpolated curve for the NCT manager.
        /// When the ID matches no region, diameter is 0 and the arrays stay null. pixelSize is
        /// filled in every case, and plasticPtsDef is always returned as null here.
        /// </summary>
        private void _NCTManager_NervePointsNeeded(string nerveID, out float[,] pts, out bool[] plasticPtsDef, out float[,] curveReducedPts, out float diameter, out SizeF pixelSize)
        {
            diameter = 0;
            pts = null;
            curveReducedPts = null;
            plasticPtsDef = null;
            Nerve nr = (Nerve)this.Study.Regions.GetRegionByID(nerveID);
            if (nr != null)
            {
                diameter = nr.Diameter;
                pts = nr.Points;
                nr.GetRegionInterpolatedPoints(out curveReducedPts);
            }
            pixelSize = _study.PixelSize;
        }

        #endregion
        #region Public properties

        /// <summary>
        /// When not empty, PatientID is shown in brackets after the patient name in the overlay.
        /// </summary>
        public string PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        #endregion

        /// <summary>
        /// Builds the two overlay blocks for view vt. value1 holds patient, date and tube text,
        /// which is left empty for panoramic views, followed by the filter line. value2 holds
        /// window/level and pixel size. For studies that are not reconstructed, the two blocks are
        /// merged into value1.
        /// </summary>
        private void HandleViewNeedInfo(SliceType vt, ref string value1, ref string value2)
        {
            string filterString = _currentFilter;


            // Null, empty and "None" all mean no filter, so no filter line appears. Any other
            // name, for example "Sharpen", becomes "FLT: Sharpen".
            if (filterString != null && filterString != "" && filterString != "None")
                filterString = "FLT: " + filterString;
            else
                filterString = "";

            if (StudyManager.IsPanoramic(vt))// for panoramics there is no name and date
            {
                value1 = "";                
            }
            else
            {
                // The name is first name, comma, last name. Convert.ToString of a null parameter
                // gives an empty string, so missing names still leave the ", ".
                value1 = Convert.ToString(_study.GetParameter(StudyParameter.PatientsFirstName)) + ", " + Convert.ToString(_study.GetParameter(StudyParameter.PatientsLastName));

                if (!string.IsNullOrEmpty(PatientID))
                    value1 += "\t[" + PatientID + "]";

                object ob;

                ob = _study.GetParameter(StudyParameter.PatientsBirthDate);
                if (ob != null)
                {
                    // Dates are formatted by ViewParams.CurrentDataParser and are added only when
                    // the parameter is present.
                    value1 += "\r\nDOB: " + ViewParams.CurrentDataParser.FormatDate((DateTime)ob);
                }

                ob = _study.GetParameter(StudyParameter.StudyDateTime);
                if (ob != null)
                {
                    value1 += "\r\nACQ: " + ViewParams.CurrentDataParser.FormatDate((DateTime)ob);
                }



                // The tube line is added when either tube parameter exists, and it starts on a new
                // line under the dates.
                if (_study.GetParameter(StudyParameter.TubeVoltage) != null || _study.GetParameter(StudyParameter.TubeCurrent) != null)
                {
                    value1 += "\r\n";
                    if (_study.GetParameter(StudyParameter.TubeVoltage) != null)
                        value1 += ViewParams.CurrentDataParser.FormatSingle(Convert.ToSingle(_study.GetParameter(StudyParameter.TubeVoltage)), "0.00") + " kVp";
                    if (_study.GetParameter(StudyParameter.TubeCurrent) != null)
                        value1 += ", " + ViewParams.CurrentDataParser.FormatSingle(Convert.ToSingle(_study.GetParameter(StudyParameter.Exposure)), "0.00") + " mAs";
                }

            }


            // The filter line goes last. A line break is added before it only when value1 already
            // has text, so panoramic views show the filter line alone.
            if (filterString != "")
            {
                if (value1 != "") value1 = value1 + "\r\n";
                value1 += filterString;
            }
            // For panoramic and TMJ views the descriptor carries the ID of the region currently
            // shown in tmjView or panoramicView. For other views only the type is set before
            // GetViewState.
            if (vt != SliceType.None)
            {
                FrameDescriptor desc = new FrameDescriptor();
                desc.View = vt;
                if (StudyManager.IsPanoramic(vt))
                {
                    if (vt == SliceType.TMJLeft || vt == SliceType.TMJRight)
                    {
                        if (tmjView.CurrentRegion != null)
                        {
                            desc.RegionID = tmjView.CurrentRegion.RegionID;
                        }
                    }
                    else
                    {
                        if (panoramicView.CurrentRegion != null)
                            desc.RegionID = panoramicView.CurrentRegion.RegionID;
                    }
                }

                // The stored window/level is the starting value, and the switch on CurrentView
                // (not vt) replaces it. For MPR it is replaced only while a change is in progress,
                // by the temporary values. For the panoramic, oblique, TMJ and frame views it is
                // always replaced, by either the temporary or the live values.
                ViewState vs = GetViewState(desc);
                if (vs != null)
                {
                    int window = vs.Window;
                    int level = vs.Level;

                    switch (CurrentView)
                    {
                        case ViewType.MPR:
                            if (mprView.WLChangingInProgress)
                            {
                                window = mprView.TempWindow;
                                level = mprView.TempLevel;
                            }
                            break;
                        case ViewType.Panoramic:
                        case ViewType.Oblique:
                            if (panoramicView.WLChangingInProgress)
                            {
                                window = panoramicView.TempWindow;
                                level = panoramicView.TempLevel;
                            }
                            else
                            {
                                window = panoramicView.Window;
                                level = panoramicView.Level;
                            }
                            break;

                        case ViewType.TMJ:
                            if (tmjView.WLChangingInProgress)
                            {
                                window = tmjView.TempWindow;
                                level = tmjView.TempLevel;
                            }
                            else
                            {
                                window = tmjView.Window;
                                level = tmjView.Level;
                            }
                            break;

                        case ViewType.Frame:
                            if (frameView.WLChangingInProgress)
                            {
                                window = frameView.TempWindow;
                                level = frameView.TempLevel;
                            }
                            else
                            {
                                window = frameView.Window;
                                level = frameView.Level;
                            }
                            break;
                    }


                    // For example, window 400 and level 40 give "W/L: 400/40". The pixel-size line
                    // is added only when PixelSizeX exists.
                    value2 = "W/L: " + window.ToString() + "/" + level.ToString();
                    if (_study.GetParameter(StudyParameter.PixelSizeX) != null)
                        value2 += "\r\nPS: " + ViewParams.CurrentDataParser.FormatSingle(Convert.ToSingle(_study.GetParameter(StudyParameter.PixelSizeX))) + " mm";
                }

            }
            else
            {
                // With no slice type, only the pixel-size line is appended to value2, without any
                // window/level.
                value2 += "PS: " + ViewParams.CurrentDataParser.FormatSingle(Convert.ToSingle(_study.GetParameter(StudyParameter.PixelSizeX))) + " mm";
            }



            // Non-reconstructed studies show one block: value2 is appended under value1 and then
            // cleared. Nothing moves if either block is empty.
            if (_study != null && !_study.IsReconstructed)
            {
                if (value1 != "" && value2 != "")
                {
                    value1 += "\r\n" + value2;
                    value2 = "";
                }
            }
        }

        #endregion

        private void view3D_HairlineMoved(float x, float y, float z)
        {
            // The 3D hairline coordinates are fractions of the volume from 0 to 1. Coronal is
            // counted from the opposite end, so the value 1 - z is used for it, which matches
            // GetHairlines. For example, x = 0.25 with 200 axial frames gives frame 50. A value of
            // exactly 1 gives NumFrames, the last frame (frames are 1-based).
            mprView.AxialView.FrameNumber = (int)(x * mprView.AxialView.NumFrames);
            mprView.CoronalView.FrameNumber = (int)((1 - z) * mprView.CoronalView.NumFrames);
            mprView.SagittalView.FrameNumber = (int)(y * mprView.SagittalView.NumFrames);
        }

        /// <summary>
        /// Every MPR frame change moves the 3D hairlines once the 3D view is initialized. The
        /// arguments are not used, because all three positions are read again in GetHairlines.
        /// </summary>
        private void mprView_CurrentFrameChanged(SliceType viewType, int frameNumber)
        {
            if (Initialized3D)
                Set3DHairlines();
        }

        public string CurrentFilter
        {
            get
            {
                return _currentFilter;
            }
        }

        /// <summary>
        /// Storing the name and refreshing every child view makes the new filter reach their
        /// pictures and overlays. For example, GetCSPicture passes CurrentFilter when it renders.
        /// </summary>
        public void SetCurrentFilter(string name)
        {
            _currentFilter = name;

            RefreshAllViews();
        }

        /// <summary>
        /// Refreshes every child view whether or not it is visible, unlike RefreshAll, which
        /// refreshes only the view for _currentView.
        /// </summary>
        private void RefreshAllViews()
        {
            mprView.RefreshAll();
            axialView.RefreshPictures();
            coronalView.RefreshPictures();
            sagittalView.RefreshPictures();

            frameView.RefreshAll();
            rawFrameView.RefreshPictures();
            selectedView.RefreshPictures();
            panoramicView.RefreshAll();
            panoramicView.RefreshAll();
            tmjView.RefreshAll();
        }

        /// <summary>
        /// Looks up a filter by name. When no name matches, the first filter is returned, and null
        /// is returned only when the list is empty. With filters "A" and "B", asking for "C"
        /// returns "A". With duplicate names, the first match wins.
        /// </summary>
        private Entity.Filter GetFilterByName(string name)
        {
            if (_filters.Count == 0) return null;

            Entity.Filter filter = _filters[0];


            if (_filters.Count > 0)
            {
                foreach (Entity.Filter filt in _filters)
                {
                    if (filt.Name == name)
                    {
                        filter = filt;
                        break;
                    }
                }

            }

            return filter;
        }

        /// <summary>
        /// Refreshes only the view that _currentView selects. Panoramic and Oblique both refresh
        /// panoramicView, and values not listed refresh nothing.
        /// </summary>
        private void RefreshAll()
        {
            switch (_currentView)
            {

                case ViewType.MPR:
                    mprView.RefreshAll();
                    break;
                case ViewType.Axial:
                    axialView.RefreshPictures();
                    break;
                case ViewType.Coronal:
                    coronalView.RefreshPictures();
                    break;
                case ViewType.Sagittal:
                    sagittalView.RefreshPictures();
                    break;
                case ViewType.Frame:
                    frameView.RefreshAll();
                    break;
                case ViewType.RawFrame:
                    rawFrameView.RefreshPictures();
                    break;
                case ViewType.Selected:
                    selectedView.RefreshPictures();
                    break;
                case ViewType.Panoramic:
                    panoramicView.RefreshAll();
                    break;
                case ViewType.Oblique:
                    panoramicView.RefreshAll();
                    break;
                case ViewType.TMJ:
                    tmjView.RefreshAll();
                    break;

            }
        }




        #region functions:


        /// <summary>
        /// Write-only. The string is passed straight to view3D.
        /// </summary>
        public string Palettes3DString
        {
            set
            {
                view3D.PalettesString = value;
            }
        }

        /// <summary>
        /// GetHairlines returns coronal, sagittal and axial, but view3D.SetHairlines takes axial,
        /// coronal and sagittal, so the order changes here.
        /// </summary>
        private void Set3DHairlines()
        {
            float coronal, sagittal, axial;
            GetHairlines(out coronal, out sagittal, out axial);
            view3D.SetHairlines(axial, coronal, sagittal);
        }

        /// <summary>
        /// Converts the current MPR frames into fractions of the cube: sagittal over CubeSizeX,
        /// coronal over CubeSizeY counted from the far end, and axial over CubeSizeZ. The divisor
        /// is converted to float, so the division keeps its fraction. For example, coronal frame 50
        /// with CubeSizeY 200 gives 1 - 0.25 = 0.75.
        /// </summary>
        private void GetHairlines(out float coronal, out float sagittal, out float axial)
        {
            coronal = 1 - (mprView.CurrentCoronalFrame) / (Convert.ToSingle(Study.GetParameter(StudyParameter.CubeSizeY)));
            sagittal = (mprView.CurrentSagittalFrame) / (Convert.ToSingle(Study.GetParameter(StudyParameter.CubeSizeX)));
            axial = (mprView.CurrentAxialFrame) / (Convert.ToSingle(Study.GetParameter(StudyParameter.CubeSizeZ)));
        }


        /// <summary>
        /// TMJ pictures are served by the general GetPicture.
        /// </summary>
        private void tmjView_NeedPicture(FrameDescriptor desc, ViewState vs, out Picture picture)
        {
            picture = GetPicture(desc, vs);
        }

        /// <summary>
        /// Produces a cross-section picture for desc. Null is returned for a null descriptor, an
        /// empty region ID, a frame number of 0 or less, an unknown region, or missing settings.
        /// Width and height come from the region's stored cross-section view state, and the current
        /// axial frame comes from mprView. The study computes the frame, which is rendered with
        /// vs's window/level and the current filter.
        /// </summary>
        private Picture GetCSPicture(FrameDescriptor desc, ViewState vs)
        {
            if (desc == null) return null;

            if (desc.RegionID == string.Empty || desc.FrameNumber <= 0)
                return null;

            Picture picture = null;

            PanoramicRegion reg = (PanoramicRegion)_study.Regions.GetRegionByID(desc.RegionID);

            if (reg == null)
                return picture;

            // Every TMJ path below sets Left or Right. A TMJ region reached through a non-TMJ
            // cross-section view falls to the default branch and gets Left.
            TMJPoints tmjPts = TMJPoints.All;


            // The axial frame is read from mprView at call time, so the cross-section follows the
            // current axial position.
            int frameNumber = mprView.GetFrameNumber(SliceType.Axial);

            ushort[,] data = null;

            PanoramicSettingsDescriptor panInfo = null;

            if (reg is TMJ)
            {
                switch (desc.View)
                {
                    case SliceType.CrossSectionTMJLeft:
                    case SliceType.CrossSectionSelectionTMJLeft:
                        tmjPts = TMJPoints.Left;
                        break;
                    case SliceType.CrossSectionTMJRight:
                    case SliceType.CrossSectionSelectionTMJRight:
                        tmjPts = TMJPoints.Right;
                        break;
                    default:
                        tmjPts = TMJPoints.Left;
                        break;
                }

                TMJ tmjReg = (TMJ)reg;
                panInfo = tmjReg.GetPanoramicSettings(tmjPts);
            }
            else
            {
                Panoramic panoReg = (Panoramic)reg;
                panInfo = panoReg.PanoramicSettings;
            }

            if (panInfo != null)
            {
                // SetPanoramicDescriptor fills the display data from desc and vs. The
                // cross-section size and axial frame are set on it before GetCrossSectionFrame is
                // called.
                PanoramicDisplayData panDesc = SetPanoramicDescriptor(desc, vs);
                panDesc.CrossSectionWidth = panInfo.PanoramicStateDescriptor.csViewState.Width;
                panDesc.CrossSectionHeight = panInfo.PanoramicStateDescriptor.csViewState.Height;
                panDesc.AxialFrameNumber = frameNumber;


                data = _study.GetCrossSectionFrame(panDesc);
                picture = GetPictureFromFrameData(data, vs.Window, vs.Level, CurrentFilter);
            }
            else
                picture = null;
            return picture;
        }

        private void panoramic_NeedCSPicture(FrameDescriptor desc, ViewState vs, out Picture picture)
        {
            picture = GetCSPicture(desc, vs);
        }


        private SliceType GetSliceTypeFromORView(ORView orView)
        {
            SliceType sType = Quavinia.Common.Logic.Entity.Viewing.Views.ViewToSliceType(orView.ViewStateDesc.VType);
            return sType;
        }

        /// <summary>
        /// Maps a 1-based ordinal in an ORView to a frame descriptor. "selectedView" and the export
        /// preview's Selection data set read entry ordinal - 1 of the study selection. The Default
        /// data set and unnamed views use the view's own slice type with the ordinal as the frame
        /// number. The All data set counts axial frames first, then coronal, then sagittal.
        /// </summary>
        public FrameDescriptor GetSelDescFromOrView(ORView orView, int ordinalNumber)
        {
            FrameDescriptor selDesc = new FrameDescriptor();
            SliceType st = SliceType.Axial;
            switch (orView.Name)
            {

                case "selectedView":
                    _study.Selection.GetPicData(ordinalNumber - 1, ref selDesc);
                    break;
                case "exportPreview":
                    switch (orView.DataSet)
                    {

                        case ORDataSet.Default:
                            st = GetSliceTypeFromORView(orView);
                            selDesc.View = st;
                            selDesc.FrameNumber = ordinalNumber;

                            break;
                        case ORDataSet.Selection:
                            _study.Selection.GetPicData(ordinalNumber - 1, ref selDesc);

                            break;
                        case ORDataSet.All:
                            int numFrames = Study.NumFrames;
                            int width = Study.Width;
                            int height = Study.Height;
                            // Example: 100 frames, width 200 and height 150 give 450 positions.
                            // Ordinal 100 is axial frame 100, ordinal 101 is coronal frame 1, and
                            // ordinal 301 is sagittal frame 1. For ordinals above 450 the
                            // descriptor is returned as created.
                            int totalCount = numFrames + width + height;

                            if (ordinalNumber <= numFrames)
                            {
                                selDesc.View = SliceType.Axial;
                                selDesc.FrameNumber = ordinalNumber;
                            }
                            else if (ordinalNumber > numFrames && ordinalNumber <= (numFrames + width))
                            {
                                selDesc.View = SliceType.Coronal;
                                selDesc.FrameNumber = ordinalNumber - numFrames;
                            }
                            else if (ordinalNumber > (numFrames + width) && ordinalNumber <= totalCount)
                            {
                                selDesc.View = SliceType.Sagittal;
                                selDesc.FrameNumber = ordinalNumber - numFrames - width;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default://convert
                    st = GetSliceTypeFromORView(orView);
                    selDesc.View = st;
                    selDesc.FrameNumber = ordinalNumber;
                    break;
            }
            return selDesc;
        }

        /// <summary>
        /// Converts the view's 1-based ordinal into a picture index using PictureStep, toggles that
        /// picture in the study selection, and repaints the sender so its overlay shows the change.
        /// Example: ordinal 3 with PictureStep 5 gives (3 - 1) * 5 + 1 = 11.
        /// </summary>
        private void view_SelectionChanged(ORView sender , int ordinalNumber)
        {            
            FrameDescriptor selDesc = GetSelDescFromOrView(sender , (ordinalNumber - 1) * sender.PictureStep + 1);
            _study.Selection.SwitchSelection(selDesc);

            //refresh overlay
            sender.Invalidate();
        }
        #endregion

    }
}
