/*
 * Callback that reports a frame number together with the SliceType of its view.
 */
using DICOMLib;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionFrameNuberDelegate( int frameNumber, SliceType view );
}
