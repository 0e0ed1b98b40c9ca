/*
 * One named parameter of a region of interest; StringValue is the invariant text of its value as
 * the ROI XML stores it. A value given as text (as ROI.Load reads it) is turned back into the type
 * its writers store and its readers unbox: text for the region id, filter, rotation matrix and
 * picture lists, bool for the MIP and show flags, double for zooms and splitters, float for pans,
 * slice thicknesses and pitches, int for the rest (view, frames, window, level, columns).
 */
using System;
using System.Globalization;

namespace Quavinia._3DCT.Viewing.Entity.RegionOfInterest
{
    public class RoiParam
    {
        public RoiParam(RoiParams name, object value)
        {
            ParamName = name;
            string text = value as string;
            Value = text == null ? value : FromText(name, text);
        }

        private static object FromText(RoiParams name, string text)
        {
            string n = name.ToString();
            CultureInfo c = CultureInfo.InvariantCulture;
            if (name == RoiParams.CurrentRegionID || name == RoiParams.CurrentFilter || name == RoiParams.MPRRotationMatrix
                || n.EndsWith("PicDescs") || n.EndsWith("AllPicsDesc"))
                return text;
            if (n.EndsWith("MIP") || name == RoiParams.ShowOverlay || name == RoiParams.ShowRuler)
                return Convert.ToBoolean(text, c);
            if (n.EndsWith("Zoom") || n.EndsWith("Split"))
                return Convert.ToDouble(text, c);
            if (n.EndsWith("PanX") || n.EndsWith("PanY") || n.EndsWith("Thickness") || n.EndsWith("Pitch") || n.EndsWith("ST"))
                return Convert.ToSingle(text, c);
            return Convert.ToInt32(text, c);
        }

        public RoiParams ParamName { get; private set; }

        public object Value { get; set; }

        public string StringValue
        {
            get { return Value == null ? "" : Convert.ToString(Value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The parameter of that name (ignoring case); None when there is none.
        /// </summary>
        public static RoiParams NameFromString(string name)
        {
            RoiParams result;
            if (Enum.TryParse(name, true, out result) && Enum.IsDefined(typeof(RoiParams), result))
                return result;
            return RoiParams.None;
        }
    }
}
