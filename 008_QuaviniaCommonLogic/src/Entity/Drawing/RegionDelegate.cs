/*
 * Callback type that hands a single Region to its handler.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionDelegate( Region reg );
}
