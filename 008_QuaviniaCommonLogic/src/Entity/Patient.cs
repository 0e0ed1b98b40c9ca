/*
 * A patient; Sex holds the stored gender code ("M", "F" or "").
 */
using System;

namespace Quavinia.Common.Logic.Entity
{
    public class Patient
    {
        #region Properties
        public int PatientID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime DateOfBirth { get; set; }

        public string Sex { get; set; }

        /// <summary>
        /// Read-only and worked out on every get: Sex goes through Gender.GetGenderType, and the
        /// result through GetGenderDisplay, so the text follows any change to Sex.
        /// </summary>
        public string SexDisplay
        {
            get { return Gender.GetGenderDisplay(Gender.GetGenderType(Sex)); }
        }

        public string Address { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Phone { get; set; }

        public string PatientUniqueID { get; set; }
        #endregion
    }
}
