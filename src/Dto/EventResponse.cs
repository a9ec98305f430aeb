/*
 * Holds one event record as flat fields and turns its reader, portal and custom-event names into
 * device objects. Devices checks the three name fields separately, so one event can yield zero to
 * three devices, always in reader, portal, custom-event order.
 */
using System;
using System.Collections.Generic;

namespace AccessControl.S2.Dto
{
    public class EventResponse
    {
        public int ActivityId { get; set; }
        public string ActivityName { get; set; }
        public int CardFormatBitLength { get; set; }
        public DateTime? ControllerDateTime { get; set; }
        public string DescriptionName { get; set; }
        public string Detail { get; set; }
        public string EventName { get; set; }
        public string NodeAddress { get; set; }
        public DateTime? NodeDateTime { get; set; }
        public string NodeUnique { get; set; }
        public string NodeName { get; set; }
        public string PartitionName { get; set; }
        public string PersonName { get; set; }
        public string PortalName { get; set; }
        public string ReaderName { get; set; }

        /// <summary>
        /// A reader event is one whose ReaderName is neither null nor empty; a name of only spaces
        /// still counts.
        /// </summary>
        public bool IsReaderEvent()
        {
            return !string.IsNullOrEmpty(ReaderName);
        }

        public bool IsPortalEvent()
        {
            return !string.IsNullOrEmpty(PortalName);
        }

        public bool IsCustomEventEvent()
        {
            return !string.IsNullOrEmpty(EventName);
        }

        /// <summary>
        /// Each call builds a new list: ReaderName "R1", PortalName "P1" and EventName null give a
        /// Reader device then a Portal device; all three names null or empty give an empty list.
        /// </summary>
        public List<IDevice> Devices()
        {
            var devices = new List<IDevice>();

            if (IsReaderEvent())
            {
                devices.Add(new Device {DeviceType = Device.Type.Reader, Name = ReaderName});
            }

            if (IsPortalEvent())
            {
                devices.Add(new Device {DeviceType = Device.Type.Portal, Name = PortalName});
            }

            if (IsCustomEventEvent())
            {
                devices.Add(new Device { DeviceType = Device.Type.CustomEvent, Name = EventName });
            }

            return devices;
        }
    }
}
