/*
 * Declares the exception type for this namespace with the three usual constructors, and a logger
 * whose methods all do nothing.
 */
using System;

namespace AldaBex.VPS
{
    public class VPSException : Exception
    {
        public VPSException()
        {

        }

        public VPSException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Hands innerException to the base class, so the underlying cause stays reachable through
        /// InnerException.
        /// </summary>
        public VPSException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

      
    }

    /// <summary>
    /// Every method ignores both message and exception, so it can fill any IVPSLogger slot and
    /// produce no output.
    /// </summary>
    internal class NullLogger : IVPSLogger
    {
        public void Debug(string msg, Exception ex = null)
        {
            
        }

        public void Info(string msg, Exception ex = null)
        {
            
        }

        public void Warn(string msg, Exception ex = null)
        {
            
        }

        public void Error(string msg, Exception ex = null)
        {
            
        }

        public void Fatal(string msg, Exception ex = null)
        {
            
        }
    }
}
