/*
 * Holds Unity objects in an asset. Each operation first removes entries that compare equal to
 * null, which for Unity objects includes destroyed ones.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    public class ObjectList : ScriptableObject 
    {
        public List<Object> Objects = new List<Object>();

        public void Sort()
        {
            RemoveEmptyEntry();
            // Orders ordinally by the type name joined with the object name.
            Objects.Sort((l, r) => string.CompareOrdinal(l.GetType().Name + l.name, r.GetType().Name + r.name));
        }

        public void Unique()
        {
            RemoveEmptyEntry();
            Objects = Objects.Distinct().ToList();
        }

        public void RemoveEmptyEntry()
        {
            Objects.RemoveAll(e => e == null);
            EditorUtilityAccess.SetDirty(this);
        }
    }
}
