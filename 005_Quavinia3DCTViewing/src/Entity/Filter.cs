/*
 * Turns the comma-separated text held in Values into a square kernel table plus a scaling factor
 * and a luminance offset; Decode reads Values each time it is called, so it should be set first.
 */
using System;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class Filter
    {
        private string _name = "";
        /// <summary>
        /// An empty string splits into a single element, so Decode returns with null data until
        /// real text is set.
        /// </summary>
        private string _values = "";

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Values
        {
            get
            {
                return this._values;
            }
            set
            {
                this._values = value;
            }
        }

        // ===========================================================================
        // Format filter spec
        // ===========================================================================
        // 3x3 = 9 entries; 5x5 = 25 entries
        // followed by the scaling and the offset
        // ===========================================================================
        /// <summary>
        /// Decode the filter values.
        /// </summary>
        /// <param name="data">Data, 2D filter</param>
        /// <param name="offset">Offset, image luminence</param>
        /// <param name="scaling">Scaling, weight of the image shade</param>
        public void Decode(out ushort[,] data, ref ushort offset, ref double scaling)
        {
            // Data stays null for unsupported lengths, and offset and scaling then keep the
            // caller's values.
            data = null;
            char[] tabSep = { ',' };
            String[] tabResultString = null;

            // Split string by char ","
            tabResultString = _values.Split(tabSep);
            int size = 0;

            // The kernel entries plus two trailing values: 9 + 2 = 11, or 25 + 2 = 27.
            if (tabResultString.Length == 11)
                size = 3; // 3x3 data (2D Filter)
            else if (tabResultString.Length == 27)
                size = 5; // 5x5 data (2D Filter)
            else
                return;

            // Setup image 2D filter table
            data = new UInt16[size, size];

            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++)
                {
                    // Entries are read row by row; in a 5x5 kernel, row 1, column 2 is element 2 +
                    // 5*1 = 7.
                    string sCurrentValue = tabResultString[i + size * j];
                    // Parsed as Int16 and then cast, so an entry of -1 becomes 65535; text that is
                    // not a number throws.
                    data[j, i] = (ushort)(Convert.ToInt16(sCurrentValue));
                }
            }

            // Scaling and offset are always the last two elements, whatever the kernel size.
            scaling = Convert.ToDouble(tabResultString[tabResultString.Length - 2]);
            offset = (ushort)(Convert.ToInt16(tabResultString[tabResultString.Length - 1]));
        }
    }
}
