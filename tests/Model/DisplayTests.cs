/*
 * Checks display helpers against hand-worked numbers: window/level conversions and mouse drags, a
 * 3×3 kernel decoded from text and run through the native filter on a pinned frame, and three
 * layers painted onto in-memory bitmaps and driven with built-up mouse events. Pixel reads check
 * where lines and marks land, and lambdas on the layers' events record what they report.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Xunit;

namespace Tests.Model
{
    /// <summary>
    /// Window/level and filters of the displayed frame, and the layers painted over it.
    /// </summary>
    public class DisplayTests
    {
        [Fact]
        public void WindowLevelMapsToThePictureAndFollowsTheMouse()
        {
            double offset, scaling;
            // GetWindowLevel must undo this exactly, giving back window 512 and level 200.
            WinLev.GetOffsetScaling(512, 200, 256, out offset, out scaling);
            Assert.Equal(2.0, scaling);
            Assert.Equal(28.0, offset);
            int window, level;
            WinLev.GetWindowLevel(offset, scaling, 256, out window, out level);
            Assert.Equal(512, window);
            Assert.Equal(200, level);

            // level 300, window 512: the level shows mid-grey, half a window below it black,
            // above it white
            WinLev.GetOffsetScaling(512, 300, 256, out offset, out scaling);
            // Data's first index is x, so a 3×1 array makes a picture 3 wide and 1 high; 44 is 300
            // − 256, exactly half the window below the level.
            Picture picture = new Picture { Data = new ushort[,] { { 300 }, { 44 }, { 1000 } }, Offset = offset, Scaling = scaling };
            picture.Refresh();
            Assert.Equal(new Size(3, 1), picture.Size);
            Assert.Equal(128, picture.Bitmap.GetPixel(0, 0).R);
            Assert.Equal(0, picture.Bitmap.GetPixel(1, 0).R);
            Assert.Equal(255, picture.Bitmap.GetPixel(2, 0).R);
            // GetPixelValue gives the raw stored value, not the 255 it is shown as.
            Assert.Equal(1000, picture.GetPixelValue(2, 0));

            // dragging 40 px right and 10 px up widens the window by 80 and raises the level by 5
            int w2, l2;
            WinLev.GetNextValue(512, 200, out w2, out l2, new Point(100, 100), new Point(140, 90), false);
            Assert.Equal(592, w2);
            Assert.Equal(205, l2);
            // A 100 px drag up from level 4990 would add 50, but the level stops at 5000.
            WinLev.GetNextValue(512, 4990, out w2, out l2, new Point(100, 100), new Point(100, 0), false);
            Assert.Equal(5000, l2);
        }

        [Fact]
        public void FilterIsDecodedAndAppliedToAFrame()
        {
            // a sharpening kernel: 5 at the centre, -1 at its four sides, scaling 1, offset 0
            Filter filter = new Filter { Values = "0,-1,0,-1,5,-1,0,-1,0,1,0" };
            ushort[,] mask;
            ushort filterOffset = 9;
            double filterScaling = 0;
            // Offset 9 and scaling 0 go in and come back as the string's 0 and 1, so Decode
            // overwrites both.
            filter.Decode(out mask, ref filterOffset, ref filterScaling);
            Assert.Equal(3, mask.GetLength(0));
            Assert.Equal(1.0, filterScaling);
            Assert.Equal(0, filterOffset);

            // With the kernel, the centre becomes 5×200 − 4×100 = 600, its upper neighbour 5×100 −
            // 200 − 3×100 = 0, and the diagonal (1,1) keeps 5×100 − 4×100 = 100 because the
            // kernel's corners are zero.
            ushort[,] frame = new ushort[5, 5];
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    frame[y, x] = 100;
            frame[2, 2] = 200;
            ushort min = 0, max = 0;
            // Pinning keeps both arrays at fixed addresses while the native code reads and writes
            // them; they are freed right after.
            GCHandle hFrame = GCHandle.Alloc(frame, GCHandleType.Pinned), hMask = GCHandle.Alloc(mask, GCHandleType.Pinned);
            QuaviniaDeclarations.ApplyFilter(hFrame.AddrOfPinnedObject(), 5, 5, hMask.AddrOfPinnedObject(), 3, filterOffset, filterScaling, ref min, ref max);
            hFrame.Free();
            hMask.Free();
            Assert.Equal(600, frame[2, 2]);
            Assert.Equal(0, frame[1, 2]);
            Assert.Equal(100, frame[1, 1]);
            Assert.Equal(100, frame[0, 2]);
            Assert.Equal(0, min);
            Assert.Equal(600, max);
        }

        [Fact]
        public void HairlinesPaintAndAreDragged()
        {
            Hairlines hairlines = new Hairlines
            {
                Size = new Size(100, 100), HorizontalFrames = 100, VerticalFrames = 100,
                HorizontalPosition = 50, VerticalPosition = 30, HorizontalColor = Color.Blue, VerticalColor = Color.Red
            };
            int moving = 0, moved = -1;
            hairlines.HorizontalMoving += v => moving = v;
            hairlines.HorizontalMoved += v => moved = v;
            Rectangle client = new Rectangle(0, 0, 100, 100);
            using (Bitmap bmp = new Bitmap(100, 100))
            {
                // A new Bitmap starts fully transparent, so the alpha of 0 at (80, 20) shows
                // nothing was painted off the lines.
                using (Graphics g = Graphics.FromImage(bmp)) hairlines.Paint(g, client, new PointF(0, 0), 1.0);
                // a one-pixel line on a pixel edge lands on one of its two sides
                Assert.Contains(Color.Blue.ToArgb(), new[] { bmp.GetPixel(80, 49).ToArgb(), bmp.GetPixel(80, 50).ToArgb() });
                Assert.Contains(Color.Red.ToArgb(), new[] { bmp.GetPixel(29, 80).ToArgb(), bmp.GetPixel(30, 80).ToArgb() });
                Assert.Equal(0, bmp.GetPixel(80, 20).A);
            }

            CursorPosition pos = CursorPosition.None;
            // The mouse is two pixels off the horizontal line and still counts as over it.
            Assert.True(hairlines.HandleMouseMove(MouseButtons.None, new Point(80, 52), client, new PointF(0, 0), 1.0, ref pos));
            Assert.Equal(CursorPosition.OverHorizontalHairline, pos);
            Assert.True(hairlines.HandleMouseDown(client, new MouseEventArgs(MouseButtons.Left, 1, 80, 50, 0)));
            hairlines.HandleMouseMove(MouseButtons.Left, new Point(80, 70), client, new PointF(0, 0), 1.0, ref pos);
            // Moving gets the position during the drag, and Moved gets its value only at mouse up.
            Assert.Equal(71, moving);
            hairlines.HandleMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 80, 70, 0));
            Assert.Equal(50, moved);
        }

        [Fact]
        public void RotationArrowFollowsTheDragUnlessVetoed()
        {
            RotationLayer rotation = new RotationLayer { ArrowColor = Color.Lime };
            Rectangle client = new Rectangle(0, 0, 500, 400);
            using (Bitmap bmp = new Bitmap(500, 400))
            {
                using (Graphics g = Graphics.FromImage(bmp)) rotation.Paint(g, client, new PointF(0, 0), 1.0);
                bool drawn = false;
                // Every second pixel is sampled for a strong green channel, since Lime is pure
                // green.
                for (int x = 0; x < 500 && !drawn; x += 2)
                    for (int y = 0; y < 400 && !drawn; y += 2)
                        drawn = bmp.GetPixel(x, y).G > 200;
                Assert.True(drawn);
            }

            double delta = 0;
            bool veto = true;
            int after = 0;
            // The handler gets the change in radians and blocks it while veto is true.
            rotation.BeforeAngleChanging += (double d, ref bool ok) => { delta = d; ok = !veto; };
            rotation.AfterAngleChanged += () => after++;
            // the arc is centred at (315, 200): 100 right and 100 up is 45 degrees
            MouseEventArgs drag = new MouseEventArgs(MouseButtons.Left, 1, 415, 100, 0);
            CursorPosition pos = CursorPosition.None;
            // The vetoed move still reports π/4 but leaves Angle at 0; the accepted one sets Angle
            // in degrees.
            Assert.True(rotation.HandleMouseMove(drag, client, ref pos));
            Assert.Equal(Math.PI / 4, delta, 5);
            Assert.Equal(0, rotation.Angle);
            veto = false;
            rotation.HandleMouseMove(drag, client, ref pos);
            Assert.Equal(45, rotation.Angle, 3);
            rotation.HandleMouseUp(drag, client);
            // After one vetoed move, one accepted move and the mouse up, AfterAngleChanged has
            // fired once.
            Assert.Equal(1, after);
        }

        [Fact]
        public void OverlayAsksForItsTextAndReportsClicksOnItsMarks()
        {
            Overlay overlay = new Overlay { ShowSelection = true, ShowBadFrame = true };
            string asked = null;
            // Paint raises NeedInfo, and the handler both fills in the text and records it.
            overlay.NeedInfo += (ref string info) => asked = info = "frame 3";
            overlay.CheckSelected += (out bool s) => s = true;
            int selections = 0, rejects = 0;
            overlay.SelectionClicked += () => selections++;
            overlay.BadFrameClicked += () => rejects++;
            Rectangle client = new Rectangle(0, 0, 500, 400);
            using (Bitmap bmp = new Bitmap(500, 400))
            using (Graphics g = Graphics.FromImage(bmp))
                overlay.Paint(g, client, new PointF(0, 0), 1.0);
            Assert.Equal("frame 3", asked);

            // the select mark sits in the lower right corner, the reject mark left of it
            Rectangle select = new Rectangle(client.Right - overlay.Border - overlay.Width, client.Bottom - overlay.Border - overlay.Width, overlay.Width, overlay.Width);
            Point inSelect = new Point(select.X + select.Width / 2, select.Y + select.Height / 2);
            Point inReject = new Point(inSelect.X - overlay.Width - overlay.BorderWidth, inSelect.Y);
            CursorPosition pos = CursorPosition.None;
            Assert.True(overlay.HandleMouseMove(inSelect, client, ref pos));
            Assert.Equal(CursorPosition.OverSelection, pos);
            Assert.True(overlay.HandleMouseDown(client, new MouseEventArgs(MouseButtons.Left, 1, inSelect.X, inSelect.Y, 0)));
            Assert.True(overlay.HandleMouseDown(client, new MouseEventArgs(MouseButtons.Left, 1, inReject.X, inReject.Y, 0)));
            // A click away from both marks is not handled, and neither count goes up.
            Assert.False(overlay.HandleMouseDown(client, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0)));
            Assert.Equal(1, selections);
            Assert.Equal(1, rejects);
        }
    }
}
