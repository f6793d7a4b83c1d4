/*
 * Maps PropertySetEnum values to the identifier strings by which Document.PropertySets is indexed.
 */
namespace Valrizo.T4I.Labs.Colorizer
{
	public class PropertySetsWrapper
	{
		public const string SummaryInformation = "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}";
		public const string DocumentSummaryInformation = "{D5CDD502-2E9C-101B-9397-08002B2CF9AE}";
		public const string DesignTrackingProperties = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
		public const string UserDefinedProperties = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

		public enum PropertySetEnum
		{
			SummaryInformation,
			DocumentSummaryInformation,
			DesignTrackingProperties,
			UserDefinedProperties
		}

		/// <summary>
		/// Entries must stay in enum order because PropertySet indexes by the enum's integer value:
		/// DesignTrackingProperties (2) picks the third string, and a value outside 0-3 throws.
		/// </summary>
		static string[] propertySets =
		{
			SummaryInformation,
			DocumentSummaryInformation,
			DesignTrackingProperties,
			UserDefinedProperties
		};

		public static string PropertySet(PropertySetEnum value)
		{
			return propertySets[(int)value];
		}
	}
}
