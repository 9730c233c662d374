/*
 * Exception type that takes only a message string, passed to the base Exception.
 */
using System;

namespace Fiberizer.Dal
{
	public class ConflictException : Exception
	{
		public ConflictException(string message) : base(message) { }
	}
}
