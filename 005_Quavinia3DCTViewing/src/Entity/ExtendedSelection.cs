/*
 * Selections made on the cross-section, TMJ-left and TMJ-right views: the selected picture
 * ordinals of each, kept with the region of interest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class ExtendedSelection
    {
        private Dictionary<ExtendedSelectionParams, List<int>> _selections = new Dictionary<ExtendedSelectionParams, List<int>>();

        /// <summary>
        /// The selected ordinals of one view; the list is created on first use.
        /// </summary>
        public List<int> Get(ExtendedSelectionParams view)
        {
            List<int> list;
            if (!_selections.TryGetValue(view, out list))
            {
                list = new List<int>();
                _selections[view] = list;
            }
            return list;
        }

        /// <summary>
        /// Number of selected ordinals over all views.
        /// </summary>
        public int Count()
        {
            return _selections.Values.Sum(l => l.Count);
        }

        public void Clear()
        {
            _selections.Clear();
        }

        public void LoadFromXml(XmlNode node)
        {
            _selections.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                ExtendedSelectionParams view;
                if (!Enum.TryParse(child.Name, out view)) continue;
                List<int> list = Get(view);
                foreach (string s in child.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    list.Add(int.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void WriteToXml(XmlDocument doc, XmlNode node)
        {
            foreach (KeyValuePair<ExtendedSelectionParams, List<int>> entry in _selections)
            {
                if (entry.Value.Count == 0) continue;
                XmlElement element = doc.CreateElement(entry.Key.ToString());
                element.InnerText = string.Join(",", entry.Value);
                node.AppendChild(element);
            }
        }
    }
}
