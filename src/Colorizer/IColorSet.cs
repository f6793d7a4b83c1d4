/*
 * One group of occurrences sharing a sort key, with its display color and an optional format
 * string for the key.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal interface IColorSet
	{
		object Key { get; set; }
		IEnumerable<ComponentOccurrence> Occurrences { get; set; }
		Color Color { get; set; }
		string KeyFormat { get; set; }
	}
}
