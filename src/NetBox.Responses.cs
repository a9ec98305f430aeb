/*
 * Reads the host's XML replies into DTOs and status values; it keeps no state, so one instance
 * serves every call. Replies are read under NETBOX/RESPONSE: CODE and APIERROR classify the reply,
 * and paged lists also read DETAILS/NEXTKEY. Required fields are read strictly with Single and
 * int.Parse, so missing or duplicate elements throw, while event fields are read leniently and
 * fall back to empty strings, zero or null. Reader, portal, partition and custom-event lists are
 * returned as deferred sequences, so their parse errors surface only when the sequences are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using AccessControl.S2.Dto;

namespace AccessControl.S2
{
    public class NetBoxResponses
    {
        /// <summary>
        /// The host reports these by number; ParseApiError maps the APIERROR text onto them.
        /// </summary>
        public enum ApiError
        {
            ApiInitializationFailure = 1,

            ApiNotEnabled = 2,

            InvalidCommand = 3,

            ParseFailure = 4,

            AuthenticationFailure = 5,

            UnknownCommand = 6

        }

        public NextKeyResponse<Reader> ParseReaders(XDocument xDoc)
        {
            // Items stays a deferred query over the document, while NextKey is read at once and
            // throws a NetBoxException when NEXTKEY is absent.
            var readerElements = xDoc.XPathSelectElements("./NETBOX/RESPONSE/DETAILS/READERS/READER");

            return new NextKeyResponse<Reader>
            {
                Items = ParseReadersList(readerElements),
                NextKey = NextKey(xDoc)
            };
        }

        private IEnumerable<Reader> ParseReadersList(IEnumerable<XElement> readerElements)
        {
            // On enumeration, Single throws when READERKEY, NAME or DESCRIPTION is missing or
            // repeated, and int.Parse throws on a non-numeric key.
            return readerElements.Select(x => new Reader
            {
                Key = int.Parse(x.Elements("READERKEY").Single().Value),
                Name = x.Elements("NAME").Single().Value,
                Description = x.Elements("DESCRIPTION").Single().Value
            });
        }

        private IEnumerable<PortalReader> ParsePortalReadersList(IEnumerable<XElement> readerElements)
        {
            return readerElements.Select(x => new PortalReader
            {
                Key = int.Parse(x.Elements("READERKEY").Single().Value),
                Name = x.Elements("NAME").Single().Value,
                PortalOrder = int.Parse(x.Elements("PORTALORDER").Single().Value)
            });
        }

        public NextKeyResponse<Portal> ParsePortals(XDocument xDoc)
        {
            var portalElements = xDoc.XPathSelectElements("./NETBOX/RESPONSE/DETAILS/PORTALS/PORTAL");

            return new NextKeyResponse<Portal>
            {
                Items = ParsePortalsList(portalElements),
                NextKey = NextKey(xDoc)
            };
        }

        private IEnumerable<Portal> ParsePortalsList(IEnumerable<XElement> portalElements)
        {
            return portalElements.Select(x =>
            {
                // These are the readers nested in each portal; a portal's PortalReaders is also
                // deferred and is parsed again each time it is enumerated.
                var portalReaderElements = x.XPathSelectElements("./READERS/READER");

                return new Portal
                {
                    Key = int.Parse(x.Elements("PORTALKEY").Single().Value),
                    Name = x.Elements("NAME").Single().Value,
                    PortalReaders = ParsePortalReadersList(portalReaderElements)
                };
            });
        }

        public IEnumerable<Partition> ParsePartitions(XDocument xDoc)
        {
            var partitionElements = xDoc.XPathSelectElements("./NETBOX/RESPONSE/DETAILS/PARTITIONS/PARTITION");

            return ParsePartitionsList(partitionElements);
        }

        private IEnumerable<Partition> ParsePartitionsList(IEnumerable<XElement> partitionElements)
        {
            return partitionElements.Select(x => new Partition
            {
                Key = int.Parse(x.Elements("PARTITIONKEY").Single().Value),
                Name = x.Elements("NAME").Single().Value,
                Description = x.Elements("DESCRIPTION").Single().Value,
            });
        }

        public IEnumerable<CustomEvent> ParseCustomEvents(XDocument xDoc)
        {
            // The predicate requires the response's command attribute to be ListEvents, so a reply
            // to any other command is rejected.
            var commandResponse = xDoc.XPathSelectElement("/NETBOX/RESPONSE[@command='ListEvents']");
            if (commandResponse == null)
            {
                throw new NetBoxException(@"Missing Response / ListEvents element", xDoc.ToString());
            }

            var customEventsList = commandResponse.XPathSelectElements("./EVENTS/EVENT");
            return ParseCustomEventsList(customEventsList);
        }

        private IEnumerable<CustomEvent> ParseCustomEventsList(IEnumerable<XElement> customEventsList)
        {
            // A missing NAME gives an empty name rather than an error.
            return customEventsList.Select(x => new CustomEvent
            {
                Name = GetChildString(x, "NAME"),
            });
        }

        public bool IsSuccessfulResponse(XDocument xDoc)
        {
            // A reply with no CODE element, or with any code other than the exact text SUCCESS,
            // counts as unsuccessful.
            var code = xDoc.XPathSelectElement("./NETBOX/RESPONSE/CODE");
            if (code == null)
            {
                return false;
            }

            return code.Value == "SUCCESS";
        }

        public bool IsApiError(XDocument xDoc)
        {
            var errorElement = xDoc.XPathSelectElement("./NETBOX/RESPONSE/APIERROR");
            return errorElement != null;
        }

        public int NextKey(XDocument xDoc)
        {
            var nextKeyElement = xDoc.XPathSelectElement("./NETBOX/RESPONSE/DETAILS/NEXTKEY");
            if (nextKeyElement == null)
            {
                throw new NetBoxException("Missing NEXTKEY Element", xDoc.ToString());
            }
            return int.Parse(nextKeyElement.Value);
        }

        public bool MoreElements(int nextKey)
        {
            // A NEXTKEY of 0 or below marks the last page.
            return nextKey > 0;
        }

        public string ParseLogin(XDocument xDoc)
        {
            // The root must be NETBOX; the session id is taken from its sessionid attribute.
            var loginElement = xDoc.XPathSelectElement("./NETBOX");
            if (loginElement == null)
            {
                throw new NetBoxException("Missing NETBOX element", xDoc.ToString());
            }

            var sessionId = loginElement.Attribute("sessionid").Value;
            return sessionId;
        }


        public ApiError ParseApiError(XDocument xDoc)
        {
            var errorElement = xDoc.XPathSelectElement("./NETBOX/RESPONSE/APIERROR");
            if (errorElement == null)
            {
                throw new NetBoxException("Missing APIERROR element", xDoc.ToString());
            }

            string errorCode = errorElement.Value;

            // Enum.Parse accepts a numeric code or a member name; for example, 5 gives
            // AuthenticationFailure. An unknown name throws, while an out-of-range number yields a
            // value with no named member.
            var error = (ApiError)Enum.Parse(typeof(ApiError), errorCode);
            return error;
        }

        public string ParseApiErrorAsErrorDescription(XDocument xDoc)
        {
            if (!IsApiError(xDoc))
            {
                // Returned instead of throwing, so a failure without an APIERROR element still
                // produces a readable message.
                return "No Error Element";
            }
            var error = ParseApiError(xDoc);
            return ApiErrorDescription(error);
        }

        public string ApiErrorDescription(ApiError apiError)
        {
            // For example, AuthenticationFailure gives APIError 5 - AuthenticationFailure.
            return $"APIError {(int)apiError} - {apiError}";
        }

        public EventResponse[] ParseEvents(XDocument xDoc)
        {
            var commandResponse = xDoc.XPathSelectElement("/NETBOX/RESPONSE[@command='StreamEvents']");
            if (commandResponse == null)
            {
                throw new NetBoxException(@"Missing Response / StreamEvents element", xDoc.ToString());
            }

            List<EventResponse> events = new List<EventResponse>();
            // Descendants finds EVENT elements at any depth under the response, and the events are
            // returned in document order.
            foreach (var eventElement in commandResponse.Descendants("EVENT"))
            {
                var eventResponse = ParseEventElement(eventElement);
                events.Add(eventResponse);

            }

            return events.ToArray();
        }

        private EventResponse ParseEventElement(XElement eventElement)
        {
            // Every field tolerates a missing child: strings become empty, numbers become 0 and
            // dates become null.
            return new EventResponse
            {
                ActivityId = GetChildIntValue(eventElement, "ACTIVITYID"),
                ActivityName = GetChildString(eventElement, "ACNAME"),
                CardFormatBitLength = GetChildIntValue(eventElement, "UCBITLENGTH"),
                ControllerDateTime = GetChildDateTime(eventElement, "CDT"),
                DescriptionName = GetChildString(eventElement, "DESCNAME"),
                Detail = GetChildString(eventElement, "DETAIL"),
                EventName = GetChildString(eventElement, "EVTNAME"),
                NodeAddress = GetChildString(eventElement, "NODEADDRESS"),
                NodeDateTime = GetChildDateTime(eventElement, "NDT"),
                NodeName = GetChildString(eventElement, "NODENAME"),
                NodeUnique = GetChildString(eventElement, "NODEUNIQUE"),
                PartitionName = GetChildString(eventElement, "PARTNAME"),
                PersonName = GetChildString(eventElement, "PERSONNAME"),
                PortalName = GetChildString(eventElement, "PORTALNAME"),
                ReaderName = GetChildString(eventElement, "RDRNAME"),
            };

        }

        private string GetChildString(XElement parent, string elementName)
        {
            // A missing child yields an empty string, never null.
            return GetFirstChild(parent, elementName)?.Value ?? string.Empty;
        }

        private DateTime? GetChildDateTime(XElement parent, string elementName)
        {
            var element = GetFirstChild(parent, elementName);
            return GetDateTimeValue(element);
        }

        private XElement GetFirstChild(XElement parent, string elementName)
        {
            // Element returns only the first direct child with that name, or null if there is
            // none.
            return parent.Element(elementName);

        }

        private DateTime? GetDateTimeValue(XElement element)
        {
            DateTime dateTime;
            const DateTimeStyles dateTimeStyles = DateTimeStyles.AssumeLocal;
            // Parses with the invariant culture. AssumeLocal treats a time without an offset as
            // local, and a time with an offset is converted to local time. Null or unparseable
            // text gives null.
            var parseSuccess = DateTime.TryParse(element?.Value, CultureInfo.InvariantCulture, dateTimeStyles, out dateTime);

            return parseSuccess ? dateTime : null;

        }

        private int GetIntValue(XElement element)
        {
            int intValue;
            // A missing element or non-numeric text leaves 0, so a real 0 cannot be told apart
            // from an absent value.
            int.TryParse(element?.Value, out intValue);
            return intValue;
        }

        private int GetChildIntValue(XElement parent, string elementName)
        {
            var element = GetFirstChild(parent, elementName);
            return GetIntValue(element);
        }

    }

}
