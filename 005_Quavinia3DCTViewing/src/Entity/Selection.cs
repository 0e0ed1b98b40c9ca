/*
 * The frames a user selected (by frame descriptor, in selection order). SwitchSelection toggles a
 * frame and raises SelectionChanged with its index and new state, then Changed. XML holds one
 * Frame element per selected frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class Selection
    {
        /// <summary>
        /// Entries are either copies made when a frame is selected or new descriptors read from
        /// XML. The List property hands out this same list, so a caller who changes it directly
        /// raises neither event.
        /// </summary>
        private List<FrameDescriptor> _list = new List<FrameDescriptor>();

        public event SelectionDelegate SelectionChanged;
        public event BaseDelegate Changed;

        public List<FrameDescriptor> List
        {
            get { return _list; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void Clear()
        {
            _list.Clear();
            FireChanged();
        }

        public bool IsSelected(FrameDescriptor desc)
        {
            return IndexOf(desc) >= 0;
        }

        /// <summary>
        /// Selects the frame when it is not selected, else unselects it.
        /// </summary>
        public void SwitchSelection(FrameDescriptor desc)
        {
            // Frames are found with IsEqual, not by reference, so an equal descriptor from another
            // source still toggles the stored entry.
            int index = IndexOf(desc);
            bool selected = index < 0;
            if (selected)
            {
                // A copy is stored, so later changes to the caller's descriptor do not alter the
                // selection.
                FrameDescriptor copy = new FrameDescriptor();
                copy.Copy(desc);
                _list.Add(copy);
                // A new entry is last, so its index is Count - 1. On unselect, the index reported
                // is the position the frame had before removal, and the entries after it have each
                // moved down by one.
                index = _list.Count - 1;
            }
            else
                _list.RemoveAt(index);

            // The handler receives the caller's descriptor, not the stored copy.
            if (SelectionChanged != null) SelectionChanged(index, desc, selected);
            FireChanged();
        }

        /// <summary>
        /// Unselects the frames at the given 1-based ordinals.
        /// </summary>
        public void Remove(List<int> ordinals)
        {
            // The ordinals are first turned into entries and only then removed, so one removal
            // does not shift the ordinals of the rest. Ordinals outside 1..Count are skipped. For
            // example, with 3 frames, {1, 3, 7} removes the first and third frames. Changed fires
            // even when nothing was removed, and SelectionChanged never fires here.
            List<FrameDescriptor> removed = new List<FrameDescriptor>();
            foreach (int ordinal in ordinals)
                if (ordinal >= 1 && ordinal <= _list.Count) removed.Add(_list[ordinal - 1]);
            foreach (FrameDescriptor desc in removed) _list.Remove(desc);
            FireChanged();
        }

        public void GetPicData(int index, ref FrameDescriptor desc)
        {
            // A null desc is replaced with a new descriptor, which the caller receives through
            // ref. An index outside the list makes the list indexer throw.
            if (desc == null) desc = new FrameDescriptor();
            desc.Copy(_list[index]);
        }

        /// <summary>
        /// The stored picture of a selected 3-D view, found by its id.
        /// </summary>
        public Bitmap Get3DPicture(string id)
        {
            // Only 3-D entries can match, and the first one with that id wins. When none matches,
            // the method returns null.
            FrameDescriptor desc = _list.Find(d => d.View == SliceType._3D && d.RegionID == id);
            return desc == null ? null : desc.GetPicture();
        }

        public void LoadFromXml(XmlNode node)
        {
            // The list is cleared first, so afterwards it holds only the frames in the XML.
            // SelectionChanged is not raised, only Changed, once at the end.
            _list.Clear();
            foreach (XmlNode frame in node.SelectNodes("Frame"))
            {
                FrameDescriptor desc = new FrameDescriptor();
                // If any of the four attributes is missing, .Value throws on null. An unknown view
                // name makes Enum.Parse throw, which leaves the list partly loaded and Changed not
                // raised.
                desc.View = (SliceType)Enum.Parse(typeof(SliceType), frame.Attributes["View"].Value);
                desc.FrameNumber = int.Parse(frame.Attributes["FrameNumber"].Value, System.Globalization.CultureInfo.InvariantCulture);
                desc.RegionID = frame.Attributes["RegionID"].Value;
                desc.AxialLocation = FrameDescriptor.AxialLocationFromString(frame.Attributes["AxialLocation"].Value);
                desc.Content = frame.InnerText;
                _list.Add(desc);
            }
            FireChanged();
        }

        public void WriteToXml(XmlDocument doc, XmlNode node)
        {
            // Elements are appended in selection order, and the node is not emptied first, so
            // writing twice into the same node gives each frame twice.
            foreach (FrameDescriptor desc in _list)
            {
                XmlElement frame = doc.CreateElement("Frame");
                frame.SetAttribute("View", desc.View.ToString());
                frame.SetAttribute("FrameNumber", desc.FrameNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                frame.SetAttribute("RegionID", desc.RegionID);
                frame.SetAttribute("AxialLocation", desc.AxialLocation.ToString());
                frame.InnerText = desc.Content;
                node.AppendChild(frame);
            }
        }

        private int IndexOf(FrameDescriptor desc)
        {
            return _list.FindIndex(d => d.IsEqual(desc));
        }

        private void FireChanged()
        {
            if (Changed != null) Changed();
        }
    }
}
