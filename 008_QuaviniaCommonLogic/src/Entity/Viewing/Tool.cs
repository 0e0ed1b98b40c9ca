/*
 * Viewing and drawing tools a user can pick; None means no tool, and the values count up from zero
 * in listed order.
 */
namespace Quavinia.Common.Logic.Entity.Viewing
{
    public enum Tool
    {
        None,
        Pan,
        WindowLevel,
        Rectangle,
        Distance,
        Elipse,
        Panoramic,
        Oblique,
        TMJ,
        Text,
        Label,
        Nerve,
        Angle,
        HUProfile
    }
}
