/*
 * Logging contract with five severity levels, each taking a message and an optional exception that
 * defaults to null.
 */
using System;
using System.Web;

namespace AldaBex.VPS
{
    public interface IVPSLogger
    {
        void Debug(string msg, Exception ex = null);
        void Info(string msg, Exception ex = null);
        void Warn(string msg, Exception ex = null);
        void Error(string msg, Exception ex = null);
        void Fatal(string msg, Exception ex = null);
    }
}
