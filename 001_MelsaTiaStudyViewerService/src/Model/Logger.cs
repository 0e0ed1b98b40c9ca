/*
 * Holds the single log4net logger, named StudyViewerServiceLog, that the service classes write to.
 */
using log4net;

namespace MelsaTia.StudyViewerService.Model
{
    public class Logger
    {
        public static readonly ILog Log = LogManager.GetLogger("StudyViewerServiceLog");
    }
}
