/*
 * Holds the parameters of a 3D region of interest: a State3D value, an initialization flag and a
 * palette name, each exposed as a plain get/set property with no validation.
 */
using System;
using System.Globalization;
using System.Reflection;

using System.Xml;

namespace Quavinia._3DCT.Viewing.Entity.RegionOfInterest
{    
    public class Roi3DParams
    {
        private Common.Declarations.State3D _state = default(Common.Declarations.State3D);
        public Common.Declarations.State3D State
        {
            get { return _state; }
            set { _state = value; }
        }

        private bool _initialized = false;
        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        private string _palleteName = "";
        public string PalleteName
        {
            get { return _palleteName; }
            set { _palleteName = value; }
        }

        /// <summary>
        /// Reads the Initialized and PalleteName attributes and one attribute per State field;
        /// missing attributes leave their values as they are.
        /// </summary>
        public void LoadFromXml(XmlNode node)
        {
            XmlAttribute attr = node.Attributes["Initialized"];
            if (attr != null) _initialized = Convert.ToBoolean(attr.Value);
            attr = node.Attributes["PalleteName"];
            if (attr != null) _palleteName = attr.Value;

            object state = _state;
            foreach (FieldInfo field in typeof(Common.Declarations.State3D).GetFields())
            {
                attr = node.Attributes[field.Name];
                if (attr != null)
                    field.SetValue(state, Convert.ChangeType(attr.Value, field.FieldType, CultureInfo.InvariantCulture));
            }
            _state = (Common.Declarations.State3D)state;
        }

        public void WriteToXml(XmlDocument doc, XmlNode node)
        {
            SetAttribute(doc, node, "Initialized", _initialized.ToString());
            SetAttribute(doc, node, "PalleteName", _palleteName);
            foreach (FieldInfo field in typeof(Common.Declarations.State3D).GetFields())
                SetAttribute(doc, node, field.Name, Convert.ToString(field.GetValue(_state), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Creates the attribute through doc and appends it to nodeParent. That node must have an
        /// attribute collection, as an element does. An attribute with the same name that is
        /// already present is replaced.
        /// </summary>
        private void SetAttribute(XmlDocument doc, XmlNode nodeParent, string name, string value)
        {
            XmlAttribute attr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, name, null);
            attr.Value = value;
            nodeParent.Attributes.Append(attr);
        }
    }
}
