/*
 * Callback whose handler can set or replace a parent region ID through the ref string.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void ParentRegionIDDelegate( ref string parentRegionID );
}
