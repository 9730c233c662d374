/*
 * Writes to the Burn engine's log at the Standard level. Strings go in as they are, and objects go
 * through the ToJson extension. LogEvent and LogState add ": " and the JSON after their label only
 * when an argument is given.
 */
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Infrastructure.Helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Infrastructure
{
    // Writes into the bundle's log (Burn's log file); objects as JSON.
    public class Logger : ILogger
    {
        private readonly Engine _engine;

        public Logger(Engine engine)
        {
            _engine = engine;
        }

        public void Log(string msg)
        {
            _engine.Log(LogLevel.Standard, msg);
        }

        public void Log(object obj)
        {
            Log(obj.ToJson());
        }

        public void LogEvent(string eventName, object arguments = null)
        {
            // With arguments null only the name is written, e.g. "Start" rather than "Start:
            // {...}".
            Log(arguments == null ? eventName : $"{eventName}: {arguments.ToJson()}");
        }

        public void LogState(string comment, object state = null)
        {
            Log(state == null ? comment : $"{comment}: {state.ToJson()}");
        }
    }
}
