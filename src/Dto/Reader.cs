/*
 * Reader device with key, name and description; its DeviceType is always Reader and has no setter.
 */
namespace AccessControl.S2.Dto
{
    public class Reader : IDevice
    {
        public int Key { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public Device.Type DeviceType => Device.Type.Reader;
    }
}
