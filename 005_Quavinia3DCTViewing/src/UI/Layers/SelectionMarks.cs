/*
 * Draws short tick marks just outside the picture's top and left edges: one per entry of
 * HorizontalMarksList at that x, and one per entry of VerticalMarksList at that y, each list in
 * its own colour. The lists are held by reference, so changes the caller makes to them show on the
 * next Paint.
 */
using System.Collections.Generic;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.UI.Layers
{
        public class SelectionMarks : Layer
        {
            #region Private Members
            /// <summary>
            /// Positions in picture coordinates; a setter may store null, and Paint then skips that
            /// list.
            /// </summary>
            private List<int> _horizontalMarksList = new List<int>();
            private List<int> _verticalMarksList = new List<int>();

            private System.Drawing.Color _horizontalColor = System.Drawing.Color.Blue;
            private System.Drawing.Color _verticalColor = System.Drawing.Color.Red;
            private Size _pictureSize;
            #endregion
            #region Public Properties
            public List<int> HorizontalMarksList
            {
                get { return _horizontalMarksList; }
                set
                {
                    _horizontalMarksList = value;
                }
            }

            public List<int> VerticalMarksList
            {
                get { return _verticalMarksList; }
                set
                {
                    _verticalMarksList = value;
                }
            }

            public Size PictureSize
            {
                get { return _pictureSize; }
                set
                {
                    _pictureSize = value;
                }
            }

            public Color HorizontalColor
            {
                get { return _horizontalColor; }
                set { _horizontalColor = value; }
            }

            public Color VerticalColor
            {
                get { return _verticalColor; }
                set { _verticalColor = value; }
            }


            #endregion            
            
            #region Public Methods
	        
            public override void Paint(System.Drawing.Graphics gr, System.Drawing.Rectangle clientRectangle, PointF pan, double zoom)
	        {
                // The width is picked from zoom and then halved: up to 0.6 gives 0.5, above 0.6
                // and below 1.8 gives 1, and from 1.8 up gives 1.5.
                float lineWidth = 1;
                if (zoom > 0.6)
                {
                    if (zoom < 1.8) lineWidth = 2; else lineWidth = 3;
                }
                lineWidth /= 2;
                PointF point0, point1;
                if (_horizontalMarksList != null)
                {
                    foreach (int i in _horizontalMarksList)
                    {
                        // Each tick runs from y = -5 to y = -2 in picture coordinates, so it sits
                        // just above row 0 and is placed by GetClient with the same rectangle, pan
                        // and zoom as the picture.
                        point0 = this.GetClient(new PointF(i, -5), clientRectangle, pan, zoom);
                        point1 = this.GetClient(new PointF(i, (-2)), clientRectangle, pan, zoom);

                        using (Pen pen = new Pen(_horizontalColor, lineWidth)) gr.DrawLine(pen, point0, point1);
                    }
                }

                PointF pointY0, pointY1;
                if (_verticalMarksList != null)
                {
                    foreach (int i in _verticalMarksList)
                    {
                        // The same span on the x axis puts the vertical-list ticks just left of
                        // column 0.
                        pointY0 = this.GetClient(new PointF(-5, i), clientRectangle, pan, zoom);
                        pointY1 = this.GetClient(new PointF((-2), i), clientRectangle, pan, zoom);

                        // A new pen is made for each mark and disposed at once by the using block.
                        using (Pen pen = new Pen(_verticalColor, lineWidth)) gr.DrawLine(pen, pointY0, pointY1);
                    }
                }
            }

            #endregion
        }
}
