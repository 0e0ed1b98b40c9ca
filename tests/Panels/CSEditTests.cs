/*
 * Exercises the cross-section grid editor by reaching its private buttons and context menus
 * through reflection and clicking them as a user would. Choose opens a menu by clicking its
 * button, then finds the entry by its text in the menu's inner strip and clicks it. Each choice
 * should update CSViewStateDesc and raise CSViewSettingsChanged once. The second test uses the
 * presets menu to copy the current state into PredefinedSettings and remove it again, checking
 * which entries are enabled at each step.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia._3DCT.Viewing.UI.Panels;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests.Panels
{
    public class CSEditTests
    {
        /// <summary>Clicks the button that opens a menu, then the entry with the given text.</summary>
        private static void Choose(CSEdit edit, string button, string menu, string entry)
        {
            PanelHost.Field<Button>(edit, button).PerformClick();
            // The shown items live in a ContextMenuStrip kept in the ContextMenu's field _strip,
            // so two reflection steps reach it; Visible is asserted first so an entry is never
            // clicked in a menu the button failed to open.
            var shown = PanelHost.Field<System.Windows.Forms.ContextMenuStrip>(PanelHost.Field<ContextMenu>(edit, menu), "_strip");
            Assert.True(shown.Visible);
            // The entry is matched by its exact displayed text, and Single fails if none or more
            // than one item carries it.
            shown.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(i => i.Text == entry).PerformClick();
        }

        [Fact]
        public void MenusSetTheCrossSectionGrid()
        {
            var edit = new CSEdit { Width = 600 };
            using (PanelHost.Show(edit, 650, 100))
            {
                edit.PixelSize = new SizeF(0.25f, 0.25f);
                // Every starting value differs from the one the menus pick below, so each of the
                // six choices is a real change: columns 5 to 3, rows 1 to 2, thickness 1 to 0.5,
                // pitch 1 to 2, width 20 to 40, height 20 to 30.
                edit.CSViewStateDesc = new CSViewState { NumberOfColumns = 5, NumberOfRows = 1, SliceThickness = 1, SliceThicknessStep = 4, Pitch = 1, PitchStep = 4, Width = 20, Height = 20 };
                var reported = new List<CSViewState>();
                edit.CSViewSettingsChanged += state => reported.Add(state);

                Choose(edit, "btnCol", "cmColumns", "3");
                Choose(edit, "btnRow", "cmRows", "2");
                Choose(edit, "btnST", "cmST", "0.5 mm");
                Choose(edit, "btnPI", "cmPI", "2.0 mm");
                Choose(edit, "btnWidth", "cmW", "40 mm");
                Choose(edit, "btnHeight", "cmH", "30 mm");

                // One report per menu choice: six choices give six events.
                Assert.Equal(6, reported.Count);
                CSViewState cs = edit.CSViewStateDesc;
                // The last event carries the editor's own state object, not a separate one.
                Assert.Same(cs, reported.Last());
                // Besides the chosen values, the steps change as well: SliceThicknessStep goes
                // from 4 to 2 after 0.5 mm, and PitchStep from 4 to 8 after 2.0 mm.
                Assert.Equal(new object[] { 3, 2, 0.5f, 2, 2f, 8, 40f, 30f },
                    new object[] { cs.NumberOfColumns, cs.NumberOfRows, cs.SliceThickness, cs.SliceThicknessStep, cs.Pitch, cs.PitchStep, cs.Width, cs.Height });
                Assert.Equal("3", PanelHost.Field<Button>(edit, "btnCol").Text);
                Assert.Equal("40 mm", PanelHost.Field<Button>(edit, "btnWidth").Text);

                // opening a menu again checks the entry of the current value
                PanelHost.Field<Button>(edit, "btnCol").PerformClick();
                // Exactly one entry is checked, the one matching the current column count of 3.
                Assert.Equal("3", PanelHost.Field<ContextMenu>(edit, "cmColumns").Items.OfType<RadMenuItem>().Single(i => i.IsChecked).Text);
            }
        }

        [Fact]
        public void CurrentSettingsAreAddedToAndRemovedFromThePresets()
        {
            var edit = new CSEdit { Width = 600 };
            using (PanelHost.Show(edit, 650, 100))
            {
                edit.CSViewStateDesc = new CSViewState { NumberOfColumns = 4, NumberOfRows = 2, SliceThickness = 1, SliceThicknessStep = 3, Pitch = 1, PitchStep = 3, Width = 30, Height = 30 };
                var presets = PanelHost.Field<ContextMenu>(edit, "cmPresets");
                Button open = PanelHost.Field<Button>(edit, "btnPresets");

                open.PerformClick();
                RadMenuItem add = presets.Items.OfType<RadMenuItem>().Single(i => i.Text == "Add current settings to presets");
                // With no presets yet, the remove entry is disabled.
                Assert.False(presets.Items.OfType<RadMenuItem>().Single(i => i.Text.StartsWith("Remove")).Enabled);
                add.PerformClick();
                Assert.Single(edit.PredefinedSettings);
                // The stored preset is a separate object from the current state, though it holds
                // the same values.
                Assert.NotSame(edit.CSViewStateDesc, edit.PredefinedSettings[0]);
                Assert.Equal(4, edit.PredefinedSettings[0].NumberOfColumns);

                open.PerformClick();
                RadMenuItem preset = presets.Items.OfType<RadMenuItem>().First();
                // The preset text gives rows before columns, so 4 columns and 2 rows read 2 x 4,
                // followed by slice thickness, pitch, width and height.
                Assert.Equal("2 x 4, ST: 1, PI: 1, W: 30, H: 30", preset.Text);
                Assert.True(preset.IsChecked);
                // A separator follows the preset entries.
                Assert.IsType<RadMenuSeparatorItem>(presets.Items[1]);
                // Once the current state matches a preset, adding it again is disabled, and
                // removing it leaves the list empty.
                Assert.False(presets.Items.OfType<RadMenuItem>().Single(i => i.Text == "Add current settings to presets").Enabled);
                presets.Items.OfType<RadMenuItem>().Single(i => i.Text == "Remove current settings from presets").PerformClick();
                Assert.Empty(edit.PredefinedSettings);
            }
        }
    }
}
