/*
 * Holds strings in an asset. Sort and Unique first remove entries for which
 * StringExtMethod.IsNullOrEmpty is true, then order the rest with the default string comparer or
 * drop repeated values.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    public class StringList : ScriptableObject
    {
        public List<string> Strings = new List<string>();

        public void Sort()
        {
            RemoveEmptyEntry();
            Strings.Sort();
        }

        public void Unique()
        {
            RemoveEmptyEntry();
            Strings = Strings.Distinct().ToList();
        }

        public void RemoveEmptyEntry()
        {
            Strings.RemoveAll(StringExtMethod.IsNullOrEmpty);
            EditorUtilityAccess.SetDirty(this);
        }
    }
}
