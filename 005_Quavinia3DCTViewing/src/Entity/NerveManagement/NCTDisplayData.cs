/*
 * Holds the state needed to draw one nerve block overlay and turns a byte mask into a colored
 * bitmap. Assigning NCTMask or changing ForeColor calls SetBitmap, which reads Transpose, Flip,
 * Transparency and the fore color, so those three must be set before the mask for them to show.
 * Assigning FrameDesc stores a copy and clears PanoramicID unless the copied view is panoramic or
 * cross-section, so PanoramicID has to be set after FrameDesc to keep its value. The remaining
 * point, extent and frame properties are plain storage for callers.
 */
using System.Drawing;
using Quavinia.Common.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;

namespace Quavinia._3DCT.Viewing.Entity.NerveManagement
{
    /// <summary>
    /// Container of data describing NCT block.
    /// </summary>
    public class NCTDisplayData
    {
        #region Private members

        FrameDescriptor _frameDesc = default(FrameDescriptor);

        string _nerveId = default(string);
        byte[,] _nctMask = default(byte[,]);
        Bitmap _nctBitmap = default(Bitmap);
        Point _nctMaskOffset = default(Point);

        PointF[] _nctPoints = default(PointF[]);
        PointF[] _nctInterpolatedPoints = default(PointF[]);
        Point[] _nctProjectionPoints = default(Point[]);
        float _nctTop = default(float);
        float _nctBottom = default(float);
        int _centralFrameNumber = default(int);
        float _crossSectionWidth = default(float);
        float _crossSectionHeight = default(float);
        bool _flip = default(bool);
        bool _transpose = default(bool);
        byte _transparency = default(byte);

        string _panoramicID = default(string);

        #endregion

        #region Public members

        /// <summary>
        /// Properties
        /// </summary>

        public string NerveID
        {
            get { return _nerveId; }
            set { _nerveId = value; }
        }

        public Bitmap NCTBitmap
        {
            get { return _nctBitmap; }
            // Only SetBitmap assigns this; it stays null until a non-null mask is given, and
            // becomes null again after a null mask.
            private set { _nctBitmap = value; }
        }

        public Point NCTMaskOffset
        {
            get { return _nctMaskOffset; }
            set { _nctMaskOffset = value; }
        }

        public PointF[] NCTPoints
        {
            get { return _nctPoints; }
            set { _nctPoints = value; }
        }

        public PointF[] NCTInterpolatedPoints
        {
            get { return _nctInterpolatedPoints; }
            set { _nctInterpolatedPoints = value; }
        }

        public Point[] NCTProjectionPoints
        {
            get { return _nctProjectionPoints; }
            set { _nctProjectionPoints = value; }
        }

        public float NCTTop
        {
            get { return _nctTop; }
            set { _nctTop = value; }
        }

        public float NCTBottom
        {
            get { return _nctBottom; }
            set { _nctBottom = value; }
        }

        public int CentralFrameNumber
        {
            get { return _centralFrameNumber; }
            set { _centralFrameNumber = value; }
        }

        public float CrossSectionWidth
        {
            get { return _crossSectionWidth; }
            set { _crossSectionWidth = value; }
        }

        public float CrossSectionHeight
        {
            get { return _crossSectionHeight; }
            set { _crossSectionHeight = value; }
        }

        public bool Flip
        {
            get { return _flip; }
            set { _flip = value; }
        }

        public bool Transpose
        {
            get { return _transpose; }
            set { _transpose = value; }
        }

        public byte Transparency 
        {
            get { return _transparency; }
            set { _transparency = value; }
        }

        // Store this because changing it causes Render() in MPRCrossView
        // which is just wasteful if nothing was relly changed.
        Color _foreColor = Color.IndianRed;
        #endregion

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public NCTDisplayData()
        {
            // Alpha 160 of 255 makes painted mask pixels partly see-through by default.
            Transparency = 160;
        }
        #endregion

        #region Properties

        public FrameDescriptor FrameDesc
        {
            get
            {
                return _frameDesc;
            }
            set
            {
                // A fresh descriptor is built even for null input, so after any assignment the
                // getter returns a non-null object separate from the assigned instance.
                _frameDesc = new FrameDescriptor();
                if (value != null)
                    _frameDesc.Copy(value);

                // The view check runs on the copy; for a null input it runs on a default
                // descriptor.
                if (!DICOMLib.StudyManager.IsPanoramic(_frameDesc.View)
                    && !DICOMLib.StudyManager.IsCrossSection(_frameDesc.View))
                    PanoramicID = "";
            }
        }
        
        public string PanoramicID
        {
            get { return _panoramicID; }
            set { _panoramicID = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set
            {
                if (_foreColor != value)
                {
                    _foreColor = value;

                    // Regenerate the bitmap.
                    SetBitmap();
                }
            }
        }

        public byte[,] NCTMask
        {
            get
            {
                return _nctMask;
            }
            set
            {
                _nctMask = value;
                // Regenerates on every assignment, including the same array or null.
                SetBitmap();
            }
        }
        #endregion

        void SetBitmap()
        {
            if (_nctMask != null)
            {
                // Dimension 1 of the mask counts as the data width and dimension 0 as the height;
                // for example, a [3,5] mask gives width 5 and height 3.
                int dataWidth = _nctMask.GetLength(1);
                int dataHeight = _nctMask.GetLength(0);

                // Transposed output swaps the bitmap size, giving 3 by 5 for that mask, to match
                // the pixel mapping below.
                if (Transpose)
                    NCTBitmap = new Bitmap(dataHeight, dataWidth);
                else
                    NCTBitmap = new Bitmap(dataWidth, dataHeight);

                int rows = _nctMask.GetLength(1);
                // Every nonzero mask cell gets this one color; zero cells leave the new bitmap's
                // pixels as they were created.
                Color c = Color.FromArgb(Transparency, _foreColor.R, _foreColor.G, _foreColor.B);
                FastBitmap fb = new FastBitmap(NCTBitmap);
                // The image stays locked for the whole loop and is unlocked after it, and every
                // SetPixel call goes through the locked FastBitmap.
                fb.LockImage();

                if (Transpose)
                {
                    // Mask cell [col, r] lands at x = col, y = r, so in a [3,5] mask cell [2,4]
                    // becomes pixel (2,4); Flip is not read in this branch.
                    for (int r = 0; r < rows; r++)
                        for (int col = 0; col < _nctMask.GetLength(0); col++)
                            if (_nctMask[col, r] != 0)
                                fb.SetPixel(col, r, c);
                }
                else
                {
                    // Mask cell [col, r] lands at x = r, y = col; with Flip, x becomes rows - 1 -
                    // r, mirroring left to right. In a [3,5] mask, cell [2,4] becomes pixel (4,2),
                    // or (0,2) when flipped.
                    for (int r = 0; r < rows; r++)
                        for (int col = 0; col < _nctMask.GetLength(0); col++)
                            if (_nctMask[col, r] != 0)
                                if (Flip)
                                    fb.SetPixel(rows - 1 - r, col, c);
                                else
                                    fb.SetPixel(r, col, c);
                }

                fb.UnlockImage();
            }
            else
            {
                // A null mask leaves no bitmap to draw.
                NCTBitmap = null;
            }
        }
    }
}
