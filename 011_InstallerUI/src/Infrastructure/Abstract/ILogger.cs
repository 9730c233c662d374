/*
 * Contract for log output: plain messages, objects, named events with arguments, and state
 * snapshots with a comment.
 */
namespace InstallerUI.Infrastructure.Abstract
{
    public interface ILogger
    {
        void Log(string msg);
        void Log(object obj);
        void LogEvent(string eventName, object arguments = null);
        void LogState(string comment, object state = null);
    }
}
