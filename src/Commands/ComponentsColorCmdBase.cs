/*
 * Base for coloring commands that run a fixed four-stage pipeline on the assembly being edited.
 * The selector picks occurrences, the sorter turns them into color sets, the assigner returns the
 * sets with colors assigned, and the colorizer applies them. The legend window then shows the
 * result. Subclasses only choose the stages through the constructor, and the same stage objects
 * are reused on every execution.
 */
using System.Collections.Generic;
using Inventor;
using Valrizo.T4I.Labs.Colorizer;

namespace Valrizo.T4I.Labs.Commands
{
    internal abstract class ComponentsColorCmdBase : T4ICommand
    {
        protected ComponentsColorCmdBase(
            Inventor.Application inventor,
            IOccurrenceSelector occurrenceSelector,
            IOccurrenceSorter occurrenceSorter,
            IColorAssigner colorAssigner,
            IOccurrenceColorizer occurrenceColorizer
        ) : base(inventor)
        {
            OccurrenceSelector = occurrenceSelector;
            OccurrenceSorter = occurrenceSorter;
            ColorAssigner = colorAssigner;
            OccurrenceColorizer = occurrenceColorizer;
        }


        protected IOccurrenceSelector OccurrenceSelector { get; }
        protected IOccurrenceSorter OccurrenceSorter { get; }
        protected IColorAssigner ColorAssigner { get; }
        protected IOccurrenceColorizer OccurrenceColorizer { get; }


        protected override void ExecuteCommand(NameValueMap context)
        {
            // ActiveEditDocument is the document under in-place edit, so a subassembly being
            // edited is colored instead of the top assembly.
            if (ThisApplication.ActiveEditDocument is not AssemblyDocument assemblyDocument)
            {
                return;
            }

            IEnumerable<ComponentOccurrence?> occurrences = OccurrenceSelector.Select(assemblyDocument);
            IEnumerable<IColorSet> colorSets = OccurrenceSorter.Sort(occurrences);
            IEnumerable<IColorSet> colorSetsAssigned = ColorAssigner.AssignColors(colorSets);
            OccurrenceColorizer.Apply(colorSetsAssigned);

            T4ILabsExtension.LegendWindow.Show(colorSetsAssigned);
        }
    }
}
