/*
 * Study record state, with the same values as PatientStatus and VisitStatus.
 */
namespace Quavinia.Common.Logic.Entity
{
    public enum StudyStatus
    {
        Default = 0,
        Deleted = 1,

    }
}
