/*
 * A visit of a patient.
 */
namespace Quavinia.Common.Logic.Entity
{
    public class Visit
    {
        #region Properties
        public Patient Patient { get; set; }
        #endregion
    }
}
