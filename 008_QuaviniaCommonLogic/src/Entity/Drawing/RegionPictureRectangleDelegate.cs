/*
 * Callback whose handler must assign the picture rectangle through its out parameter.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionPictureRectangleDelegate( out Rectangle pictureRect );
}
