/*
 * Caches reflection data per runtime type and uses it to fill and tear down fields marked with
 * [Part]. Inject looks up or builds a ClassInfo for the object's type, then gives each instance
 * part field a value, constructing one through its default constructor where the field is null.
 * Uninject needs that cache entry to exist already; it calls Cleanup on each non-null part and
 * clears the field only for part types exposing an Initialize method. An optional Cord set by
 * Initialize decides where the register and unregister helpers send objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;


namespace Melvezo
{
    public class PartCatalog
    {
        /// <summary>
        /// Per-type record: constructor, kind flags, whether public Initialize or Setup methods
        /// exist, and every [Part] field from the type and its base classes.
        /// </summary>
        class ClassInfo
        {
            public class Part
            {
                /// <summary>
                /// Class is the cached record for the field's declared type, not for the value
                /// stored at run time.
                /// </summary>
                public FieldInfo       Field;
                public ClassInfo       Class;
                public PartAttribute   Attribute;
            }

            public Type                               Type;
            public ConstructorInfo                    DefaultConstructor;
            public bool                               IsEntity;
            public bool                               IsFSMPart;
            public bool                               HasSetup;
            public bool                               HasInitialize;
            public List<Part>                         Parts = new List<Part>();
        }


        private Cord curCord;
        /// <summary>
        /// Filled lazily by Inject and, recursively, for part field types; only Cleanup empties it.
        /// </summary>
        private Dictionary<Type, ClassInfo> classInfoes = new Dictionary<Type, ClassInfo>();


        public PartCatalog()
        {
        }

        public void Initialize(Cord cord)
        {
            curCord = cord;
        }

        public void Cleanup()
        {
            // Clears the cache, so later Injects rebuild type data and Uninject logs "Never used
            // before" until the type is seen again.
            classInfoes.Clear();
            curCord = null;
        }


        public void Inject(object obj)
        {
            Type t = obj.GetType();
            // The first Inject of a type pays for the reflection scan; later calls reuse the
            // cached ClassInfo.
            ClassInfo classInfo = classInfoes.GetOrDefault(t) ?? CreateClassInfo(t);

            for (int i = 0; i < classInfo.Parts.Count; ++i)
            {
                ClassInfo.Part part = classInfo.Parts[i];
                // Static [Part] fields are recorded in Parts but never filled or cleaned per
                // object.
                if (part.Field.IsStatic)
                {
                    continue;
                }

                // The returned part is ignored here; only the field assignment matters.
                GetOrConstruct(obj, part);
            }
        }

        public void Uninject(object obj)
        {
            Type t = obj.GetType();
            // Unlike Inject, no ClassInfo is built here, so the type must already be cached,
            // either from an Inject or as some other type's part field type.
            ClassInfo classInfo = classInfoes.GetOrDefault(t);
            if (classInfo == null)
            {
                Debug.LogError("PartCatalog.Uninject(): Never used before: " + t);
                return;
            }

            for (int i = 0; i < classInfo.Parts.Count; ++i)
            {
                ClassInfo.Part part = classInfo.Parts[i];
                if (part.Field.IsStatic)
                {
                    continue;
                }

                InvokeCleanup(obj, part);
            }
        }


        private ClassInfo CreateClassInfo(Type type)
        {
            ClassInfo classInfo = new ClassInfo();
            classInfo.Type = type;

            // Abstract types keep a null constructor. GetConstructor(Type[]) also searches only
            // public instance constructors, so GetOrConstruct later logs instead of building such
            // parts.
            if (type.IsAbstract == false)
            {
                classInfo.DefaultConstructor = type.GetConstructor(Reflection.ZERO_TYPE_ARRAY);
            }

            // IsSubclassOf is false for the type itself, so a plain EntityBase or FSMPartBase
            // instance gets false here.
            classInfo.IsEntity = type.IsSubclassOf(typeof(EntityBase));
            classInfo.IsFSMPart = type.IsSubclassOf(typeof(FSMPartBase));

            CheckInitializeMethod(classInfo);
            // The entry is stored before fields are scanned. A part field whose type is this type,
            // or leads back to it, then finds the cached entry at the lookup below instead of
            // recursing without end.
            classInfoes.Add(classInfo.Type, classInfo);

            // DeclaredOnly with a walk up BaseType visits each level once and picks up private
            // fields of base classes, which a single GetFields call on the derived type would not
            // return.
            while (type != typeof(object))
            {
                foreach (FieldInfo fi in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {                
                    PartAttribute partAttr = fi.GetAttribute<PartAttribute>(true);
                    if (partAttr == null)
                    {
                        continue;
                    }

                    // Part fields must be typed as a strict subclass of EntityBase; a field typed
                    // EntityBase itself is also rejected and skipped.
                    if (fi.FieldType.IsSubclassOf(typeof(EntityBase)) == false)
                    {
                        Debug.LogError("PartCatalog.CreateClassInfo(): [Part] field should be entity: " + fi.DumpString());
                        continue;
                    }

                    ClassInfo.Part part = new ClassInfo.Part();
                    part.Field     = fi;
                    part.Class     = classInfoes.GetOrDefault(fi.FieldType) ?? CreateClassInfo(fi.FieldType);
                    part.Attribute = partAttr;

                    classInfo.Parts.Add(part);
                }

                type = type.BaseType;
            }

            return classInfo;
        }

        private void CheckInitializeMethod(ClassInfo classInfo)
        {
            // GetMethods returns only public methods, inherited ones included, and only the name
            // is compared, so any overload or signature named Initialize or Setup sets the flag.
            MethodInfo[] mi = classInfo.Type.GetMethods();
            for (int i = 0; i < mi.Length; ++i)
            {
                if (mi[i].Name == "Initialize")
                {
                    classInfo.HasInitialize = true;
                }
                if (mi[i].Name == "Setup")
                {
                    classInfo.HasSetup = true;
                }
            }
        }

        private object GetOrConstruct(object obj, ClassInfo.Part part)
        {
            object fieldObj = part.Field.GetValue(obj);
            // An existing value is kept as is; construction happens only for null fields.
            if (fieldObj == null)
            {
                if (part.Attribute.AutoConstruct == false)
                {
                    return null;
                }

                if (part.Class.DefaultConstructor != null)
                {
                    // The new part is created with no arguments and stored straight into the
                    // field.
                    fieldObj = part.Class.DefaultConstructor.Invoke(null);
                    part.Field.SetValue(obj, fieldObj);
                }
                else
                {
                    Debug.LogError("PartCatalog.GetOrConstruct(): Can't construct automatically. No default constructor: " + part.Class.Type);
                }
            }
            return fieldObj;
        }

        private void InvokeCleanup(object obj, ClassInfo.Part part)
        {
            object fieldObj = part.Field.GetValue(obj);
            if (fieldObj == null)
            {
                return;
            }

            // CreateClassInfo admits only EntityBase-derived field types, so a non-null value here
            // is an EntityBase.
            EntityBase partObj = fieldObj as EntityBase;
            partObj.Cleanup();

            // Without a public Initialize on the part type, the cleaned instance stays in the
            // field, and the next Inject reuses it because GetOrConstruct keeps non-null values.
            if (part.Class.HasInitialize)
            {
                part.Field.SetValue(obj, null);
            }
        }

        private void RegisterObjectToCord(object obj, object overrideFilter)
        {
            // Objects go to the current Cord when one was given to Initialize, otherwise to
            // GameSystem directly.
            if (curCord != null)
            {
                curCord.RegisterObject(obj, overrideFilter);
            }
            else
            {
                GameSystem.RegisterObject(obj, overrideFilter);
            }
        }

        private void UnregisterObjectToCord(object obj, object overrideFilter)
        {
            if (curCord != null)
            {
                curCord.UnregisterObject(obj, overrideFilter);
            }
            else
            {
                GameSystem.UnregisterObject(obj, overrideFilter);
            }
        }
    }
}
