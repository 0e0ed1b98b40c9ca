/*
 * Visit record state matching PatientStatus: zero normal, one deleted.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum VisitStatus
    {
        Default = 0,
        Deleted = 1,
    }
}
