/*
 * Exception type carrying a caller-supplied message, with no added state.
 */
using System;

namespace Fiberizer.Dal
{
	public class NotFoundIdException : Exception
	{
		public NotFoundIdException(string message) : base(message) { }
	}
}
