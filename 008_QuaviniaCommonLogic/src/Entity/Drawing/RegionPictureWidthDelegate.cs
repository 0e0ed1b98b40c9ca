/*
 * Callback that lets a handler set a region's picture width through the ref integer.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionPictureWidthDelegate( Region reg, ref int PictureWidth );
}
