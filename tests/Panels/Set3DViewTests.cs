/*
 * Checks that each of the six orientation buttons of the 3-D view panel raises ButtonPressed with
 * its own letter, in click order. The buttons only come up after a mouse-enter is raised on the
 * bottom panel. Disable then hides the top panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quavinia._3DCT.Viewing.UI.Panels;
using Xunit;

namespace Tests.Panels
{
    public class Set3DViewTests
    {
        [Fact]
        public void EachOrientationButtonReportsItsLetter()
        {
            var view = new Set3DView();
            using (PanelHost.Show(view))
            {
                var pressed = new List<string>();
                view.ButtonPressed += s => pressed.Add(s);
                // the buttons come up when the mouse enters the panel
                PanelHost.Raise(PanelHost.Field<Panel>(view, "pnlBottom"), "OnMouseEnter", EventArgs.Empty);
                // DoEvents lets the panel act on the mouse-enter before any button is clicked.
                Application.DoEvents();
                foreach (string letter in new[] { "S", "I", "L", "R", "A", "P" })
                    PanelHost.Field<Button>(view, "btn" + letter).PerformClick();
                Assert.Equal(new[] { "S", "I", "L", "R", "A", "P" }, pressed);

                view.Disable();
                Assert.False(PanelHost.Field<Panel>(view, "pnlTop").Visible);
            }
        }
    }
}
