using System;
using Inventor;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// Reads the coordinates typed in the document's length units, for both work point UIs.
    /// </summary>
    internal static class WorkpointValues
    {
        /// <summary>
        /// The arguments in database length units, or null with the reason in error when a value is
        /// empty or no length.
        /// </summary>
        public static OnCreateWorkpointHandlerArgs Read(Document document, string x, string y, string z, bool createFixed, out string error)
        {
            var expressions = new[] { x, y, z };
            var values = new double[3];
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    values[i] = document.UnitsOfMeasure.GetValueFromExpression(expressions[i], UnitsTypeEnum.kDefaultDisplayLengthUnits);
                }
                catch (ArgumentException)
                {
                    error = $"{"XYZ"[i]}: invalid value \"{expressions[i]}\"";
                    return null;
                }
            }

            error = string.Empty;
            return new OnCreateWorkpointHandlerArgs { X = values[0], Y = values[1], Z = values[2], CreateFixed = createFixed };
        }
    }
}
