/*
 * Contract for grouping occurrences into color sets keyed by a shared value.
 */
using Inventor;
using System.Collections.Generic;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal interface IOccurrenceSorter
	{
		IEnumerable<IColorSet> Sort(IEnumerable<ComponentOccurrence> occurrences);
	}
}
