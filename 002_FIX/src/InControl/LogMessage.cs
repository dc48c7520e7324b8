/*
 * A log entry pairing message text with an info, warning or error level.
 */
namespace InControl
{
    public enum LogMessageType
    {
        Info,
        Warning,
        Error,
    }

    public struct LogMessage
    {
        public string text;
        public LogMessageType type;
    }
}
