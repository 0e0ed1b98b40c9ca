/*
 * Display state of one view: its type, window/level, MIP, pan, zoom, slab thickness step and,
 * for cross-section views, the cross-section grid state.
 */
using System.Drawing;

namespace Quavinia.Common.Logic.Entity.Viewing
{
    public class ViewState
    {
        public ViewType VType = ViewType.MPR;
        public CSViewState csViewState;
        public int Window;
        public int Level;
        public bool Mip;
        public PointF Pan = new PointF(0, 0);
        public double Zoom = 1.0;
        public int SliceThicknessStep = 1;

        /// <summary>
        /// Copies every value of src; the cross-section state is copied into a new object.
        /// </summary>
        public void Copy(ViewState src)
        {
            VType = src.VType;
            Window = src.Window;
            Level = src.Level;
            Mip = src.Mip;
            Pan = src.Pan;
            Zoom = src.Zoom;
            SliceThicknessStep = src.SliceThicknessStep;
            if (src.csViewState == null)
                csViewState = null;
            else
            {
                csViewState = new CSViewState();
                csViewState.Copy(src.csViewState);
            }
        }
    }
}
