/*
 * Pairs a sequence of items of any type with an integer NextKey.
 */
using System.Collections.Generic;

namespace AccessControl.S2.Dto
{
    public class NextKeyResponse<T>
    {
        public int NextKey { get; set; }
        public IEnumerable<T> Items { get; set; }
    }
}
