/*
 * Builds a fixed catalogue of event types, each keyed by a device type and a prefixed event name
 * and marked as granted, denied or other. GetEventTypes joins the reader, portal and custom-event
 * lists in that order. The same raw name, such as "Access Denied", appears once per device type,
 * but the prefix keeps each EventName distinct. Each call creates new objects.
 */
using System.Collections.Generic;

namespace AccessControl.S2.Dto
{
    public class EventType
    {
        public enum Type
        {
            AccessGranted,
            AccessDenied,
            Other
        }

        public Device.Type DeviceType { get; set; }
        public string EventName { get; set; }
        public Type AccessType { get; set; }

        /// <summary>
        /// Stores the prefixed name rather than originalEventName, so matching an incoming event
        /// name needs GetDeviceEventName with the same device type; accessType defaults to Other.
        /// </summary>
        public static EventType CreateEventType(Device.Type deviceType, string originalEventName, Type accessType = Type.Other)
        {
            return new EventType {DeviceType = deviceType, EventName = GetDeviceEventName(deviceType, originalEventName), AccessType = accessType};
        }

        /// <summary>
        /// The prefix is the enum's integer value: a device type whose value is 1 with "Unlock"
        /// gives "1: Unlock", so renumbering the enum changes every generated name.
        /// </summary>
        public static string GetDeviceEventName(Device.Type deviceType, string originalEventName)
        {
            return $"{(int)deviceType}: {originalEventName}";
        }

        /// <summary>
        /// Reader entries come first, so a caller taking the first match on a raw name sees the
        /// reader entry before the portal one.
        /// </summary>
        public static List<EventType> GetEventTypes()
        {
            var eventTypes = new List<EventType>();

            eventTypes.AddRange(ReaderEventTypes());
            eventTypes.AddRange(PortalEventTypes());
            eventTypes.AddRange(CustomEventEventTypes());

            return eventTypes;
        }

        private static IEnumerable<EventType> CustomEventEventTypes()
        {
            // All four custom-event entries keep the default Other access type.
            return new List<EventType>
            {
                CreateEventType(Device.Type.CustomEvent,"Event Activated"),
                CreateEventType(Device.Type.CustomEvent,"Event Normal"),
                CreateEventType(Device.Type.CustomEvent,"Event Triggered"),
                CreateEventType(Device.Type.CustomEvent,"Event Trouble")
            };
        }

        private static IEnumerable<EventType> PortalEventTypes()
        {
            return new List<EventType>
            {
                CreateEventType(Device.Type.Portal, "Access Denied", Type.AccessDenied),
                CreateEventType(Device.Type.Portal, "Access Granted", Type.AccessGranted),
                CreateEventType(Device.Type.Portal, "Access Not Completed", Type.AccessGranted),
                CreateEventType(Device.Type.Portal, "Invalid Access", Type.AccessDenied),
                CreateEventType(Device.Type.Portal, "Momentary Unlock"),
                CreateEventType(Device.Type.Portal, "Portal Held Open"),
                CreateEventType(Device.Type.Portal, "Portal Forced Open"),
                CreateEventType(Device.Type.Portal, "Portal Restored"),
                CreateEventType(Device.Type.Portal, "Relock"),
                CreateEventType(Device.Type.Portal, "Request Momentary Unlock"),
                CreateEventType(Device.Type.Portal, "Request Persistent Lock"),
                CreateEventType(Device.Type.Portal, "Request Persistent Unlock"),
                CreateEventType(Device.Type.Portal, "Unlock")
            };
        }

        private static IEnumerable<EventType> ReaderEventTypes()
        {
            return new List<EventType>
            {
                CreateEventType(Device.Type.Reader, "Access Denied", Type.AccessDenied),
                CreateEventType(Device.Type.Reader, "Access Granted", Type.AccessGranted),
                CreateEventType(Device.Type.Reader, "Access Not Completed", Type.AccessGranted),
                CreateEventType(Device.Type.Reader, "Elevator Access Denied", Type.AccessDenied),
                CreateEventType(Device.Type.Reader, "Elevator Access Granted", Type.AccessGranted),
                CreateEventType(Device.Type.Reader, "Elevator Access Not Completed", Type.AccessGranted),
                CreateEventType(Device.Type.Reader, "Invalid Access", Type.AccessDenied),
                CreateEventType(Device.Type.Reader, "Keypad Command Executed")
            };
        }
    }
}
