/*
 * Parses and formats numbers and dates with the rules of one culture, en-US unless Culture is set.
 * SettingsXml keeps two instances, one for writing and one for reading, and the XML helpers create
 * a fresh en-US instance for each typed read. The Get methods never throw on bad input; they
 * return zero or DateTime.MinValue instead. IsValidEntry is how callers tell bad text from a real
 * zero before parsing.
 */
namespace Quavinia.Common.Globalization
{
    using System;
    using System.Linq;
    using System.Data.OleDb;
    using System.Data.SqlTypes;

    using System.Globalization;


    public class DataParser
    {
        /// <summary>
        /// These format fields are used alongside _cultureInfo; setting Culture keeps all three in
        /// step.
        /// </summary>
        private NumberFormatInfo _numberFormat = usCultureInfo.NumberFormat;
        private DateTimeFormatInfo _dateTimeFormat = usCultureInfo.DateTimeFormat;
        private string _culture = "en-US";
        private CultureInfo _cultureInfo = usCultureInfo;
        
        /// <summary>
        /// Being static, this is set before the instance initialisers above read it.
        /// </summary>
        private static CultureInfo usCultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        public string Culture
        {
            get { return _culture;  }
            // Setting null changes only the stored name; the previous formats and culture stay in
            // use.
            set {
                _culture = value;

                if (value != null)
                {
                    _cultureInfo = CultureInfo.CreateSpecificCulture(_culture);
                    _numberFormat = _cultureInfo.NumberFormat;
                    _dateTimeFormat = _cultureInfo.DateTimeFormat;
                }
            }
        }

        public CultureInfo CultureInfo
        {
            get { return _cultureInfo;  }
            // Replaces only the culture object and leaves the number and date formats from the
            // last Culture assignment. FormatDate can then combine one culture's pattern with
            // another culture's separators and names.
            set {_cultureInfo = value;        }
        }

        #region FORMATTING FUNCTIONS

        /// <summary>
        /// Produces the short date, a space, then the short time, in the parser's culture.
        /// </summary>
        public string FormatDateTime(DateTime date)
        {
            string _outDate;

            _outDate = FormatDate(date) + ' ' + FormatTime(date);

            return _outDate;
        }

        /// <summary>
        /// Formats the date, clamping it to the sql date range unless it is for access
        /// </summary>
        /// <param name="date"></param>
        /// <param name="isAccess"></param>
        /// <returns></returns>
        public string FormatDateTimeForDatabase(DateTime date, bool isAccess)
        {
            //handle sql and mysql and access format
            DateTime curDate = date;

            // For non-Access output, dates outside the SqlDateTime range are clamped to its ends
            // before formatting. With isAccess, the date is formatted as given.
            if (!isAccess)
            {
                //adjust sql and mysql dates to support common date ranges required
                if (curDate < SqlDateTime.MinValue.Value)
                {
                    curDate = SqlDateTime.MinValue.Value;
                }
                else if (curDate > SqlDateTime.MaxValue.Value)
                {
                    curDate = SqlDateTime.MaxValue.Value;
                }
            }

            return FormatDateTime(curDate);
        }

        public string FormatDate(DateTime date)
        {

            return date.ToString(_dateTimeFormat.ShortDatePattern, CultureInfo);

        }

        /// <summary>
        /// A null date gives an empty string.
        /// </summary>
        public string FormatDate(DateTime? date)
        {
            //outputs an empty string if date is null

 
                return date == null ? string.Empty : FormatDate((DateTime)date);
      
        }

        
        public string FormatTime(DateTime date)
        {

            string _outDate;

            _outDate = date.ToString(_dateTimeFormat.ShortTimePattern, _cultureInfo);

            return _outDate;

        }

        /// <summary>
        /// Returns DateTime.MinValue when parsing fails; GetNullableDate relies on this.
        /// </summary>
        public DateTime GetDate(string date)
        {

            DateTime _outDate;

            bool RTVal = DateTime.TryParse(date, _dateTimeFormat, DateTimeStyles.None, out _outDate);

            return _outDate;

        }

        /// <summary>
        /// Unlike the one-argument overload, ParseExact throws on text that does not match the
        /// format.
        /// </summary>
        public DateTime GetDate(string date,string format)
        {

            DateTime _outDate;

          _outDate = DateTime.ParseExact(date,format,_cultureInfo);

            return _outDate;

        }

        /// <summary>
        /// A parse failure and a real DateTime.MinValue both become null.
        /// </summary>
        public DateTime? GetNullableDate(string date)
        {

            DateTime gdate  = GetDate(date);

            DateTime? nullableDate = gdate != DateTime.MinValue ? (DateTime?)gdate : default(DateTime?);

            return nullableDate;

        }

        public string FormatSingle(float sng)
        {
            string _outVal;

            // Uses the general format with this culture's decimal separator and no grouping, so
            // 1234.5 is written as 1234.5 in en-US and 1234,5 in de-DE.
            _outVal = sng.ToString(_numberFormat);

            return _outVal;

        }

        /// <summary>
        /// pass "{0:##.##}"
        /// </summary>
        public string FormatSingleEx(float sng, string format)
        {
            string _outVal;

           // string.Format here uses the thread culture, not this parser's culture.
           return _outVal = string.Format(format,sng);

        }

        public string FormatSingle(float sng, string format)
        {
            string _outVal;

            // This overload, like the other format-string overloads below, uses the thread culture
            // rather than the parser's.
            _outVal = sng.ToString(format);

            return _outVal;

        }

        public float GetSingle(string sng)
        {

            float _outVal;

            // NumberStyles.Any accepts signs, grouping, currency symbols and exponents, so 1,234.5
            // parses as 1234.5 in en-US. On failure the result is 0.
            Single.TryParse(sng, NumberStyles.Any, _numberFormat, out _outVal);

            return _outVal;

        }

        public string FormatDouble(double dbl)
        {
            string _outVal;

            _outVal = dbl.ToString(_numberFormat);

            return _outVal;

        }

        public string FormatDouble(double dbl, string format)
        {
            string _outVal;

            _outVal = dbl.ToString(format);

            return _outVal;

        }

        public double GetDouble(string dbl)
        {
            double _outVal;

            Double.TryParse(dbl, NumberStyles.Any, _numberFormat, out _outVal);

            return _outVal;

        }

        public string FormatDecimal(decimal dcm)
        {
            string _outVal;

            _outVal = dcm.ToString(_numberFormat);

            return _outVal;

        }

        public string FormatDecimal(decimal dcm, string format)
        {
            string _outVal;

            _outVal = dcm.ToString(format);

            return _outVal;

        }

        public decimal GetDecimal(string dcm)
        {
            decimal _outVal;

            Decimal.TryParse(dcm, NumberStyles.Any, _numberFormat, out _outVal);

            return _outVal;

        }

        /// <summary>
        /// Checks whether text parses as typeCode. Decimal, Double, Single and DateTime use this
        /// parser's culture; Boolean, Byte and the integer codes use the thread culture. String and
        /// any other code always count as valid.
        /// </summary>
        public bool IsValidEntry(string entry, TypeCode typeCode)
        {
            bool outVal = true;
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    bool bl;
                    outVal = Boolean.TryParse(entry, out bl);
                    break;
                case TypeCode.Byte:
                    byte by;
                    outVal = Byte.TryParse(entry, out by);
                    break;
                case TypeCode.Decimal:
                    decimal d;
                    outVal = Decimal.TryParse(entry, NumberStyles.Any, _numberFormat, out d);
                    break;
                case TypeCode.Double:
                    double doub;
                    outVal= Double.TryParse(entry, NumberStyles.Any, _numberFormat, out doub);
                    break;
                case TypeCode.DateTime:
                    DateTime dtm;
                    outVal = System.DateTime.TryParse(entry, _dateTimeFormat, DateTimeStyles.None, out dtm);
                    break;
                case TypeCode.Single:
                    float f;
                    outVal =  System.Single.TryParse(entry, NumberStyles.Any, _numberFormat, out f);
                    break;
                // Each integer code is checked against its own range.
                case TypeCode.Int16:
                    Int16 s;
                    outVal = System.Int16.TryParse(entry, out s);
                    break;
                case TypeCode.Int32:
                    Int32 i;
                    outVal = System.Int32.TryParse(entry, out i);
                    break;
                case TypeCode.Int64:
                    Int64 l;
                    outVal = System.Int64.TryParse(entry, out l);
                    break;
            }

            return outVal;
        }

        #endregion
    }
}
