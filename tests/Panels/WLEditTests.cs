/*
 * Tests the window/level editor, which holds a 2-D part and a 3-D part, each a WLEditBase with
 * window and level text boxes; the 2-D part also has a palette with sliders. Values set through
 * the editor's methods must appear in the boxes. Typing followed by Return, dragging a palette
 * slider, and clicking the default button must each raise the matching events with the Window and
 * Level properties already updated. Text that is not a number is refused with a warning dialog and
 * leaves both values alone.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Resources;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia._3DCT.Viewing.UI.Panels.WLControls;
using Xunit;

namespace Tests.Panels
{
    public class WLEditTests
    {
        /// <summary>
        /// Fetches a named child control of one part by reflection.
        /// </summary>
        private static Control Box(WLEditBase part, string name) { return PanelHost.Field<Control>(part, name); }

        [Fact]
        public void WindowLevelIsShownTypedAndDragged()
        {
            var edit = new WLEdit();
            using (PanelHost.Show(edit))
            {
                var part2D = PanelHost.Field<WLEditBase>(edit, "ctlEditWL2D");
                var part3D = PanelHost.Field<WLEditBase>(edit, "ctlEditWL3D");
                edit.SetMinMax2DWL(-1000, 3000);
                edit.Set2DWindowLevel(400, 40);
                edit.Set3DWindowLevel(800, 200);
                Assert.Equal("400", Box(part2D, "txtWindow").Text);
                Assert.Equal("40", Box(part2D, "txtLevel").Text);
                Assert.Equal("800", Box(part3D, "txtWindow").Text);

                var events = new List<string>();
                // Each handler reads the editor's properties when it is raised, so every entry
                // records the values current at that moment.
                edit.WL2DChanged += () => events.Add("2D " + edit.Window2D + "/" + edit.Level2D);
                edit.WL3DChanged += () => events.Add("3D " + edit.Window3D + "/" + edit.Level3D);
                edit.WL2DChanging += () => events.Add("2D changing");
                edit.Default2DClicked += () => events.Add("2D default");

                Box(part2D, "txtWindow").Text = "500";
                // PressReturn calls the protected OnKeyDown with Return, which commits the typed
                // text.
                PanelHost.PressReturn(Box(part2D, "txtWindow"));
                Box(part3D, "txtLevel").Text = "-100";
                PanelHost.PressReturn(Box(part3D, "txtLevel"));
                // Only the typed value moves: the 2-D level stays 40 and the 3-D window stays 800,
                // and typing raises no changing event.
                Assert.Equal(new[] { "2D 500/40", "3D 800/-100" }, events);

                // dragging the right slider of the 2-D palette widens the window
                events.Clear();
                var palette = PanelHost.Field<WLPaletteEdit>(part2D, "ctlEditPal");
                var max = PanelHost.Field<PictureBox>(palette, "picSliderMax");
                // Press at x 1, move to x 21 and release there: a 20-pixel drag to the right.
                PanelHost.Raise(max, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                PanelHost.Raise(max, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 21, 1, 0));
                PanelHost.Raise(max, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 21, 1, 0));
                // The drag raises WL2DChanging first, ends with WL2DChanged carrying the new
                // values, and the window box shows the new window.
                Assert.Equal("2D changing", events[0]);
                Assert.True(edit.Window2D > 500, "window after the drag: " + edit.Window2D);
                Assert.Equal("2D " + edit.Window2D + "/" + edit.Level2D, events[events.Count - 1]);
                Assert.Equal(edit.Window2D.ToString(), Box(part2D, "txtWindow").Text);

                PanelHost.Field<Button>(part2D, "btnDefault").PerformClick();
                Assert.Equal("2D default", events[events.Count - 1]);
            }
        }

        [Fact]
        public void AnEntryThatIsNoNumberIsRefused()
        {
            var edit = new WLEdit();
            using (PanelHost.Show(edit))
            {
                var part2D = PanelHost.Field<WLEditBase>(edit, "ctlEditWL2D");
                edit.Set2DWindowLevel(400, 40);
                // The text 12a is not a number.
                Box(part2D, "txtLevel").Text = "12a";
                // The warning is modal, so its answer is arranged on a timer before Return is
                // pressed.
                var warning = PanelHost.AnswerNextDialog("btnOK");
                PanelHost.PressReturn(Box(part2D, "txtLevel"));
                Assert.Equal(LanguageManager.GetString("InvalidData") + "!", warning());
                // The refused entry changes neither value.
                Assert.Equal(400, edit.Window2D);
                Assert.Equal(40, edit.Level2D);
            }
        }
    }
}
