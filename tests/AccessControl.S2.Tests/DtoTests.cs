/*
 * Checks the data objects: which devices an event names and how the event-type table is built and
 * ordered.
 */
using System.Linq;
using AccessControl.S2.Dto;
using Xunit;

namespace AccessControl.S2.Tests
{
    public class DtoTests
    {
        [Fact]
        public void DevicesAreReaderPortalCustomEventInOrder()
        {
            // The devices come out as Reader, Portal, CustomEvent whatever order the properties
            // are set in. An event with only a description names no device.
            var devices = new EventResponse {EventName = "Fire Alarm", PortalName = "Front Door", ReaderName = "Front Door In"}
                .Devices();

            Assert.Equal(new[] {"Reader Front Door In", "Portal Front Door", "CustomEvent Fire Alarm"},
                devices.Select(d => $"{d.DeviceType} {d.Name}"));
            Assert.Empty(new EventResponse {DescriptionName = "Relock"}.Devices());
        }

        [Fact]
        public void EventTypesArePerDeviceTypeAndSorted()
        {
            var eventTypes = EventType.GetEventTypes();

            // The device event name prefixes the description with a number per device type; a
            // portal gives "2: ".
            Assert.Equal("2: Access Denied", EventType.GetDeviceEventName(Device.Type.Portal, "Access Denied"));
            Assert.Equal(new[] {Device.Type.Reader, Device.Type.Portal, Device.Type.CustomEvent},
                eventTypes.Select(t => t.DeviceType).Distinct());
            // Comparing with its own sorted sequence proves the table is grouped by device type in
            // enum order.
            Assert.Equal(eventTypes.Select(t => t.DeviceType).OrderBy(t => t), eventTypes.Select(t => t.DeviceType));
            Assert.Equal(EventType.Type.AccessGranted, eventTypes.Single(t => t.EventName == "1: Access Granted").AccessType);
            Assert.Equal(EventType.Type.AccessDenied, eventTypes.Single(t => t.EventName == "2: Invalid Access").AccessType);
            Assert.Equal(EventType.Type.Other, eventTypes.Single(t => t.EventName == "3: Event Triggered").AccessType);
            // Only readers and portals have an "Access Denied" type, and the reader's comes first.
            Assert.Equal(new[] {Device.Type.Reader, Device.Type.Portal},
                eventTypes.Where(t => t.EventName.EndsWith(": Access Denied")).Select(t => t.DeviceType));
        }
    }
}
