/*
 * Names a device and reports its kind, which callers can read but not set.
 */
namespace AccessControl.S2.Dto
{
    public interface IDevice
    {
        Device.Type DeviceType {get;}
        string Name { get; set; }
    }
}
