/*
 * Defines an exception type carrying a message and, optionally, the underlying exception that
 * caused it.
 */
using System;

namespace FendeLio
{
    public class ERException : Exception
    {
        public ERException(string message) : base(message) { }
        public ERException(string message, Exception innerException) : base(message, innerException) { }
    }
}
