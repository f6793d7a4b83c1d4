/*
 * Holds a key, the occurrences grouped under it, and the color assigned to that group.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
    internal class ColorSet : IColorSet
    {
        public string KeyFormat { get; set; } = "{0}";
        public object Key { get; set; }
        public IEnumerable<ComponentOccurrence> Occurrences { get; set; }
        public Color Color { get; set; }
    }
}
