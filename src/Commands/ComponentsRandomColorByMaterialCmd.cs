/*
 * Configures the shared coloring pipeline with the leaf selector, material sorter, a random
 * assigner whose Seed is set to 1, and the appearance colorizer.
 */
using Valrizo.T4I.Labs.Colorizer;

namespace Valrizo.T4I.Labs.Commands
{
    internal class ComponentsRandomColorByMaterialCmd : ComponentsColorCmdBase
    {
        public ComponentsRandomColorByMaterialCmd(Inventor.Application inventor) : base(inventor,
            new LeafOccurrenceSelector(),
            new MaterialOccurrenceSorter(),
            new RandomColorAssigner {Seed = 1},
            new AppearanceOccurrenceColorizer())
        {
        }
    }
}
