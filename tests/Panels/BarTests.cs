/*
 * Drives the viewer's tool bar and view bar in a form and checks them from the outside. Buttons
 * are found among each bar's child controls and clicked with PerformClick. The bar's events and
 * its current-tool or current-view property are then compared with the checked state of its
 * toggles. Two tests show their bar through PanelHost.Show, so layout and click handling run as on
 * screen. The layout test only adds the bar to a form that is never shown, which proves the
 * buttons are placed without the form appearing.
 */
using System.Collections.Generic;
using System.Linq;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.UI.Panels;
using Xunit;

namespace Tests.Panels
{
    public class BarTests
    {
        [Fact]
        public void ToolBarShowsOneToggleAToolAndKeepsOneChecked()
        {
            var bar = new ToolBar { Width = 120 };
            using (PanelHost.Show(bar))
            {
                bar.AddTools(new List<Tool> { Tool.Pan, Tool.Distance, Tool.WindowLevel });
                List<ToggleButton> toggles = bar.Controls.OfType<ToggleButton>().ToList();
                // The tools become toggles in the order given, each carrying its Tool in Tag;
                // joining the enum names into one string checks count and order in a single
                // assertion.
                Assert.Equal("Pan Distance WindowLevel", string.Join(" ", toggles.Select(b => (Tool)b.Tag)));
                // The starting tool is set before subscribing, so this choice stays out of the
                // recorded changes.
                bar.CurrentTool = Tool.Pan;

                var changes = new List<Tool>();
                bar.ToolChanged += t => changes.Add(t);
                toggles[1].PerformClick();
                Assert.Equal(Tool.Distance, Assert.Single(changes));
                // Exactly one toggle stays checked: choosing Distance unchecks Pan.
                Assert.Equal(new[] { false, true, false }, toggles.Select(b => b.Checked));
                Assert.Equal(Tool.Distance, bar.CurrentTool);

                // a second click on the chosen tool keeps it and reports nothing
                toggles[1].PerformClick();
                Assert.Single(changes);
                Assert.True(toggles[1].Checked);

                // the narrow button beside window/level reports itself
                object dropDown = null;
                bar.WindowLevelDropDownClicked += o => dropDown = o;
                // Single also proves that the bar holds exactly one plain Button beside its
                // toggles.
                Button narrow = bar.Controls.OfType<Button>().Single();
                narrow.PerformClick();
                Assert.Same(narrow, dropDown);
                // The narrow button sits flush against the window/level toggle, its left edge at
                // the toggle's right edge.
                Assert.Equal(toggles[2].Right, narrow.Left);
            }
        }

        [Fact]
        public void ToolBarLaysOutItsButtonsBeforeItsFormIsShown()
        {
            using (var form = new System.Windows.Forms.Form())
            {
                var bar = new ToolBar { Width = 120 };
                form.Controls.Add(bar);
                bar.AddTools(new List<Tool> { Tool.Pan, Tool.Distance, Tool.Angle });
                List<ToggleButton> toggles = bar.Controls.OfType<ToggleButton>().ToList();
                Assert.Equal(toggles[0].Top, toggles[1].Top);
                Assert.True(toggles[1].Left > toggles[0].Right);
                // At width 120 the three toggles do not fit on one row, so Angle wraps below Pan
                // while Distance stays beside it.
                Assert.True(toggles[2].Top > toggles[0].Bottom);
                // Hiding Distance reflows the rest: Angle moves up beside Pan, and the bar's
                // height shrinks to the last visible row's bottom plus TopOffset.
                bar.SetVisible(new List<Tool> { Tool.Pan, Tool.Angle });
                Assert.Equal(toggles[0].Top, toggles[2].Top);
                Assert.Equal(toggles[2].Bottom + bar.TopOffset, bar.Height);
            }
        }

        [Fact]
        public void ViewBarReportsTheChosenView()
        {
            var bar = new ViewBar { Width = 300 };
            using (PanelHost.Show(bar))
            {
                bar.AddViews(new List<ViewType> { ViewType.MPR, ViewType.Axial, ViewType._3D });
                // The first view in the list becomes the current one without any click.
                Assert.Equal(ViewType.MPR, bar.CurrentView);
                var changes = new List<ViewType>();
                bar.ViewChanged += v => changes.Add(v);
                ToggleButton axial = bar.Controls.OfType<ToggleButton>().Single(b => (ViewType)b.Tag == ViewType.Axial);
                axial.PerformClick();
                Assert.Equal(ViewType.Axial, Assert.Single(changes));
                Assert.Equal(ViewType.Axial, bar.CurrentView);
                Assert.Single(bar.Controls.OfType<ToggleButton>(), b => b.Checked);

                // set away and back through the property: still one button checked, the view's
                bar.CurrentView = ViewType.MPR;
                bar.CurrentView = ViewType.Axial;
                // This checks which toggle is checked through its Tag, not only that there is one.
                Assert.Equal(ViewType.Axial, (ViewType)Assert.Single(bar.Controls.OfType<ToggleButton>(), b => b.Checked).Tag);
            }
        }
    }
}
