/*
 * A row of the Study table: the study file of a patient's visit with its describing data.
 * IsFake marks a placeholder study that the patient grid shows but that can't be exported or
 * deleted.
 */
using System;
using System.IO;
using DICOMLib;

namespace Quavinia.Common.Logic.Entity
{
    public class Study
    {
        #region Properties
        public int StudyID { get; set; }

        public int VisitID { get; set; }

        public int PatientID { get; set; }

        public int ParentStudyID { get; set; }

        public DateTime StudyDate { get; set; }

        public string FileName { get; set; }

        public StudyType FileType { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }

        public string CharacteristicFrame { get; set; }

        public string Description { get; set; }

        public int OrderingDoctorID { get; set; }

        public int ReferringUserID { get; set; }

        public int AcquiredBy { get; set; }

        public string Note { get; set; }

        public int Status { get; set; }

        public string StudyUniqueID { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public DateTime? TransferDate { get; set; }

        public bool IsFake { get; set; }

        public Patient Patient { get; set; }

        /// <summary>
        /// The folder that holds the study file.
        /// </summary>
        public string StudyFolder { get; set; }

        public string FullPath
        {
            get { return Path.Combine(StudyFolder ?? string.Empty, FileName ?? string.Empty); }
        }
        #endregion
    }
}
