/*
 * Explicit values 0 through 3 give each of the four background choices a fixed integer that does
 * not depend on the order of the list.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    /// <summary>
    /// This enum refers which Axial image in a patient study to use as a background for drawing anything over it.
    /// Axial image can be used for MPR/2D, Panoramic, Oblique, or TMJ.
    /// </summary>
    public enum AxialPanelLocation
    {
        MPR = 0, 
        Panoramic = 1,
        Oblique = 2,
        TMJ = 3
    };
}
