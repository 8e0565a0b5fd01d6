/*
 * Exception type for failed calls to the Cyvovo ID API.
 */
using System;

namespace AldaBex.CyvovoID
{
    public class CyvovoIDAPIException : Exception
    {
        public CyvovoIDAPIException(){ }

        public CyvovoIDAPIException (string message) : base(message) { }
    }
}
