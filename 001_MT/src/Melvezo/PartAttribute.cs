/*
 * Marks a field as a part that PartCatalog fills on Inject and cleans up on Uninject, carrying an
 * optional filter and an auto-construct switch.
 */
using System;
using JetBrains.Annotations;

namespace Melvezo
{
    [AttributeUsage(AttributeTargets.Field)]
    [MeansImplicitUse(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign)]
    public class PartAttribute : Attribute
    {
        public PartAttribute() : this(null)
        {
        }

        /// <summary>
        /// When false, PartCatalog leaves a null field as null instead of building the part.
        /// </summary>
        public bool AutoConstruct = true;

        public PartAttribute(object filter)
        {
            Filter = filter;
            // Inside this class, Filter names the field, so the type is reached through
            // Melvezo.Filter. Only a non-null filter equal to Filter.Override sets the flag, so
            // the parameterless constructor always gives false.
            HasOverrideFilter = filter != null && filter.Equals(Melvezo.Filter.Override);
        }

        public object Filter;
        public bool HasOverrideFilter;
    }
}
