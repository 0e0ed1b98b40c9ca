using System.Drawing;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Xunit;

namespace Tests.Model
{
    public class NerveTests
    {
        private static int Marked(byte[,] mask)
        {
            int n = 0;
            foreach (byte b in mask) if (b != 0) n++;
            return n;
        }

        /// <summary>
        /// A straight panoramic curve along y = 50 on the axial frames, and a nerve canal traced
        /// on its panoramic image at frame 20; the nerve manager outlines the nerve's tube on the
        /// axial frames it crosses and on the panoramic image.
        /// </summary>
        [Fact]
        public void NerveIsTracedIn3DAndMaskedOnAxialAndPanoramicFrames()
        {
            Regions regions = new Regions();
            NCTManager nct = new NCTManager();
            regions.ConvertPtTo3D += nct.ConvertPointTo3D;
            RegionsTests.Draw(RegionsTests.NewLayer(regions), Tool.Panoramic, true, new Point(10, 50), new Point(90, 50));
            Panoramic pan = (Panoramic)regions.GetRegionByType("Panoramic");
            nct.PanoramicPointsNeeded += (SliceType view, string id, out float[,] pts) => pan.GetRegionInterpolatedPoints(out pts);

            RegionsLayer panoramicLayer = RegionsTests.NewLayer(regions);
            panoramicLayer.FrameDesc.View = SliceType.Panoramic;
            panoramicLayer.FrameDesc.RegionID = pan.RegionID;
            RegionsTests.Draw(panoramicLayer, Tool.Nerve, true, new Point(10, 20), new Point(40, 20), new Point(70, 20));
            Nerve nerve = Assert.IsType<Nerve>(regions.GetRegionByType("Nerve"));
            Assert.Equal(RegionState.Completed, nerve.RegState);
            // panoramic column x is the curve's x-th point, its row the axial frame
            Assert.Equal(3, nerve.Points.GetLength(0));
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(nerve.Points[i, 0], 20 + 30 * i, 22 + 30 * i);
                Assert.Equal(50, nerve.Points[i, 1], 3);
                Assert.Equal(20, nerve.Points[i, 2]);
            }
            nerve.Diameter = 3;
            float[,] axis;
            Assert.True(nerve.GetRegionInterpolatedPoints(out axis));
            Assert.InRange(axis.GetLength(0), 59, 61);

            nct.NervePointsNeeded += (string id, out float[,] pts, out bool[] handles, out float[,] reduced, out float radius, out SizeF pixel) =>
            {
                pts = nerve.Points;
                handles = null;
                nerve.GetRegionInterpolatedPoints(out reduced);
                radius = nerve.Diameter;
                pixel = RegionsTests.Pixel;
            };
            nct.StudyDimensionNeeded += (out int n, string dimension) => n = 100;

            NCTDisplayData axial;
            nct.GetNerveDisplay(nerve.RegionID, new FrameDescriptor { View = SliceType.Axial, FrameNumber = 20 }, "", 0, 0, 0, Color.Yellow, out axial);
            Assert.True(Marked(axial.NCTMask) > 0);
            Assert.NotNull(axial.NCTBitmap);
            Assert.Equal(3, axial.NCTPoints.Length);

            NCTDisplayData away;
            nct.GetNerveDisplay(nerve.RegionID, new FrameDescriptor { View = SliceType.Axial, FrameNumber = 60 }, "", 0, 0, 0, Color.Yellow, out away);
            Assert.Null(away.NCTMask);

            NCTDisplayData panoramic;
            nct.GetNerveDisplay(nerve.RegionID, new FrameDescriptor { View = SliceType.Panoramic, RegionID = pan.RegionID }, pan.RegionID, 0, 0, 0, Color.Yellow, out panoramic);
            byte[,] mask = panoramic.NCTMask;
            Assert.Equal(100, mask.GetLength(0));
            // the outline lies a radius (3 px) above and below frame 20, within the nerve's span
            Assert.True(Marked(mask) > 0);
            for (int z = 0; z < 100; z++)
                for (int x = 0; x < mask.GetLength(1); x++)
                    if (mask[z, x] != 0) Assert.InRange(z, 16, 24);

            // a 10 mm wide cross-section 20 mm along the curve, over a 20 mm slab centred on frame
            // 20: the nerve crosses it as a ring round its middle
            nct.CurrentAxialFrameNumberNeeded += (out int frame) => frame = 20;
            nct.StudyPixelSizeNeeded += (out SizeF size) => size = RegionsTests.Pixel;
            nct.CrossSectionPointsNeeded += (SliceType view, string id, float distance, out float[,] pts) => pan.GetRegionCrossSectionPoints(out pts, distance, 10f);
            NCTDisplayData cross;
            nct.GetNerveDisplay(nerve.RegionID, new FrameDescriptor { View = SliceType.CrossSection, FrameNumber = 40, RegionID = pan.RegionID }, pan.RegionID, 20, 10f, 20f, Color.Yellow, out cross);
            // the straight curve's cross-sections are vertical lines: the nerve's points still fall on them
            Assert.Contains(cross.NCTInterpolatedPoints, p => p.X > -1000);
            mask = cross.NCTMask;
            Assert.Equal(40, mask.GetLength(0));
            Assert.True(Marked(mask) > 0);
            int middle = mask.GetLength(1) / 2;
            for (int z = 0; z < mask.GetLength(0); z++)
                for (int x = 0; x < mask.GetLength(1); x++)
                    if (mask[z, x] != 0)
                    {
                        Assert.InRange(z, 16, 24);
                        Assert.InRange(x, middle - 4, middle + 4);
                    }

            // a control point is inserted where the axial frame shows the canal, and deleted again
            regions.NerveDisplayDataNeeded += (string id, FrameDescriptor desc, Color color, out NCTDisplayData data) =>
                nct.GetNerveDisplay(id, desc, pan.RegionID, 20, 10f, 20f, color, out data);
            FrameDescriptor axialFrame = new FrameDescriptor { View = SliceType.Axial, FrameNumber = 20 };
            int edited = 0;
            regions.Edited += r => edited++;
            nerve.InsertPoint(new Point(36, 50), axialFrame);
            Assert.Equal(4, nerve.Points.GetLength(0));
            Assert.Equal(new float[] { 36, 50, 20 }, new[] { nerve.Points[1, 0], nerve.Points[1, 1], nerve.Points[1, 2] });
            Assert.Equal(1, edited);
            nct.HandleNerveRegionChange(nerve.RegionID);
            nerve.DeletePoint(new Point(36, 50), 1.0, axialFrame);
            Assert.Equal(3, nerve.Points.GetLength(0));
            Assert.Equal(2, edited);
        }
    }
}
