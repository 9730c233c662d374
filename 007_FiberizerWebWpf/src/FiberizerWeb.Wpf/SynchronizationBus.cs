/*
 * Shared hub that keeps a running, timestamped log and announces it through Rx subjects. Log
 * appends a permanent line. LogTemp keeps one progress line at the end, which the next LogTemp
 * replaces and Log or ClearLog drops. Every change pushes the full text through LogUpdatedSubject.
 * Synchronize only emits a request on ForcedFullSynchSubject for its subscribers.
 */
using System;
using System.Reactive.Subjects;
using System.Text;

namespace FiberizerWeb.Utils
{
    public class SynchronizationBus
    {
        public Subject<string> ForcedFullSynchSubject { get; } = new Subject<string>();
        public Subject<string> LogUpdatedSubject { get; } = new Subject<string>();

        private readonly StringBuilder _logsStringBuilder = new StringBuilder();
        private string _tempProgressMessage;
        /// <summary>
        /// The permanent lines, followed by the current temporary message if there is one.
        /// </summary>
        public string ResultingLog
        {
            get
            {
                if (string.IsNullOrEmpty(_tempProgressMessage))
                {
                    return _logsStringBuilder.ToString();
                }
                return _logsStringBuilder?.ToString() + _tempProgressMessage;
            }
        }

        public void Synchronize()
        {
            ForcedFullSynchSubject.OnNext("Forced synchronization");
        }

        public void ClearLog()
        {
            _logsStringBuilder.Clear();
            _tempProgressMessage = null;
            LogUpdatedSubject.OnNext(ResultingLog);
        }

        public void Log(string message)
        {
            _logsStringBuilder.AppendLine(Format(message));
            _tempProgressMessage = null;
            LogUpdatedSubject.OnNext(ResultingLog);
        }

        public void LogTemp(string message)
        {
            _tempProgressMessage = Format(message);
            LogUpdatedSubject.OnNext(ResultingLog);
        }

        private static string Format(string message)
        {
            // "T" is the current culture's long time pattern, for example 14:05:09.
            return $"{DateTime.Now:T} - {message}";
        }
    }
}
