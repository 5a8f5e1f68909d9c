/*
 * Exception type that only forwards a message and inner exception.
 */
using System;

namespace CalraTo.Http.Exceptions
{
    public class NullResponseException : Exception
    {
        public NullResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
