/*
 * A named custom event exposed as a device whose type is always CustomEvent.
 */
namespace AccessControl.S2.Dto
{
    public class CustomEvent : IDevice
    {
        public string Name { get; set; }
        public Device.Type DeviceType => Device.Type.CustomEvent;
    }
}
