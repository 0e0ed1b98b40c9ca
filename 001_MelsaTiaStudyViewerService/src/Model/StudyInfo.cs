using System;
using System.Runtime.Serialization;

namespace MelsaTia.StudyViewerService.Model
{
    /// <summary>
    /// A study as the viewer clients ask for it over WCF and as the queue tracks its transfer.
    /// </summary>
    [DataContract]
    public class StudyInfo : ICloneable
    {
        [DataMember]
        public Guid StudyId { get; set; }
        [DataMember]
        public Guid ScannerID { get; set; }
        /// <summary>The file name, on the storage server and in the Studies folder.</summary>
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string LocalPath { get; set; }
        /// <summary>The service's own download folder; not sent to clients.</summary>
        public string LocalTempPath { get; set; }
        [DataMember]
        public bool IsAvailable { get; set; }
        [DataMember]
        public bool IsOnDemandTransfer { get; set; }
        [DataMember]
        public peTransferStatus TransferStatus { get; set; }
        [DataMember]
        public int PercentageDownloaded { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
