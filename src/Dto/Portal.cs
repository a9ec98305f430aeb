/*
 * Portal device with its key, name and readers; its DeviceType is always Portal.
 */
using System.Collections.Generic;

namespace AccessControl.S2.Dto
{
    public class Portal : IDevice
    {
        public int Key { get; set; }
        public IEnumerable<PortalReader> PortalReaders { get; set; }
        public string Name { get; set; }
        public Device.Type DeviceType => Device.Type.Portal;
    }
}
