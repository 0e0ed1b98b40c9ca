/*
 * Holds one displayed 2D picture with its zoom, pan, frame descriptor and ordinal, and relays
 * events from an attached RegionsLayer to its own subscribers. Assigning RegLayer hooks eight
 * private handlers to the layer's events, and Refresh unhooks them and drops both the layer and
 * the picture. Most handlers only forward to the matching public event; the picture-rectangle and
 * picture-data handlers answer from this object's pan, zoom and picture. Panning is relative:
 * PrepareForMove records the start pan and each Move offsets from that record.
 */
using System;
using Quavinia;
using Quavinia.Common.Logic.Entity.Drawing;
using System.Drawing;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Quavinia._3DCT.Viewing.Entity.ORView
{
    /// <summary>
    /// OR 2d View Shape + region picture .
    /// </summary>
    public class ORPicture : IComparable
    {
        #region public event OrPicRegionPointDelegate RegionRightClicked;
        /// <summary>
        /// Backing delegate for RegionRightClicked; the explicit add/remove accessors combine into
        /// it, and it stays null until a handler subscribes, which is why the relay checks for null
        /// before invoking.
        /// </summary>
        private OrPicRegionPointDelegate RegionRightClickedhandler;
        /// <summary>
        /// On Region right click event
        /// </summary>
        public event OrPicRegionPointDelegate RegionRightClicked
        {
            add { RegionRightClickedhandler += value; }
            remove { RegionRightClickedhandler -= value; }
        }
        #endregion public event OrPicRegionPointDelegate RegionRightClicked;

        #region public event RegionDelegate RegionCompleted;
        private RegionDelegate RegionCompletedhandler;
        /// <summary>
        /// On region complete
        /// </summary>
        public event RegionDelegate RegionCompleted
        {
            add { RegionCompletedhandler += value; }
            remove { RegionCompletedhandler -= value; }
        }
        #endregion public event RegionDelegate RegionCompleted;

        #region public event RegionDelegate RegionColorChanged;
        private RegionDelegate RegionColorChangedhandler;
        /// <summary>
        /// On region color change
        /// </summary>
        public event RegionDelegate RegionColorChanged
        {
            add { RegionColorChangedhandler += value; }
            remove { RegionColorChangedhandler -= value; }
        }
        #endregion public event RegionDelegate RegionColorChanged;

        #region public event ParentRegionIDDelegate ParentRegionIDNeeded;
        /// <summary>
        /// Backing delegate for ParentRegionIDNeeded; it is invoked with a ref string so a
        /// subscriber can write the ID that goes back to the regions layer.
        /// </summary>
        private ParentRegionIDDelegate ParentRegionIDNeededhandler;
        /// <summary>
        /// On parent region id required
        /// </summary>
        public event ParentRegionIDDelegate ParentRegionIDNeeded
        {
            add { ParentRegionIDNeededhandler += value; }
            remove { ParentRegionIDNeededhandler -= value; }
        }
        #endregion public event ParentRegionIDDelegate ParentRegionIDNeeded;

        #region public event OrPicRegionLayerDeleate ChangeTextRegionCaption;
        private OrPicRegionLayerDeleate ChangeTextRegionCaptionhandler;
        /// <summary>
        /// On text region caption request
        /// </summary>
        public event OrPicRegionLayerDeleate ChangeTextRegionCaption
        {
            add { ChangeTextRegionCaptionhandler += value; }
            remove { ChangeTextRegionCaptionhandler -= value; }
        }
        #endregion public event OrPicRegionLayerDeleate ChangeTextRegionCaption;

        #region public event RegionActionDelegate RegionAction;
        private RegionActionDelegate RegionActionhandler;
        /// <summary>
        /// On region action
        /// </summary>
        public event RegionActionDelegate RegionAction
        {
            add { RegionActionhandler += value; }
            remove { RegionActionhandler -= value; }
        }
        #endregion public event RegionActionDelegate RegionAction;

        #region public event RegionPictureRectangleDelegate PictureRectangleNeeded;
        /// <summary>
        /// Backing delegate for PictureRectangleNeeded; _regLayer_PictureRectangleNeeded answers
        /// the layer itself and does not invoke it.
        /// </summary>
        private RegionPictureRectangleDelegate PictureRectangleNeededhandler;
        /// <summary>
        /// On picture rectangle required
        /// </summary>
        public event RegionPictureRectangleDelegate PictureRectangleNeeded
        {
            add { PictureRectangleNeededhandler += value; }
            remove { PictureRectangleNeededhandler -= value; }
        }
        #endregion public event RegionPictureRectangleDelegate PictureRectangleNeeded;

        /// <summary>
        /// Plain flag with no logic of its own; nothing in this class sets or reads it internally.
        /// </summary>
        private bool _positionIsSet = false;
        /// <summary>
        /// is the picture position set
        /// </summary>
        public bool PositionIsSet
        {
            get { return _positionIsSet; }
            set { _positionIsSet = value; }
        }

        private Picture _picture = null;
        /// <summary>
        /// The picture of the ORpicture
        /// </summary>
        public Picture Picture
        {
            get { return _picture; }
            set { _picture = value; }
        }

        private FrameDescriptor _frameDesc = new FrameDescriptor();
        /// <summary>
        /// The frameDescriptor of this ORpicture
        /// </summary>
        public FrameDescriptor FrameDesc
        {
            get { return _frameDesc; }
            set 
            {
                // The setter does not keep the caller's reference: it creates a new descriptor and
                // calls Copy from the value, and a null value leaves a default-constructed
                // descriptor rather than null.
                _frameDesc = new FrameDescriptor();
                if (value != null)
                    _frameDesc.Copy(value);
            }
        }

        /// <summary>
        /// Used as the sort key by CompareTo.
        /// </summary>
        private int _ordinalNumber = 1;
        /// <summary>
        /// Ordinal number of this ORpicture
        /// </summary>
        public int OrdinalNumber
        {
            get { return _ordinalNumber; }
            set { _ordinalNumber = value; }
        }

        /// <summary>
        /// Scale factor applied to the picture size when the layer asks for the picture rectangle;
        /// 1.0 means unscaled.
        /// </summary>
        private double _zoom = 1.0;
        /// <summary>
        /// Zoom for picture
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }

        private Point _pan = new Point(0, 0);
        /// <summary>
        /// Pan value recorded by PrepareForMove; Move measures its offset from this point, not from
        /// the current pan.
        /// </summary>
        private Point _panStart = new Point(0, 0);
        /// <summary>
        /// Pan for picture
        /// </summary>
        public Point Pan
        {
            get { return _pan; }
            set { _pan = value; }
        }

        /// <summary>
        /// Move picture
        /// </summary>
        /// <param name="offset"></param>
        public void Move(Point offset)
        {
            // Offsets are absolute from the recorded start, so repeated drag updates do not
            // accumulate: start (10,10) with offsets (5,0) then (8,0) ends at (18,10), not
            // (23,10).
            _pan = new Point(_panStart.X + offset.X, _panStart.Y + offset.Y);
        }

        /// <summary>
        /// Prepare for picture move
        /// </summary>
        public void PrepareForMove()
        {
            // Must be called once before a series of Move calls, otherwise moves are measured from
            // the last recorded start, which is (0,0) at first.
            _panStart = _pan;
        }

        /// <summary>
        /// Releasing Picture
        /// </summary>
        public void Refresh()
        {
            if (_picture != null)
            {
                // Only non-3D pictures get their Bitmap cleared.
                if (!_picture.Is3D)
                    _picture.Bitmap = null;
            }
            _picture = null;
            // The -= calls work with new delegate instances because delegates compare equal when
            // target and method match, so these remove the handlers added in the RegLayer setter.
            if (_regLayer != null)
            {
                _regLayer.RightClicked -= new RegionPointDelegate(_regLayer_RightClicked);
                _regLayer.Completed -= new RegionDelegate(_regLayer_Completed);
                _regLayer.ParentRegionIDNeeded -= new ParentRegionIDDelegate(_regLayer_ParentRegionIDNeeded);
                _regLayer.PictureDataNeeded -= new Entity.Regions.RegionPictureDataDelegate(_regLayer_PictureDataNeeded);
                _regLayer.ChangeTextRegionCaption -= new RegionDelegate(_regLayer_ChangeTextRegionCaption);
                _regLayer.ColorChanged -= new RegionDelegate(_regLayer_ColorChanged);
                _regLayer.RegionAction -= new RegionActionDelegate(_regLayer_RegionAction);
                _regLayer.PictureRectangleNeeded -= new RegionPictureRectangleDelegate(_regLayer_PictureRectangleNeeded);
            }
            // After this the object holds no picture and no layer, and the relay events stop
            // firing until RegLayer is assigned again.
            _regLayer = null;
        }

        #region IComparable Members

        #region public int CompareTo(object pic)
        /// <summary>
        /// Compare 2 ORpictures
        /// </summary>
        /// <param name="pic"></param>
        /// <returns>-1, 0, 1</returns>
        public int CompareTo(Object pic)
        {
            ORPicture orPic = (ORPicture)pic;
            // The comparison is reversed (other against this), so sorting puts higher ordinal
            // numbers first: this=1, other=2 gives 2.CompareTo(1)=1, placing this after the other.
            // The argument is cast directly to ORPicture.
            return orPic.OrdinalNumber.CompareTo(OrdinalNumber);
        }
        #endregion public int CompareTo(object pic)

        #endregion

        private Quavinia._3DCT.Viewing.UI.Layers.RegionsLayer _regLayer = null;
        /// <summary>
        /// Regions layer for ORpicture
        /// </summary>
        public Quavinia._3DCT.Viewing.UI.Layers.RegionsLayer RegLayer
        {
            get { return _regLayer; }
            set 
            {
                // The setter dereferences the value immediately to subscribe, so it expects a
                // non-null layer; each assignment adds one more set of subscriptions to the
                // assigned layer.
                _regLayer = value;
                _regLayer.RightClicked += new RegionPointDelegate(_regLayer_RightClicked);
                _regLayer.Completed += new RegionDelegate(_regLayer_Completed);
                _regLayer.ParentRegionIDNeeded += new ParentRegionIDDelegate(_regLayer_ParentRegionIDNeeded);
                _regLayer.PictureDataNeeded += new Entity.Regions.RegionPictureDataDelegate(_regLayer_PictureDataNeeded);
                _regLayer.ChangeTextRegionCaption += new RegionDelegate(_regLayer_ChangeTextRegionCaption);
                _regLayer.ColorChanged += new RegionDelegate(_regLayer_ColorChanged);
                _regLayer.RegionAction += new RegionActionDelegate(_regLayer_RegionAction);
                _regLayer.PictureRectangleNeeded += new RegionPictureRectangleDelegate(_regLayer_PictureRectangleNeeded);
            }
        }

        #region private void _regLayer_PictureRectangleNeeded(out Rectangle pictureRect)
        /// <summary>
        /// Pict rect needed
        /// </summary>
        /// <param name="pictureRect"></param>
        private void _regLayer_PictureRectangleNeeded(out Rectangle pictureRect)
        {
            // With no picture the layer receives an empty rectangle at (0,0) with zero size.
            pictureRect = new Rectangle();
            if (_picture == null)
                return;
            // The rectangle starts at the pan and has the zoomed size, truncated by the int casts:
            // pan (10,20), size 512x256, zoom 1.5 gives (10,20,768,384); zoom 0.3 on width 512
            // gives 153.6, truncated to 153.
            pictureRect = new Rectangle(new Point(_pan.X, _pan.Y), new Size((int)(_picture.Size.Width * _zoom), (int)(_picture.Size.Height * _zoom)));
        }
        #endregion private void _regLayer_PictureRectangleNeeded(out Rectangle pictureRect)

        #region private void _regLayer_RegionAction(Region reg, RegionState regAction
        /// <summary>
        /// Region action
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="regAction"></param>
        private void _regLayer_RegionAction(Region reg, RegionState regAction)
        {
            // Forwards the region and its state unchanged; with no subscriber the notification is
            // dropped.
            if (RegionActionhandler != null)
                RegionActionhandler(reg, regAction);
        }
        #endregion private void _regLayer_RegionAction(Region reg, RegionState regAction

        #region private void _regLayer_ColorChanged(Region reg)
        private void _regLayer_ColorChanged(Region reg)
        {
            if (RegionColorChangedhandler != null)
                RegionColorChangedhandler(reg);
        }
        #endregion private void _regLayer_ColorChanged(Region reg)

        #region private void _regLayer_ChangeTextRegionCaption(Region reg)
        private void _regLayer_ChangeTextRegionCaption(Region reg)
        {
            // Unlike the completed and color relays, this one also passes the regions layer so the
            // subscriber knows which layer the region belongs to.
            if (ChangeTextRegionCaptionhandler != null)
                ChangeTextRegionCaptionhandler(RegLayer, reg);
        }
        #endregion private void _regLayer_ChangeTextRegionCaption(Region reg)

        #region private void _regLayer_PictureDataNeeded(Region reg, ref ushort[,] pictureData)
        private void _regLayer_PictureDataNeeded(Region reg, ref ushort[,] pictureData)
        {
            if (_picture != null)
            {
                // Data is only supplied to regions drawn on the same view as this picture's frame
                // descriptor; regions from other views get nothing here.
                if (reg.FrameDesc.View == FrameDesc.View )
                {
                    // Only shape regions receive picture data; other region types are ignored.
                    if (reg is Entity.Regions.ShapeRegion)
                    {
                        Entity.Regions.ShapeRegion shapeReg = (Entity.Regions.ShapeRegion)reg;
                        // The data is delivered by setting PictureData on the region itself; the
                        // ref pictureData argument is not assigned.
                        shapeReg.PictureData = _picture.Data;
                        shapeReg = null;
                    }
                }
            }
        }
        #endregion private void _regLayer_PictureDataNeeded(Region reg, ref ushort[,] pictureData)

        #region private void _regLayer_RightClicked(Region reg, Point pt)
        private void _regLayer_RightClicked(Region reg, Point pt)
        {
            // Adds the regions layer as the first argument, then passes the region and the click
            // point unchanged.
            if (RegionRightClickedhandler != null)
                RegionRightClickedhandler(RegLayer, reg, pt);
        }
        #endregion private void _regLayer_RightClicked(Region reg, Point pt)

        #region private void _regLayer_Completed(Region reg)
        private void _regLayer_Completed(Region reg)
        {
            if (RegionCompletedhandler != null)
                RegionCompletedhandler(reg);
        }
        #endregion private void _regLayer_Completed(Region reg)

        #region private void _regLayer_ParentRegionIDNeeded(ref string parentRegionID)
        private void _regLayer_ParentRegionIDNeeded(ref string parentRegionID)
        {
            // The ref is passed straight through, so whatever a subscriber writes reaches the
            // layer; with no subscriber the layer's value stays as it was.
            if (ParentRegionIDNeededhandler != null)
                ParentRegionIDNeededhandler(ref parentRegionID);
        }
        #endregion private void _regLayer_ParentRegionIDNeeded(ref string parentRegionID)

    }
}
