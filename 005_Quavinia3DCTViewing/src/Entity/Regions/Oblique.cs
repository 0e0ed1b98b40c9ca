/*
 * Oblique slice line: a panoramic curve of two points, a straight line whose cross-sections give
 * the oblique view.
 */
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public class Oblique : Panoramic
    {
        public Oblique(Point firstPoint, Point secondPoint)
            : base(firstPoint, secondPoint)
        {
            ObliqueConstructor();
        }

        public Oblique(Point firstPoint, Point secondPoint, FrameDescriptor desc, SizeF pixelSize)
            : base(firstPoint, secondPoint, desc, pixelSize)
        {
            ObliqueConstructor();
        }

        private void ObliqueConstructor()
        {
            _type = "Oblique";
            _maxPoints = 2;
            ForeColor = GetRegionDefaultColor(_type);
        }
    }
}
