/*
 * Creates entities by type name when the type isn't known at compile time, then optionally casts,
 * initializes or sets them up. Create searches the runtime assembly's catalog (only in the Editor)
 * and then the general assembly catalog. The other methods call Create and return null after
 * logging when the lookup or the cast to the expected base class fails. The Initialize and Setup
 * overloads require the created type to derive from the DisposableEntity or ResettableEntity form
 * whose type parameters exactly match the argument types.
 */
using UnityEngine;

namespace Melvezo {
    /// <summary>
    /// runtime에 타입을 알 수 없는 entity를 사용하기 위한 interface
    /// wrapper + alpha 의 기능을 가지고 있다
    /// </summary>
    public class DynamicEntity {
        /// <summary>
        /// return instance
        /// </summary>
        public static EntityBase Create(string typeName) {
            var result = default(EntityBase);

            // first, find in runtime assembly(GameScriptAssembly)
            if (UnityEngine.Application.isEditor) {
                // In the Editor the runtime assembly catalog is tried first; outside the Editor
                // this step is skipped and only AssemblyCatalog is searched.
                result = GameSystem.RuntimeAssembly.Catalog.Create<EntityBase>(typeName);
            }

            // find in other... assembly (SceneScriptAssembly, PetScriptAssembly..)
            if (result == null) {
                result = GameSystem.AssemblyCatalog.Create<EntityBase>(typeName);
            }

            // not valid
            if (result == null) {
                Debug.LogError("DynamicEntity.Create(): Can't find the entity: " + typeName);
            }

            return result;
        }

        public static T Create<T>(string typeName) where T : class {
            // A null from Create was already logged there, so only a failed cast logs here.
            EntityBase e = Create(typeName);
            if (e == null)
                return default(T);

            T t = e as T;
            if (t == null)
                Debug.LogError("DynamicEntity.Create(): Can't regard " + typeName + " to" + typeof(T));

            return t;
        }

        public static DisposableEntity Initialize(string typeName) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            // as yields null when the created type doesn't derive from the parameterless
            // DisposableEntity.
            DisposableEntity de = entity as DisposableEntity;
            if (de == null) {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 0 args:");
                return null;
            }
            // The entity is returned even if OnInitialize fails; check IsInitialized to tell.
            de.Initialize();
            return de;
        }

        public static DisposableEntity<T1> Initialize<T1>(string typeName, T1 arg1) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            // Generic classes are invariant, so T1 must match exactly: Initialize("X", 5) infers
            // T1 = int and needs DisposableEntity<int>, while a class deriving from
            // DisposableEntity<long> fails the cast and yields null.
            DisposableEntity<T1> de = entity as DisposableEntity<T1>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 1 args: " + typeof(T1));
                return null;
            }
            de.Initialize(arg1);
            return de;
        }

        public static DisposableEntity<T1, T2> Initialize<T1, T2>(string typeName, T1 arg1, T2 arg2) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            DisposableEntity<T1, T2> de = entity as DisposableEntity<T1, T2>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 2 args: " + typeof(T1) + " / " + typeof(T2));
                return null;
            }
            de.Initialize(arg1, arg2);
            return de;
        }

        public static DisposableEntity<T1, T2, T3> Initialize<T1, T2, T3>(string typeName, T1 arg1, T2 arg2, T3 arg3) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            DisposableEntity<T1, T2, T3> de = entity as DisposableEntity<T1, T2, T3>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 3 args: " + typeof(T1) + " / " + typeof(T2) + " / " + typeof(T3));
                return null;
            }
            de.Initialize(arg1, arg2, arg3);
            return de;
        }

        public static ResettableEntity Setup(string typeName) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            // The Setup overloads mirror Initialize but cast to the ResettableEntity forms and
            // call Setup.
            ResettableEntity de = entity as ResettableEntity;
            if (de == null) {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 0 args:");
                return null;
            }
            de.Setup();
            return de;
        }

        public static ResettableEntity<T1> Setup<T1>(string typeName, T1 arg1) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            ResettableEntity<T1> de = entity as ResettableEntity<T1>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 1 args: " + typeof(T1));
                return null;
            }
            de.Setup(arg1);
            return de;
        }

        public static ResettableEntity<T1, T2> Setup<T1, T2>(string typeName, T1 arg1, T2 arg2) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            ResettableEntity<T1, T2> de = entity as ResettableEntity<T1, T2>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 2 args: " + typeof(T1) + " / " + typeof(T2));
                return null;
            }
            de.Setup(arg1, arg2);
            return de;
        }

        public static ResettableEntity<T1, T2, T3> Setup<T1, T2, T3>(string typeName, T1 arg1, T2 arg2, T3 arg3) {
            EntityBase entity = Create(typeName);
            if (entity == null)
                return null;
            ResettableEntity<T1, T2, T3> de = entity as ResettableEntity<T1, T2, T3>;
            if (de == null) {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 3 args: " + typeof(T1) + " / " + typeof(T2) + " / " + typeof(T3));
                return null;
            }
            de.Setup(arg1, arg2, arg3);
            return de;
        }
    }

    public class DynamicEntitySample {
        public void Test() {
            // The argument's static type makes T1 PointI, so DynEffect must derive from
            // ResettableEntity<PointI> for this call to succeed.
            var dynEffect = DynamicEntity.Setup("DynEffect", default(PointI));
        }
    }
}
