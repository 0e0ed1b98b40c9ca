/*
 * Kinds of image view, numbered from zero in listed order; _3D has a leading underscore because an
 * identifier cannot start with a digit.
 */
namespace Quavinia.Common.Logic.Entity.Viewing
{
    public enum ViewType
    {
        MPR,
        Coronal,
        Sagittal,
        Axial,
        Selected,
        _3D,
        Panoramic,
        TMJ,
        Frame,
        RawFrame,
        TMJLeft,
        TMJRight,
        CrossSection,
        Oblique,
        CrossSectionTMJLeft,
        CrossSectionTMJRight,
        SimpleCoronal
    }
}
