/*
 * Builds the XML request strings for the host's API and sends nothing itself. Most commands share
 * one envelope: a NETBOX-API root with an optional sessionid attribute, and a COMMAND element
 * carrying the name, num and dateformat attributes plus a PARAMS element whose children come from
 * key/value pairs. Paged queries take a start key that the caller advances. The event-stream and
 * custom-event commands are built without a session attribute because their session travels in a
 * cookie.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AccessControl.S2
{
    public class NetBoxCommands
    {
        /// <summary>
        /// Empty, so the envelope omits the sessionid attribute.
        /// </summary>
        private const string SessionIdNotSpecified = "";

        private static KeyValuePair<string, string> Parameter(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        public NetBoxCommands()
        {
            
        }

        private string NetBoxCommand(string sessionId,
            string commandName,
            XElement[] parameters)
        {

            // XElement ignores a null child, so a blank or whitespace session id drops the
            // attribute rather than writing an empty one.
            var commands = new XElement(
                "NETBOX-API",
                    string.IsNullOrWhiteSpace(sessionId) ? null : new XAttribute("sessionid", sessionId),
                    new XElement("COMMAND",
                        new XAttribute("name", commandName),
                        new XAttribute("num", "1"),
                        new XAttribute("dateformat", "tzoffset"),
                        new XElement("PARAMS", parameters)));
                
            return commands.ToString();
        }

        /// <summary>
        /// A minimal envelope with only the command name: no num, no dateformat and no PARAMS.
        /// </summary>
        private string NetBoxCommandBare(string sessionId, string commandName)
        {
            var command = new XElement("NETBOX-API",
                string.IsNullOrWhiteSpace(sessionId) ? null : new XAttribute("sessionid", sessionId),
                new XElement("COMMAND", new XAttribute("name", commandName)));

            return command.ToString();
        }

        private string NetBoxCommand(string sessionId, string commandName, params KeyValuePair<string, string>[] parameters)
        {
            return NetBoxCommand(sessionId, commandName, NetBoxParameters(parameters));
        }

        /// <summary>
        /// Each pair becomes an element named by its key with its value as text, in the given
        /// order; for example, (STARTFROMKEY, 0) gives &lt;STARTFROMKEY&gt;0&lt;/STARTFROMKEY&gt;.
        /// A null array yields no children.
        /// </summary>
        private XElement[] NetBoxParameters(params KeyValuePair<string, string>[] parameters)
        {
            if (parameters == null)
            {
                return new XElement[0];
            }

            return
                parameters.Select(
                    p =>
                        new XElement(p.Key, p.Value)).ToArray();
        }

        public string  Login(string username, string password)
        {
            KeyValuePair<string, string> usernameParam = Parameter("USERNAME", username);
            KeyValuePair<string, string> passwordParam = Parameter("PASSWORD", password);

            return NetBoxCommand(SessionIdNotSpecified, "Login", usernameParam, passwordParam);
        }

        public string GetReaders(string sessionId, int startFromKey = 0)
        {
            // startFromKey is the NEXTKEY returned with the previous page; 0 requests the first
            // page.
            return NetBoxCommand(sessionId, "GetReaders", Parameter("STARTFROMKEY", $"{startFromKey}"));
        }

        public string GetPortals(string sessionId, int startFromKey = 0)
        {
            return NetBoxCommand(sessionId, "GetPortals", Parameter("STARTFROMKEY", $"{startFromKey}"));
        }

        public string GetPartitions(string sessionId)
        {
            // With no pairs this call resolves to the params overload with an empty array, which
            // produces an empty PARAMS element.
            return NetBoxCommand(sessionId, "GetPartitions");
        }

        public string GetOutputs(string sessionId, int startFromKey = 0)
        {
            return NetBoxCommand(sessionId, "GetOutputs", Parameter("STARTFROMKEY", $"{startFromKey}"));
        }

        public string StreamEvents(params string[] tagNames)
        {
            // Each tag name becomes an empty child of TAGNAMES, which is the only PARAMS child; a
            // tag name that is not a valid XML element name makes XElement throw.
            XElement tags = new XElement("TAGNAMES", 
                tagNames.Select(tagName => new XElement(tagName, string.Empty)).ToArray());
            return NetBoxCommand(string.Empty, "StreamEvents", new[] { tags });
        } 

        public string StreamEvents()
        {
            // The list includes every child element that NetBoxResponses.ParseEventElement reads,
            // plus several that it ignores.
            string[] tags = {
                "ACNAME",
                "ACTIVITYID",
                "ALARMPANELNAME",
                "ALARMSTATENAME",
                "ALARMTIMERNAME",
                "ALARMTRANSITIONNAME",
                "BLADESLOT",
                "CDT",
                "DESCNAME",
                "DETAIL",
                "EVTNAME",
                "EVTPRIO",
                "IPANELAREA",
                "IPANELNAME",
                "IPANELOUTPUT",
                "IPANELUSER",
                "IPANELZONE",
                "LOCATIONNAME",
                "LOGINADDRESS",
                "NODEADDRESS",
                "NODENAME",
                "NODEUNIQUE",
                "NDT",
                "PARTNAME",
                "PERSONNAME",
                "PERSONID",
                "PORTALNAME",
                "RDRNAME",
                "THREATNAME",
                "UCBITLENGTH",
                
            };
            return StreamEvents(tags);
        }

        public string GetCustomEvents()
        {
            // The session for this command is sent as a cookie header by
            // NetBoxXmlSender.GetCustomEvents, not in the XML.
            return NetBoxCommandBare(SessionIdNotSpecified,
                    "ListEvents");
        }
    }
}
