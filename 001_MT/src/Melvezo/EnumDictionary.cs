using System.Collections.Generic;

namespace Melvezo
{
    /// Dictionary keyed by an enum.
    public class EnumDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : struct
    {
    }
}
