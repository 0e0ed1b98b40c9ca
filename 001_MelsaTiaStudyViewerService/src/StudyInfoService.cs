/*
 * WCF service that forwards both operations to the shared RendaBexStudyFetcher.QueueMng and logs
 * GetStudy calls. GetStudy returns the object that Clone produces from the queue manager's result,
 * not that result itself, which may be the live queue entry. A null study fails at the first log
 * line.
 */
using MelsaTia.StudyViewerService.Model;
using System.Collections.Generic;

namespace MelsaTia.StudyViewerService
{
    public class StudyInfoService : IStudyInfo
    {
        public StudyInfo GetStudy(StudyInfo study)
        {
            string msg = string.Format("Get study is called: StudyId={0}, ScannerId={1}, StudyName={2}", study.StudyId, study.ScannerID, study.Name);
            Logger.Log.Info(msg);
            StudyInfo stdInfo = RendaBexStudyFetcher.QueueMng.GetStudy(study).Clone() as StudyInfo;
            // This result message logs the fields of the returned clone.
            msg = string.Format("Get study result: StudyId={0}, ScannerId={1}, StudyName={2}, LocalPath={3}", stdInfo.StudyId, stdInfo.ScannerID, stdInfo.Name, stdInfo.LocalPath);
            Logger.Log.Info(msg);
            return stdInfo;
        }

        public void OrderStudies(List<StudyInfo> stdInfoList)
        {
            RendaBexStudyFetcher.QueueMng.OrderStudies(stdInfoList);
        }
    }
}
