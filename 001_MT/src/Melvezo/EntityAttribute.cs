/*
 * Declares two class-level attributes: one with no data, and one holding the types passed to its
 * constructor.
 */
using System;

namespace Melvezo {
    [AttributeUsage(AttributeTargets.Class)]
    public class DoNotListingAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ListingOnlyAttribute : Attribute {
        public Type[] Types;

        public ListingOnlyAttribute(params Type[] types) {
            Types = types;
        }
    }
}
