/*
 * A drawable layer paints itself into a client rectangle, given the current pan offset and zoom.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public interface ILayer
    {
        void PaintLayer( Graphics gr, Rectangle clientRect, PointF pan, double zoom );
    }
}
