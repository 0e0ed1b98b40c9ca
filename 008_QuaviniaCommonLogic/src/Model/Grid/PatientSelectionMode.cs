/*
 * Which level of the patient grid is selected, from nothing up to several studies.
 */
namespace Quavinia.Common.Logic.Model.Grid
{
    public enum PatientSelectionMode
    {
        None,
        Patient,
        Visit,
        Study,
        Studies
    }
}
