/*
 * Identifies a region by its ID and parent ID, together with the frame number and slice type it
 * belongs to.
 */
using DICOMLib;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public struct RegionStateData
    {
        public string RegionID;
        public string ParentRegionID;
        public int RegionFrameNumber;
        public SliceType RegionViewType;
    }
}
