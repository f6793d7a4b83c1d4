using System.Collections.Generic;
using Inventor;
using System.Linq;

namespace Valrizo.T4I.Labs.Colorizer
{
    internal class LeafOccurrenceSelector : ColorizerComponent, IOccurrenceSelector
    {
        #region "IOccurrenceSelector Interface"
        /// <summary>
        /// Select the lowest level in the assembly hierarchy
        /// </summary>
        /// <param name="asm">Active assembly</param>
        /// <returns>List of Occurrences on the lowest level</returns>
        public IEnumerable<ComponentOccurrence> Select(AssemblyDocument asm)
        {
            // Every leaf occurrence at any depth is returned, so each part instance is colored on
            // its own.
            return asm.ComponentDefinition.Occurrences.get_AllLeafOccurrences().OfType<ComponentOccurrence>();
        }
        public override string ToString()
        {
            return "Each part";
        }

        #endregion
    }
}
