/*
 * One named parameter of a region of interest; StringValue is the invariant text of its value as
 * the ROI XML stores it.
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
            Value = value;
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
