/*
 * A named window/level and colour palette preset of the 3-D view.
 */
namespace Quavinia._3DCT.Viewing.Entity._3D
{
    public class Preset3D
    {
        public string Name;
        public string Caption;
        public string PaletteString;
        public int Window;
        public int Level;

        public override string ToString() { return Caption; }
    }
}
