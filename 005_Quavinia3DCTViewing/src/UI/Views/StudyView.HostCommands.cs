/*
 * Host-facing commands for the study view: most members switch on the active view type
 * (`_currentView`, or `CurrentView` in a few places) and pass the call to the one child view that
 * shows it, while ShowOverlay and ShowRuler push a value to several child views at once. The
 * region handlers change `Region` objects held in `Study.Regions`, and some of them open a modal
 * dialog first. Selection helpers turn picture ordinals kept in `Study.Selection` into navigation,
 * either to MPR frames or to a region's own view. `GetThicknessIndexes` and `GetRealThickness`
 * together build the odd voxel counts offered as slab thickness choices.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Quavinia.Common.Controls.Forms;

using Quavinia.Common.Declarations;
using Quavinia.Common.DICOMLib;
using DICOMLib;
using Quavinia.Common.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Resources;

using Bitmap = System.Drawing.Bitmap;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia._3DCT.Viewing.UI;
using Quavinia._3DCT.Viewing.Entity.Regions;
using System.Drawing;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using System.IO.IsolatedStorage;


namespace Quavinia._3DCT.Viewing.UI.Views
{
	public partial class StudyView : UserControl
	{
        #region Public methods
        /// <summary>
        /// Resets only the active view; in MPR the 3D view is restored as well. Frame and _3D use
        /// Restore instead, and any view type without a case here, such as Oblique, is left
        /// untouched.
        /// </summary>
        public void SetOriginalPositionAndSize()
        {
            switch (CurrentView)
            {
                case ViewType.MPR:
                    this.mprView.SetOriginalPositionAndSize();
                    view3D.Restore();
                    break;
                case ViewType.Axial:
                    this.axialView.SetOriginalPositionAndSize();
                    break;
                case ViewType.Coronal:
                    this.coronalView.SetOriginalPositionAndSize();
                    break;
                case ViewType.Sagittal:
                    this.sagittalView.SetOriginalPositionAndSize();
                    break;
                case ViewType.Selected:
                    this.selectedView.SetOriginalPositionAndSize();
                    break;
                case ViewType.Frame:
                    this.frameView.Restore();
                    break;
                case ViewType.RawFrame:
                    this.rawFrameView.SetOriginalPositionAndSize();
                    break;
                case ViewType._3D:
                    this.view3D.Restore();
                    break;
                case ViewType.Panoramic:
                    this.panoramicView.SetOriginalPositionAndSize();
                    break;
                case ViewType.TMJ:
                    this.tmjView.SetOriginalPositionAndSize();
                    break;
            }
        }

        public bool IsORView
        {
            get
            {
                // True for the Axial, Coronal, Sagittal, Selected and Frame views; the inner
                // parentheses do not change the result, since every operator is ||.
                return (_currentView == ViewType.Axial ||
                       _currentView == ViewType.Coronal ||
                       _currentView == ViewType.Sagittal ||
                       _currentView == ViewType.Selected) ||
                       _currentView == ViewType.Frame;
            }
        }

        public bool ViewHasPitch
        {
            get
            {
                // Pitch and thickness exist only for the three orthogonal slice stacks, matching
                // the cases handled by the Pitch and Thickness properties.
                return (_currentView == ViewType.Axial ||
                       _currentView == ViewType.Coronal) ||
                       _currentView == ViewType.Sagittal;
            }
        }

        public bool ViewHasThickness
        {
            get
            {
                return (_currentView == ViewType.Axial ||
                       _currentView == ViewType.Coronal) ||
                       _currentView == ViewType.Sagittal;

            }
        }

        public bool ViewHasColumns
        {
            get
            {
                // Matches the view types the Columns property reads and writes; other views report
                // 1 column.
                return (_currentView == ViewType.Axial ||
                       _currentView == ViewType.Coronal ||
                       _currentView == ViewType.Sagittal ||
                       _currentView == ViewType.Selected ||
                       _currentView == ViewType.RawFrame);
            }
        }

        public float Pitch
        {
            get
            {
                // Any view without pitch reports 0.
                switch (_currentView)
                {
                    case ViewType.Axial:
                        return this.axialView.Pitch;
                    case ViewType.Coronal:
                        return this.coronalView.Pitch;
                    case ViewType.Sagittal:
                        return this.sagittalView.Pitch;
                    default:
                        return 0;
                }
            }
            set
            {
                // A value set while another view is active is ignored.
                switch (_currentView)
                {
                    case ViewType.Axial:
                        this.axialView.Pitch = value;
                        // The picture step is the pitch divided by the voxel size along the
                        // slicing axis, rounded with Math.Round's default to-even rule, e.g. pitch
                        // 1.0 over voxel size 0.25 gives 4, so every fourth slice is shown; a
                        // quotient of 2.5 rounds to 2.
                        int pictureStep = Convert.ToInt32(Math.Round(this.axialView.Pitch / Convert.ToSingle(this.Study.GetParameter(StudyParameter.VoxelSizeZ))));
                        this.axialView.PictureStep = pictureStep;
                        // Resets to the first picture, because after the step changes the old
                        // starting index no longer matches the grid.
                        this.axialView.FirstVisible = 1;
                        break;
                    case ViewType.Coronal:
                        this.coronalView.Pitch = value;
                        // Coronal slices step along Y and, below, sagittal slices step along X, so
                        // each uses its own voxel size.
                        pictureStep = Convert.ToInt32(Math.Round(this.coronalView.Pitch / Convert.ToSingle(this.Study.GetParameter(StudyParameter.VoxelSizeY))));
                        this.coronalView.PictureStep = pictureStep;
                        this.coronalView.FirstVisible = 1;
                        break;
                    case ViewType.Sagittal:
                        this.sagittalView.Pitch = value;
                        pictureStep = Convert.ToInt32(Math.Round(this.sagittalView.Pitch / Convert.ToSingle(this.Study.GetParameter(StudyParameter.VoxelSizeX))));
                        this.sagittalView.PictureStep = pictureStep;
                        this.sagittalView.FirstVisible = 1;
                        break;
                }
            }
        }

        public float Thickness
        {
            get
            {
                switch (_currentView)
                {
                    case ViewType.Axial:
                        return this.axialView.Thickness;
                    case ViewType.Coronal:
                        return this.coronalView.Thickness;
                    case ViewType.Sagittal:
                        return this.sagittalView.Thickness;
                    default:
                        return 0;
                        
                }
            }
            set
            {
                // Each branch redraws the pictures right away, so the new slab thickness appears
                // at once.
                switch (_currentView)
                {
                    case ViewType.Axial:
                        this.axialView.Thickness = value;
                        this.axialView.RefreshPictures();
                        break;
                    case ViewType.Coronal:
                        this.coronalView.Thickness = value;
                        this.coronalView.RefreshPictures();
                        break;
                    case ViewType.Sagittal:
                        this.sagittalView.Thickness = value;
                        this.sagittalView.RefreshPictures();
                        break;
                }
            }
        }

        public int Columns
        {
            get
            {
                switch (_currentView)
                {
                    case ViewType.Axial:
                        return this.axialView.Columns;
                    case ViewType.Coronal:
                        return this.coronalView.Columns;
                    case ViewType.Sagittal:
                        return this.sagittalView.Columns;
                    case ViewType.Selected:
                        return this.selectedView.Columns;
                    case ViewType.RawFrame:
                        return this.rawFrameView.Columns;
                    default:
                        return 1;
                }
            }
            set
            {
                switch (_currentView)
                {
                    case ViewType.Axial:
                        this.axialView.Columns = value;
                        break;
                    case ViewType.Coronal:
                        this.coronalView.Columns = value;
                        break;
                    case ViewType.Sagittal:
                        this.sagittalView.Columns = value;
                        break;
                    case ViewType.Selected:
                        this.selectedView.Columns = value;
                        break;
                    case ViewType.RawFrame:
                        this.rawFrameView.Columns = value;
                        break;
                }
            }
        }

        public void HandleShowRegionHUProfileGraph(Region region)
        {
            // Regions that are null or not an HUProfile are ignored.
            if (region != null && region is HUProfile)
            {
                // the row through the marker on its own frame, valued as the pixel tooltip shows them
                Picture pic = GetPicture(region.FrameDesc, GetViewState(region.FrameDesc));
                // With no picture for the region's frame, no graph is shown.
                if (pic == null) return;
                Point pt = ((HUProfile)region).Points[0];
                // The row length is the first dimension of Data, the x extent used by
                // GetPixelValue(x, y).
                int[] values = new int[pic.Data.GetLength(0)];
                for (int x = 0; x < values.Length; x++)
                {
                    values[x] = pic.GetPixelValue(x, pt.Y);
                    // Only the three slice types get the 1000 offset, e.g. a stored 1040 becomes
                    // 40; values from any other frame type stay as stored.
                    if (region.FrameDesc.View == SliceType.Axial || region.FrameDesc.View == SliceType.Coronal || region.FrameDesc.View == SliceType.Sagittal)
                        values[x] -= 1000;
                }
                // The marker's X is passed along with the row so the graph can mark the profile
                // point; the form is owned by the host form.
                new Quavinia._3DCT.Viewing.UI.Forms.HUProfileGraphForm(values, pt.X).Show(FindForm());
            }
        }

        public void HandleRemoveRegion(Region region)
        {
            this.Study.Regions.Remove(region);
        }

        public void HandleChangeRegionName(Region region)
        {
            // The current name seeds the dialog; on Cancel it stays unchanged.
            string regionName = region.Name;

            InputBoxDialog dlg = new InputBoxDialog();
            dlg.Text = LanguageManager.GetString("EnterRegionName");
            dlg.InputText = regionName;

            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                regionName = dlg.InputText;
                region.Name = regionName;
            }
            // Disposal happens after the result is read, whatever the outcome.
            dlg.Dispose();
        }

		public void HandleRegionChangeAngleMeasureUnit(Region reg, AngleUnit au)
		{
			if (reg == null) return;

			// Regions of any other type are left unchanged.
			if (reg is Angle)
			{
				Angle a = (Angle)reg;
				a.AngleMeasureUnit = au;
			}
		}
	    
        public void HandleChangeRegionColor(Region region)
        {
            if (region == null) return;

            ColorDialog colordlg = new ColorDialog();
            // The dialog opens on the region's current color, and only OK applies the new one.
            colordlg.Color = region.ForeColor;
            if (colordlg.ShowDialog() == DialogResult.OK)
            {
                region.ForeColor = colordlg.Color;
            }

        }

        public void HandleChangeRegionNerveDiameter(Region region, int diameter)
        {
            if (region == null) return;
			// Only Nerve regions carry a diameter; others are ignored.
			if (region is Nerve)
			{
				Nerve n = (Nerve)region;
				n.Diameter = diameter;
				n = null;
			}
		}

        public void HandleRegionShowControlPoints(Region reg, bool showControlPoints)
        {
            if (reg == null) return;
            // Null regions are skipped here and in HandleRegionVisible.
            reg.ShowControlPoints = showControlPoints;
        }
        
        public void HandleRegionVisible(Region reg, bool regionVisible)
        {
            if (reg == null) return;
            reg.Visible = regionVisible;
        }
        
        public void HandleDeleteAllRegions(Region reg)
        {
           // The region argument is not used; every region in the study is removed.
           this._study.Regions.RemoveAll();
        }
        
        public void HandleRegionShowHashmarks(Region region, bool showHashmarks)
        {
            if (region == null) return;

            // The caller must pass a PanoramicRegion or a subtype; any other non-null region makes
            // this cast throw InvalidCastException.
            PanoramicRegion pr = (PanoramicRegion)region;
            pr.ShowHashMarks = showHashmarks;
            pr = null;
        }

        #region Selection methods
        public void RemoveAllSelected()
        {
            this.Study.Selection.Clear();
        }

        public void RemoveSelected(List<int> ordinalNums)
        {
            // The ordinals are passed through unchanged to the selection.
            this.Study.Selection.Remove(ordinalNums);
        }
        #endregion

        #region 3DView specific Methods

        public bool ViewHasRotation
        {
            get
            {
                // Rotation is offered only for the MPR and 3D views.
                return _currentView == ViewType.MPR ||
                       _currentView == ViewType._3D;
            }
        }
        
        // only for mpr view
        public void RestoreTilt()
        {
            // For the 3D view this returns without action; only MPR restores its tilt.
            if (_currentView != ViewType.MPR && _currentView != ViewType._3D) return;
			if (_currentView == ViewType.MPR)
			{
				mprView.RestoreTilt();
			}
        }
        #endregion

        public bool ViewHasMip
        {
            get
            {
                // MIP is offered everywhere except the Selected and 3D views.
                bool enable = true;
                switch (_currentView)
                {
                    case ViewType.Selected:
                        enable = false;
                        break;
                    case ViewType._3D:
                        enable = false;
                        break;
                }
                return enable;
            }
        }

        public bool ViewHasFilter
        {
            get
            {
                // Same rule as ViewHasMip: off only for the Selected and 3D views.
                bool enable = true;
                switch (_currentView)
                {
                    case ViewType.Selected:
                        enable = false;
                        break;
                    case ViewType._3D:
                        enable = false;
                        break;
                }
                return enable;
            }
        }

        public bool ViewHasRuler
        {
            get
            {
                // As written, enable starts true and the listed cases also set true, so every view
                // type reports a ruler.
                bool enable = true;
                switch (_currentView)
                {
                    case ViewType.MPR:
                    case ViewType.Panoramic:
                    case ViewType.TMJ:

                    case ViewType.Frame:
                        enable = true;
                        break;
                }
                return enable;
            }
        }

        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set
            {
                // The flag is stored and copied to all ten child views, so the setting holds
                // whichever view becomes active later.
                _showOverlay = value;
                selectedView.ShowOverlay = value;
                axialView.ShowOverlay = value;
                coronalView.ShowOverlay = value;
                sagittalView.ShowOverlay = value;
                panoramicView.ShowOverlay = value;
                tmjView.ShowOverlay = value;
                frameView.ShowOverlay = value;
                rawFrameView.ShowOverlay = value;
                view3D.ShowOverlay = value;
                mprView.ShowOverlay = value;
            }
        }

        public bool ShowRuler
        {
            // The getter reports the MPR view's value, while the setter updates only the MPR,
            // panoramic, TMJ and frame views.
            get { return this.mprView.ShowRuler; }
            set {

                this.mprView.ShowRuler = value;
                this.panoramicView.ShowRuler = value;
                this.tmjView.ShowRuler = value;
                this.frameView.ShowRuler = value;                
            }
        }

        public void GoToSelectedPicture(int ordNum)
        {
            FrameDescriptor desc = new FrameDescriptor();
            // Selection ordinals are 1-based, and GetPicData takes a 0-based index, so ordinal 1
            // reads entry 0.
            this.Study.Selection.GetPicData(ordNum - 1, ref desc);
            switch (desc.View)
            {
                case SliceType.Sagittal:
                case SliceType.Coronal:
                case SliceType.Axial:
                    // Axial frames taken from a panoramic, oblique or TMJ panel belong to a
                    // region, so the code first goes to that region and then sets the frame in
                    // that panel's axial pane.
                    if (desc.View == SliceType.Axial && desc.AxialLocation != AxialPanelLocation.MPR)
                    {
                        Region reg = _study.Regions.GetRegionByID(desc.RegionID);
                        GoToRegion(reg);

                        // Panoramic and Oblique locations share the panoramic view; any other
                        // non-MPR location goes to the TMJ view.
                        if (desc.AxialLocation == AxialPanelLocation.Panoramic ||
                            desc.AxialLocation == AxialPanelLocation.Oblique)
                            panoramicView.AxialView.FrameNumber = desc.FrameNumber;
                        else
                            tmjView.AxialView.FrameNumber = desc.FrameNumber;

                        return;
                    
                    }
                    // Switching only when needed avoids setting CurrentView again when MPR is
                    // already shown.
                    if (_currentView != ViewType.MPR)
                    {
                        CurrentView = ViewType.MPR;
                    }
                        
                    if (desc.View == SliceType.Axial)
                        mprView.AxialView.FrameNumber = desc.FrameNumber;
                    // MPRView's sagittalView shows the coronal frames and its coronalView the sagittal ones.
                    else if (desc.View == SliceType.Coronal)
                        mprView.SagittalView.FrameNumber = desc.FrameNumber;
                    else if (desc.View == SliceType.Sagittal)
                        mprView.CoronalView.FrameNumber = desc.FrameNumber;
                    break;
                case SliceType.Frame:
                    // Raw frame selections do not navigate anywhere.
                    return;
                case SliceType.Panoramic:
                case SliceType.TMJLeft:
                case SliceType.Oblique:
                case SliceType.TMJRight:
                    // go to region
                    Region region = _study.Regions.GetRegionByID(desc.RegionID);
                    GoToRegion(region);
                    break;
            }
        }

        public static List<int> GetThicknessIndexes(float pixSize)
		{
			List<int> l = new List<int>();
			// A zero pixel size gives an empty list.
			if (pixSize == 0) return l;
			// The thickness advances by two voxels below 5, then by 1 up to 15, by 5 up to 50, and
			// by 25 after that, e.g. pixSize 0.5 yields 1, 3, 5, 7, 9 first.
			float step = 1;
			float realThickness = 0;
			float thickness = 0;

			int lastAddedIndex = -1;
			while (true)
			{
				realThickness = GetRealThickness(thickness, pixSize);
				// The real thickness is always an odd multiple of pixSize, so i is the odd voxel
				// count, e.g. 1.5 / 0.5 = 3.
				int i = Convert.ToInt32(realThickness / pixSize);

				// Only consecutive repeats are dropped, which happens when several thickness steps
				// round to the same odd count.
				if (i != lastAddedIndex)
				{
					l.Add(i);
				}
				lastAddedIndex = i;

				// The check comes after the add, so the count for the first thickness at or above
				// 150 is still included.
				if (thickness >= 150) break;

				if (thickness >= 50) step = 25;
				else if (thickness >= 15) step = 5;
				else if (thickness >= 5) step = 1;
				else if (thickness == 0)
				{
					// The first step is 2 * pixSize, starting from one voxel, so each later step
					// below 5 adds one voxel on each side.
					step = 2 * pixSize;
					thickness = pixSize;
				}

				thickness += step;
			}
			return l;
		}

        private static float GetRealThickness(float thickness, float pixSize)
        {
            int offsetPoints = 0;
            if (pixSize == 0) return 0;
            // offsetPoints is the number of voxels on each side of the centre voxel.
            // Convert.ToInt32 rounds halves to even, e.g. thickness 2.0, pixSize 0.5 gives (4 - 1)
            // / 2 = 1.5, which becomes 2, for a real thickness of 5 * 0.5 = 2.5; thickness 0 gives
            // -0.5, which rounds to 0.
            offsetPoints = Math.Max(0, Convert.ToInt32((thickness / pixSize - 1) / 2.0f));
            // With no side voxels the slab is one voxel thick, the same value the general formula
            // gives.
            if (offsetPoints == 0) return pixSize;
            return (2 * offsetPoints + 1) * pixSize;
        }       
        
        public void Set3DWindowLevel(int win, int lev)
        {
            this.view3D.SetWindowLevel(win, lev);
        }

        public void SetDefault2DWindowLevel()
        {
            int win, lev;
            // The default window and level come from the active view type and are then applied
            // through SetWindowLevel.
            GetDefaultWindowLevel(CurrentView, out win, out lev);
            SetWindowLevel(win, lev);
        }

        public void SetDefault3DWindowLevel()
        {
            view3D.SetDefaultWindowLevel();
        }

        public void Close3D()
        {
            // The 3D view's state is written into the study's region of interest before Close3D is
            // called.
            view3D.WriteToRoi(_regionOfInterest);
            view3D.Close3D();
        }

        public void ClearFilters()
        {
            _filters.Clear();
        }

        public void AddFilter(string name, string val)
        {
            // Each call appends a new filter; names are not checked for duplicates.
            Filter f = new Filter();
            f.Name = name;
            f.Values = val;
            _filters.Add(f);
        }

        public Color PanoramicRulerColor
        {
            // When the panoramic view is missing, the getter returns black and the setter does
            // nothing.
            get { if (panoramicView != null) return panoramicView.RulerColor; else return Color.Black; }
            set { if (panoramicView != null) panoramicView.RulerColor = value; }
        }

        public ViewState CurrentViewState
        {
            get
            {
                ViewState state = null;
                // Only the panoramic, oblique and TMJ views have a view state; every other view
                // type yields null. Oblique shares the panoramic view's state.
                switch (_currentView)
                {
                    case ViewType.Panoramic:
                    case ViewType.Oblique:
                        state = panoramicView.ViewStateDesc;
                        break;
                    case ViewType.TMJ:
                        state = tmjView.ViewStateDesc;
                        break;
                }

                return state;
            }
        }
        #endregion
    }
}
