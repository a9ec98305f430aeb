/*
 * Plain data record for a partition: an integer key, a name and a description.
 */
namespace AccessControl.S2.Dto
{
    public class Partition
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
