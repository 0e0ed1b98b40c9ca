/*
 * Provides the shared behaviour of two-corner shape regions: hit testing, corner handles, a
 * three-line caption, context menu entries and pixel statistics. Picture data is requested lazily
 * through PictureDataNeeded and cached; subclasses supply the pixel list by overriding
 * PointsWithinRegion. CalculateRegionStatistics pins the picture, that list and an output buffer
 * for native calls that gather the values and compute mean and standard deviation. The
 * studyRotated flag, set on rotation, makes the cached picture be requested again until a subclass
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quavinia.Common.Logic.Entity.Drawing;
using System.Drawing;
using Quavinia.Common.DICOMLib;
using Quavinia.Common.Logic;
using Quavinia.Common.Declarations;
using System.Runtime.InteropServices;
using Quavinia.Common.Resources;
using Quavinia.Common.Logic.Entity.Viewing;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{

	/// <summary>
	/// provides the base concept of shape region
	/// </summary>
	public class ShapeRegion : Region2D
	{

		#region [vars...]

		/// <summary>
		/// RegionPictureDataDelegate event
		/// </summary>
		public event RegionPictureDataDelegate PictureDataNeeded;
		public event RegionStudyTypeDelegate IsReconstructed;
		private Color _backColor = Color.Transparent;
		/// <summary>
		/// Cached slice pixels; the PictureDataNeeded handler receives this field by reference and
		/// may replace the array.
		/// </summary>
		private ushort[,] _PicData = null;
		private double _regionAverageValue = 0;
		private double _regionStandardDeviation = 0;
        protected Boolean studyRotated=false;
		#endregion

		#region [property...]

		///<summary>
		///signifies the background color of the region
		///</summary>
		public Color BackColor
		{
			get
			{
				return this._backColor;
			}
			set
			{
				this._backColor = value;
			}
		}

		public ushort[,] PictureData
		{
			get
			{
                // With no handler attached, a null picture stays null and statistics are skipped.
                if (_PicData == null || studyRotated)
                {
                        if (PictureDataNeeded != null)
                            PictureDataNeeded(this, ref _PicData);
                }
				return this._PicData;
			}
			set
			{
				this._PicData = value;
			}
		}

		public double RegionAverageValue
		{
			get
			{
				return _regionAverageValue;
			}
			set
			{
				_regionAverageValue = value;
			}
		}

		public double RegionStandardDeviation
		{
			get
			{
				return _regionStandardDeviation;
			}
			set
			{
				_regionStandardDeviation = value;
			}
		}

		#endregion
        
        protected override void CustomHandleStudyRotation()
        {
            // Besides flagging the rotation for the next paint, the region reports itself
            // completed.
            studyRotated = true;
            this.FireActionFinished(RegionState.Completed);
        }

		#region [specifics...]

        protected override void CustomDrawPoints2D(Graphics gr, System.Drawing.Rectangle clientRectangle, Point pan, double zoom)
        {
            if (Selected)
                DrawEllipticPoints(gr, clientRectangle, pan, zoom);
        }

		///<summary>
		///checks if the pointer is over drawing region or not
		/// </summary>
		public override Boolean IsOver(Point pt)
		{
			// Contains excludes the right and bottom edges, so with corners (0,0) and (10,10) the
			// point (10,5) is outside, and a zero-width or zero-height box contains nothing. The
			// point is compared in the same image coordinates as _points.
			int left = System.Math.Min(this._points[0].X, this._points[1].X);
			int top = System.Math.Min(this._points[0].Y, this._points[1].Y);
			int width = System.Math.Abs(this._points[0].X - this._points[1].X);
			int height = System.Math.Abs(this._points[0].Y - this._points[1].Y);

			System.Drawing.Rectangle r = new System.Drawing.Rectangle(left, top, width, height);

			return r.Contains(pt);
		}

		protected void PrintRegionText(Graphics gr, PointF Pt1, PointF Pt2, double Zoom, float average, float stDeviation, float area)
		{
			string txtMean = "mean: " + ViewParams.CurrentDataParser.FormatSingle(average,"0.00");
			string txtStDeviation = "st. dev: " + ViewParams.CurrentDataParser.FormatSingle(stDeviation, "0.00");
			string txtArea = ViewParams.CurrentDataParser.FormatSingle(area, "0.00") + "mm²";

			// Eight points times zoom, capped at 11.2 points from zoom 1.4 upward; zoom 0.5 gives
			// 4 points.
			Font f = new Font("Arial", (float)(8 * System.Math.Min(1.4, Zoom)));
			SolidBrush sb = new SolidBrush(this.ForeColor);

			SizeF sz = gr.MeasureString(txtMean, f);
			// Each line is centred horizontally between the corners; offsets of -1.5, -0.5 and
			// +0.5 line heights from the vertical midpoint stack the three lines so the block is
			// centred on it.
			float x = (Convert.ToSingle(Pt1.X) + Convert.ToSingle(Pt2.X) - sz.Width) / 2;
			float y = (float)((Convert.ToSingle(Pt1.Y) + Convert.ToSingle(Pt2.Y)) / 2 - 1.5 * (sz.Height));
			gr.DrawString(txtMean, f, sb, x, y);

			sz = gr.MeasureString(txtStDeviation, f);
			x = (Convert.ToSingle(Pt1.X) + Convert.ToSingle(Pt2.X) - sz.Width) / 2;
			y = (float)((Convert.ToSingle(Pt1.Y) + Convert.ToSingle(Pt2.Y)) / 2 - 0.5 * (sz.Height));
			gr.DrawString(txtStDeviation, f, sb, x, y);

			sz = gr.MeasureString(txtArea, f);
			x = (Convert.ToSingle(Pt1.X) + Convert.ToSingle(Pt2.X) - sz.Width) / 2;
			y = (float)((Convert.ToSingle(Pt1.Y) + Convert.ToSingle(Pt2.Y)) / 2 + 0.5 * (sz.Height));
			gr.DrawString(txtArea, f, sb, x, y);

			f.Dispose();
			sb.Dispose();

		}

		/// <summary>
		/// Null makes CalculateRegionStatistics leave mean and deviation untouched; overrides
		/// return an n × 2 array of x, y pixel coordinates.
		/// </summary>
		public virtual float[,] PointsWithinRegion()
		{
			float[,] v = null;
			return v;
		}

		protected void CalculateRegionStatistics()
		{
			// Reading PictureData may raise PictureDataNeeded. A pixel list with fewer than two
			// rows is skipped.
			if (this.PictureData != null)
			{
				Array pixels = PointsWithinRegion();
				if (pixels != null)
				{
					int rowsCount = pixels.GetUpperBound(0)+1;
					if (rowsCount > 1)
					{
						// Receives one value per listed point.
						Array data = new ushort[rowsCount];
						
						Array arr2D = this.PictureData;
						// Pinning keeps the three arrays at fixed addresses while native code
						// reads and writes them; the handles are freed after both calls.
						GCHandle ptr1 = GCHandle.Alloc(arr2D, System.Runtime.InteropServices.GCHandleType.Pinned);
                        System.IntPtr memoryPointer1 = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(arr2D, 0);

						GCHandle ptr2 = GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                        System.IntPtr memoryPointer2 = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);

						GCHandle ptr3 = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                        System.IntPtr memoryPointer3 = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(pixels, 0);

						// The picture is described as rows by columns from its first and second
						// dimensions. A zero result stops before the region state is saved, and
						// after a failed extraction the previous statistics remain.
						int result = QuaviniaDeclarations.ExtractData(memoryPointer1, memoryPointer2, memoryPointer3, ref rowsCount, this.PictureData.GetUpperBound(0) + 1, this.PictureData.GetUpperBound(1) + 1);

						if (result!=0)
						{
						
							int dataCount = data.GetUpperBound(0)+1;

							// Results go straight into the backing fields, computed over the whole
							// buffer length.
							result = QuaviniaDeclarations.Stat(memoryPointer2, dataCount, ref _regionAverageValue, ref _regionStandardDeviation);

							if (result!=0)
							{
                                // When a handler reports a reconstructed study the mean is lowered
                                // by 1000 and the deviation is kept. The handler must assign the
                                // out value, so the initial true has no effect.
                                if (IsReconstructed != null)
                                { 
                                    Boolean isReconstructed = true;
                                    IsReconstructed(out isReconstructed);
                                    if (isReconstructed)
                                    {
								        _regionAverageValue -= 1000;
                                    }
								}
								
								this.SaveCurrentRegionState();
							}
						}
						ptr1.Free();
						ptr2.Free();
						ptr3.Free();
					}
				}
			}
		}
	
		#endregion

		#region [overriden...]

		protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point Pt, double zoom, FrameDescriptor desc)
		{
			// Only axial, coronal and sagittal views get the histogram and water attenuation
			// items; the histogram item carries only its name.
			if ((desc.View != DICOMLib.SliceType.Axial) && (desc.View != DICOMLib.SliceType.Coronal) && (desc.View != DICOMLib.SliceType.Sagittal))
				return;

			RegionMenuItem subItem;
			subItem = new RegionMenuItem();
			subItem.ItemName = RegionManagingItem.ItemHistogram;
			items.Add(subItem);

			subItem = new RegionMenuItem();
			subItem.ItemName = RegionManagingItem.ItemSetWaterAtt;
			subItem.ItemCaption = LanguageManager.GetString("SetWaterAttenuationCoefficient");
			subItem.Enabled = true;
			subItem.SubItems = null;
			subItem.CheckOnClick = false;
			subItem.Checked = false;
			items.Add(subItem);
		}

		#endregion
	}
}
