/*
 * Callback that lets a handler fill or replace a region's two-dimensional panoramic point array by
 * ref.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void Region3DPanoramicPointsDelegate( Region region, ref float[ , ]panoramicPoints );
}
