/*
 * Caches rendered panoramic and cross-section frames, keyed by region, view, frame number and
 * viewing parameters. GetPanoramicDisplay first searches the cache. On a miss it resolves the
 * region from the injected region collection and computes sampling curves or points from a
 * Panoramic or TMJ region. It then asks subscribers of PanoramicFrameNeeded or
 * CrossSectionFrameNeeded for the pixels, stores them on the request object and caches that
 * object. The Regions property must be set before any cache miss, and the two
 * HandlePanoramicRegionChanged overloads invalidate the whole cache or the entries for one region
 * ID.
 */
using System.Collections.Generic;
using DICOMLib;
using System.Windows.Forms;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.PanoramicManagement
{
   public class PanoramicManager
    {
      
       /// <summary>
       /// Cache of produced frames, whose entries are the request objects themselves filled with
       /// pixel data. The list can be replaced through PanoramicDataList, and lookups treat null as
       /// an empty cache.
       /// </summary>
       private List<PanoramicDisplayData> _panDataList = new List<PanoramicDisplayData>();
       /// <summary>
       /// Raised on a cache miss for panoramic-style views; the handler fills the out pixel array
       /// from the offset curves and thickness passed in.
       /// </summary>
       public event PanoramicFrameDelegate PanoramicFrameNeeded;
       /// <summary>
       /// Raised on a cache miss for cross-section views, with the cross-section points, thickness,
       /// axial frame number and width.
       /// </summary>
       public event PanoramicFrameCSDelegate CrossSectionFrameNeeded;
      /// <summary>
      /// Source of region lookups by ID; it can only be set, and it is dereferenced on every cache
      /// miss, so it must be assigned before GetPanoramicDisplay misses.
      /// </summary>
      private Regions.Regions _regions;

      public Regions.Regions Regions
      {
          set
          {
              _regions = value;
          }
      }
       public List<PanoramicDisplayData> PanoramicDataList
       {
           get
           {
               return  _panDataList;
           }
           set
           {
               _panDataList = value;
           }
       }

       /// <summary>
       /// Finds the first cached entry whose key fields all equal those of panDesc, or returns null
       /// for a null or empty cache or a null request. RotationMatrix is compared with ==, so
       /// whether two matrices match by value depends on that type's equality.
       /// </summary>
       private PanoramicDisplayData GetPanoramicDisplayData(PanoramicDisplayData panDesc)
       {

           if (_panDataList  == null)
               return null;
           if (_panDataList.Count == 0) return null;
           if (panDesc == null) return null;
           PanoramicDisplayData data = null;

           data = _panDataList.Find(delegate(PanoramicDisplayData panDisplayData)
           {
               return (panDisplayData.Desc.RegionID == panDesc.Desc.RegionID) &&
                     (panDisplayData.Desc.View == panDesc.Desc.View) &&
                     (panDisplayData.Desc.FrameNumber == panDesc.Desc.FrameNumber) &&
                       (panDisplayData.Mip == panDesc.Mip) &&
                       (panDisplayData.IsOriginalRotationMatrix == panDesc.IsOriginalRotationMatrix) &&
                      (panDisplayData.RotationMatrix == panDesc.RotationMatrix) &&
                     (panDisplayData.CentralFrameNumber == panDesc.CentralFrameNumber) &&
                       (panDisplayData.CrossSectionWidth == panDesc.CrossSectionWidth) &&
                       (panDisplayData.CrossSectionHeight == panDesc.CrossSectionHeight) &&
                       (panDisplayData.AxialFrameNumber == panDesc.AxialFrameNumber) &&
                       (panDisplayData.SliceThicknessStep == panDesc.SliceThicknessStep); 
              
           });
           return data;

       }

       /// <summary>
       /// Returns the cached frame for panDesc, or builds it. On a miss the passed object itself
       /// receives PanoramicData and becomes the cache entry, so changing its key fields afterwards
       /// also changes what the cached entry matches.
       /// </summary>
       public PanoramicDisplayData GetPanoramicDisplay(PanoramicDisplayData panDesc)
       {
           if (panDesc == null) return null;

           PanoramicDisplayData listItem = GetPanoramicDisplayData(panDesc);
           if (listItem == null)
           {

               // The result may be neither Panoramic nor TMJ (a null result fails both type
               // checks), in which case no frame is requested.
               Quavinia.Common.Logic.Entity.Drawing.Region region = _regions.GetRegionByID(panDesc.Desc.RegionID);
               float[,] ptsX = null;
               float[,] ptsY = null;
               float[,] ptsZ = null;

               float[,] pts = null;
               if (region is Panoramic)
               {
                   Panoramic panRegion = (Panoramic)region;
                   // Panoramic and Oblique views are sampled along offset curves, while the
                   // cross-section views below use points across the curve. Any other view leaves
                   // PanoramicData unset.
                   if (panDesc.Desc.View == SliceType.Panoramic || panDesc.Desc.View == SliceType.Oblique)//pan or Pan MaxMip
                   {

                       float panThickness = panRegion.PanoramicSettings.ObliqueThickness;
                       // Index of the middle slice of the thickness stack, e.g. a
                       // SliceThicknessStep of 5 gives (5-1)/2 = 2, and a step of 1 gives 0.
                       int centralFrameNumber = (panDesc.SliceThicknessStep - 1) / 2;
                       bool read = panRegion.GetPanoramicOffsetCurves(out ptsX, out ptsZ, out ptsY, centralFrameNumber);
                       panRegion = null;
                       if (read == true)
                       {
                           if (PanoramicFrameNeeded != null)
                           {
                               ushort[,] pixels;
                               LoadFrameStatus stat;
                               // The handler runs synchronously and its returned status is not
                               // inspected. If read is false or no handler is attached,
                               // PanoramicData is left as it was.
                               PanoramicFrameNeeded(out pixels, ptsX, ptsZ, ptsY, panThickness, panDesc.RotationMatrix, panDesc.IsOriginalRotationMatrix,panDesc.Mip, out stat);
                               panDesc.PanoramicData = pixels;
                           }
                       }

                   }
                   else if (panDesc.Desc.View == SliceType.CrossSection || panDesc.Desc.View == SliceType.CrossSectionOblique)//CS or MaxMipCS
                   {
                       // The cross-section view state's Height is what is passed to the handler as
                       // the width.
                       int width = (int)panRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.Height;
                       float pitch = panRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep * panRegion.PixelSize.Width;
                       // Converts the frame number into a distance along the curve, e.g. frame 10
                       // with a pixel width of 0.2 gives 2.0.
                       float position = panDesc.Desc.FrameNumber * panRegion.PixelSize.Width;
                       bool read = panRegion.GetRegionCrossSectionPoints(out pts, position, panRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.Width, out ptsZ, out ptsY);
                       if (read == true)
                       {
                           // Thickness in the same units as position, e.g. a step of 3 with a
                           // pixel width of 0.2 gives 0.6.
                           float csThickness = panRegion.PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep * panRegion.PixelSize.Width;
                           if (CrossSectionFrameNeeded != null)
                           {
                               ushort[,] pixels;
                               LoadFrameStatus stat;
                               CrossSectionFrameNeeded(out pixels, pts, ptsZ, ptsY, csThickness, panDesc.AxialFrameNumber, width, panDesc.RotationMatrix, panDesc.IsOriginalRotationMatrix, panDesc.Mip, out stat);
                               panDesc.PanoramicData = pixels;
                           }
                       }
                   }
               }
               else  if (region is TMJ)
               {
                   // Selects which joint's settings and curves are used. Views outside the four
                   // TMJ cases keep Left but then match neither branch below, so no frame is
                   // requested.
                   TMJPoints pointFlag = TMJPoints.Left;
                   switch (panDesc.Desc.View)
                   {
                       case SliceType.TMJLeft:
                       case SliceType.CrossSectionTMJLeft:
                           pointFlag = TMJPoints.Left;
                           break;
                       case SliceType.TMJRight:
                       case SliceType.CrossSectionTMJRight:
                           pointFlag = TMJPoints.Right;
                           break;
                   }
                   TMJ tmjRegion = (TMJ)region;
                   if (panDesc.Desc.View == SliceType.TMJLeft || panDesc.Desc.View == SliceType.TMJRight)//left or right pan
                   {

                       float panThickness = tmjRegion.GetPanoramicSettings(pointFlag).ObliqueThickness;
                       int centralFrameNumber = (panDesc.SliceThicknessStep - 1) / 2;
                       bool read = tmjRegion.GetPanoramicOffsetCurves(out ptsX, out ptsZ, out ptsY, centralFrameNumber, pointFlag);
                       tmjRegion = null;
                       if (read == true)
                       {
                           if (PanoramicFrameNeeded != null)
                           {
                               ushort[,] pixels;
                               LoadFrameStatus stat;
                               PanoramicFrameNeeded(out pixels, ptsX, ptsZ, ptsY, panThickness, panDesc.RotationMatrix, panDesc.IsOriginalRotationMatrix, panDesc.Mip, out stat);
                               panDesc.PanoramicData = pixels;
                           }
                       }

                   }
                   else if (panDesc.Desc.View == SliceType.CrossSectionTMJLeft || panDesc.Desc.View == SliceType.CrossSectionTMJRight)//left or right CS
                   {
                       // Width and thickness come from the settings of the chosen side, while the
                       // pixel size comes from the region.
                       PanoramicSettingsDescriptor pSettings = tmjRegion.GetPanoramicSettings(pointFlag);
                       int width = (int)pSettings.PanoramicStateDescriptor.csViewState.Height;
                       float pitch = pSettings.PanoramicStateDescriptor.csViewState.PitchStep * region.PixelSize.Width;
                       float position = panDesc.Desc.FrameNumber * region.PixelSize.Width;
                       // This overload takes no width argument; the side is chosen by pointFlag.
                       bool read = tmjRegion.GetRegionCrossSectionPoints(out pts, position, out ptsZ, out ptsY, pointFlag);
                       if (read == true)
                       {
                           float csThickness = pSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep * region.PixelSize.Width;
                           if (CrossSectionFrameNeeded != null)
                           {
                               ushort[,] pixels;
                               LoadFrameStatus stat;
                               CrossSectionFrameNeeded(out pixels, pts, ptsZ, ptsY, csThickness, panDesc.AxialFrameNumber, width, panDesc.RotationMatrix, panDesc.IsOriginalRotationMatrix, panDesc.Mip, out stat);
                               panDesc.PanoramicData = pixels;
                           }
                       }
                   }
               }
               
               // Caching happens whether or not a frame was produced, so a later identical request
               // returns this entry without raising the events again.
               listItem = panDesc;
               _panDataList.Add(listItem);


           }
           return listItem;

       }

       /// <summary>
       /// Returns the first cached entry with the given region ID, or null when none exists or the
       /// cache is null or empty.
       /// </summary>
       private PanoramicDisplayData GetListItemByRegionID(string regionID)
       {
           if (_panDataList == null)
               return null;
           if (_panDataList.Count == 0) return null;
           PanoramicDisplayData data = null;
         
               data = _panDataList.Find(delegate(PanoramicDisplayData panDisplayData)
           {
               return (panDisplayData.Desc.RegionID == regionID) ;
           });
           return data;
       }
             
       /// <summary>
       /// Drops every cached frame by replacing the list; a list obtained earlier from
       /// PanoramicDataList keeps its old entries.
       /// </summary>
       public void HandlePanoramicRegionChanged()
       {
         
         _panDataList = new List<PanoramicDisplayData>();

           
       }
       /// <summary>
       /// Removes every cached frame for one region, whatever its view or parameters, so the next
       /// request for that region raises the events again.
       /// </summary>
       public void HandlePanoramicRegionChanged(string regionID)
       {
           
           // Searches again from the start after each removal until no entry with regionID
           // remains. A null cache makes the lookup return null, so the loop body never runs.
           for (PanoramicDisplayData obj = GetListItemByRegionID(regionID); 
                        obj != null; 
                        obj =  GetListItemByRegionID(regionID))
           {
                _panDataList.Remove(obj);
           }

       }
 
    }
}
