/*
 * Marker attribute without data, allowed on properties and fields.
 */
using System;


namespace Melvezo
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PulserAttribute : Attribute
    {
        public PulserAttribute()
        {
        }
    }
}
