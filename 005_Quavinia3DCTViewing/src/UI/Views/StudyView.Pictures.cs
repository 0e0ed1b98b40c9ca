/*
 * Builds the pictures this study view shows and keeps its sub-views in step with the study's
 * regions and selection. GetPicture sends each frame descriptor by slice type to a panoramic,
 * cross-section, 3D or plain-slice builder. Plain slices read raw ushort frame data, either
 * locally from _study or through RemoteFrameNeeded, and GetPictureFromFrameData filters it through
 * native transpose and filter calls and maps window/level to offset and scaling. GetViewState and
 * GoToRegion read the region collection and the MPR, frame, panoramic and TMJ views. StudyCreated
 * must run after Study is assigned: it replaces the study's Regions and Selection with
 * _regionOfInterest's and re-subscribes this view to the new collection's events.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Forms;

using Telerik.WinControls;
using Telerik.WinControls.UI;

using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Declarations;


using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;
using static Quavinia._3DCT.Viewing.Entity.Declarations;


using Quavinia.Common.Resources;

using DICOMLib;

using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.UI.Views
{
	public partial class StudyView : System.Windows.Forms.UserControl
	{
		#region Utils

		// -----------------
		public ViewState GetViewState(FrameDescriptor desc)
		{
			// Starts from a default state, which is returned unchanged when there is no study or
			// region collection, or when the slice type has no case below.
			ViewState vs = new ViewState();

			if (_study == null || _study.Regions == null)
				return vs;

			Quavinia._3DCT.Viewing.Entity.Regions.Panoramic pan;
			Quavinia._3DCT.Viewing.Entity.Regions.TMJ tmj;
			Quavinia._3DCT.Viewing.Entity.Regions.PanoramicSettingsDescriptor ps;

			switch (desc.View)
			{
				case SliceType.Panoramic:
				case SliceType.Oblique:
					// The region comes from the descriptor's RegionID; when the lookup returns
					// null, the defaults are kept.
					pan = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)_study.Regions.GetRegionByID(desc.RegionID);
					if (pan != null)
					{
						if (pan.PanoramicSettings != null)
						{
							vs.Copy(pan.PanoramicSettings.PanoramicStateDescriptor);
						}
					}
					break;
				case SliceType.CrossSection:
				case SliceType.CrossSectionOblique:
				case SliceType.CrossSectionSelection:
				case SliceType.CrossSectionSelectionOblique:
					pan = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)_study.Regions.GetRegionByID(desc.RegionID);
					if (pan != null)
					{
						if (pan.PanoramicSettings != null)
						{
							vs.Copy(pan.PanoramicSettings.PanoramicStateDescriptor);
							// Cross sections take their thickness step from the cross-section
							// sub-state csViewState, replacing the value Copy took from the
							// panoramic state.
							vs.SliceThicknessStep = pan.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
						}
					}
					break;
				case SliceType.CrossSectionSelectionTMJLeft:
				case SliceType.CrossSectionSelectionTMJRight:
					tmj = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)_study.Regions.GetRegionByID(desc.RegionID);
					if (tmj != null)
					{
						// The Left and Right selection cases both read the settings of
						// TMJPoints.Left.
						ps = tmj.GetPanoramicSettings(Quavinia._3DCT.Viewing.Entity.Regions.TMJPoints.Left);
						if (ps != null)
						{
							vs.Copy(ps.PanoramicStateDescriptor);
						}
					}
					break;
				case SliceType.CrossSectionTMJLeft:
				case SliceType.CrossSectionTMJRight:
				case SliceType.TMJLeft:
				case SliceType.TMJRight:
					tmj = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)_study.Regions.GetRegionByID(desc.RegionID);
					if (tmj != null)
					{
						ps = tmj.GetPanoramicSettings(Quavinia._3DCT.Viewing.Entity.Regions.TMJPoints.Left);
						if (ps != null)
						{
							vs.Copy(ps.PanoramicStateDescriptor);
							vs.SliceThicknessStep = ps.PanoramicStateDescriptor.csViewState.SliceThicknessStep;
						}
					}
					break;
				case SliceType.Axial:
					// Axial starts from the MPR axial view's state; only window and level are then
					// replaced, depending on which panel hosts the axial image.
					if (mprView != null && mprView.AxialView != null && mprView.AxialView.ViewStateDesc != null)
						vs.Copy(mprView.AxialView.ViewStateDesc);

					switch (desc.AxialLocation)
					{
						case  AxialPanelLocation.MPR:
							vs.Window = mprView.Window;
							vs.Level = mprView.Level;
							break;
						case AxialPanelLocation.Panoramic:
						case  AxialPanelLocation.Oblique:
							{
								 // An empty RegionID means there is no owning region, so window
								 // and level stay as copied from the MPR axial view.
								 if (desc.RegionID != "")
								 {
									 pan = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)_study.Regions.GetRegionByID(desc.RegionID);
									 if (pan != null && pan.PanoramicSettings != null && pan.PanoramicSettings.PanoramicStateDescriptor != null)
									 {
										 vs.Window = pan.PanoramicSettings.PanoramicStateDescriptor.Window;
										 vs.Level = pan.PanoramicSettings.PanoramicStateDescriptor.Level;
									 }
								 }
								break;
							}
						case AxialPanelLocation.TMJ:
						{
							if (desc.RegionID != "")
							{
								tmj = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)_study.Regions.GetRegionByID(desc.RegionID);
								if (tmj != null)
								{
									PanoramicSettingsDescriptor psd = tmj.GetPanoramicSettings(Quavinia._3DCT.Viewing.Entity.Regions.TMJPoints.Left);
									if (psd != null && psd.PanoramicStateDescriptor != null)
									{
										vs.Window = psd.PanoramicStateDescriptor.Window;
										vs.Level = psd.PanoramicStateDescriptor.Level;
									}
								}
							}
							break;
						}
					}
					break;
				case SliceType.Coronal:
					vs.Copy(coronalView.ViewStateDesc);
					break;
				case SliceType.Sagittal:
					vs.Copy(sagittalView.ViewStateDesc);
					break;
				case SliceType.Frame://2D frame
					vs.Copy(frameView.ViewStateDesc);
					break;
				default:
					break;
			}

			if (vs == null)
				vs = new ViewState();

			return vs;
		}

		// -----------------
		private Picture Get3DPicture(string id)
		{
			// Returns null when there is no study or selection, or when the selection has no
			// bitmap for this id; otherwise the picture takes the bitmap's own size.
			Bitmap b = null;
			if (_study != null && _study.Selection != null)
			{
				b = _study.Selection.Get3DPicture(id);
				if (b != null)
				{
					return new Picture()
					{
						Is3D = true,
						Bitmap = b,
						Size = new System.Drawing.Size(b.Width, b.Height)
					};
				}
			}
			return null;
		}

		// ------------------
		public void GoToRegion(Region reg)
		{
			if (reg == null)
				return;

			// Oblique is tested before Panoramic, so an oblique region selects the Oblique view,
			// yet it is still handed to panoramicView as a Panoramic.
			if (reg is Quavinia._3DCT.Viewing.Entity.Regions.Oblique)
			{
				// Returning early when that region is already shown avoids resetting the view and
				// its region.
				if (CurrentView == ViewType.Oblique && panoramicView.CurrentRegion == reg)
					return;

				CurrentView = ViewType.Oblique;
				panoramicView.Regions = Study.Regions;
				panoramicView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)reg;
			}
			else if (reg is Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)
			{
				if (CurrentView == ViewType.Panoramic && panoramicView.CurrentRegion == reg)
					return;

				CurrentView = ViewType.Panoramic;
				panoramicView.Regions = Study.Regions;
				panoramicView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)reg;
			}
			else if (reg is Quavinia._3DCT.Viewing.Entity.Regions.TMJ)
			{
				if (CurrentView == ViewType.TMJ && tmjView.CurrentRegion == reg)
					return;

				CurrentView = ViewType.TMJ;
				tmjView.Regions = Study.Regions;
				tmjView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)reg;
			}
			else
			{
				// Other region types: in reconstructed studies, a region drawn on a panoramic or
				// cross-section slice with a parent leads to its parent; other non-nerve regions
				// go to MPR; non-reconstructed studies go to the frame view.
				if (Study.IsReconstructed)
				{
					if (reg.ParentRegionID != "" && (DICOMLib.StudyManager.IsPanoramic(reg.FrameDesc.View) || DICOMLib.StudyManager.IsCrossSection(reg.FrameDesc.View)))
					{
						Region pr = Study.Regions.GetRegionByID(reg.ParentRegionID);

						if (pr != null)
						{
							if (pr is Quavinia._3DCT.Viewing.Entity.Regions.Oblique)
							{
								if (DICOMLib.StudyManager.IsCrossSection(reg.FrameDesc.View))
								{
									Quavinia._3DCT.Viewing.Entity.Regions.Panoramic ps = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)pr;
									// Cross-section position is the frame number times the pixel
									// width; frame 40 with pixel width 0.25 gives 10.
									ps.CrossSectionCurrent = reg.FrameDesc.FrameNumber * reg.PixelSize.Width;
								}

								if (_currentView != ViewType.Oblique)
								{
									if (CurrentView == ViewType.Oblique && panoramicView.CurrentRegion == pr)
										return;
									CurrentView = ViewType.Oblique;
								}
								panoramicView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)pr;
							}
							else if (pr is Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)
							{
								if (DICOMLib.StudyManager.IsCrossSection(reg.FrameDesc.View))
								{
									Quavinia._3DCT.Viewing.Entity.Regions.Panoramic ps = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)pr;
									ps.CrossSectionCurrent = reg.FrameDesc.FrameNumber * reg.PixelSize.Width;
								}

								if (_currentView != ViewType.Panoramic)
								{
									CurrentView = ViewType.Panoramic;
								}
								panoramicView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.Panoramic)pr;
							}
							else if (pr is Quavinia._3DCT.Viewing.Entity.Regions.TMJ)
							{
								if (DICOMLib.StudyManager.IsCrossSection(reg.FrameDesc.View))
								{
									Quavinia._3DCT.Viewing.Entity.Regions.TMJ tmj = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)pr;
									// Same position as for panoramic parents, sent to the left or
									// right TMJ point by the slice type; other cross-section types
									// only switch the view.
									float v = reg.FrameDesc.FrameNumber * reg.PixelSize.Width;

									switch (reg.FrameDesc.View)
									{
										case SliceType.CrossSectionTMJLeft:
											tmj.SetCrossSectionCurrent(v, Quavinia._3DCT.Viewing.Entity.Regions.TMJPoints.Left);
											break;
										case SliceType.CrossSectionTMJRight:
											tmj.SetCrossSectionCurrent(v, Quavinia._3DCT.Viewing.Entity.Regions.TMJPoints.Right);
											break;
										default:
											break;
									}
								}

								if (_currentView != ViewType.TMJ)
								{
									CurrentView = ViewType.TMJ;
								}
								tmjView.CurrentRegion = (Quavinia._3DCT.Viewing.Entity.Regions.TMJ)pr;
							}
						}

					}
					else if(!(reg is Quavinia._3DCT.Viewing.Entity.Regions.Nerve))
					{
						// Nerve regions without a panoramic or cross-section parent cause no
						// navigation.
						if (_currentView != ViewType.MPR)
						{
							CurrentView = ViewType.MPR;
						}
						mprView.GoToRegion(reg);
					}
				}
				else
				{
					if (_currentView != ViewType.Frame)
					{
						CurrentView = ViewType.Frame;
					}
					// Non-reconstructed studies only move the frame view to the region's frame
					// number.
					frameView.FrameNumber = reg.FrameDesc.FrameNumber;
				}
			}
		}

		#endregion

		#region Event Handlers

		// ------------------ 
		/// <summary>
		/// ITEM: Slice View
		/// </summary>
        private void PicView_SelectionChanged(PictureView sender, FrameDescriptor desc)
		{
			// Toggles this frame's membership in the study selection.
			_study.SwitchSelection(desc);
		}

		// ------------------ 
        private void PicView_CheckSelected(PictureView sender, FrameDescriptor desc, out bool selected)
		{
			// With no study loaded, no frame is reported as selected.
			if (_study != null)
				selected = _study.IsSelected(desc);
			else
				selected = false;
		}

		#endregion

		// ---------------
		private void ApplyFilter(ref ushort[,] frameData, string filterName)
		{
			// A missing filter, an empty name or "None" leaves the frame data untouched.
			Quavinia._3DCT.Viewing.Entity.Filter myFilter = GetFilterByName(filterName);

			if (myFilter == null || myFilter.Name == "" || myFilter.Name == "None")
				return;

			ushort[,] pMask;
			ushort pWidth = 0;
			double pFactor = 0;

			// Decode produces the convolution mask, its width parameter and the factor passed to
			// the native filter; a null mask means there is nothing to apply.
			myFilter.Decode(out pMask, ref pWidth, ref pFactor);

			if (pMask == null)
				return;

			// Pinning keeps the arrays fixed in memory while native code reads and writes them
			// through raw pointers; every handle is freed at the end.
			GCHandle hdata = GCHandle.Alloc(frameData, GCHandleType.Pinned);
			IntPtr ptrData = Marshal.UnsafeAddrOfPinnedArrayElement(frameData, 0);

			// Width is the array's first dimension and height the second.
			int width = frameData.GetUpperBound(0) + 1;
			int height = frameData.GetUpperBound(1) + 1;

			// The native filter runs on a transposed copy with swapped dimensions; a 512 by 400
			// frame gives a 400 by 512 buffer.
			ushort[,] toTransData = new ushort[height, width];

			GCHandle hTdata = GCHandle.Alloc(toTransData, GCHandleType.Pinned);
			IntPtr ptrTdata = Marshal.UnsafeAddrOfPinnedArrayElement(toTransData, 0);

			QuaviniaDeclarations.Transpose(ptrData, (ushort)width, (ushort)height, ptrTdata);

			ushort w = (ushort)(frameData.GetUpperBound(0) + 1);
			ushort h = (ushort)(frameData.GetUpperBound(1) + 1);

			GCHandle hfdata = GCHandle.Alloc(pMask, GCHandleType.Pinned);
			IntPtr ptrFdata = Marshal.UnsafeAddrOfPinnedArrayElement(pMask, 0);
			ushort fw = (ushort)(pMask.GetUpperBound(0) + 1);
			ushort pixMin = 0;
			ushort pixMax = 0;

			QuaviniaDeclarations.ApplyFilter(ptrTdata, w, h, ptrFdata, fw, pWidth, pFactor, ref pixMin, ref pixMax);

			// Transposing back writes into frameData itself, so the filtered result lands in the
			// caller's same array.
			QuaviniaDeclarations.Transpose(ptrTdata, (ushort)height, (ushort)width, ptrData);

			hTdata.Free();
			hdata.Free();
			hfdata.Free();
		}

		public bool ShowPixelInfo
		{
			// Reflects only the MPR view's tooltip setting.
			get
			{
				if (mprView != null)
					return mprView.ShowTooltip;
				return false;
			}
			set
			{
				// Without an MPR view, the setter changes nothing; otherwise it sets the frame,
				// panoramic and TMJ views too.
				if (mprView != null)
				{
					mprView.ShowTooltip = value;
					frameView.ShowTooltip = value;

					panoramicView.ShowTooltip = value;
					tmjView.ShowTooltip = value;
				}
			}
		}

		// -----------------------
		public Picture GetPicture(FrameDescriptor desc, ViewState vs)
		{
			if (_study == null)
				return null;

			if (desc == null)
				return null;

			// Checked in this order: panoramic, cross-section, 3D (a stored bitmap keyed by
			// RegionID, ignoring vs), then plain study slices.
			if (StudyManager.IsPanoramic(desc.View))
				return GetPanPicture(desc, vs);
			else if (StudyManager.IsCrossSection(desc.View))
				return GetCSPicture(desc, vs);
			else if (desc.View == SliceType._3D)
				return Get3DPicture(desc.RegionID);
			else
				return GetStudySlice(desc, vs);
		}

		private Picture GetStudySlice(FrameDescriptor desc, ViewState vs)
		{
			if (vs == null)
				vs = new ViewState();

			ushort[,] frameData = null;

			// Local 2D frames are read as stored; other views are resampled with thickness = voxel
			// size Z times SliceThicknessStep and the MPR rotation matrix, so voxel Z 0.2 with
			// step 5 gives 1.0.
			if (!_remoteStudy)
			{
				if (desc.View == DICOMLib.SliceType.Frame)
				{
					frameData = _study.Frame(desc.FrameNumber, desc.View, vs.Mip);
				}
				else
				{
					frameData = _study.Frame(desc.FrameNumber, desc.View, Convert.ToSingle(_study.GetParameter(StudyParameter.VoxelSizeZ)) * vs.SliceThicknessStep, mprView.RotationMatrix, vs.Mip);
				}
			}
			else
			{
				// Remote studies get frame data through the RemoteFrameNeeded callback; without a handler
				// frameData stays null and the result is null.
				if (RemoteFrameNeeded != null)
				{
					RemoteFrameNeeded(desc, vs, mprView.RotationMatrix, out frameData);
				}
			}

			// A null frameData gives a null picture.
			Picture res = GetPictureFromFrameData(frameData, vs.Window, vs.Level, CurrentFilter);

			return res;
		}

		public Picture SetCurrentSettingsToPicture(Picture pic, FrameDescriptor desc)
		{
			if (pic != null && desc != null)
			{
				// Reapplies the descriptor's current window/level and the current filter to a
				// picture that already exists; unlike GetPictureFromFrameData, the level is not
				// shifted here.
				ViewState vs = GetViewState(desc);

				double offset, scaling;
				Quavinia._3DCT.Viewing.Entity.Drawing.WinLev.GetOffsetScaling(vs.Window, vs.Level, Palette.NumColors, out offset, out scaling);

				ushort[,] data = pic.Data;

				// The filter works on the picture's data array, which is then assigned back before
				// Refresh.
				ApplyFilter(ref data, CurrentFilter);
				pic.Offset = offset;
				pic.Scaling = scaling;
				pic.Data = data;
				pic.Refresh();
			}

			return pic;
		}

		private Picture GetPictureFromFrameData(ushort[,] frameData, int window, int level, string filter)
		{
			if (frameData == null)
				return null;

			ApplyFilter(ref frameData, filter);

			double offset = 0;
			double scaling = 0;

			// For reconstructed studies the level is raised by 1000 before mapping, so level 400
			// becomes 1400.
			if (_study != null)
				if (_study.IsReconstructed)
					level += 1000;

			// Window and level become an offset and scaling over the palette's colour count.
			Quavinia._3DCT.Viewing.Entity.Drawing.WinLev.GetOffsetScaling(window, level, Palette.NumColors, out offset, out scaling);
			
			Picture res = new Picture();
			if(_study!=null)
				res.PixelSize = _study.PixelSize;
			res.Palette = _palette;
			res.Offset = offset;
			res.Scaling = scaling;

			res.Data = frameData;

			// Refresh runs last, after palette, mapping and data are all set.
			res.Refresh();

			return res;
		}



		public Quavinia._3DCT.Viewing.Entity.Study Study
		{
			get
			{
				return _study;
			}
			set
			{
				// Only stores the study and passes on the remote flag; view setup waits for
				// StudyCreated.
				_study = value;
				if (_study != null)
				{
					_study.IsRemote = _remoteStudy;

				}
			}
		}

		private void SetViewSelectionMarks(DICOMLib.SliceType view)
		{
			List<int> xMarks = null;
			List<int> yMarks = null;

			// Each MPR plane marks the selected frames of the other two planes: axial uses coronal
			// for x and sagittal for y, sagittal uses coronal and axial, and coronal uses sagittal
			// and axial; other views get null marks.
			switch (view)
			{ 
				case SliceType.Axial:
					xMarks = GetSelectionMarksBySliceType(SliceType.Coronal);
					yMarks = GetSelectionMarksBySliceType(SliceType.Sagittal);
					break;
				case DICOMLib.SliceType.Sagittal:
					xMarks = GetSelectionMarksBySliceType(SliceType.Coronal);
					yMarks = GetSelectionMarksBySliceType(SliceType.Axial);
					break;
				case DICOMLib.SliceType.Coronal:
					xMarks = GetSelectionMarksBySliceType(SliceType.Sagittal);
					List<int> sagittal = new List<int>();
					foreach(int m in xMarks)
					{
						// Coronal x axis runs opposite to sagittal frame numbering, so sagittal
						// marks are mirrored across the height. Example: with Height 400, sagittal
						// frame 10 becomes 391.
						int corrected = _study.Height - m +1;
						sagittal.Add(corrected);
					}
					xMarks = sagittal;
					yMarks = GetSelectionMarksBySliceType(SliceType.Axial);
					break;
			}

			mprView.SetSelectionMarks(view, xMarks, yMarks);
		}

		private List<int> GetSelectionMarksBySliceType(DICOMLib.SliceType view)
		{
			if (_study == null)
				return null;

			if(Study.Selection == null)
				return null;

			if(Study.Selection.List == null)
				return null;

			// Collects the frame numbers of selected descriptors of the given view, in selection
			// order and with duplicates kept.
			List <Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor> fd = Study.Selection.List.FindAll(delegate(Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor c) { return c.View == view; });
			if(fd==null)
				return null;

			List<int> res = new List<int>();

			foreach(Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor desc in fd)
			{
				int frame = desc.FrameNumber;
				res.Add(frame);
			}

			return res;
		}

		private void _study_SelectionChanged()
		{
			// The thumbnail count follows the selection size, and listeners are told before the
			// views repaint.
			selectedView.NumAllPictures = _study.Selection.Count;
			if(SelectionChanged!=null)
				SelectionChanged();
			// With MPR visible, marks on all three planes are rebuilt and repainted; otherwise
			// only the first visible view in this order is repainted.
			if (mprView.Visible)
			{
				SetViewSelectionMarks(DICOMLib.SliceType.Axial);
				SetViewSelectionMarks(DICOMLib.SliceType.Coronal);
				SetViewSelectionMarks(DICOMLib.SliceType.Sagittal);
				mprView.AxialView.Invalidate();
				mprView.SagittalView.Invalidate();
				mprView.CoronalView.Invalidate();
			}
			else if (axialView.Visible)
			{
				axialView.Invalidate();
			}
			else if (coronalView.Visible)
			{
				coronalView.Invalidate();
			}
			else if (sagittalView.Visible)
			{
				sagittalView.Invalidate();
			}
			else if (frameView.Visible)
			{
				frameView.Invalidate();
			}
			else if (rawFrameView.Visible)
			{
				rawFrameView.Invalidate();
			}
			else if (selectedView.Visible)
			{
				selectedView.Invalidate();
			}
		}

		private void _study_OneSelectionChanged(int index, FrameDescriptor desc, bool selected)
		{
			if (selected)
			{
				// An added selection appends a thumbnail, while a removal passes index + 1.
				selectedView.AddPicture();
			}
			else
			{
				selectedView.RemovePicture(index+1);
			}
		}

		public void StudyCreated()
		{
			if (_study == null)
				return;

			// Reconstructed studies open in MPR with three plane grids, holding NumFrames axial,
			// Width coronal and Height sagittal pictures; others open in the frame view with
			// window 5000 and level 3000.
			if(StudyManager.IsReconstructed(_study.StudyType))
			{
				CurrentView = ViewType.MPR;

				mprView.PixelSize = _study.PixelSize;

				axialView.Pitch = _study.PixelSize.Width;
				axialView.PixelSize = _study.PixelSize;
				axialView.Thickness = _study.PixelSize.Width;
				// The grids' cells are labelled with their frame's position, its index times the voxel pitch.
				axialView.StartValue = 0;
				axialView.Step = _study.PixelSize.Width;

				coronalView.PixelSize = _study.PixelSize;
				coronalView.Pitch = _study.PixelSize.Width;
				coronalView.Thickness = _study.PixelSize.Width;
				coronalView.StartValue = 0;
				coronalView.Step = _study.PixelSize.Width;

				sagittalView.PixelSize = _study.PixelSize;
				sagittalView.Pitch = _study.PixelSize.Width;
				sagittalView.Thickness = _study.PixelSize.Width;
				sagittalView.StartValue = 0;
				sagittalView.Step = _study.PixelSize.Width;

				axialView.NumAllPictures = _study.NumFrames;
				coronalView.NumAllPictures = _study.Width;
				sagittalView.NumAllPictures = _study.Height;

				mprView.SlicesX = _study.Width;
				mprView.SlicesY = _study.Height;
				mprView.SlicesZ = _study.NumFrames;

				panoramicView.PixelSize = _study.PixelSize;
				tmjView.PixelSize = _study.PixelSize;

			}
			else
			{
				CurrentView = ViewType.Frame;

				frameView.PixelSize = _study.PixelSize;
				frameView.NumFrames = _study.NumFrames;
				frameView.SetWindowLevel(5000, 3000);

				rawFrameView.PixelSize = _study.PixelSize;

				rawFrameView.NumAllPictures = _study.NumFrames;
			}

			selectedView.PixelSize = _study.PixelSize;

			if (_study.Regions != null)
			{
				// Handlers leave the current collection before it is replaced, so the old
				// collection no longer calls into this view.
				_study.Regions.Added -= new RegionDelegate(Regions_Added);
				_study.Regions.Completed -= new RegionDelegate(Regions_Completed);
				_study.Regions.Removed -= new RegionDelegate(Regions_Removed);
				_study.Regions.ColorChanged -= new RegionDelegate(Regions_ColorChanged);
				_study.Regions.NameChanged -= new RegionDelegate(Regions_NameChanged);
				_study.Regions.Cleared -= new BaseDelegate(Regions_Cleared);
				_study.Regions.ActionCompleted -= new RegionDelegate(Regions_ActionCompleted);

				_study.Regions.NerveDisplayDataNeeded -= Regions_NerveDisplayDataNeeded;
				_study.Regions.ConvertPtTo3D -= Regions_ConvertPtTo3D;
				_study.Regions.GoToRegion -= Regions_GoToRegion;
				_study.Regions.Edited -= Regions_Edited;
				_study.Regions.IsReconstructed -= Regions_IsReconstructed;
				_study.Regions.PanoramicSettingsChanged -= Regions_PanoramicSettingsChanged;
				_study.Regions.RefreshDisplay -= Regions_RefreshDisplay;
				_study.Regions.DefaultViewStateNeeded -= Regions_DefaultViewStateNeeded;
			}

			// The study's Regions and Selection are replaced by those of _regionOfInterest.
			_study.Regions = _regionOfInterest.Regions;
			_study.Selection = _regionOfInterest.Selection;

			// Only these handlers are attached before a default region can be created; Added and
			// the rest come after the loop, so Regions_Added does not fire for that region and the
			// loop below reports it.
			_study.Regions.IsReconstructed += new RegionStudyTypeDelegate(Regions_IsReconstructed);
			_study.Regions.DefaultViewStateNeeded += new VTypeViewStateNeededDelegate(Regions_DefaultViewStateNeeded);

			// A default region is considered only for an empty collection with AddDefaultRegion
			// set, and DefaultPanoramicEnabled decides whether to create one.
			if (_study.Regions.List.Count == 0)
			{
				if (_study.Regions.AddDefaultRegion)
				{
					bool isReconstructed = false;

					if (DefaultPanoramicEnabled != null)
						DefaultPanoramicEnabled(out isReconstructed);

					Region defaultRegion = null;
					if (isReconstructed)
					{
						// The default region is sized from the study's width, height and pixel
						// size.
						defaultRegion = _study.Regions.CreateDefaultRegion(_study.Width, _study.Height, _study.PixelSize);
					}

					// The flag is cleared so the default region is added at most once, even when
					// DefaultPanoramicEnabled reports a non-reconstructed study and nothing is created.
					_study.Regions.AddDefaultRegion = false;
					// Opens the view that shows the new default region.
					if (defaultRegion != null)
						GoToRegion(defaultRegion);
				}
			}

			// Every region gets the study's pixel size before the RegionAdded callback sees it.
			foreach (Region r in _study.Regions.List)
			{
				r.PixelSize = _study.PixelSize;

				if (RegionAdded != null)
					RegionAdded(r);
			}

			_study.Regions.Added += new RegionDelegate(Regions_Added);
			_study.Regions.Completed += new RegionDelegate(Regions_Completed);
			_study.Regions.Removed += new RegionDelegate(Regions_Removed);
			_study.Regions.ColorChanged += new RegionDelegate(Regions_ColorChanged);
			_study.Regions.NameChanged += new RegionDelegate(Regions_NameChanged);
			_study.Regions.Cleared += new BaseDelegate(Regions_Cleared);
			_study.Regions.ActionCompleted += new RegionDelegate(Regions_ActionCompleted);
			_study.Regions.NerveDisplayDataNeeded += new RegionNCTDisplayDataDelegate(Regions_NerveDisplayDataNeeded);
			_study.Regions.ConvertPtTo3D += new Quavinia._3DCT.Viewing.Entity.Regions.RegionsConvertPointTo3DDelegate(Regions_ConvertPtTo3D);
			_study.Regions.GoToRegion += Regions_GoToRegion;

			_study.Regions.Edited += new RegionDelegate(Regions_Edited);
			_study.Regions.PanoramicSettingsChanged += new RegionDelegate(Regions_PanoramicSettingsChanged);
			_study.Regions.RefreshDisplay += new RegionDelegate(Regions_RefreshDisplay);
			_study.Regions.DefaultViewStateNeeded += new VTypeViewStateNeededDelegate(Regions_DefaultViewStateNeeded);
			//de fiecare data trebuie curatat si recompletat

			if (StudyManager.IsReconstructed(_study.StudyType))
			{
				// Reconstructed studies hand the collection to the MPR, plane and panoramic views;
				// others to the two frame views; selectedView always gets it.
				mprView.Regions = _study.Regions;
				axialView.Regions = _study.Regions;
				coronalView.Regions = _study.Regions;
				sagittalView.Regions = _study.Regions;
				panoramicView.Regions = _study.Regions;
			}
			else
			{
				frameView.Regions = _study.Regions;
				rawFrameView.Regions = _study.Regions;
			}

			selectedView.Regions = _study.Regions;
			// Thumbnails are created for a selection that is already present.
			selectedView.AddPictures(_study.Selection.Count);

			// StudyOpened is raised last, once views and handlers are in place.
			if (StudyOpened != null)
				StudyOpened();

		}

		private void Regions_DefaultViewStateNeeded(ViewType vt, ref ViewState vs)
		{
			// Window and level start from this view's defaults; an outside DefaultViewStateNeeded
			// handler may then change them.
			GetDefaultWindowLevel(vt, out vs.Window, out vs.Level);
			if (DefaultViewStateNeeded != null)
			{
				DefaultViewStateNeeded(vt, ref vs);
			}
		}

		private void Regions_RefreshDisplay(Region reg)
		{
			if (RegionRefreshDisplay != null)
				RegionRefreshDisplay(reg);
		}

		private void Regions_PanoramicSettingsChanged(Region reg)
		{
			if (RegionPanoramicSettingsChanged != null)
				RegionPanoramicSettingsChanged(reg);
		}

		private void Regions_IsReconstructed(out bool isReconstructed)
		{
			// Reports false when no study is loaded.
			isReconstructed = false;
			if (_study != null)
			{
				isReconstructed = _study.IsReconstructed;
			}
		}

		private void Regions_Edited(Region reg)
		{
			// Edits go to HandleRegionChanged with false.
			HandleRegionChanged(reg, false);
		}

		private void Regions_GoToRegion(Region reg)
		{
			GoToRegion(reg);
		}

		private void Regions_ConvertPtTo3D(System.Drawing.PointF pt, FrameDescriptor desc, out float[] pt3D)
		{
			// Converting a 2D point to 3D is left to _NCTManager.
			_NCTManager.ConvertPointTo3D(pt, desc, out pt3D);
		}
	}
}
