/*
 * Groups valid occurrences by the value of one document property, by default Part Number in the
 * design tracking set, producing one color set per distinct value.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal class PropertyOccurrenceSorter : ColorizerComponent, IOccurrenceSorter
	{
		public PropertySetsWrapper.PropertySetEnum PropertySet { get; set; }
			= PropertySetsWrapper.PropertySetEnum.DesignTrackingProperties;
		public string PropertyName { get; set; } = "Part Number";
		public string PropertySetName
		{
			get { return PropertySetsWrapper.PropertySet(PropertySet); }
		}

		public IEnumerable<IColorSet> Sort(IEnumerable<ComponentOccurrence> occurrences)
		{
            var colorSets = new Dictionary<object, List<ComponentOccurrence>>();

            foreach(var occ in occurrences)
			{
				if(IsValidOccurrence(occ))
				{
					if(occ.Definition.Document is Document doc)
					{
						object value;
						try
						{
							// A missing property set or property throws, so all such occurrences
							// fall under the empty-string key instead.
							value = doc.PropertySets
								[PropertySetName]
								[PropertyName]
								.Value;
						}
						catch
						{
							value = "";
						}

						List<ComponentOccurrence> occs;
						// Keys are boxed values compared with Equals, so equal strings share a
						// set, while for example an int 5 and a double 5.0 do not.
						if(colorSets.TryGetValue(value, out occs))
						{
							occs.Add(occ);
						}
						else
						{
							colorSets.Add(value,
								new List<ComponentOccurrence>() { occ });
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
			return "Property";
		}
	}
}
