/*
 * Runs the colorizer pipeline with stages chosen interactively in a dialog. The selector, sorter,
 * color assigner and colorizer picked there process the active assembly in that order, and the
 * assigned color sets go to the legend window.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Inventor;
using Valrizo.T4I.Labs.Colorizer;


namespace Valrizo.T4I.Labs.Commands
{
    internal class ColorizerTestCmd : T4ICommand
    {
        /// <summary>
        /// Created once and reused, so the dialog keeps its choices between runs of the command.
        /// </summary>
        ColorizerDlg? colorizerDlg;

        public ColorizerTestCmd(Inventor.Application inventor) : base(inventor)
        {
        }


        protected override void ExecuteCommand(NameValueMap context)
        {
            if (ThisApplication.ActiveDocument is not AssemblyDocument assemblyDocument)
            {
                return;
            }

            if (colorizerDlg == null)
            {
                colorizerDlg = new ColorizerDlg();
            }

            // Closing the dialog any way but OK leaves the assembly unchanged.
            if (colorizerDlg.ShowDialog(InventorMainWindow) != DialogResult.OK)
            {
                return;
            }

            IEnumerable<ComponentOccurrence?> occurrences = colorizerDlg.OccurrenceSelector.Select(assemblyDocument);
            IEnumerable<IColorSet> colorSets = colorizerDlg.OccurrenceSorter.Sort(occurrences);
            IEnumerable<IColorSet> colorSetsAssigned = colorizerDlg.ColorAssigner.AssignColors(colorSets);
            colorizerDlg.OccurrenceColorizer.Apply(colorSetsAssigned);

            T4ILabsExtension.LegendWindow.Show(colorSetsAssigned);
        }
    }
}
