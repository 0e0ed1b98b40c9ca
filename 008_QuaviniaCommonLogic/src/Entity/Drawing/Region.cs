/*
 * Base of every shape a user draws on a frame: identity (id, parent id, type, name), colour, the
 * frame it lies on, pixel size, life-cycle state, selection and visibility, the context menu it
 * offers, its events, and XML load/save. The subclasses add their points (Region2D, Region3D),
 * painting, hit tests and the Custom* hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using DICOMLib;
using Quavinia.Common.Resources;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public abstract class Region
    {
        public event RegionDelegate SelectionChanged;
        public event RegionDelegate Edited;
        public event RegionDelegate Moved;
        public event RegionDelegate Completed;
        public event RegionDelegate ColorChanged;
        public event RegionDelegate NameChanged;
        public event RegionDelegate ActionCompleted;
        public event RegionDelegate GoToRegion;
        public event RegionDelegate RefreshDisplay;
        /// <summary>
        /// Lets the owner supply the picture rectangle through an out argument;
        /// FirePictureRectangleNeeded wraps it.
        /// </summary>
        public event RegionPictureRectangleDelegate PictureRectangleNeeded;

        protected string _type = "";
        protected int _maxPoints = 2;
        /// <summary>
        /// The pen is the only store of the shape's colour: ForeColor reads and writes its Color,
        /// and LoadFromXml sets it directly.
        /// </summary>
        protected Pen _pen = new Pen(Color.Yellow, 1f);
        /// <summary>
        /// Pixel size and voxel ratio stay consistent only when set through PixelSize; writing
        /// these protected fields directly leaves the ratio stale.
        /// </summary>
        protected SizeF _pixelSize = new SizeF(Picture.OriginalPixelSize, Picture.OriginalPixelSize);
        protected SizeF _voxelSizeRatio = new SizeF(1f, 1f);
        protected Font _textFont = new Font("Arial", 10f);

        private string _name = "";
        private string _regionID = "";
        private string _parentRegionID = "";
        private bool _selected;
        private bool _visible = true;
        private bool _showControlPoints;
        private FrameDescriptor _frameDesc = new FrameDescriptor();
        /// <summary>
        /// A new shape starts as Completed and keeps that state until RegState, FireActionFinished
        /// or FireCompleted changes it.
        /// </summary>
        private RegionState _regState = RegionState.Completed;

        protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public string Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Number of points the shape takes while it is being drawn.
        /// </summary>
        public int MaxPoints
        {
            get { return _maxPoints; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // The value is always stored, but NameChanged fires only when it differs. Setting
                // "A" twice raises the event once.
                bool changed = _name != value;
                _name = value;
                if (changed && NameChanged != null) NameChanged(this);
            }
        }

        public string RegionID
        {
            get { return _regionID; }
            set { _regionID = value; }
        }

        public string ParentRegionID
        {
            get { return _parentRegionID; }
            set { _parentRegionID = value; }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // As with Name, the event fires only on a real change, so handlers that re-set
                // Selected do not loop.
                bool changed = _selected != value;
                _selected = value;
                if (changed && SelectionChanged != null) SelectionChanged(this);
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool ShowControlPoints
        {
            get { return _showControlPoints; }
            set { _showControlPoints = value; }
        }

        public Color ForeColor
        {
            get { return _pen.Color; }
            set
            {
                // Colour comparison uses Color equality, so a named colour and the same ARGB value
                // built another way count as different and raise ColorChanged.
                bool changed = _pen.Color != value;
                _pen.Color = value;
                if (changed && ColorChanged != null) ColorChanged(this);
            }
        }

        public Font TextFont
        {
            get { return _textFont; }
        }

        /// <summary>
        /// Size of one pixel in mm; the voxel ratio scales client sizes against the original pixel
        /// size the pictures are laid out with.
        /// </summary>
        public SizeF PixelSize
        {
            get { return _pixelSize; }
            set
            {
                _pixelSize = value;
                // Example: a pixel size of 0.2 × 0.4 mm gives a ratio of 0.5 × 1, so GetClient
                // halves horizontal client distances for this shape.
                _voxelSizeRatio = new SizeF(value.Width / Picture.OriginalPixelSize, value.Height / Picture.OriginalPixelSize);
            }
        }

        public FrameDescriptor FrameDesc
        {
            get { return _frameDesc; }
            set { _frameDesc = value; }
        }

        public RegionState RegState
        {
            get { return _regState; }
            set { _regState = value; }
        }

        /// <summary>
        /// Default colour of each shape type.
        /// </summary>
        public static Color GetRegionDefaultColor(string type)
        {
            // Null becomes an empty string and the match ignores case, so "Rectangle" and
            // "RECTANGLE" give the same colour. Unknown or null types fall back to yellow.
            switch ((type ?? "").ToLower())
            {
                case "rectangle": return Color.Yellow;
                case "ellipse": return Color.Orange;
                case "distance": return Color.Lime;
                case "angle": return Color.Cyan;
                case "text": return Color.White;
                case "label": return Color.White;
                case "huprofile": return Color.Magenta;
                case "panoramic": return Color.Red;
                case "oblique": return Color.DeepSkyBlue;
                case "tmj": return Color.Red;
                case "nerve": return Color.Yellow;
                default: return Color.Yellow;
            }
        }

        public void HandleStudyRotation()
        {
            CustomHandleStudyRotation();
        }

        protected virtual void CustomHandleStudyRotation()
        {
        }

        /// <summary>
        /// By default a shape shows on the frame it was drawn on.
        /// </summary>
        public virtual bool IsVisible(FrameDescriptor desc)
        {
            // The shape shows only on a frame that FrameDescriptor.IsEqual matches.
            // CustomIsVisible is checked last, so a subclass can only narrow visibility, and only
            // for a matching frame.
            return _visible && _frameDesc != null && desc != null && _frameDesc.IsEqual(desc) && CustomIsVisible(desc);
        }

        protected virtual bool CustomIsVisible(FrameDescriptor desc)
        {
            return true;
        }

        public void FireGoToRegion()
        {
            if (GoToRegion != null) GoToRegion(this);
        }

        public void FireCompleted()
        {
            // The state is set before the hook and the event, so Completed handlers already see
            // RegionState.Completed.
            _regState = RegionState.Completed;
            // The subclass drops its derived data before handlers run, so they never read values
            // computed from old points. FireEdited and FireMoved follow the same order.
            CustomSaveRegionPointsState();
            if (Completed != null) Completed(this);
        }

        public void FireRefreshDisplay()
        {
            if (RefreshDisplay != null) RefreshDisplay(this);
        }

        protected void FireEdited()
        {
            CustomSaveRegionPointsState();
            if (Edited != null) Edited(this);
        }

        protected void FireMoved()
        {
            CustomSaveRegionPointsState();
            if (Moved != null) Moved(this);
        }

        /// <summary>
        /// Ends the current mouse action: the state becomes the given one and ActionCompleted is
        /// raised.
        /// </summary>
        public void FireActionFinished(RegionState state)
        {
            // The state is stored first, so SetCustomActionCompletedRegionState can read it or
            // adjust it before ActionCompleted handlers see it.
            _regState = state;
            SetCustomActionCompletedRegionState();
            if (ActionCompleted != null) ActionCompleted(this);
        }

        protected void FirePictureRectangleNeeded(out Rectangle pictureRect)
        {
            // The out argument must be assigned, so with no subscriber the caller gets an empty
            // rectangle at (0, 0) with size 0.
            pictureRect = new Rectangle();
            if (PictureRectangleNeeded != null) PictureRectangleNeeded(out pictureRect);
        }

        protected virtual void SetCustomActionCompletedRegionState()
        {
        }

        /// <summary>
        /// Called whenever the points change, so subclasses drop what they computed from them.
        /// </summary>
        protected virtual void CustomSaveRegionPointsState()
        {
        }

        /// <summary>
        /// Remembers the points as they are now; RegionStateChanged tells whether they changed
        /// since.
        /// </summary>
        public abstract void SaveCurrentRegionState();

        public abstract bool RegionStateChanged();

        #region menu

        /// <summary>
        /// The items of the shape's context menu at a point: name, colour, visibility, go to,
        /// delete and delete all, then the items of the shape kind.
        /// </summary>
        public void MenuItems(out List<RegionMenuItem> items, Point pt, double zoom, FrameDescriptor desc)
        {
            items = new List<RegionMenuItem>();
            // The fixed items keep this order; subclass items are appended after them.
            items.Add(NewItem(RegionManagingItem.miRegionChangeName, "ChangeName", true));
            items.Add(NewItem(RegionManagingItem.miRegionChangeColor, "ChangeColor", true));
            RegionMenuItem visible = NewItem(RegionManagingItem.miRegionVisible, "Visible", true);
            visible.CheckOnClick = true;
            // The check mark reflects visibility at the moment the menu is built, and CheckOnClick
            // lets the item toggle it.
            visible.Checked = _visible;
            items.Add(visible);
            // Go to is added disabled. SetCustomGoToMenuItem runs next with the same list, so a
            // subclass can change it there.
            items.Add(NewItem(RegionManagingItem.GoToCentral, "GoToRegion", false));
            items.Add(NewItem(RegionManagingItem.miRegionDelete, "DeleteRegion", true));
            items.Add(NewItem(RegionManagingItem.miRegionDeleteAll, "DeleteAllRegions", true));
            SetCustomGoToMenuItem(items, pt, zoom, desc);
            // Both overloads are called, the one without a frame descriptor first, so a subclass
            // may override either one or both.
            SetCustomMenuItems(items, pt, zoom);
            SetCustomMenuItems(items, pt, zoom, desc);
        }

        private static RegionMenuItem NewItem(RegionManagingItem name, string captionKey, bool enabled)
        {
            RegionMenuItem item = new RegionMenuItem();
            item.ItemName = name;
            // The caption is the text LanguageManager gives for the key, not the key itself.
            item.ItemCaption = LanguageManager.GetString(captionKey);
            item.Enabled = enabled;
            return item;
        }

        protected virtual void SetCustomMenuItems(List<RegionMenuItem> items, Point pt, double zoom)
        {
        }

        protected virtual void SetCustomMenuItems(List<RegionMenuItem> items, Point pt, double zoom, FrameDescriptor desc)
        {
        }

        protected virtual void SetCustomGoToMenuItem(List<RegionMenuItem> items, Point pt, double zoom, FrameDescriptor desc)
        {
        }

        #endregion

        #region drawing helpers

        /// <summary>
        /// Side of a drawn control point in client pixels at a zoom.
        /// </summary>
        protected float GetPointWidth(double zoom)
        {
            // The point side is 6 × zoom, clamped to 4–10. Zoom 0.5 gives 3, raised to 4; zoom 1
            // gives 6; zoom 3 gives 18, cut to 10.
            return (float)Math.Max(4.0, Math.Min(10.0, 6.0 * zoom));
        }

        /// <summary>
        /// Picture point to client point: (p * zoom + pan) * voxel ratio + client origin.
        /// </summary>
        protected PointF GetClient(PointF pt, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Same mapping as Layer.GetClient but with an integer pan. Point (10, 20), zoom 2, pan
            // (5, 0), ratio (0.5, 1) and origin (100, 50) give (112.5, 90).
            float x = (float)((pt.X * zoom + pan.X) * _voxelSizeRatio.Width + clientRectangle.X);
            float y = (float)((pt.Y * zoom + pan.Y) * _voxelSizeRatio.Height + clientRectangle.Y);
            return new PointF(x, y);
        }

        protected PointF GetClient(Point pt, Rectangle clientRectangle, Point pan, double zoom)
        {
            return GetClient(new PointF(pt.X, pt.Y), clientRectangle, pan, zoom);
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the shape as attributes of the node (Type first, then name, ids, colour, frame,
        /// visibility) and its points as child elements.
        /// </summary>
        public void WriteToXml(XmlDocument doc, XmlNode node)
        {
            SetAttribute(doc, node, "Type", _type);
            SetAttribute(doc, node, "Name", _name);
            SetAttribute(doc, node, "RegionID", _regionID);
            SetAttribute(doc, node, "ParentRegionID", _parentRegionID);
            // Utility.ColorToString here pairs with Utility.StringToColor in LoadFromXml.
            SetAttribute(doc, node, "Color", Utility.ColorToString(ForeColor));
            // bool.ToString gives "True" or "False", which Convert.ToBoolean reads back on load.
            SetAttribute(doc, node, "Visible", _visible.ToString());
            // The enum name is written, and LoadFromXml reads it back with Enum.Parse, which is
            // case-sensitive and throws on an unknown name.
            SetAttribute(doc, node, "View", _frameDesc.View.ToString());
            // Invariant culture here matches the invariant int.Parse on load, so the number
            // round-trips under any culture.
            SetAttribute(doc, node, "FrameNumber", _frameDesc.FrameNumber.ToString(Invariant));
            SetAttribute(doc, node, "FrameRegionID", _frameDesc.RegionID);
            SetAttribute(doc, node, "AxialLocation", _frameDesc.AxialLocation.ToString());
            // The subclass adds its points after the base attributes, so the same node holds both.
            CustomWriteToXml(doc, node);
        }

        public void LoadFromXml(XmlNode node)
        {
            // A missing attribute keeps the current value. Assigning the fields directly, rather
            // than through the properties, raises no NameChanged or ColorChanged during a load.
            _type = Attribute(node, "Type", _type);
            _name = Attribute(node, "Name", _name);
            _regionID = Attribute(node, "RegionID", _regionID);
            _parentRegionID = Attribute(node, "ParentRegionID", _parentRegionID);
            string color = Attribute(node, "Color", null);
            if (color != null) _pen.Color = Utility.StringToColor(color);
            // A shape with no Visible attribute loads as visible.
            _visible = Convert.ToBoolean(Attribute(node, "Visible", "True"));
            // A fresh descriptor is filled and replaces the old one. A missing View keeps the new
            // descriptor's default, a missing FrameNumber becomes 0, and a missing AxialLocation
            // is read as "MPR".
            FrameDescriptor desc = new FrameDescriptor();
            desc.View = (SliceType)Enum.Parse(typeof(SliceType), Attribute(node, "View", desc.View.ToString()));
            // int.Parse throws on text that is not an integer, which ends the load before
            // _frameDesc is replaced, while the fields set above stay changed.
            desc.FrameNumber = int.Parse(Attribute(node, "FrameNumber", "0"), Invariant);
            desc.RegionID = Attribute(node, "FrameRegionID", "");
            desc.AxialLocation = FrameDescriptor.AxialLocationFromString(Attribute(node, "AxialLocation", "MPR"));
            _frameDesc = desc;
            CustomLoadFromXml(node);
            // Points are read first and derived data is cleared afterwards, so nothing computed
            // from earlier points outlives the load.
            CustomSaveRegionPointsState();
        }

        protected abstract void CustomWriteToXml(XmlDocument doc, XmlNode node);

        protected abstract void CustomLoadFromXml(XmlNode node);

        protected static void SetAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            // XmlAttributeCollection.Append replaces an attribute of the same name, so writing a
            // shape twice into one node does not duplicate its attributes.
            node.Attributes.Append(attr);
        }

        protected static string Attribute(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attr = node.Attributes[name];
            // An attribute that is present but empty returns the empty string, not the default.
            return attr == null ? defaultValue : attr.Value;
        }

        #endregion
    }
}
