/*
 * Contract for choosing which occurrences of an assembly document are processed.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal interface IOccurrenceSelector
	{
		IEnumerable<ComponentOccurrence> Select(AssemblyDocument asm);
	}
}
