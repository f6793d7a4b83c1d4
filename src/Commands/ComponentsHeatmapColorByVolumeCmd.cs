/*
 * Configures the shared coloring pipeline with the first-level selector, volume sorter, heatmap
 * assigner and highlight-set colorizer; only these stage choices differ from sibling commands.
 */
using Valrizo.T4I.Labs.Colorizer;

namespace Valrizo.T4I.Labs.Commands
{
    internal class ComponentsHeatmapColorByVolumeCmd : ComponentsColorCmdBase
    {
        public ComponentsHeatmapColorByVolumeCmd(Inventor.Application inventor) : base(inventor,
            new FirstLevelOccurrenceSelector(),
            new VolumeOccurrenceSorter(),
            new HeatMapColorAssigner(),
            new HighlightSetOccurrenceColorizer())
        {
        }
    }
}
