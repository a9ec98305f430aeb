/*
 * An exception that keeps the raw XML involved in a failed exchange so it can be logged together
 * with the message.
 */
using System;

namespace AccessControl.S2
{
    public class NetBoxException : Exception
    {
        public NetBoxException(string message, string xml) : base(message)
        {
            Xml = xml;
        }

        public NetBoxException(string message, string xml, Exception innerException) : base(message, innerException)
        {
            Xml = xml;
        }

        public string Xml { get; set; }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Puts the XML first, or (empty) when it is null or empty, then the standard exception
            // text with its stack trace and any inner exception.
            return $"Xml: {Environment.NewLine}" +
                   $"{(string.IsNullOrEmpty(Xml) ? "(empty)" : Xml)}" +
                   $"{Environment.NewLine}" +
                   $"{base.ToString()}";
        }
    }
}
