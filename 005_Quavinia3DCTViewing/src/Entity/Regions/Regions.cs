/*
 * Holds the regions drawn on a study and relays between them and the object that hosts the
 * collection. Add appends a region and subscribes to its events according to its runtime type.
 * Those events are raised again through this class's own events. The regions' data requests
 * (picture data, widths, rectangle, panoramic points, nerve display data, 3D conversion,
 * reconstruction status) are passed on to handlers attached here. Factory methods build regions
 * from a drawing tool or a type name, and panoramic-style regions take their initial view state
 * from DefaultViewStateNeeded. Remove deletes child regions, found by parent ID, before their
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;

using Telerik.WinControls.UI;

using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;

using Quavinia.Common.Declarations;
using Quavinia.Common.Controls.Forms;
using Quavinia.Common.Resources;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;

using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public class Regions
    {
        //Parameters
        private List<Quavinia.Common.Logic.Entity.Drawing.Region> _list = new List<Quavinia.Common.Logic.Entity.Drawing.Region>();
        private bool _addDefaultRegion = false;
        
        public Regions()
        {
        }

        //Events
        public event RegionDelegate Added;
        public event RegionDelegate Edited;
        public event RegionDelegate SelectionChanged;
        public event RegionDelegate Moved;
        public event RegionDelegate Completed;
        public event RegionDelegate Removed;
        public event RegionDelegate ColorChanged;
        public event RegionDelegate Changed;
        public event RegionDelegate NameChanged;
        public event RegionDelegate PanoramicSettingsChanged;
        /// <summary>
        /// Request-style events: the handler fills an out or ref argument, so with no handler the
        /// caller keeps its default or its own value.
        /// </summary>
        public event RegionPictureDataDelegate PictureDataNeeded;
        public event RegionPictureWidthDelegate PictureWidthNeeded;
        public event BaseDelegate Cleared;
        public event ParentRegionIDDelegate ParentRegionIDNeeded;
        public event Region3DPanoramicPointsDelegate PanoramicPointsNeeded;
        public event RegionNCTDisplayDataDelegate NerveDisplayDataNeeded;
        public event RegionsConvertPointTo3DDelegate ConvertPtTo3D;
        public event RegionDelegate ActionCompleted;
        public event RegionDelegate GoToRegion;
        public event RegionStudyTypeDelegate IsReconstructed;
        public event RegionPictureRectangleDelegate PictureRectangleNeeded;
        public event PanoramicRegionViewStateDelegate PanoramicViewStateNeeded;
        public event RegionDelegate RefreshDisplay;
        /// <summary>
        /// Fills a ViewState by ref for a given view type; used by CreateDefaultRegion and by the
        /// Panoramic, Oblique and TMJ branch of CreateRegionByTool.
        /// </summary>
        public event Declarations.VTypeViewStateNeededDelegate DefaultViewStateNeeded;
        

        /// <summary>
        /// Maps a 2D point in the frame given by desc to 3D through ConvertPtTo3D. pt3D stays null
        /// when no handler is attached, so callers must check it; nerve regions reach this through
        /// reg_ConverPtTo3D.
        /// </summary>
        public void ConvertPointTo3D(PointF pt, FrameDescriptor desc, out float[] pt3D)
        {
            pt3D = null;

            if (ConvertPtTo3D != null) ConvertPtTo3D(pt, desc, out pt3D);
        }

        //Accessors
        public List<Region> List
        {
            get { return _list; }
            // Replacing the list does not subscribe to the new regions' events; only Add wires a
            // region into the relays.
            set { _list = value; }
        }

        //Methods
        public void Clear()
        {
            // Empties the list in one step, raising Cleared instead of Removed for individual
            // regions.
            _list.Clear();

            if(Cleared != null) Cleared();
        }

        /// <summary>
        /// Plain stored flag; setting it has no side effects in this class.
        /// </summary>
        public bool AddDefaultRegion
        {
            get
            {
                return _addDefaultRegion;
            }
            set
            {
                _addDefaultRegion = value;
            }
        }

        /// <summary>
        /// Builds a six-point panoramic curve, placed in pixel coordinates of a width x height
        /// image, adds it and finalizes it. Returns null when the study is not reconstructed,
        /// including when IsReconstructed has no handler and isReconstructed stays false.
        /// </summary>
        public Region CreateDefaultRegion(int width, int height, SizeF pixelSize)
        {
            //start with Panoramic

            bool isReconstructed = false;

            if (IsReconstructed != null)
                IsReconstructed(out isReconstructed);

            if (!isReconstructed)
                return null;

            // Points are fractions of the image size, mirrored about the vertical centre line,
            // high in the middle and low at both ends. For a 200 x 200 image: (50,150), (70,70),
            // (90,40), (110,40), (130,70), (150,150).
            Point[] regionPoints = new Point[6];

            regionPoints[0] = new Point((int)(0.25 * width), (int)(0.75 * height));
            regionPoints[1] = new Point((int)(0.35 * width), (int)(0.35 * height));
            regionPoints[2] = new Point((int)(0.45 * width), (int)(0.2 * height));
            regionPoints[3] = new Point((int)(0.55 * width), (int)(0.2 * height));
            regionPoints[4] = new Point((int)(0.65 * width), (int)(0.35 * height));
            regionPoints[5] = new Point((int)(0.75 * width), (int)(0.75 * height));

            // initial frame descriptor for the Panoramic curve

            FrameDescriptor desc = new FrameDescriptor();

            desc.View = SliceType.Axial; // Panoramic curve is for axial only
            // Anchors the curve to frame number 1 of the axial view.
            desc.FrameNumber = 1;
            
            // initial panoramic setting states

            ViewState vState = new ViewState();
            // Starts as a cross-section state with an empty CSViewState, so
            // SetPanoramicDefaultSettings still gets a state when DefaultViewStateNeeded has no
            // handler.
            vState.VType = ViewType.CrossSection;
            vState.csViewState = new CSViewState();

            if (DefaultViewStateNeeded != null)
            {
                // The handler may replace vState completely, since it is passed by ref.
                DefaultViewStateNeeded(ViewType.CrossSection, ref vState);
            }
            
            // create the Panoramic

            Panoramic reg = new Panoramic(regionPoints[0], regionPoints[0], desc, pixelSize);

            // The constructor received only the first point as both start and end; the full
            // six-point curve is assigned here.
            reg.Points = regionPoints;
            reg.Name = reg.Type;
            reg.Visible = true;
            
            //set initial panoramic curve view state

            reg.SetPanoramicDefaultSettings(vState);

           // Add runs before FinalizePanoramicRegion, so the curve is already in the list with its
           // events relayed when finalizing happens, and Added fires before finalization.
           Add(reg);

           reg.FinalizePanoramicRegion();

           return reg;
        }
        
        /// <summary>
        /// Subscribes relay handlers by runtime type. The is-checks are independent, so a region
        /// matching several types gets every matching set. Adding the same region twice subscribes
        /// its handlers twice, and each of its events is then relayed twice.
        /// </summary>
        public void Add(Region reg)
        {
            _list.Add(reg);

            reg.SelectionChanged += new RegionDelegate(reg_SelectionChanged);
            reg.Edited += new RegionDelegate(reg_Edited);
            reg.Moved += new RegionDelegate(reg_Moved);
            reg.Completed += new RegionDelegate(reg_Completed);
            reg.ColorChanged += new RegionDelegate(reg_ColorChanged);
            reg.NameChanged += new RegionDelegate(reg_NameChanged);
            reg.ActionCompleted += new RegionDelegate(reg_ActionCompleted);
            reg.GoToRegion += new RegionDelegate(reg_GoToRegion);
            
            reg.RefreshDisplay += new RegionDelegate(reg_RefreshDisplay);
            reg.PictureRectangleNeeded += new RegionPictureRectangleDelegate(reg_PictureRectangleNeeded);

            if (reg is ShapeRegion)
            {
                ShapeRegion sr = (ShapeRegion)reg;
                sr.PictureDataNeeded += new RegionPictureDataDelegate(reg_PictureDataNeeded);
                sr.IsReconstructed += new RegionStudyTypeDelegate(reg_IsReconstructed);
                sr = null;
            }

            if (reg is TMJ)
            {
                TMJ tmj = (TMJ)reg;
                tmj.PictureWidthNeeded += new RegionPictureWidthDelegate(reg_PictureWidthNeeded);
                tmj = null;
            }

            if (reg is Region3D)
            {
                Region3D reg3D = (Region3D)reg;
                reg3D.PanoramicRegionPointsNeeded += new Region3DPanoramicPointsDelegate(reg_PanoramicPointsNeeded);
                reg3D = null;
            }

            if (reg is Nerve)
            {
                Nerve nerve = (Nerve)reg;
                nerve.NerveDisplayDataNeeded += new RegionNCTDisplayDataDelegate(reg_NerveDisplayDataNeeded);
                // Nerves share the PictureWidthNeeded relay with TMJ regions.
                nerve.PictureWidthNeeded += new RegionPictureWidthDelegate(reg_PictureWidthNeeded);
                nerve.ConverPtTo3D +=new RegionsConvertPointTo3DDelegate(reg_ConverPtTo3D);
                nerve = null;
            }

            if (reg is PanoramicRegion)
            {
                PanoramicRegion pr = (PanoramicRegion)reg;
                pr.PanoramicSettingsChanged += new RegionDelegate(reg_PanoramicSettingsChanged);
            }

            // Added fires after all subscriptions, so Added handlers can already receive relayed
            // events from the region.
            if (Added != null)
            {
                Added(reg);
            }
            
        }

        /// <summary>
        /// With no handler the region gets an all-zero Rectangle.
        /// </summary>
        void reg_PictureRectangleNeeded(out System.Drawing.Rectangle pictureRect)
        {
            pictureRect = new System.Drawing.Rectangle();

            if (PictureRectangleNeeded != null)
                PictureRectangleNeeded(out pictureRect);
        }

        /// <summary>
        /// Without a handler, regions see false and treat the study as not reconstructed.
        /// </summary>
        void reg_IsReconstructed(out bool isReconstructed)
        {
            isReconstructed = false;
            if (IsReconstructed != null)
                IsReconstructed(out isReconstructed);
        }

        /// <summary>
        /// Raises Edited first and then PanoramicSettingsChanged, so general edit listeners run
        /// before the panoramic-specific ones.
        /// </summary>
        void reg_PanoramicSettingsChanged(Region reg)
        {
            if (Edited != null) Edited(reg);
            if (PanoramicSettingsChanged != null) PanoramicSettingsChanged(reg);
        }

        /// <summary>
        /// Lets every region in list order adjust itself to the rotated study.
        /// </summary>
        public void HandleStudyRotation()
        {
            foreach(Region reg in _list)
            {
                reg.HandleStudyRotation();
            }
        }
        
        void reg_GoToRegion(Region reg)
        {
            if (GoToRegion != null) GoToRegion(reg);
        }

        void reg_ActionCompleted(Region reg)
        {
            if (ActionCompleted != null) ActionCompleted(reg);
        }

        /// <summary>
        /// Goes through ConvertPointTo3D, so the nerve receives null when ConvertPtTo3D has no
        /// handler.
        /// </summary>
        void reg_ConverPtTo3D(PointF pt, FrameDescriptor desc, out float[] pt3D)
        {
            ConvertPointTo3D(pt, desc, out pt3D);
        }

        /// <summary>
        /// nctDisplayData stays null when NerveDisplayDataNeeded has no handler.
        /// </summary>
        void reg_NerveDisplayDataNeeded(string nerveID, FrameDescriptor desc, Color foreColor, out NCTDisplayData nctDisplayData)
        {
            nctDisplayData = null;
            if (NerveDisplayDataNeeded != null)
                NerveDisplayDataNeeded(nerveID, desc, foreColor, out nctDisplayData);
            
        }

        /// <summary>
        /// Ref parameter: without a handler, the region's own array passes back unchanged.
        /// </summary>
        void reg_PanoramicPointsNeeded(Region reg, ref float[,] panoramicPts)
        {
            if (PanoramicPointsNeeded != null)
                PanoramicPointsNeeded(reg, ref panoramicPts);
        }

        /// <summary>
        /// Ref parameter: without a handler, the region's width value is left as it was.
        /// </summary>
        void reg_PictureWidthNeeded(Region reg, ref int PictureWidth)
        {
            if (PictureWidthNeeded != null)
                PictureWidthNeeded(reg, ref PictureWidth);
        }

        /// <summary>
        /// Ref parameter: without a handler, PicData is returned untouched.
        /// </summary>
        void reg_PictureDataNeeded(Region reg, ref ushort[,] PicData)
        {
            if (PictureDataNeeded != null)
                PictureDataNeeded(reg, ref PicData);
        }

        void reg_NameChanged(Region reg)
        {
            if (NameChanged != null) NameChanged(reg);
        }

        void reg_ColorChanged(Region reg)
        {
            if (ColorChanged != null) ColorChanged(reg);
        }

        /// <summary>
        /// Panoramic-type regions are finalized before any listener hears of completion. Completed
        /// is raised next, then Edited.
        /// </summary>
        void reg_Completed(Region reg)
        {
            if (reg is PanoramicRegion)
            {
                PanoramicRegion pr = (PanoramicRegion)reg;
                pr.FinalizePanoramicRegion();
            }

            if (Completed != null) Completed(reg);
            if (Edited != null) Edited(reg);
            
        }

        void reg_Moved(Region reg)
        {
            if (Moved != null) Moved(reg);
        }

        void reg_Edited(Region reg)
        {
            if (Edited != null) Edited(reg);
        }

        void reg_RefreshDisplay(Region reg)
        {
            if (RefreshDisplay != null) RefreshDisplay(reg);
        }

        void reg_SelectionChanged(Region reg)
        {
            if (SelectionChanged != null) SelectionChanged(reg);
        }

        public void RegionOnTop(Quavinia.Common.Logic.Entity.Drawing.Region reg)
        {
            if(_list.Count > 1)
            {

            }
        }

        /// <summary>
        /// Sets regToSelect first, then clears Selected on every other region, comparing with
        /// Equals. regToSelect need not be in the list, and a null argument throws at the first
        /// line.
        /// </summary>
        public void ExclusiveSelect(Quavinia.Common.Logic.Entity.Drawing.Region regToSelect)
        {
            regToSelect.Selected = true;

            foreach(Region reg in _list)
            {
                if(reg.Selected && !reg.Equals(regToSelect))
                {
                    reg.Selected = false;
                }
            }
        }

        /// <summary>
        /// Sets the same selection state on every region.
        /// </summary>
        public void SelectRegions(bool select)
        {

            foreach (Region reg in _list)
            {
                reg.Selected = select;
            }
            
        }

        /// <summary>
        /// Stops at the first selected region; an empty list gives false.
        /// </summary>
        public bool HasSelected
        {
            get
            {
                foreach (Region reg in _list)
                {
                    if (reg.Selected) return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Asks for confirmation in a localized Yes/No box and does nothing unless the answer is
        /// Yes.
        /// </summary>
        public void RemoveAll()
        {
            string sMessage = LanguageManager.GetString("ConfirmDeleteAllRegions");
            string sTitle = LanguageManager.GetString("Regions");

            DialogResult yesno = Quavinia.Common.Controls.Forms.MsgBox.Show(sMessage, sTitle, Quavinia.Common.Declarations.QuaviniaEnums.CustomButtons.YesNo, Quavinia.Common.Declarations.QuaviniaEnums.CustomIcon.Confirm);

            if(yesno == DialogResult.Yes)
            {
                // Removes from the end, one region per pass, raising Removed for each. Unlike
                // Remove, it does not search for children, since every region goes anyway.
                while (_list.Count > 0)
                {

                    int regInt = _list.Count - 1;

                    Region reg = _list.ElementAt<Region>(regInt);
                    if (reg != null)
                    {
                        _list.Remove(reg);

                        if (Removed != null) Removed(reg);
                    }
                }
            }
        }

        /// <summary>
        /// A null reg is ignored. Children are removed recursively before reg, so Removed fires
        /// bottom-up. Example: P has child L, and L has child T. Remove(P) calls Remove(L), which
        /// calls Remove(T), so Removed fires for T, then L, then P.
        /// </summary>
        public void Remove(Region reg)
        {

            if (reg == null) 
                return;

            bool delFam = true;

            // Each pass removes the first remaining child, so GetRegionByParentID finds the next
            // one; the loop ends when no region names reg as its parent.
            while (delFam)
            {
                Region childReg = GetRegionByParentID(reg.RegionID);

                if (childReg == null)
                    delFam = false;
                else
                    Remove(childReg);
            }

            _list.Remove(reg);

            if (Removed != null) Removed(reg);

        }

        /// <summary>
        /// Lower-cases name, so matching ignores case, and builds a region at the origin with the
        /// short constructors (no frame descriptor or pixel size). An unknown name gives null, and
        /// a null name throws at ToLower. The region is not added to the list.
        /// </summary>
        public static Quavinia.Common.Logic.Entity.Drawing.Region CreateRegionByName(string name)
        {
            Point pt = new Point(0, 0);
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;
            name = name.ToLower();
            switch (name)
            {
                case "rectangle":
                    reg = new RectangleRegion(pt, pt);
                    reg = (ShapeRegion)reg;
                    break;
                case "distance":
                    reg = new Distance(pt, pt);
                    break;
                case "ellipse":
                    reg = new Ellipse(pt, pt);
                    break;
                case "panoramic":
                    reg = new Panoramic(pt, pt);
                    break;
                case "oblique":
                    reg = new Oblique(pt, pt);
                    break;
                case "tmj":
                    reg = new TMJ(pt, pt);
                    break;
                case "text":
                    reg = new Text(pt, pt);
                    break;
                // Nerves take 3D coordinates, so a zeroed three-element array replaces the Point;
                // the same array is passed as both start and end.
                case "nerve":
                    float [] nervePt = new float[3];
                    nervePt[0] = 0;
                    nervePt[1] = 0;
                    nervePt[2] = 0;
                    reg = new Nerve(nervePt, nervePt);
                    break;
                case "label":
                    reg = new Label(pt, pt);
                    break;
                case "angle":
                    reg = new Angle(pt, pt);
                    break;
                case "huprofile":
                    reg = new HUProfile(pt);
                    break;
            }

            return reg;
        }

        
        /// <summary>
        /// Passes an empty parent region ID to the full overload.
        /// </summary>
        public Quavinia.Common.Logic.Entity.Drawing.Region CreateRegionByTool(Tool tool, PointF pt, FrameDescriptor desc, SizeF pixelSize)
        {
            string parentRegionID = "";
            Quavinia.Common.Logic.Entity.Drawing.Region reg = this.CreateRegionByTool(tool, pt, desc, parentRegionID, pixelSize);
            return reg;
        }
 
        /// <summary>
        /// Truncates pt to whole pixels, so (12.7, 3.9) becomes (12, 3), and creates a region whose
        /// start and end are both that point. The region is not added, so the caller must call Add.
        /// Tools without a case give null.
        /// </summary>
        public Quavinia.Common.Logic.Entity.Drawing.Region CreateRegionByTool(Tool tool, PointF pt, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;

            Point regPt = new Point((int)pt.X, (int)pt.Y);

            switch (tool)
            {
                case Tool.Rectangle:
                    reg = new RectangleRegion(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                case Tool.Distance:
                    reg = new Distance(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                case Tool.Elipse:
                    reg = new Ellipse(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                // Panoramic, Oblique and TMJ share one path: map the tool to its view type, fetch
                // that type's default view state, then build the region and apply the state. These
                // constructors receive no parentRegionID.
                case Tool.Panoramic:
                case Tool.Oblique:
                case Tool.TMJ:

                    // get curent panoramic state

                    ViewType vType = ViewType.CrossSection;

                    if (tool == Tool.Panoramic)
                    {
                        vType = ViewType.CrossSection;
                    }
                    else if (tool == Tool.Oblique)
                    {
                        vType = ViewType.Oblique;
                    }
                    else if (tool == Tool.TMJ)
                    {
                        vType = ViewType.TMJ;
                    }

                    // Empty cross-section state, used as-is when DefaultViewStateNeeded has no
                    // handler.
                    ViewState vState = new ViewState();
                    vState.csViewState = new CSViewState();

                    if (DefaultViewStateNeeded != null)
                    {
                        DefaultViewStateNeeded(vType, ref vState);
                    }
                    
                    if (tool == Tool.Panoramic)
                    {
                        reg = new Panoramic(regPt, regPt, desc, pixelSize);

                        Panoramic reg2 = (Panoramic)reg;
                        reg2.SetPanoramicDefaultSettings(vState);
                    }
                    else if (tool == Tool.Oblique)
                    {
                        reg = new Oblique(regPt, regPt, desc, pixelSize);

                        Oblique reg2 = (Oblique)reg;
                        reg2.SetPanoramicDefaultSettings(vState);
                    }
                    else if (tool == Tool.TMJ)
                    {
                        reg = new TMJ(regPt, regPt, desc, pixelSize);

                        TMJ reg2 = (TMJ)reg;
                        reg2.SetPanoramicDefaultSettings(vState);
                    }

                    break;
                case Tool.Text:
                    reg = new Text(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                case Tool.Label:
                    reg = new Label(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                case Tool.Angle:
                    reg = new Angle(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
                case Tool.HUProfile:
                    reg = new HUProfile(regPt, desc, parentRegionID, pixelSize);
                    break;

            }
            
            if (reg != null)
            {
                // The default name is the region's type string, as in CreateDefaultRegion.
                reg.Name = reg.Type;
            }

            return reg;
        }

        /// <summary>
        /// Static 3D variant: copies the first three values of pt into a new array, so later
        /// changes to the caller's array do not move the region. A pt shorter than three elements
        /// makes Array.Copy throw. Only Tool.Nerve yields a region; other tools return null.
        /// </summary>
        public static Quavinia.Common.Logic.Entity.Drawing.Region CreateRegionByTool(Tool tool, float[] pt, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;
            float[] regPt = new float[3];

            //this wrapper is in place for future use when more 3D surfaces are used/created
            //currently the nerve is the only 3D surface
            Array.Copy(pt, regPt, 3);

            switch (tool)
            {                
                case Tool.Nerve:
                    reg = new Nerve(regPt, regPt, desc, parentRegionID, pixelSize);
                    break;
            }

            if (reg != null)
            {
                reg.Name = reg.Type;
            }

            return reg;
        }

        /// <summary>
        /// Compares types ignoring case and returns the first match in list order, or null. A null
        /// type throws once the list has an entry.
        /// </summary>
        public Quavinia.Common.Logic.Entity.Drawing.Region GetRegionByType(string type)
        {
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;

            if (_list != null)
                reg = _list.Find(delegate(Quavinia.Common.Logic.Entity.Drawing.Region testReg) { return testReg.Type.ToLower() == type.ToLower(); });

            return reg;
        }

        /// <summary>
        /// Exact string comparison on RegionID; returns the first match in list order, or null when
        /// none matches.
        /// </summary>
        public Quavinia.Common.Logic.Entity.Drawing.Region GetRegionByID(string regionID)
        {
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;
            
            if(_list != null)
                reg = _list.Find(delegate(Quavinia.Common.Logic.Entity.Drawing.Region testReg) { return testReg.RegionID == regionID;});

            return reg;
        }

        /// <summary>
        /// Returns only the first region with this parent ID. Remove calls it repeatedly, and each
        /// time the previous child has already gone from the list.
        /// </summary>
        public Quavinia.Common.Logic.Entity.Drawing.Region GetRegionByParentID(string parentRegionID)
        {
            Quavinia.Common.Logic.Entity.Drawing.Region reg = null;

            if (_list != null)
                reg = _list.Find(delegate(Quavinia.Common.Logic.Entity.Drawing.Region testReg) { return testReg.ParentRegionID == parentRegionID; });

            return reg;
        }

        /// <summary>
        /// Direct children only, in list order, returned as a new list that callers can change
        /// without affecting _list.
        /// </summary>
        public List<Region> GetChildRegions(string parentRegionID)
        {
            List<Region> children = new List<Region> ();

            var items = from q in _list
                        where q.ParentRegionID == parentRegionID
                        select q;

            foreach (Region reg in items)
                children.Add(reg);

            return children;
        }

        /// <summary>
        /// Responds to event when regions no longer selected
        /// Makes sure that all regions are unselected after delete
        /// </summary>
        public void UnselectAllRegions()
        {
            // Same effect as SelectRegions(false).
            foreach (Region reg in _list)
            {
                reg.Selected = false;
            }
        }

    }
}
