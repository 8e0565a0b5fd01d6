/*
 * The exception the proxies throw for configuration, HTTP and parsing failures, wrapping the
 * underlying exception where one exists.
 */
using System;

namespace AldaBex.QuadriDCM
{
    public class QuadriDCMException : Exception
    {
        public QuadriDCMException()
        {
        }

        public QuadriDCMException(string message)
            : base(message)
        {
        }

        public QuadriDCMException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
