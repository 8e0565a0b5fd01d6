/*
 * Exception that EasyAccessAPIProxy throws for non-success responses and unreadable bodies,
 * optionally wrapping the underlying cause.
 */
namespace AldaBex.EasyAccess
{
    using System;

    public class EasyAccessAPIException : Exception
    {
        public EasyAccessAPIException() { }
        public EasyAccessAPIException(string message) : base(message) { }
        public EasyAccessAPIException(string message, Exception innerException) : base(message, innerException) { }
    }
}
