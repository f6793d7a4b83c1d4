/*
 * Base for colorizer parts: sets DisplayName to the runtime type name and offers a check that an
 * occurrence's definition can be read.
 */
using Inventor;
using System;

namespace Valrizo.T4I.Labs.Colorizer
{
    class ColorizerComponent
    {
        public ColorizerComponent()
        {
            DisplayName = GetType().Name;
        }

        public virtual string DisplayName { get; protected set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DisplayName)) return DisplayName;
            else return GetType().Name;
        }

        /// <summary>
        /// Reading Definition is the whole test, and any exception it throws makes the occurrence
        /// count as invalid.
        /// </summary>
        protected bool IsValidOccurrence(ComponentOccurrence occ)
        {
           try
            {
                var def = occ.Definition;
                return true;
            } catch(Exception e)
            {
                return false;
            }
        }
       
    }
}
