/*
 * Reader entry within a portal, with a key, a name and an integer PortalOrder.
 */
namespace AccessControl.S2.Dto
{
    public class PortalReader
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public int PortalOrder { get; set; }
    }
}
