/*
 * Life cycle of a region: completed, or being created, edited or moved.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public enum RegionState
    {
        Completed,
        Creating,
        Editing,
        Moving
    }
}
