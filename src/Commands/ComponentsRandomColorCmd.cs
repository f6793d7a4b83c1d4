/*
 * Gives the base colour command a leaf occurrence selector, a property-based sorter, a random
 * colour assigner and an appearance colorizer; it adds no behaviour of its own.
 */
using Valrizo.T4I.Labs.Colorizer;
using Inventor;
using log4net;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    internal class ComponentsRandomColorCmd : ComponentsColorCmdBase
    {
        public ComponentsRandomColorCmd(Application inventor)
            : base(
                inventor,
                new LeafOccurrenceSelector(),
                new PropertyOccurrenceSorter(),
                new RandomColorAssigner(),
                new AppearanceOccurrenceColorizer()
                )
        {
        }
    }
}
