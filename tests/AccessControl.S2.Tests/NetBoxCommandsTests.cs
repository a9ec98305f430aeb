/*
 * Parses the XML strings that NetBoxCommands builds and checks their shape. Login carries
 * credentials and no session. The paged commands carry the session and start key. StreamEvents
 * asks for every tag the event parser reads, and GetCustomEvents is a bare ListEvents command.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AccessControl.S2.Tests
{
    public class NetBoxCommandsTests
    {
        private readonly NetBoxCommands _commands = new NetBoxCommands();

        [Fact]
        public void LoginCarriesUsernameAndPasswordAndNoSession()
        {
            var login = XElement.Parse(_commands.Login("admin", "secret"));

            Assert.Null(login.Attribute("sessionid"));
            Assert.Equal("Login", (string)login.Element("COMMAND").Attribute("name"));
            Assert.Equal("admin", (string)login.Element("COMMAND").Element("PARAMS").Element("USERNAME"));
            Assert.Equal("secret", (string)login.Element("COMMAND").Element("PARAMS").Element("PASSWORD"));
        }

        [Fact]
        public void PagedCommandsCarrySessionAndStartFromKey()
        {
            // Each tuple pairs the expected COMMAND name with the XML built for session "s1" and
            // start key 7.
            var commands = new[]
            {
                ("GetReaders", _commands.GetReaders("s1", 7)),
                ("GetPortals", _commands.GetPortals("s1", 7)),
                ("GetOutputs", _commands.GetOutputs("s1", 7))
            };

            foreach (var (name, xml) in commands)
            {
                var command = XElement.Parse(xml);
                Assert.Equal("s1", (string)command.Attribute("sessionid"));
                Assert.Equal(name, (string)command.Element("COMMAND").Attribute("name"));
                Assert.Equal("7", (string)command.Element("COMMAND").Element("PARAMS").Element("STARTFROMKEY"));
            }
        }

        [Fact]
        public void StreamEventsAsksForEveryTagThatAnEventIsParsedFrom()
        {
            var tagNames = XElement.Parse(_commands.StreamEvents()).Element("COMMAND").Element("PARAMS")
                .Element("TAGNAMES").Elements().Select(x => x.Name.LocalName);

            // Subset passes when the requested tag set contains every listed tag, so extra
            // requested tags don't fail the test. The list is the set of tags ParseEvents fills in
            // NetBoxResponsesTests.
            Assert.Subset(tagNames.ToHashSet(), new[]
            {
                "ACTIVITYID", "ACNAME", "UCBITLENGTH", "CDT", "DESCNAME", "DETAIL", "EVTNAME", "NODEADDRESS",
                "NDT", "NODENAME", "NODEUNIQUE", "PARTNAME", "PERSONNAME", "PORTALNAME", "RDRNAME"
            }.ToHashSet());
        }

        [Fact]
        public void GetCustomEventsIsTheBareListEventsCommand()
        {
            var expected = new XElement("NETBOX-API", new XElement("COMMAND", new XAttribute("name", "ListEvents")));

            // DeepEquals compares names, attributes and children, so a sessionid, a PARAMS element
            // or a different root name would fail it.
            Assert.True(XNode.DeepEquals(expected, XElement.Parse(_commands.GetCustomEvents())));
        }
    }
}
