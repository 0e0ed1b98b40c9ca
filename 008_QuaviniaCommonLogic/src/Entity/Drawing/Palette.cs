/*
 * A 256-entry colour table that maps a picture's 8-bit display index to a colour.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public class Palette
    {
        public const int NumColors = 256;

        private readonly Color[] _colors = new Color[NumColors];

        public Palette()
        {
            SetGrayscale();
        }

        public Color[] Colors
        {
            get { return _colors; }
        }

        public void SetGrayscale()
        {
            for (int i = 0; i < NumColors; i++)
                _colors[i] = Color.FromArgb(i, i, i);
        }
    }
}
