/*
 * Callback type that hands a region and a point to its handler.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionPointDelegate( Region reg, Point pt );
}
