/*
 * Holds two DataParser instances shared across the process, created once when the class is first
 * used.
 */
using System.Windows.Forms;
using Quavinia.Common.Globalization;

namespace Quavinia.Common.DICOMLib
{
    public static class DataParsers
    {
        public static Quavinia.Common.Globalization.DataParser USDataParser = new Quavinia.Common.Globalization.DataParser();
        public static Quavinia.Common.Globalization.DataParser CurrentDataParser = new Quavinia.Common.Globalization.DataParser();
    }
}
