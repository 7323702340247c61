/*
 * Adds to TagBook a plain list of relative location strings, null until set.
 */
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Domain
{
    public partial class TagBook
    {
        public List<string> RelativeLocations
        {
            get; set;
        }
    }
}
