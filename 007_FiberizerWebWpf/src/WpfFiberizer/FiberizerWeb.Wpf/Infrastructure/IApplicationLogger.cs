/*
 * Each level takes a message template with no, one or two typed property values. Only Error
 * carries an exception, and only Information also takes a params array for more values.
 */
using System;

namespace Fiberizer.Common
{
    /// <summary>
    /// The program's log (Serilog message templates); WpfApplicationLogger writes it.
    /// </summary>
    public interface IApplicationLogger
    {
        void Error(Exception exception, string messageTemplate);
        void Error<T>(Exception exception, string messageTemplate, T propertyValue);
        void Information(string messageTemplate);
        void Information<T>(string messageTemplate, T propertyValue);
        void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1);
        /// <summary>
        /// The values fill the template's named holes in order.
        /// </summary>
        void Information(string messageTemplate, params object[] propertyValues);
        void Debug(string messageTemplate);
        void Debug<T>(string messageTemplate, T propertyValue);
        void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1);
        void Verbose(string messageTemplate);
        void Verbose<T>(string messageTemplate, T propertyValue);
        void Verbose<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1);
    }
}
