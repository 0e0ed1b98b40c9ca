/*
 * Gives the program one shared log4net logger, looked up by a fixed name.
 */
namespace Quavinia.MelsaTia.StudyViewer.Model
{
    public class Logger
    {
        private const string loggerName = "StudyViewerLog";
        /// <summary>
        /// Set once when the class is first used, then shared by all callers.
        /// </summary>
        public static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(loggerName);
    }
}
