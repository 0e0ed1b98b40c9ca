/*
 * WCF contract: GetStudy reports whether one study is available locally, and OrderStudies asks for
 * a list of studies to be fetched.
 */
using MelsaTia.StudyViewerService.Model;
using System.Collections.Generic;
using System.ServiceModel;

namespace MelsaTia.StudyViewerService
{
    [ServiceContract]
    public interface IStudyInfo
    {
        [OperationContract]
        StudyInfo GetStudy(StudyInfo study);
        [OperationContract]
        void OrderStudies(List<StudyInfo> stdInfoList);

    }
}
