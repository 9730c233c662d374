/*
 * Exception type carrying only a caller-supplied message and no inner exception.
 */
using System;

namespace Fiberizer.Dal
{
	public class BadRequestException : Exception
	{
		public BadRequestException(string message) : base(message) { }
	}
}
