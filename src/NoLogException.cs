/*
 * Exception subclass that adds nothing beyond the three usual constructors, which pass message and
 * inner exception to Exception.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Elvavex.Web
{
    public class NoLogException : Exception
    {
        public NoLogException() : base() { }
        public NoLogException(string message) : base(message) { }
        public NoLogException(string message, Exception innerException) :base(message, innerException) { }
    }
}
