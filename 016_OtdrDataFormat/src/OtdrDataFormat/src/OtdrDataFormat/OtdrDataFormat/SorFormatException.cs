/*
 * An Exception subclass whose only constructor takes a message.
 */
using System;

namespace Brasazo.SorExaminer.OtdrDataFormat
{
    public class SorFormatException : Exception
    {
        public SorFormatException(string message) : base(message)
        {
        }
    }
}
