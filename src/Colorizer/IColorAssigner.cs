/*
 * Contract for giving color sets their colors and returning the sets.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal interface IColorAssigner
	{
		IEnumerable<IColorSet> AssignColors(IEnumerable<IColorSet> colorSets);
	}
}
