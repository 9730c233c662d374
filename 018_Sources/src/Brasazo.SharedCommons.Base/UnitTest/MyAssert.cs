/*
 * Asserts that an action fails with a TargetInvocationException whose inner exception is exactly
 * TException. Any other exception type escapes unchanged, and a normal return is itself reported
 * as a failure.
 */
using System;
using System.Reflection;

namespace Brasazo.SharedCommons.UnitTest
{
    public static class MyAssert
    {
        public static void TargetInvocationException<TException>(Func<Object> action)
            where TException : Exception
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                // This is an exact type comparison, so an inner exception derived from TException
                // does not pass.
                if (typeof(TException) == e.InnerException.GetType())
                    return;
                throw new Exception(
                    string.Format("Inner exception expected: {0}, actual inner exception: {1}", typeof(TException),
                        e.InnerException.GetType()));
            }
            throw new Exception(
                string.Format("Exception expected: {0}; No exception occurred", typeof(TException)));
        }
    }
}
