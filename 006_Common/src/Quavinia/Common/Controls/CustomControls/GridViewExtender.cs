/*
 * The suite's data grid (grouped, bound to a list of items); see the grid of stubs/Telerik.
 */
namespace Quavinia.Common.Controls.CustomControls
{
    public class GridViewExtender : Telerik.WinControls.UI.RadGridView
    {
    }
}
