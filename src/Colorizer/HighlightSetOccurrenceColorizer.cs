/*
 * Shows color sets in an assembly as Inventor highlight sets. Apply finds the assembly and
 * application through the first occurrence of the first set. It deletes every existing highlight
 * set in that assembly, then creates one highlight set per non-empty color set, holding its
 * occurrences and tinted with its color. Created sets are kept in a list that the next Apply
 * clears.
 */
using System.Linq;
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
    internal class HighlightSetOccurrenceColorizer : ColorizerComponent, IOccurrenceColorizer
    {
        List<HighlightSet> highlightSets = new List<HighlightSet>();
        public void Apply(IEnumerable<IColorSet> colorSets)
        {
            if (colorSets.Any() == false)
            {
                return;
            }
            // If the first set has no occurrences, asm is null and the method returns without
            // applying any set.
            var o = colorSets.FirstOrDefault()?.Occurrences.FirstOrDefault();
            var asm = o?.Parent.Document as AssemblyDocument;
            if (asm == null)
            {
                return;
            }
            var app = o?.Application as Inventor.Application;
            if (app == null)
            {
                return;
            }
            // This deletes all highlight sets of the assembly, including ones not made here,
            // before new ones are added.
            ClearHighlightSets(asm);
            foreach (var c in colorSets)
            {
                if (c.Occurrences.Any() == false)
                {
                    continue;
                }
                var firstOccurrence = c.Occurrences.FirstOrDefault();
                if (firstOccurrence != null)
                {
                    // The highlight set is created in the document holding the occurrence's
                    // context, and sets whose context is not an assembly are skipped.
                    var docu = firstOccurrence.ContextDefinition.Document as AssemblyDocument;
                    if (docu != null)
                    {

                        var highlightSet = docu.CreateHighlightSet();
                        highlightSet.Color = c.Color;
                        // Occurrences are gathered into an object collection so they can be added
                        // in one AddMultipleItems call.
                        var coll = app.TransientObjects.CreateObjectCollection();
                        foreach (var i in c.Occurrences)
                        {
                            coll.Add(i);
                        }
                        highlightSet.AddMultipleItems(coll);
                        highlightSets.Add(highlightSet);
                    }
                }
            }
        }
        private void ClearHighlightSets(AssemblyDocument assemblyDocument)
        {
            highlightSets.Clear();
            foreach (HighlightSet hs in assemblyDocument.HighlightSets)
            {
                hs.Clear();
                hs.Delete();
            }
            assemblyDocument.Update();
        }

        public override string ToString()
        {
            return "Highlight only";
        }
    }
}
