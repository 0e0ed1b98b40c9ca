/*
 * Patient record state stored as an integer: zero normal, one deleted.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum PatientStatus
    {
        Default = 0,
        Deleted = 1,
    }
}
