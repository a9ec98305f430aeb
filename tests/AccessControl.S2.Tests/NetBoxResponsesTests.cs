/*
 * Tests NetBoxResponses against hand-written response documents. It covers success and API-error
 * detection, error descriptions, the NEXTKEY paging value, and parsing of streamed events,
 * including ones with missing tags. The last test checks that ParseXml keeps text that isn't XML
 * in the exception it throws.
 */
using System;
using System.Xml.Linq;
using Xunit;

namespace AccessControl.S2.Tests
{
    public class NetBoxResponsesTests
    {
        private readonly NetBoxResponses _responses = new NetBoxResponses();

        /// <summary>
        /// Wraps the content in a NETBOX/RESPONSE envelope whose command is GetReaders, so the
        /// event tests build their own StreamEvents document.
        /// </summary>
        private static XDocument Response(string content)
        {
            return XDocument.Parse($"<NETBOX><RESPONSE command=\"GetReaders\">{content}</RESPONSE></NETBOX>");
        }

        [Fact]
        public void SuccessAndApiErrors()
        {
            var failure = Response("<CODE>FAIL</CODE><APIERROR>5</APIERROR>");

            Assert.True(_responses.IsSuccessfulResponse(Response("<CODE>SUCCESS</CODE>")));
            Assert.False(_responses.IsSuccessfulResponse(failure));
            // A RESPONSE with no CODE element is not a success.
            Assert.False(_responses.IsSuccessfulResponse(Response("")));
            Assert.True(_responses.IsApiError(failure));
            Assert.False(_responses.IsApiError(Response("<CODE>SUCCESS</CODE>")));
            Assert.Equal(NetBoxResponses.ApiError.AuthenticationFailure, _responses.ParseApiError(failure));
            // Error 5 maps to AuthenticationFailure, described as "APIError 5 -
            // AuthenticationFailure". A FAIL with no APIERROR gives the fixed text instead.
            Assert.Equal("APIError 5 - AuthenticationFailure", _responses.ParseApiErrorAsErrorDescription(failure));
            Assert.Equal("No Error Element", _responses.ParseApiErrorAsErrorDescription(Response("<CODE>FAIL</CODE>")));
        }

        [Fact]
        public void NextKeyIsReadOrMissing()
        {
            Assert.Equal(12, _responses.NextKey(Response("<DETAILS><NEXTKEY>12</NEXTKEY></DETAILS>")));

            // A missing NEXTKEY throws NetBoxException, whose Xml holds the response text; the
            // empty DETAILS element is found in it.
            var missing = Assert.Throws<NetBoxException>(() => _responses.NextKey(Response("<DETAILS />")));
            Assert.Contains("<DETAILS />", missing.Xml);
        }

        [Fact]
        public void ParseEventsReadsEachEventAndLeavesMissingTagsEmpty()
        {
            // The first event has every tag; the second has only DESCNAME, to show the defaults.
            var xDoc = XDocument.Parse(
                "<NETBOX><RESPONSE command=\"StreamEvents\">" +
                "<EVENT><ACTIVITYID>7</ACTIVITYID><ACNAME>Badge</ACNAME><UCBITLENGTH>26</UCBITLENGTH>" +
                "<CDT>2026-12-13T08:15:02-05:00</CDT><NDT>2026-12-13T14:15:03+01:00</NDT>" +
                "<DESCNAME>Access Granted</DESCNAME><DETAIL>Card 1</DETAIL><EVTNAME>Fire Alarm</EVTNAME>" +
                "<NODEADDRESS>node-1.local</NODEADDRESS><NODENAME>Node 1</NODENAME><NODEUNIQUE>0001</NODEUNIQUE>" +
                "<PARTNAME>Master</PARTNAME><PERSONNAME>Alice</PERSONNAME><PORTALNAME>Front Door</PORTALNAME>" +
                "<RDRNAME>Front Door In</RDRNAME></EVENT>" +
                "<EVENT><DESCNAME>Relock</DESCNAME></EVENT>" +
                "</RESPONSE></NETBOX>");

            var events = _responses.ParseEvents(xDoc);

            Assert.Equal(2, events.Length);
            var full = events[0];
            Assert.Equal(7, full.ActivityId);
            Assert.Equal("Badge", full.ActivityName);
            Assert.Equal(26, full.CardFormatBitLength);
            // Times with offsets become local times, so the expected value goes through the same
            // conversion and the test passes in any time zone.
            Assert.Equal(DateTimeOffset.Parse("2026-12-13T08:15:02-05:00").LocalDateTime, full.ControllerDateTime);
            Assert.Equal(DateTimeOffset.Parse("2026-12-13T14:15:03+01:00").LocalDateTime, full.NodeDateTime);
            Assert.Equal("Access Granted", full.DescriptionName);
            Assert.Equal("Card 1", full.Detail);
            Assert.Equal("Fire Alarm", full.EventName);
            Assert.Equal("node-1.local", full.NodeAddress);
            Assert.Equal("Node 1", full.NodeName);
            Assert.Equal("0001", full.NodeUnique);
            Assert.Equal("Master", full.PartitionName);
            Assert.Equal("Alice", full.PersonName);
            Assert.Equal("Front Door", full.PortalName);
            Assert.Equal("Front Door In", full.ReaderName);

            var sparse = events[1];
            Assert.Equal("Relock", sparse.DescriptionName);
            // Missing tags give 0 for numbers, an empty string for text and null for times.
            Assert.Equal(0, sparse.ActivityId);
            Assert.Equal(string.Empty, sparse.ReaderName);
            Assert.Null(sparse.ControllerDateTime);
        }

        [Fact]
        public void ParseEventsNeedsTheStreamEventsResponse()
        {
            // The envelope's command is GetReaders, so ParseEvents rejects it even though it holds
            // an EVENT.
            Assert.Throws<NetBoxException>(() => _responses.ParseEvents(Response("<EVENT />")));
        }

        [Fact]
        public void ParseXmlKeepsTextThatIsNotXml()
        {
            // Text that fails to parse as XML is thrown as NetBoxException, with the raw text kept
            // in Xml.
            var error = Assert.Throws<NetBoxException>(() => ParseXml.Parse("Service Unavailable"));

            Assert.Equal("Service Unavailable", error.Xml);
        }
    }
}
