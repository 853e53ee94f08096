using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melvezo
{
    /// Read-only view of a list; changes of the list show through.
    public class ReadOnlyList<T> : ReadOnlyCollection<T>
    {
        public ReadOnlyList(IList<T> list) : base(list)
        {
        }
    }
}
