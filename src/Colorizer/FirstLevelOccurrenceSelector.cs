using System.Collections.Generic;
using Inventor;
using System.Linq;

namespace Valrizo.T4I.Labs.Colorizer
{
    internal class FirstLevelOccurrenceSelector : ColorizerComponent, IOccurrenceSelector
    {
        #region "IOccurrenceSelector Interface"
        /// <summary>
        /// Select the first level in the assembly hierarchy
        /// </summary>
        /// <param name="asm">Active assembly</param>
        /// <returns>List of Occurrences on the first level</returns>
        public IEnumerable<ComponentOccurrence> Select(AssemblyDocument asm)
        {
            // Only direct children of the top-level assembly are returned, so a subassembly counts
            // as one occurrence.
            return asm.ComponentDefinition.Occurrences.OfType<ComponentOccurrence>();
        }
        /// <summary>
        /// This text is what the selector shows as its choice name.
        /// </summary>
        public override string ToString()
        {
            return "First level";
        }

        #endregion
    }
}
