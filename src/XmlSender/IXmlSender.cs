/*
 * Takes a target URI, an XML payload and any number of header strings, and returns a string.
 */
using System;

namespace AccessControl.S2.XmlSender
{
    public interface IXmlSender
    {
        string SendXml(Uri uri, string xml, params string[] headers);
    }
}
