/*
 * Sends application logging calls to Serilog's static Log at the matching level, passing the
 * message template and property values through unchanged. Output goes wherever the static Serilog
 * logger is configured; until then, Serilog's default logger discards events.
 */
using System;
using System.Diagnostics;
using Fiberizer.Common;
using Serilog;

namespace FiberizerWeb.Infrastructure
{
    public class WpfApplicationLogger : IApplicationLogger
    {
        /// <summary>
        /// Errors pass through the Demystify extension, which rewrites the stack trace into a more
        /// readable form before logging.
        /// </summary>
        public void Error(Exception exception, string messageTemplate)
        {
            Log.Error(exception.Demystify(), messageTemplate);
        }

        /// <summary>
        /// The generic overloads call Serilog's matching generic overloads, which avoid building an
        /// object array for one or two values.
        /// </summary>
        public void Error<T>(Exception exception, string messageTemplate, T propertyValue)
        {
            Log.Error(exception.Demystify(), messageTemplate, propertyValue);
        }

        public void Information(string messageTemplate)
        {
            Log.Information(messageTemplate);
        }

        public void Information<T>(string messageTemplate, T propertyValue)
        {
            Log.Information(messageTemplate, propertyValue);
        }

        public void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
        {
            Log.Information(messageTemplate, propertyValue0, propertyValue1);
        }

        /// <summary>
        /// The values fill the template's properties in order.
        /// </summary>
        public void Information(string messageTemplate, params object[] propertyValues)
        {
            Log.Information(messageTemplate, propertyValues);
        }

        public void Debug(string messageTemplate)
        {
            Log.Debug(messageTemplate);
        }

        public void Debug<T>(string messageTemplate, T propertyValue)
        {
            Log.Debug(messageTemplate, propertyValue);
        }

        public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
        {
            Log.Debug(messageTemplate, propertyValue0, propertyValue1);
        }

        public void Verbose(string messageTemplate)
        {
            Log.Verbose(messageTemplate);
        }

        public void Verbose<T>(string messageTemplate, T propertyValue)
        {
            Log.Verbose(messageTemplate, propertyValue);
        }

        public void Verbose<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1)
        {
            Log.Verbose(messageTemplate, propertyValue0, propertyValue1);
        }
    }
}
