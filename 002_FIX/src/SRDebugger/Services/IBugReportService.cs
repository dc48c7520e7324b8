/*
 * Contract for sending a bug report. Progress goes to an optional callback, and completion reports
 * a success flag with an error message.
 */
namespace SRDebugger.Services
{
    public delegate void BugReportProgressCallback(float progress);

    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);

    public interface IBugReportService
    {
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
    }
}
