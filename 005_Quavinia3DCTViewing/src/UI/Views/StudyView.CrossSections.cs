/*
 * Turns a study's panoramic and TMJ regions into lists of cross-section frames, rendered pictures
 * and millimetre captions, and links the StudyView's child views together. Cross-section requests
 * resolve the descriptor's region ID to a region and pick the list of slice indices that matches
 * the slice type. Each index is then expanded into a FrameDescriptor, and GetCrossSectionPictures
 * also renders each one and reads the grid size from the region's settings. Window/level changes
 * in the axial, coronal, sagittal and MPR views are copied to their sibling views and re-raised
 * through WindowLevelChanged, while the Window and Level properties read whichever view is
 * current. The region-of-interest code writes the current view, region, filter and per-view state
 * into _regionOfInterest and exposes that record as XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Regions;

using Quavinia.Common.Diagnostics;
using Quavinia.Common.Resources;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;

using DICOMLib;

using Quavinia.Common.Declarations;

using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Quavinia._3DCT.Viewing.Entity.PanoramicManagement;

using Quavinia.Common.Controls;

using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.UI.Views
{    
    public partial class StudyView : UserControl
    {
        #region delegates

        #endregion

        #region Cross Section Methods

        /// <summary>
        /// Expands the cross-section list attached to the descriptor's region into one
        /// FrameDescriptor per slice index, without rendering anything. Returns null for a null
        /// descriptor or an unhandled slice type, and an empty list when no index list is found.
        /// Selection views are reported as their plain counterpart: CrossSectionSelectionOblique
        /// with selection [5, 12] yields two descriptors, frames 5 and 12, both typed
        /// CrossSectionOblique.
        /// </summary>
        public List<FrameDescriptor> GetPicturesList(FrameDescriptor desc)
        {
            if (desc == null)
                return null;

            List<int> cs = null;
            List<FrameDescriptor> descriptors = new List<FrameDescriptor>();

            // Default output type; every handled case either overwrites it or leaves cs null, and
            // a null cs means no descriptors are built.
            SliceType sTypeOut = SliceType.CrossSection;

            // The region is looked up once and cast in each case; a lookup that finds nothing
            // yields null, which every case turns into an empty result.
            Region r = _study.Regions.GetRegionByID(desc.RegionID);

            switch (desc.View)
            {
                case SliceType.CrossSection:
                case SliceType.CrossSectionOblique:
                    {
                        // A missing region leaves the selection empty, as in the vertical cases. The
                        // region ID must resolve to a Panoramic here.
                        Panoramic pan = (Panoramic)r;
                        if (pan != null)
                            cs = pan.DisplayedCrossSections;
                        sTypeOut = desc.View;

                        break;
                    }
                case SliceType.CrossSectionSelection:
                case SliceType.CrossSectionSelectionOblique:
                    // The selection cases test for null before casting, with the same effect as
                    // the null checks after the casts in the other cases.
                    if (r != null)
                    {
                        Panoramic pan = (Panoramic)r;
                        // Selections are read from the region's stored settings, while the
                        // displayed cases read a list kept directly on the region.
                        cs = pan.PanoramicSettings.CrossSectionSelection;
                        sTypeOut = desc.View == SliceType.CrossSectionSelection ?
                            SliceType.CrossSection : SliceType.CrossSectionOblique;

                    }

                    break;
                case SliceType.CrossSectionTMJLeft:
                    {
                        // The plain TMJ cases read the displayed list for one joint side from the
                        // region.
                        TMJ tmj = (TMJ)r;
                        if (tmj != null)
                        {
                            cs = tmj.GetCSDisplay(TMJPoints.Left);
                            sTypeOut = desc.View;
                        }
                        break;
                    }
                case SliceType.CrossSectionTMJRight:
                    {
                        TMJ tmj = (TMJ)r;
                        if (tmj != null)
                        {
                            cs = tmj.GetCSDisplay(TMJPoints.Right);
                            sTypeOut = desc.View;
                        }
                        break;
                    }
                case SliceType.CrossSectionSelectionTMJLeft:
                case SliceType.CrossSectionSelectionTMJRight:
                    if (r != null)
                    {
                        // One ternary picks the joint side and the other the matching
                        // non-selection slice type; for CrossSectionSelectionTMJRight they give
                        // TMJPoints.Right and CrossSectionTMJRight.
                        TMJPoints tp = desc.View == SliceType.CrossSectionSelectionTMJLeft ? TMJPoints.Left : TMJPoints.Right;
                        sTypeOut = desc.View == SliceType.CrossSectionSelectionTMJLeft ? SliceType.CrossSectionTMJLeft : SliceType.CrossSectionTMJRight;
                        TMJ tmj = (TMJ)r;
                        PanoramicSettingsDescriptor pVal = tmj.GetPanoramicSettings(tp);
                        // A side without stored settings leaves cs null, so the method returns an
                        // empty list.
                        if (pVal != null)
                            cs = pVal.CrossSectionSelection;
                    }
                    break;
                default:
                    return null;
            }

            // An empty list here marks a handled view with nothing to show, distinct from the null
            // returned for unhandled views.
            if (cs == null)
                return descriptors;

            foreach (int index in cs)
            {
                // Only frame number, region ID and view are set; every other field keeps its
                // default, unlike GetCSPicturesAndParamsFromSelection, which fills the new
                // descriptor from the request first.
                FrameDescriptor newFrameDesc = new FrameDescriptor();
                newFrameDesc.FrameNumber = index;
                newFrameDesc.RegionID = desc.RegionID;
                newFrameDesc.View = sTypeOut;
                descriptors.Add(newFrameDesc);
            }

            return descriptors;
        }
        /// <summary>
        /// Builds the one-line caption for a cross section: the index in brackets, then its
        /// position in millimetres, in a single-element array. Returns null for a null descriptor
        /// and for frame numbers of zero or below.
        /// </summary>
        public string[] GetPictureInfoString(FrameDescriptor desc)
        {
            if (desc == null)
                return null;
            if (!(desc.FrameNumber > 0))
                return null;


            string infoIndex = "[" + desc.FrameNumber + "]";
            string infoL = "";

            // The position is frame number times pixel width minus half a pixel. With a 0.4 mm
            // pixel and frame 10 this is 4.0 - 0.2 = 3.8.
            float csPosition = desc.FrameNumber * _study.PixelSize.Width - _study.PixelSize.Width / 2;

            // The rounded branch repeats the formula and passes the result to Math.Round, which
            // rounds halves to the even neighbour: frame 10 at 0.4 mm gives "4", and frame 3 at
            // 1.0 mm gives 2.5, which becomes "2".
            if (RoundCSThicknessDisplay)
            {
                infoL = Convert.ToString(Math.Round((desc.FrameNumber * _study.PixelSize.Width - _study.PixelSize.Width / 2)));
            }

            else
            {
                // The unrounded branch passes the float and the "0.0" pattern to the current data
                // parser's FormatSingle.
                infoL = ViewParams.CurrentDataParser.FormatSingle(csPosition, "0.0");

            }

            // With the rounded setting, frame 10 at 0.4 mm produces the caption "[10] 4mm".
            infoIndex = infoIndex + " " + infoL + "mm";

            return new string[] { infoIndex };
        }
        /// <summary>
        /// Renders the cross sections for a descriptor and returns their pictures, with matching
        /// descriptors, captions and grid size through the out parameters. The region must be a
        /// PanoramicRegion. Otherwise, and also for a null descriptor or an unhandled slice type,
        /// the method returns null and rows and cols stay at 3 by 3.
        /// </summary>
        public List<Picture> GetCrossSectionPictures(FrameDescriptor desc, int window, int level, string filter,
                                                     out List<FrameDescriptor> descriptors,
                                                     out List<string[]> csInfos,
                                                     out int rows, out int cols)
        {
            // Out parameters must be assigned before the early returns below; these are the values
            // a caller sees when the request is rejected.
            descriptors = null;
            csInfos = null;
            rows = 3;
            cols = 3;

            if (desc == null)
                return null;

            PanoramicRegion pr = null;

            Region r = _study.Regions.GetRegionByID(desc.RegionID);
            if ((r != null) && (r is PanoramicRegion))
            {
                pr = (PanoramicRegion)r;
            }
            else
            {
                return null;
            }

            List<Picture> csPictures = new List<Picture>();
            List<int> cs = null;

            // These empty lists are what callers get when the switch below rejects the view; on
            // the normal path the helper's out arguments replace them.
            descriptors = new List<FrameDescriptor>();
            csInfos = new List<string[]>();

            switch (desc.View)
            {
                case SliceType.CrossSection:
                case SliceType.CrossSectionOblique:
                    {
                        // The plain cross-section lists come from the panoramic view control
                        // rather than from the region; the plain TMJ cases below likewise read the
                        // TMJ view's left and right lists.
                        cs = panoramicView.DisplayedCrossSections;
                        break;
                    }
                case SliceType.CrossSectionSelection:
                case SliceType.CrossSectionSelectionOblique:
                    {
                        // Selections come from the region's stored settings, as in
                        // GetPicturesList.
                        Panoramic pan = (Panoramic)r;
                        cs = pan.PanoramicSettings.CrossSectionSelection;
                        break;
                    }

                case SliceType.CrossSectionTMJLeft:

                    cs = tmjView.DisplayedCrossSectionLeft;
                    break;

                case SliceType.CrossSectionTMJRight:

                    cs = tmjView.DisplayedCrossSectionRight;
                    break;

                case SliceType.CrossSectionSelectionTMJLeft:
                case SliceType.CrossSectionSelectionTMJRight:
                    // The joint side follows the slice type; a side without settings leaves cs
                    // null, and the helper then returns empty lists and a 3 by 3 grid.
                    TMJPoints tp = desc.View == SliceType.CrossSectionSelectionTMJLeft ? TMJPoints.Left : TMJPoints.Right;

                    TMJ tmj = (TMJ)r;
                    PanoramicSettingsDescriptor pVal = tmj.GetPanoramicSettings(tp);
                    if (pVal != null)
                        cs = pVal.CrossSectionSelection;

                    break;
                default:
                    return null;
            }


            // The helper re-creates all out values, so the lists allocated above are discarded on
            // this path.
            GetCSPicturesAndParamsFromSelection(cs,desc,pr,out csPictures,out descriptors,out csInfos,out rows,out cols);

            return csPictures;
        }

        /// <summary>
        /// Does the per-index work for GetCrossSectionPictures. For each slice index it builds a
        /// descriptor, renders a picture and writes a caption, and it reads rows and columns from
        /// the region's settings. Panoramic regions use their own settings and report
        /// CrossSectionOblique when the region is an Oblique. Any other region is cast to TMJ, with
        /// the side taken from the slice type. The three lists are added to together, so entry i of
        /// each refers to the same slice.
        /// </summary>
        private void GetCSPicturesAndParamsFromSelection(List<int> csSelection, FrameDescriptor desc,
                                                         PanoramicRegion region,
                                                         out List<Picture> csPictures,
                                                         out List<FrameDescriptor> descriptors,
                                                         out List<string[]> csInfos,
                                                         out int rows, out int cols)
        {

            // Every out value is set before the guards, so each early return still leaves empty
            // lists and a 3 by 3 grid.
            csPictures = new List<Picture>();

            descriptors = new List<FrameDescriptor>();
            csInfos = new List<string[]>();
            rows = 3;
            cols = 3;

            if (csSelection == null) return;
            if (desc == null) return;
            if (region == null) return;

            PanoramicSettingsDescriptor pVal = null;
            // These defaults stay in place when a TMJ region arrives with a slice type naming
            // neither side; settings are then requested for TMJPoints.All.
            TMJPoints tp = TMJPoints.All;

            SliceType sl = SliceType.CrossSection;

            if (region is Panoramic)
            {
                Panoramic pan = (Panoramic)region;
                pVal = pan.PanoramicSettings;
                sl = pan is Oblique ? SliceType.CrossSectionOblique : SliceType.CrossSection;
            }
            else
            {
                switch(desc.View)
                {
                    case SliceType.CrossSectionTMJLeft:
                    case SliceType.CrossSectionSelectionTMJLeft:
                        tp = TMJPoints.Left;
                        sl = SliceType.CrossSectionTMJLeft;
                        break;
                    case SliceType.CrossSectionTMJRight:
                    case SliceType.CrossSectionSelectionTMJRight:
                        tp = TMJPoints.Right;
                        sl = SliceType.CrossSectionTMJRight;
                        break;
                }

                TMJ tmj = (TMJ)region;
                pVal = tmj.GetPanoramicSettings(tp);
            }

            // Without settings there is no grid size or state to render with, so the lists stay
            // empty.
            if (pVal == null) return;

            // The grid size comes from the cross-section view state in the settings and replaces
            // the 3 by 3 default.
            rows = pVal.PanoramicStateDescriptor.csViewState.NumberOfRows;
            cols = pVal.PanoramicStateDescriptor.csViewState.NumberOfColumns;

            int axialFrame = mprView.AxialView.FrameNumber;

            foreach (int index in csSelection)
            {
                if (pVal.PanoramicStateDescriptor != null)
                {
                    FrameDescriptor newFrameDesc = new FrameDescriptor();
                    // The new descriptor is filled from the request through Copy and then takes
                    // its own index, the region's ID and the resolved slice type.
                    newFrameDesc.Copy(desc);
                    newFrameDesc.FrameNumber = index;
                    newFrameDesc.RegionID = region.RegionID;
                    newFrameDesc.View = sl;
                    descriptors.Add(newFrameDesc);
                    // Every picture in the grid is requested with the same state descriptor from
                    // the region's settings.
                    Picture csPic = GetCSPicture(newFrameDesc, pVal.PanoramicStateDescriptor);
                    csPictures.Add(csPic);

                    string infoIndex = "[" + index + "]";
                    string infoL = "";

                    // The caption uses the unrounded form of GetPictureInfoString: index 12 with a
                    // 0.4 mm pixel gives 4.8 - 0.2 = 4.6, formatted with "0.0".
                    // RoundCSThicknessDisplay is not consulted here.
                    float csPosition = Convert.ToSingle(_study.PixelSize.Width * index - _study.PixelSize.Width / 2);
                    infoL = ViewParams.CurrentDataParser.FormatSingle(csPosition, "0.0");
                    infoIndex = infoIndex + " " + infoL + "mm";

                    csInfos.Add(new string[] { infoIndex });
                }
            }
        }

        #endregion

        #region Panoramic View Methods

        /// <summary>
        /// Renders a panoramic image. The descriptor and view state become a PanoramicDisplayData,
        /// the study produces a raw frame from it, and that frame becomes a Picture using the view
        /// state's window and level and the control's current filter. A null descriptor or view
        /// state gives null.
        /// </summary>
        private Picture GetPanPicture(FrameDescriptor desc, ViewState vs)
        {
            if (desc == null) return null;
            if (vs == null) return null;

            Picture front = null;
            PanoramicDisplayData pdd = SetPanoramicDescriptor(desc, vs);                                
            ushort[,] frame = _study.GetPanoramicFrame(pdd);
            front = GetPictureFromFrameData(frame, vs.Window, vs.Level, CurrentFilter);

            return front;
        }
        private PanoramicDisplayData SetPanoramicDescriptor(FrameDescriptor desc, ViewState vs)
        {
            if (desc == null) return null;
            if (vs == null) return null;

            // Packs the request for the study: a new descriptor filled from desc, so the data
            // object holds its own instance, plus the MPR view's rotation matrix, whether that
            // matrix is the original one, and the view state's MIP and slice thickness step.
            PanoramicDisplayData pdd = new PanoramicDisplayData();
            pdd.Desc = new FrameDescriptor();
            pdd.Desc.Copy(desc);
            pdd.IsOriginalRotationMatrix = mprView.IsOriginalMatrix();
            pdd.RotationMatrix = mprView.RotationMatrix;
            pdd.Mip = vs.Mip;
            pdd.SliceThicknessStep = vs.SliceThicknessStep;

            return pdd;
        }
        /// <summary>
        /// Only failures produce output. OK and None are ignored; any other status is turned into
        /// its enum member name, used as a key into the language resources, and the resulting text
        /// is written to the log.
        /// </summary>
        private void HandleLoadPanoramicResult(DICOMLib.LoadFrameStatus loadResult)
        {
            switch (loadResult)
            {
                case LoadFrameStatus.OK:
                    {
                        break;
                    }

                case LoadFrameStatus.None:
                    {
                        break;
                    }
                default:
                    {
                        string key = loadResult.ToString();
                        string errorMessage = LanguageManager.GetString(key);
                        Log.Write(errorMessage);
                        break;
                    }
            }
        }
        /// <summary>
        /// Panoramic image requests are answered by the shared GetPicture, as in view_PictureNeeded
        /// below.
        /// </summary>
        private void panoramicView_NeedPicture(FrameDescriptor desc, ViewState vs, out Picture picture)
        {
            picture = GetPicture(desc, vs);
        }

        #endregion

        
        #region MPR View Methods

        #endregion

        #region Method Handlers for IMRView Events

        #endregion

        #region View Events Handlers

        /// <summary>
        /// The selected view offers projection only for studies that are not reconstructed; the raw
        /// frame view always allows it.
        /// </summary>
        private void selectedView_CheckProjection(ref bool value)
        {
            value = !Study.IsReconstructed;
        }

        private void rawFrameView_CheckProjection(ref bool value)
        {
            value = true;
        }

        /// <summary>
        /// Raw frame views identify frames by ordinal number, so a Frame-type descriptor is built
        /// from it to query the study's selection.
        /// </summary>
        private void rawFrameView_CheckSelection(object sender, int ordinalNumber, ref bool isSelected)
        {
            FrameDescriptor desc = new FrameDescriptor();
            desc.FrameNumber = ordinalNumber;
            desc.View = SliceType.Frame;

            isSelected = _study.Selection.IsSelected(desc);
        }

        /// <summary>
        /// Tool and window/level changes from the child views are re-raised as this control's own
        /// events when anyone is subscribed.
        /// </summary>
        private void rawFrameView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void rawFrameView_WindowLevelChanged()
        {
            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        private void frameView_WindowLevelChanged()
        {
            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        /// <summary>
        /// Passes the descriptor to the study's SwitchSelection and repaints the sender so the
        /// change is drawn.
        /// </summary>
        private void frameView_SelectionChanged(PictureView sender, FrameDescriptor desc)
        {
            _study.SwitchSelection(desc);
            sender.Invalidate();
        }

        private void frameView_BadFrameChanged(PictureView sender, FrameDescriptor desc)
        {
            _study.SetBadFrame(desc);
            sender.Invalidate();
        }

        private void frameView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void view_PictureNeeded(FrameDescriptor desc, ViewState vs,out Picture pic)
        {
            pic = GetPicture(desc, vs);
        }

        /// <summary>
        /// The caller's descriptor is changed in place to the Frame type before the lookup, and the
        /// caller still sees that change afterwards.
        /// </summary>
        private void frameView_CheckSelected(PictureView sender, FrameDescriptor desc, out bool sel)
        {
            desc.View = SliceType.Frame;
            sel = _study.Selection.IsSelected(desc);
        }

        /// <summary>
        /// The same in-place switch to Frame happens here; the bad-frame check itself uses only the
        /// frame number.
        /// </summary>
        private void frameView_CheckBadFrame(PictureView sender, FrameDescriptor desc, out bool sel)
        {
            desc.View = SliceType.Frame;
            sel = _study.IsBadFrame(desc.FrameNumber);
        }

        /// <summary>
        /// GetSelDescFromOrView turns the OR view's ordinal number into a selection descriptor
        /// before the lookup.
        /// </summary>
        private void orView_CheckSelection(ORView sender, int ordinalNumber, ref bool isSelected)
        {
            FrameDescriptor desc = GetSelDescFromOrView(sender, ordinalNumber);
            isSelected = _study.Selection.IsSelected(desc);
        }

        private void selectedView_NeedPictureViewState(FrameDescriptor desc, Picture pic)
        {
            GetPictureViewState(desc, pic);
            
        }

        /// <summary>
        /// Converts the descriptor's window and level into the offset and scaling a Picture uses
        /// for display. The view state comes from GetViewState; when it is null nothing happens,
        /// and a null picture skips only the final update.
        /// </summary>
        public void GetPictureViewState(FrameDescriptor desc, Picture pic)
        {
            ViewState vs = GetViewState(desc);
            if (vs != null)
            {
                double offset, scaling;

                int level = vs.Level;

                //Pra nao sair trabalhando com os HU's negativos
                if (_study != null && _study.IsReconstructed)
                    level += 1000;

								// For a reconstructed study a level of -200 becomes 800 before
								// conversion, which also uses the palette's color count.
								WinLev.GetOffsetScaling(vs.Window, level, Palette.NumColors, out offset, out scaling);

                if (pic != null)
                {
                    // Refresh runs only when offset or scaling has changed, so repeated calls with
                    // the same window and level cause no redraw.
                    if (pic.Offset != offset || pic.Scaling != scaling)
                    {
                        pic.Offset = offset;
                        pic.Scaling = scaling;
                        pic.Refresh();
                    }
                }            
            }
        }

        #endregion

        #region Delegates Handlers

        private void selectedView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void sagittalView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void coronalView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void axialView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void mprView_CurrentToolChanged()
        {
            if (this.CurrentToolChanged != null) this.CurrentToolChanged();
        }

        private void selectedView_WindowLevelChanged()
        {
            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        /// <summary>
        /// A window/level change in one orthogonal view is copied to the other two and to the MPR
        /// view, then re-raised for this control's listeners; the coronal and axial handlers follow
        /// the same pattern.
        /// </summary>
        private void sagittalView_WindowLevelChanged()
        {
            this.coronalView.SetWindowLevel(this.sagittalView.ViewStateDesc.Window, this.sagittalView.ViewStateDesc.Level);
            this.axialView.SetWindowLevel(this.sagittalView.ViewStateDesc.Window, this.sagittalView.ViewStateDesc.Level);
            this.mprView.SetWindowLevel(this.sagittalView.ViewStateDesc.Window, this.sagittalView.ViewStateDesc.Level);

            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        private void coronalView_WindowLevelChanged()
        {
            // Like the sagittal and axial handlers, this skips its source view.
            this.sagittalView.SetWindowLevel(this.coronalView.ViewStateDesc.Window, this.coronalView.ViewStateDesc.Level);
            this.axialView.SetWindowLevel(this.coronalView.ViewStateDesc.Window, this.coronalView.ViewStateDesc.Level);
            this.mprView.SetWindowLevel(this.coronalView.ViewStateDesc.Window, this.coronalView.ViewStateDesc.Level);

            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        private void axialView_WindowLevelChanged()
        {
            this.coronalView.SetWindowLevel(this.axialView.ViewStateDesc.Window, this.axialView.ViewStateDesc.Level);
            this.sagittalView.SetWindowLevel(this.axialView.ViewStateDesc.Window, this.axialView.ViewStateDesc.Level);
            this.mprView.SetWindowLevel(this.axialView.ViewStateDesc.Window, this.axialView.ViewStateDesc.Level);

            if (this.WindowLevelChanged != null) this.WindowLevelChanged();
        }

        /// <summary>
        /// MPR changes are passed on only while MPR is the current view; otherwise neither the
        /// orthogonal views nor WindowLevelChanged hear about them.
        /// </summary>
        private void mprView_WindowLevelChanged()
        {
            if (CurrentView == ViewType.MPR)
            {
                this.axialView.SetWindowLevel(mprView.Window, mprView.Level);
                this.coronalView.SetWindowLevel(mprView.Window, mprView.Level);
                this.sagittalView.SetWindowLevel(mprView.Window, mprView.Level);

                if (this.WindowLevelChanged != null) this.WindowLevelChanged();
            }
        }

        /// <summary>
        /// Reports the window of whichever view is current. Panoramic and Oblique share the
        /// panoramic view, and any view type not listed yields 0. MPR reads the control's own
        /// Window, while the others read their view state descriptor.
        /// </summary>
        public int Window
        {
            get
            {
                int value = 0;

                switch (CurrentView)
                {
                    case ViewType.MPR:
                        {
                            value = mprView.Window;
                            break;
                        }
                    case ViewType.Selected:
                        {
                            value = selectedView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.Axial:
                        {
                            value = axialView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.Coronal:
                        {
                            value = coronalView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.Sagittal:
                        {
                            value = sagittalView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.Frame:
                        {
                            value = frameView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.RawFrame:
                        {
                            value = rawFrameView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        {
                            value = panoramicView.ViewStateDesc.Window;
                            break;
                        }
                    case ViewType.TMJ:
                        {
                            value = tmjView.ViewStateDesc.Window;
                            break;
                        }
                    default: break;
                }

                return value;
            }
        }

        /// <summary>
        /// Counterpart of Window for the level, with the same view mapping and the same 0 fallback.
        /// </summary>
        public int Level
        {
            get
            {
                int value = 0;

                switch (CurrentView)
                {
                    case ViewType.MPR:
                        {
                            value = mprView.Level;
                            break;
                        }
                    case ViewType.Selected:
                        {
                            value = selectedView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.Axial:
                        {
                            value = axialView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.Coronal:
                        {
                            value = coronalView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.Sagittal:
                        {
                            value = sagittalView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.Frame:
                        {
                            value = frameView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.RawFrame:
                        {
                            value = rawFrameView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        {
                            value = panoramicView.ViewStateDesc.Level;
                            break;
                        }
                    case ViewType.TMJ:
                        {
                            value = tmjView.ViewStateDesc.Level;
                            break;
                        }
                    default: break;
                }

                return value;
            }
        }

        #endregion

        #region RegionOfInterest
        /// <summary>
        /// Rebuilds the region-of-interest record from the current state. It is cleared first so
        /// nothing from an earlier write survives, and with no study it stays empty after the
        /// clear. View, region ID and filter are written first, with an empty ID when there is no
        /// current region, then the per-view state.
        /// </summary>
        private void WriteToROI()
        {
            if (_regionOfInterest == null) return;

            _regionOfInterest.Clear();

            if (Study == null) return;

            _regionOfInterest.AddParam(RoiParams.CurrentView, (int)CurrentView);
            string regionID = "";
            if (CurrentRegion != null)
                regionID = CurrentRegion.RegionID;
            _regionOfInterest.AddParam(RoiParams.CurrentRegionID, regionID);
            _regionOfInterest.AddParam(RoiParams.CurrentFilter, _currentFilter);


            // Reconstructed studies store the MPR, orthogonal, panoramic and TMJ views plus the
            // MPR's MIP setting; other studies store the frame and raw frame views instead. The
            // selected view and the ruler and overlay flags are written in either case, and the 3D
            // view only when it exists.
            if (DICOMLib.StudyManager.IsReconstructed(Study.StudyType))
            {
                mprView.WriteToRoi(_regionOfInterest);
                axialView.WriteToRoi(_regionOfInterest);
                coronalView.WriteToRoi(_regionOfInterest);
                sagittalView.WriteToRoi(_regionOfInterest);
                panoramicView.WriteToRoi(_regionOfInterest);
                tmjView.WriteToRoi(_regionOfInterest);

                _regionOfInterest.AddParam(RoiParams.MPRMIP, mprView.Mip);
            }
            else
            {
                frameView.WriteToRoi(_regionOfInterest);
                rawFrameView.WriteToRoi(_regionOfInterest);
            }
            selectedView.WriteToRoi(_regionOfInterest);
            _regionOfInterest.AddParam(RoiParams.ShowRuler, ShowRuler);
            _regionOfInterest.AddParam(RoiParams.ShowOverlay, ShowOverlay);

            if (view3D != null)
            {
                view3D.WriteToRoi(_regionOfInterest);
            }        
        }

        /// <summary>
        /// Only the panoramic, oblique and TMJ views supply a region; every other view yields null,
        /// which WriteToROI records as an empty region ID.
        /// </summary>
        public Region CurrentRegion
        {
            get
            {
                Region r = null;

                switch (CurrentView)
                {
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        r = panoramicView.CurrentRegion;
                        break;
                    case ViewType.TMJ:
                        r = tmjView.CurrentRegion;
                        break;
                }
                return r;
            }
        }

        /// <summary>
        /// Appends view and region ID to the record without clearing it first, reading the
        /// _currentView field directly. Panoramic, oblique and TMJ views take the ID from that
        /// view's current region, and all other views write an empty ID.
        /// </summary>
        private void WriteToRoiBase()
        {
            _regionOfInterest.AddParam(RoiParams.CurrentView, (int)_currentView);
            string regionID = "";
            if (_currentView == ViewType.Panoramic ||
                _currentView == ViewType.TMJ ||
                _currentView == ViewType.Oblique)
            {
                if (_currentView == ViewType.Panoramic || _currentView == ViewType.Oblique)
                    regionID = panoramicView.CurrentRegion.RegionID;
                else
                    regionID = tmjView.CurrentRegion.RegionID;
            }
            _regionOfInterest.AddParam(RoiParams.CurrentRegionID, regionID);
        }

        /// <summary>
        /// Each read rebuilds the record through WriteToROI and returns its XML, or an empty string
        /// when there is no record object. Setting hooks the pixel-size and nerve callbacks before
        /// Load, so requests raised while loading reach them. With no record object the value is
        /// ignored.
        /// </summary>
        public string ROIXml
        {
            get
            {
                if (_regionOfInterest == null) return "";

                WriteToROI();
                return _regionOfInterest.GetXml();
            }
            set
            {
                if (_regionOfInterest != null)
                {
                    _regionOfInterest.NerveEnabled += new ROIFeatureEnabledDelegate(_regionOfInterest_NerveEnabled);
                    _regionOfInterest.PixelSizeNeeded += new ROIPixelSizeDelegate(_regionOfInterest_PixelSizeNeeded);
                    _regionOfInterest.Load(value);
                }
            }
        }

        /// <summary>
        /// Falls back to a fixed 0.4 by 0.4 pixel size when there is no study; otherwise the
        /// study's own pixel size is returned.
        /// </summary>
        private void _regionOfInterest_PixelSizeNeeded(out SizeF pixelSize)
        {
            pixelSize = new SizeF(0.4f, 0.4f);
            if (_study != null) pixelSize = _study.PixelSize;
        }

        /// <summary>
        /// Reports the control's _nerveEnabled flag to the record.
        /// </summary>
        private void _regionOfInterest_NerveEnabled(out bool enabled)
        {
            enabled = _nerveEnabled;
        }

        /// <summary>
        /// Forwards the MPR view's info callback unchanged to this control's Info event, if anyone
        /// is subscribed.
        /// </summary>
        private void mprView_Info(SliceType vt, int x, int y, int value)
        {
            if (this.Info != null) this.Info(vt, x, y, value);
        }

        #endregion

		//
		//      EXTENSAO PARA BUSCAR DE CONFIGURACOES DE FORMATO DE CASA PARA CSMM
		//
		public void GetCSRowsAndCols(FrameDescriptor desc, ref int rows, ref int cols)
		{
			// Looks up the grid size stored for the descriptor's region and copies it into rows
			// and cols. The ref values stay as the caller passed them when the descriptor or
			// region is missing, when the region is neither Panoramic nor TMJ, or when a TMJ
			// descriptor names no side, so the caller's values act as defaults.
			if (desc == null)
				return;

			Region r = _study.Regions.GetRegionByID(desc.RegionID);

			if (r == null)
				return;

			PanoramicSettingsDescriptor pVal = null;

			if (r is Panoramic)
			{
				Panoramic pan = (Panoramic)r;
				pVal = pan.PanoramicSettings;
			}
			else
				if (r is TMJ)
				{
					TMJ tmj = (TMJ)r;
					switch (desc.View)
					{
						case SliceType.CrossSectionTMJLeft:
						case SliceType.CrossSectionSelectionTMJLeft:
							pVal = tmj.GetPanoramicSettings(TMJPoints.Left);
							break;
						case SliceType.CrossSectionTMJRight:
						case SliceType.CrossSectionSelectionTMJRight:
							pVal = tmj.GetPanoramicSettings(TMJPoints.Right);
							break;
					}
				}

			if (pVal != null)
			{
				rows = pVal.PanoramicStateDescriptor.csViewState.NumberOfRows;
				cols = pVal.PanoramicStateDescriptor.csViewState.NumberOfColumns;
			}
		}        

	}
}
