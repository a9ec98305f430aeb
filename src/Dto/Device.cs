/*
 * A generic device record with a settable type and name, plus the enumeration that numbers the
 * three device kinds.
 */
namespace AccessControl.S2.Dto
{
    public class Device : IDevice
    {
        public enum Type
        {
            Reader = 1,
            Portal = 2,
            CustomEvent = 3
        }

        /// <summary>
        /// Returns every Type value ordered by numeric value: Reader, Portal, then CustomEvent.
        /// </summary>
        public static Type[] GetDeviceTypes()
        {
            return (Type[])System.Enum.GetValues(typeof(Type));
        }

        public Type DeviceType { get; set; }

        public string Name { get; set; }
    }
}
