/*
 * Groups occurrences into color sets by their mass. Part and assembly definitions are read through
 * their mass properties. Any other definition type, and any occurrence whose definition cannot be
 * read, is left out. Each distinct mass becomes one set.
 */
using Inventor;
using System.Collections.Generic;

namespace Valrizo.T4I.Labs.Colorizer
{
    class MassOccurrenceSorter : ColorizerComponent, IOccurrenceSorter
    {
        public IEnumerable<IColorSet> Sort(IEnumerable<ComponentOccurrence> occurrences)
        {
            
            Dictionary<double,List<ComponentOccurrence>> dict = new();

            foreach (var occ in occurrences)
            {
                if(!IsValidOccurrence(occ))
                {
                    continue;
                }

                // NaN marks a definition that is neither a part nor an assembly, and the check
                // below then skips that occurrence.
                double mass = double.NaN;

                switch (occ.Definition)
                {
                    case PartComponentDefinition partDef:
                        mass = partDef.MassProperties.Mass;
                        break;
                    case AssemblyComponentDefinition asmDef:
                        mass = asmDef.MassProperties.Mass;
                        break;
                    default:
                        break;
                }

                if (!double.IsNaN(mass))
                {
                    // Keys are exact doubles, so 1.2345 and 1.2346 form separate sets even though
                    // both display as "1.235 kg".
                    if (dict.TryGetValue(mass, out var list))
                    {
                        list.Add(occ);
                    }
                    else
                    {
                        dict.Add(mass, new() { occ });
                    }
                }
            }
            List<IColorSet> result = new List<IColorSet>();
            foreach(var entry in dict)
            {
                // KeyFormat displays the key with three decimals, e.g. 2.5 as "2.500 kg". Sets
                // come out in the dictionary's enumeration order, not sorted by mass.
                result.Add(new ColorSet() { Key = entry.Key, Occurrences = entry.Value, KeyFormat = "{0:N3} kg" });
            }

            return result;
        }

        
        public override string ToString()
        {
            return "Mass";
        }
    }
}
