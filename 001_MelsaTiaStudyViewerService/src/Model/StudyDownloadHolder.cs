/*
 * Pairs a study's StudyInfo with its SFTPParameterInfo in one object, exposing both through plain
 * read-write properties with no checks.
 */
namespace MelsaTia.StudyViewerService.Model
{
    internal class StudyDownloadHolder
    {
        SFTPParameterInfo sftpInfo;
        StudyInfo studyInfo;

        public StudyInfo StInfo
        {
            get { return studyInfo; }
            set { studyInfo = value; }
        }

        public SFTPParameterInfo SftpParamInfo
        {
            get { return sftpInfo; }
            set { sftpInfo = value; }
        }
    }
}
