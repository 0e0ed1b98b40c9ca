/*
 * Holds the parameters of a 3D region of interest: a State3D value, an initialization flag and a
 * palette name, each exposed as a plain get/set property with no validation.
 */
using System;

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
