/*
 * Parses XML text and turns any parse failure, including null input, into a NetBoxException that
 * keeps the raw text.
 */
using System.Xml.Linq;

namespace AccessControl.S2
{
    public static class ParseXml
    {
        public static XDocument Parse(string xml)
        {
            try
            {
                return XDocument.Parse(xml);
            }
            catch (System.Exception ex)
            {
                throw new NetBoxException("Parse error", xml, ex);
            }

        }
    }
}
