/*
 * Stores one study detail's labels, raw value and editable flag, and turns the value into display
 * text. All members are independent get/set pairs, so no call order is needed. The one computed
 * member, FormattedValue, chooses a formatter from the value's runtime type: dates, floats and
 * doubles go to ViewParams.CurrentDataParser, and everything else goes through Convert.ToString.
 */
using System;
using Quavinia.Common;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class StudyDetail
    {
        private string _groupID;
        private string _caption;
        private string _groupCaption;
        private bool _editable;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _format = "";

        /// <summary>
        /// Starts empty; the parameterless constructor leaves the group id, caption and group
        /// caption null.
        /// </summary>
        private string _id = "";
        private object _value = null;

        public StudyDetail() { }

        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
            }
        }

        /// <summary>
        /// The group id comes first, before the detail id; Editable stays false.
        /// </summary>
        public StudyDetail(string groupID, string id, string caption, string groupCaption) 
        {
            _id = id;
            _caption = caption;
            _groupID = groupID;
            _groupCaption = groupCaption;
        }

        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; }
        }

        public string GroupCaption
        {
            get { return _groupCaption; }
            set { _groupCaption = value; }
        }

        public string GroupID
        {
            get { return _groupID; }
            set { _groupID = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// Use this to get actual value for property.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Formated actual value based on current date format
        /// </summary>
        public string FormattedValue
        {
            get
            {
                string result = "";
                // A null value gives an empty string rather than throwing.
                if (_value != null)
                {
                    // The type code comes from the boxed runtime type. An enum reports its
                    // underlying integer code, so it falls to the default branch and prints its
                    // name.
                    switch (Type.GetTypeCode(_value.GetType()))
                    {
                        case TypeCode.DateTime:
                            result = ViewParams.CurrentDataParser.FormatDate((DateTime)_value);
                            break;
                        case TypeCode.Single:
                            result = ViewParams.CurrentDataParser.FormatSingle((Single)_value);
                            break;
                        case TypeCode.Double:
                            result = ViewParams.CurrentDataParser.FormatDouble((Double)_value);
                            break;
                        // Integers, decimals and strings land here and are formatted with the
                        // current culture, not the viewer's parser. For example, decimal 1.5
                        // becomes "1,5" under a culture that uses a comma as the decimal
                        // separator.
                        default:
                            result = Convert.ToString(_value);
                            break;
                    }
                }
                return result;
            }
        }
    }
}
