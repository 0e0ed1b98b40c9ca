/*
 * Pairs a study with its SFTP parameters so both can pass through Thread.Start's single argument.
 */
namespace MelsaTia.StudyViewerService.Model
{
    public class StudyDownloadHolder
    {
        public StudyInfo StInfo { get; set; }
        public SFTPParameterInfo SftpParamInfo { get; set; }
    }
}
