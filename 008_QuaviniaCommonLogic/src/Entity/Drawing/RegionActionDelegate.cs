/*
 * Callback that reports a region together with its current RegionState, such as Creating or
 * Moving.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void RegionActionDelegate( Region region, RegionState state );
}
