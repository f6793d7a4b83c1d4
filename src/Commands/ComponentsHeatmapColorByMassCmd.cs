/*
 * Configures the shared coloring pipeline with the first-level selector, mass sorter, heatmap
 * assigner and highlight-set colorizer; only these stage choices differ from sibling commands.
 */
using Valrizo.T4I.Labs.Colorizer;

namespace Valrizo.T4I.Labs.Commands
{
    internal class ComponentsHeatmapColorByMassCmd : ComponentsColorCmdBase
    {
        public ComponentsHeatmapColorByMassCmd(Inventor.Application inventor) : base(inventor,
            new FirstLevelOccurrenceSelector(),
            new MassOccurrenceSorter(),
            new HeatMapColorAssigner(),
            new HighlightSetOccurrenceColorizer())
        {
        }
    }
}
