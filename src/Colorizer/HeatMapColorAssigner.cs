/*
 * Gives color sets a green-to-red gradient ordered by key. Sets are sorted ascending unless
 * Ascending is false. The lower half gets red rising from 0 with full green, and the upper half
 * gets full red with green falling from 255. Each Color is overwritten and the sorted array is
 * returned.
 */
using System.Linq;
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
    internal class HeatMapColorAssigner : ColorizerComponent, IColorAssigner
    {
        public bool Ascending { get; set; } = true;

        private Inventor.Application inventor;
        public IEnumerable<IColorSet> AssignColors(IEnumerable<IColorSet> colorSets)
        {
            if (colorSets.Any() == false)
            {
                return colorSets;
            }
            // The application comes from the first occurrence of the first set, so that set must
            // hold at least one occurrence.
            inventor = colorSets.FirstOrDefault().Occurrences.FirstOrDefault().Application as Inventor.Application;

            // first sort color set in order which the keys have
            var sortedColorSets = this.Ascending ? colorSets.OrderBy(x => x.Key).ToArray() : colorSets.OrderByDescending(x => x.Key).ToArray();
            var count = sortedColorSets.Length;
            // With four sets the step is 510/4 = 127, so colors run (0,255,0), (127,255,0),
            // (255,255,0), (255,128,0).
            byte step = (byte)(0xff * 2 / count);
            byte channel = 0;
            for (var i = 0; i < count / 2; i++)
            {
                sortedColorSets[i].Color = inventor.TransientObjects.CreateColor(channel, 0xff, 0, 1);
                channel += step;
            }
            channel = 0xff;
            for (var i = count / 2; i < count; i++)
            {
                sortedColorSets[i].Color = inventor.TransientObjects.CreateColor(0xff, channel, 0, 1);
                channel -= step;
            }
            return sortedColorSets;
        }
        public override string ToString()
        {
            return "Heatmap";
        }
    }
}
