/*
 * Contract for a step that consumes finished color sets.
 */
using System.Collections.Generic;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal interface IOccurrenceColorizer
	{
		void Apply(IEnumerable<IColorSet> colorSets);
	}
}
