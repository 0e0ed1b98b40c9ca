/*
 * Round-trips a ROI through its XML string to check that viewing parameters, regions of every
 * kind, frame selections, extended selections and 3D settings all survive the trip. Loading needs
 * a PixelSizeNeeded handler, because the loaded regions get their pixel size from it. A second
 * test covers Selection alone, where switching the same frame twice turns it on and then off.
 */
using System.Drawing;
using System.Linq;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.RegionOfInterest;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Xunit;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Tests.Model
{
    public class RoiTests
    {
        [Fact]
        public void ViewingStateIsWrittenToXmlAndLoadedBack()
        {
            FrameDescriptor axial = new FrameDescriptor { View = SliceType.Axial, FrameNumber = 12 };
            ROI roi = new ROI();
            roi.AddParam(RoiParams.MPRWindow, 2000);
            roi.AddParam(RoiParams.MPRAxialZoom, 1.5);
            roi.AddParam(RoiParams.CurrentView, (int)ViewType.MPR);   // as StudyView writes it

            Regions regions = roi.Regions;
            // Built with two points and then given a third, and set to grads so the unit's round
            // trip can be checked.
            Angle angle = new Angle(new Point(1, 2), new Point(3, 4), axial, "", RegionsTests.Pixel) { AngleMeasureUnit = AngleUnit.Grads };
            angle.Points = new[] { new Point(1, 2), new Point(3, 4), new Point(9, 4) };
            Text text = new Text(new Point(5, 5), new Point(50, 20), axial, "", RegionsTests.Pixel) { Caption = "implant site" };
            // Parented to the angle; after loading, the link is looked up by the angle's ID.
            Distance child = new Distance(new Point(7, 7), new Point(9, 9), axial, angle.RegionID, RegionsTests.Pixel);
            child.ForeColor = Color.FromArgb(255, 1, 2, 3);
            child.Name = "ruler";
            Panoramic pan = new Panoramic(new Point(10, 80), new Point(50, 20), axial, RegionsTests.Pixel);
            // A 3D region holding fractional coordinates; the loop below compares it through
            // Region3D.
            Nerve nerve = new Nerve(new float[] { 1.5f, 2, 3 }, new float[] { 4, 5.25f, 6 }, axial, "", RegionsTests.Pixel) { Diameter = 4 };
            // The insertion order is the order the loaded list is compared in.
            foreach (Region r in new Region[] { angle, text, child, pan, nerve }) regions.Add(r);

            roi.Selection.SwitchSelection(axial);
            // Two different frames are switched on, giving the count of 2 checked later.
            roi.Selection.SwitchSelection(new FrameDescriptor { View = SliceType.Coronal, FrameNumber = 3 });
            roi.ExtendedSelection.Get(ExtendedSelectionParams.CrossSectionTMJLeftSelection).AddRange(new[] { 2, 5 });
            roi.Params3D.Initialized = true;
            roi.Params3D.PalleteName = "Bone";
            roi.Params3D.State = new State3D { cbCount = 1310, SliceA = 0.25f, HUWindow = 400, bCube = 1 };

            ROI back = new ROI();
            // Each loaded region gets its pixel size from this handler, so it must be attached
            // before Load.
            back.PixelSizeNeeded += (out SizeF size) => size = RegionsTests.Pixel;
            back.Load(roi.GetXml());

            Assert.Equal(2000, back.GetValue(RoiParams.MPRWindow, null));
            Assert.Equal(1.5, back.GetValue(RoiParams.MPRAxialZoom, null));
            // MPRLevel was never added, so it loads back as missing.
            Assert.True(back.IsMissing(RoiParams.MPRLevel));

            Region[] loaded = back.Regions.List.ToArray();
            Assert.Equal(regions.List.Select(r => r.GetType()), loaded.Select(r => r.GetType()));
            for (int i = 0; i < loaded.Length; i++)
            {
                Region a = regions.List[i], b = loaded[i];
                Assert.Equal(a.RegionID, b.RegionID);
                Assert.Equal(a.ParentRegionID, b.ParentRegionID);
                Assert.Equal(a.Name, b.Name);
                Assert.Equal(a.ForeColor.ToArgb(), b.ForeColor.ToArgb());
                // IsEqual compares descriptors by value; the loaded ones are new objects.
                Assert.True(a.FrameDesc.IsEqual(b.FrameDesc));
                Assert.Equal(RegionsTests.Pixel, b.PixelSize);
                if (a is Region2D) Assert.Equal(((Region2D)a).Points, ((Region2D)b).Points);
                else Assert.Equal(((Region3D)a).Points, ((Region3D)b).Points);
            }
            Assert.Equal(AngleUnit.Grads, ((Angle)loaded[0]).AngleMeasureUnit);
            Assert.Equal("implant site", ((Text)loaded[1]).Caption);
            Assert.Equal(4, ((Nerve)loaded[4]).Diameter);
            Assert.Same(loaded[2], back.Regions.GetRegionByParentID(angle.RegionID));

            Assert.Equal(2, back.Selection.Count);
            Assert.True(back.Selection.IsSelected(axial));
            Assert.Equal(new[] { 2, 5 }, back.ExtendedSelection.Get(ExtendedSelectionParams.CrossSectionTMJLeftSelection));
            Assert.Equal("Bone", back.Params3D.PalleteName);
            // The State3D values are compared with Assert.Equal's equality, not by reference.
            Assert.Equal(roi.Params3D.State, back.Params3D.State);
        }

        [Fact]
        public void SelectionSwitchesFramesAndReportsIt()
        {
            Selection selection = new Selection();
            int changed = 0;
            bool lastSelected = false;
            // The third argument reports whether the frame is now selected.
            selection.SelectionChanged += (i, d, s) => lastSelected = s;
            selection.Changed += () => changed++;
            FrameDescriptor frame = new FrameDescriptor { View = SliceType.Sagittal, FrameNumber = 4 };

            selection.SwitchSelection(frame);
            Assert.True(lastSelected);
            // A new descriptor with the same view and number is found selected, so the lookup is
            // by value.
            Assert.True(selection.IsSelected(new FrameDescriptor { View = SliceType.Sagittal, FrameNumber = 4 }));
            selection.SwitchSelection(frame);
            Assert.False(lastSelected);
            Assert.Equal(0, selection.Count);
            // Changed fired on both switches, the one that selected the frame and the one that
            // cleared it.
            Assert.Equal(2, changed);
        }
    }
}
