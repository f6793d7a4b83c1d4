/*
 * Groups valid occurrences into one color set per active material name of their part document.
 * Occurrences whose definition is not a part, such as subassemblies, are left out, and every set
 * returned holds at least one occurrence.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal class MaterialOccurrenceSorter : ColorizerComponent, IOccurrenceSorter
	{
		public IEnumerable<IColorSet> Sort(IEnumerable<ComponentOccurrence> occurrences)
		{
            var colorSets = new Dictionary<string, List<ComponentOccurrence>>();

            foreach(var occ in occurrences)
			{
				if(IsValidOccurrence(occ))
				{
					var refDef = occ.Definition as PartComponentDefinition;
					if(refDef != null)
					{
						var partDoc = refDef.Document as PartDocument;
						if(partDoc != null)
						{
                            // Keys use the default ordinal, case-sensitive string comparer, so
                            // names that differ only in case give separate sets.
                            string materialName = partDoc.ActiveMaterial.Name;
							List<ComponentOccurrence> occs;
							if(colorSets.TryGetValue(materialName, out occs))
							{
								occs.Add(occ);
							}
							else
							{
								colorSets.Add(materialName,
									new List<ComponentOccurrence>() { occ });
							}
						}
					}
				}
			}

            var result = new List<IColorSet>();
			foreach(var kvp in colorSets)
			{
				result.Add(new ColorSet() { Key = kvp.Key, Occurrences = kvp.Value });
			}

            return result;
		}

		public override string ToString()
		{
			return "Material";
		}
	}
}
