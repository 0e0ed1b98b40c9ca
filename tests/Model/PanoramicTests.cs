/*
 * Checks the panoramic curve tools by drawing shapes through the shared RegionsTests helpers, so
 * the same mouse path the picture view uses creates each region. A drawn arch is checked through
 * the geometry it produces: the one-pixel interpolation, the offset curves on both sides, and a
 * cross-section cut at a position given in millimetres. Further tests cover control-point edits
 * and their Edited events, settings written to XML and loaded back under a comma-decimal culture,
 * and the TMJ tool's mirrored second line. The last test replaces image building with counting
 * handlers, which shows that PanoramicManager reuses a built image until it is told the curve
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.PanoramicManagement;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Xunit;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Tests.Model
{
    /// <summary>
    /// Panoramic curves, oblique lines and TMJ lines drawn through RegionsLayer, and the images
    /// the panoramic manager builds from them.
    /// </summary>
    public class PanoramicTests
    {
        /// <summary>
        /// Symmetric about x = 100 with its apex at (100, 50); the outer segments are sqrt(40² +
        /// 80²) ≈ 89.4 pixels long and the inner ones sqrt(40² + 20²) ≈ 44.7.
        /// </summary>
        private static readonly Point[] Arch = { new Point(20, 150), new Point(60, 70), new Point(100, 50), new Point(140, 70), new Point(180, 150) };

        /// <summary>
        /// Euclidean distance between row i of a and row j of b, where column 0 holds x and column
        /// 1 holds y.
        /// </summary>
        private static double Dist(float[,] a, int i, float[,] b, int j)
        {
            return Math.Sqrt(Math.Pow(a[i, 0] - b[j, 0], 2) + Math.Pow(a[i, 1] - b[j, 1], 2));
        }

        /// <summary>
        /// The double click ends the open curve; Assert.IsType fails the test if the region found
        /// by its type name is not a Panoramic.
        /// </summary>
        private static Panoramic DrawArch(Regions regions)
        {
            RegionsTests.Draw(RegionsTests.NewLayer(regions), Tool.Panoramic, true, Arch);
            return Assert.IsType<Panoramic>(regions.GetRegionByType("Panoramic"));
        }

        [Fact]
        public void PanoramicCurveIsInterpolatedOffsetAndCutAcross()
        {
            Regions regions = new Regions();
            int completed = 0;
            // Counts completions so the test can show that the double click finishes the curve
            // exactly once.
            regions.Completed += r => completed++;
            Panoramic pan = DrawArch(regions);
            Assert.Equal(1, completed);
            // The stored control points are exactly the clicked ones; the closing double click on
            // the last point adds no duplicate.
            Assert.Equal(Arch, pan.Points);

            float[,] curve;
            Assert.True(pan.GetRegionInterpolatedPoints(out curve));
            int n = curve.GetLength(0);
            // one point a pixel along a curve longer than the polyline's 2 x (89 + 45) pixels
            Assert.InRange(n, 268, 300);
            // The final step is left out because the remainder up to the end point can be shorter
            // than a pixel.
            for (int i = 1; i < n - 1; i++) Assert.InRange(Dist(curve, i, curve, i - 1), 0.99, 1.01);
            // The curve ends on the last control point, checked as a summed x and y error.
            Assert.InRange(Math.Abs(curve[n - 1, 0] - 180) + Math.Abs(curve[n - 1, 1] - 150), 0, 0.01);
            // Because the arch is symmetric, the middle sample lands near the apex.
            Assert.InRange(Math.Abs(curve[n / 2, 0] - 100) + Math.Abs(curve[n / 2, 1] - 50), 0, 3);

            float[,] side1, side2;
            // Offset of 10 pixels: side1 and side2 lie on opposite sides of the curve, so they are
            // 20 apart, and each has one point per curve point.
            Assert.True(pan.GetPanoramicOffsetCurves(out side1, out side2, 10));
            Assert.Equal(n, side1.GetLength(0));
            for (int i = 0; i < n; i += 50)
            {
                // Precision 3 means three decimal places.
                Assert.Equal(10, Dist(side1, i, curve, i), 3);
                Assert.Equal(20, Dist(side1, i, side2, i), 3);
            }

            // a 20 mm cross-section at the middle: 40 pixels across, centred on the curve
            float[,] cross;
            // The position is in millimetres: sample index n / 2 times the 0.5 mm pixel width. A
            // width of 20 mm at 0.5 mm per pixel spans 40 pixels.
            Assert.True(pan.GetRegionCrossSectionPoints(out cross, n / 2 * RegionsTests.Pixel.Width, 20f));
            int m = cross.GetLength(0);
            Assert.InRange(Dist(cross, 0, cross, m - 1), 38, 42);
            Assert.InRange(Dist(cross, m / 2, curve, n / 2), 0, 2);
        }

        [Fact]
        public void ReconstructedStudiesStartWithADentalArch()
        {
            Regions regions = new Regions();
            // With no IsReconstructed handler, no default region is made.
            Assert.Null(regions.CreateDefaultRegion(400, 300, RegionsTests.Pixel));
            // The handler answers through its out parameter.
            regions.IsReconstructed += (out bool r) => r = true;
            Panoramic arch = Assert.IsType<Panoramic>(regions.CreateDefaultRegion(400, 300, RegionsTests.Pixel));
            // For a 400 x 300 picture, the expected points run from x = 100 to 300, a quarter to
            // three quarters of the width, and the ends sit at y = 225, three quarters of the
            // height.
            Assert.Equal(new[] { new Point(100, 225), new Point(140, 105), new Point(180, 60), new Point(220, 60), new Point(260, 105), new Point(300, 225) }, arch.Points);
            Assert.Same(arch, regions.List[0]);
            // The starting cross-section is the middle sample converted to millimetres; the
            // integer division happens before the multiply.
            Assert.Equal(arch.NumInterpolatedPoints / 2 * RegionsTests.Pixel.Width, arch.CrossSectionCurrent);
        }

        [Fact]
        public void ControlPointsAreInsertedAndDeleted()
        {
            Regions regions = new Regions();
            Panoramic pan = DrawArch(regions);
            int edited = 0;
            regions.Edited += r => edited++;
            float[,] before;
            pan.GetRegionInterpolatedPoints(out before);

            // Sample 40 lies on the first, roughly 89-pixel segment, so the truncated point should
            // be inserted between Arch[0] and Arch[1].
            Point onCurve = new Point((int)before[40, 0], (int)before[40, 1]);
            pan.InsertPoint(onCurve);
            Assert.Equal(6, pan.Points.Length);
            Assert.Equal(onCurve, pan.Points[1]);
            Assert.Equal(1, edited);
            float[,] after;
            pan.GetRegionInterpolatedPoints(out after);
            // An edit rebuilds the interpolation into a new array rather than refilling the old
            // one.
            Assert.NotSame(before, after);

            // After the insert, Arch[3] sits at index 4; removing it leaves the five points
            // checked below.
            pan.DeletePoint(Arch[3], 1.0);
            Assert.Equal(new[] { Arch[0], onCurve, Arch[1], Arch[2], Arch[4] }, pan.Points);
            Assert.Equal(2, edited);
        }

        [Fact]
        public void SettingsReloadUnderADecimalComma()
        {
            // Under de-DE the decimal separator is a comma. The fractional values below would not
            // survive a write and read that mixed cultures; the finally block restores the
            // thread's culture for other tests.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Panoramic pan = new Panoramic(Arch[0], Arch[4], new FrameDescriptor { View = SliceType.Axial }, RegionsTests.Pixel);
                pan.CrossSectionCurrent = 12.5f;
                pan.PanoramicSettings = new PanoramicSettingsDescriptor { ObliqueThickness = 2.5f };
                var doc = new System.Xml.XmlDocument();
                var node = doc.CreateElement("Region");
                pan.WriteToXml(doc, node);
                // Built empty, with only its pixel size set, so every checked value must come from
                // the XML.
                Panoramic back = new Panoramic { PixelSize = RegionsTests.Pixel };
                back.LoadFromXml(node);
                Assert.Equal(12.5f, back.CrossSectionCurrent);
                Assert.Equal(2.5f, back.PanoramicSettings.ObliqueThickness);

                // A TMJ keeps a cross-section position for each side; only the Left one is written
                // here and checked after the load.
                TMJ tmj = new TMJ(new Point(30, 40), new Point(50, 90), new FrameDescriptor { View = SliceType.Axial }, RegionsTests.Pixel);
                tmj.SetCrossSectionCurrent(12.5f, TMJPoints.Left);
                node = doc.CreateElement("Region");
                tmj.WriteToXml(doc, node);
                TMJ tmjBack = new TMJ(new Point(30, 40), new Point(50, 90), new FrameDescriptor { View = SliceType.Axial }, RegionsTests.Pixel);
                tmjBack.LoadFromXml(node);
                Assert.Equal(12.5f, tmjBack.GetCrossSectionCurrent(TMJPoints.Left));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ObliqueIsAStraightTwoPointCurveAndTmjGetsTwoLines()
        {
            Regions regions = new Regions();
            // Supplies the picture width of 200 that the TMJ tool mirrors its second line across.
            regions.PictureWidthNeeded += (Region r, ref int w) => w = 200;
            RegionsLayer layer = RegionsTests.NewLayer(regions);

            RegionsTests.Draw(layer, Tool.Oblique, false, new Point(20, 20), new Point(80, 100));
            Oblique oblique = Assert.IsType<Oblique>(regions.GetRegionByType("Oblique"));
            Assert.Equal(RegionState.Completed, oblique.RegState);
            Assert.Equal(2, oblique.Points.Length);
            // (20, 20) to (80, 100) is sqrt(60² + 80²) = 100 pixels, so about one interpolated
            // point per pixel.
            Assert.InRange(oblique.NumInterpolatedPoints, 99, 101);

            RegionsTests.Draw(layer, Tool.TMJ, false, new Point(30, 40), new Point(50, 90));
            TMJ tmj = Assert.IsType<TMJ>(regions.GetRegionByType("TMJ"));
            // the second line is the first mirrored across the picture width
            Assert.Equal(new[] { new Point(30, 40), new Point(50, 90), new Point(150, 90), new Point(170, 40) }, tmj.Points);
            // Each line is sqrt(20² + 50²) ≈ 53.9 pixels long.
            Assert.InRange(tmj.GetNumberOfInterpolatedPoints(TMJPoints.Left), 52, 56);
            Assert.InRange(tmj.GetNumberOfInterpolatedPoints(TMJPoints.Right), 52, 56);

            PanoramicSettingsDescriptor right = new PanoramicSettingsDescriptor { ObliqueThickness = 4f };
            // Setting one side's settings or cross-section must leave the other side untouched, as
            // the next three asserts check.
            tmj.SetPanoramicSettings(right, TMJPoints.Right);
            tmj.SetCrossSectionCurrent(3f, TMJPoints.Left);
            Assert.Same(right, tmj.GetPanoramicSettings(TMJPoints.Right));
            Assert.NotSame(right, tmj.GetPanoramicSettings(TMJPoints.Left));
            Assert.Equal(3f, tmj.GetCrossSectionCurrent(TMJPoints.Left));
            // each side starts at the cross-section in the middle of its line
            Assert.Equal(tmj.GetNumberOfInterpolatedPoints(TMJPoints.Right) / 2 * RegionsTests.Pixel.Width, tmj.GetCrossSectionCurrent(TMJPoints.Right));
        }

        [Fact]
        public void PanoramicManagerBuildsEachImageOnceUntilTheCurveChanges()
        {
            Regions regions = new Regions();
            Panoramic pan = DrawArch(regions);
            PanoramicManager manager = new PanoramicManager { Regions = regions };
            int panoramics = 0, sections = 0;
            // Stands in for image building: it counts calls and returns one row per curve point,
            // with 10 columns.
            manager.PanoramicFrameNeeded += (out ushort[,] data, float[,] p, float[,] o1, float[,] o2, float t, double[] m, bool orig, bool mip, out LoadFrameStatus s) =>
            {
                panoramics++;
                data = new ushort[p.GetLength(0), 10];
                s = LoadFrameStatus.OK;
            };
            // The cross-section buffer has one row per supplied point and h columns.
            manager.CrossSectionFrameNeeded += (out ushort[,] data, float[,] p, float[,] o1, float[,] o2, float t, int ax, int h, double[] m, bool orig, bool mip, out LoadFrameStatus s) =>
            {
                sections++;
                data = new ushort[p.GetLength(0), h];
                s = LoadFrameStatus.OK;
            };
            // Identity 3 x 3 rotation, row by row.
            double[] rotation = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            // Every request names this curve through RegionID, so the manager can find it and key
            // its cache.
            Func<SliceType, int, PanoramicDisplayData> request = (view, frame) => new PanoramicDisplayData
            {
                Desc = new FrameDescriptor { View = view, FrameNumber = frame, RegionID = pan.RegionID },
                RotationMatrix = rotation,
                SliceThicknessStep = 1,
                AxialFrameNumber = 30
            };

            PanoramicDisplayData first = manager.GetPanoramicDisplay(request(SliceType.Panoramic, 0));
            Assert.Equal(pan.NumInterpolatedPoints, first.PanoramicData.GetLength(0));
            // An identical second request returns the cached object, not a rebuilt one.
            Assert.Same(first, manager.GetPanoramicDisplay(request(SliceType.Panoramic, 0)));
            Assert.NotNull(manager.GetPanoramicDisplay(request(SliceType.CrossSection, 100)).PanoramicData);
            // A repeated cross-section request is also served from the cache, which leaves the
            // counters at one each.
            manager.GetPanoramicDisplay(request(SliceType.CrossSection, 100));
            Assert.Equal(1, panoramics);
            Assert.Equal(1, sections);

            pan.DeletePoint(Arch[3], 1.0);
            // The manager learns of the edit only through this call, made after the points
            // changed.
            manager.HandlePanoramicRegionChanged(pan.RegionID);
            Assert.NotSame(first, manager.GetPanoramicDisplay(request(SliceType.Panoramic, 0)));
            Assert.Equal(2, panoramics);
        }
    }
}
