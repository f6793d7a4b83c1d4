/*
 * Groups part and assembly occurrences by the volume from their mass properties; any other
 * definition type leaves the volume NaN and is skipped. Each set's key is shown through a format
 * with thousands separators and no decimals.
 */
using Inventor;
using System.Collections.Generic;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal class VolumeOccurrenceSorter : ColorizerComponent, IOccurrenceSorter
	{
		public IEnumerable<IColorSet> Sort(IEnumerable<ComponentOccurrence> occurrences)
		{
            var colorSets = new Dictionary<double, List<ComponentOccurrence>>();

            foreach(var occ in occurrences)
			{
				if(IsValidOccurrence(occ))
				{
					double volume = double.NaN;
					switch(occ.Definition)
					{
						case PartComponentDefinition part:
							volume = part.MassProperties.Volume;
							break;

						case AssemblyComponentDefinition asm:
							volume = asm.MassProperties.Volume;
							break;
					}

					if(!double.IsNaN(volume))
					{
						List<ComponentOccurrence> occs;
						// Volumes are matched by exact double equality, so 12.0 and 12.0000001
						// form separate sets.
						if(colorSets.TryGetValue(volume, out occs))
						{
							occs.Add(occ);
						}
						else
						{
							colorSets.Add(volume,
								new List<ComponentOccurrence>() { occ });
						}
					}
				}
			}

            var result = new List<IColorSet>();
			foreach(var kvp in colorSets)
			{
				// With this format a key of 1234.56 shows as 1,235 cm3 under an English culture.
				result.Add(new ColorSet()
				{
					Key = kvp.Key,
					Occurrences = kvp.Value,
					KeyFormat = @"{0:N0} cm3"
				});
			}

            return result;
		}

		public override string ToString()
		{
			return "Volume";
		}
	}
}
