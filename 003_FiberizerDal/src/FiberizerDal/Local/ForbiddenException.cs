/*
 * Exception type holding just a message; it adds no fields or behaviour.
 */
using System;

namespace Fiberizer.Dal
{
	public class ForbiddenException : Exception
	{
		public ForbiddenException(string message) : base(message) { }
	}
}
