/*
 * Exception type for Topics API failures, with the usual empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;
using System.Web;

namespace AldaBex.Topics
{
    public class TopicsAPIException : Exception
    {
        public TopicsAPIException()
        {
        }

        public TopicsAPIException(string message)
            : base(message)
        {
        }

        public TopicsAPIException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
