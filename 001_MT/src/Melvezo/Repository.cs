using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// holds the resources.
    /// gets a resource by the name.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("SUF/Repository")]
    public class Repository : MonoBehaviour, IFirstAwake
    {
        public static Repository Singleton;
        public bool ArrangeNow; // SceneEditor 와 연동
        public bool Combine;  // singleton 정책을 무시하고 현 객체의 데이터를 singleton에 병합한다.
        public List<Object> Resources;
        public Dictionary<string, Object> NameMap = new Dictionary<string, Object>();

        //////////////////////////////////////////////////////////////////////////
        //

        int IFirstAwake.FirstAwakePriority { get { return 3000 + (Combine? 1 : 0); } }

        /// <summary>
        /// Combining repositories report priority 3001; the main one reports 3000.
        /// </summary>
        void IFirstAwake.FirstAwake()
        {
            // Arrange runs for every repository, combining or not, before the singleton is
            // assigned.
            Arrange();

            // Singleton 정책
            // - 유지되는 객체는 최초 Awake()에서 Singleton 으로 설정된다.
            // - 선행하지 않는 병합 객체는 Awake()에서 병합하고, 다른 Awake()에서 참조할 수 있도록 파괴된다.
            // - 병합 객체보다 선행된 병합 객체가 존재하는 경우에는 파괴된다.
            // - 이후 병합되지 않는 객체는 중복으로 판단해서 에러 처리한다.
            if (Combine)
                return;

            // A second non-combining repository logs an error but still replaces Singleton.
            if (Singleton != null)
                Debug.LogError("Repository: Repository component duplicated!!");

            Singleton = this;
        }

        void Awake()
        {
            // A combining repository merges its resources into Singleton and then destroys its own
            // GameObject. Without a Singleton, it stays alive and warns, except in editing mode.
            if (Combine){
                if (Singleton == null){
                    if (!ApplicationEx.IsEditingMode)
                        Debug.LogWarning("Repository.Awake(): Can't fine the Repository to combine: " + name);
                    return;
                }

                Singleton.CombineFrom(this);
                Object.Destroy(gameObject);
            }
        }

        void Update()
        {
            // This is an inspector toggle: Arrange runs once and the flag resets. With
            // ExecuteInEditMode, this also runs in the editor.
            if (ArrangeNow){
                ArrangeNow = false;
                Arrange();
            }
        }

        void OnDestroy()
        {
            // Only a non-combining repository clears Singleton. Destroying a merged one leaves it
            // in place.
            if (!Combine)
                Singleton = null;
        }

        /// <summary>
        /// 해당 이름을 가진 리소스가 포함되는지 확인한다.
        /// </summary>
        public static bool Contains(string name)
        { return Singleton.NameMap.GetOrDefault(name) != null; }

        /// <summary>
        /// 해당 이름을 가진 리소스를 찾는다.
        /// </summary>
        public static Object Find(string name)
        {
            // Every static lookup dereferences Singleton, so each one requires a live
            // non-combining repository.
            var obj = Singleton.NameMap.GetOrDefault(name);
            if (obj == null)
                Debug.LogError("Repository.Find(): FAIL: " + name);

            return obj;
        }

        /// <summary>
        /// 해당 이름을 가진 리소스를 찾는다.
        /// </summary>
        public static T Find<T>(string name) where T : class
        {
            var obj = Singleton.NameMap.GetOrDefault(name);
            if (obj == null)
                Debug.LogError("Repository.Find<T>(): FAIL: " + name);

            return obj as T;
        }

        /// <summary>
        /// 해당 이름을 가진 리소스를 찾아서 원하는 컴포넌트를 리턴한다.
        /// </summary>
        public static T FindComponentOf<T>(string name) where T : Component
        {
            // A name that maps to something other than a GameObject fails exactly like a missing
            // name.
            var obj = Singleton.NameMap.GetOrDefault(name) as GameObject;
            if (obj == null) {
                Debug.LogError("Repository.FindComponentOf<T>(): FAIL: " + name);
                return null;
            }

            return obj.GetComponent<T>();
        }

        /// <summary>
        /// 해당 이름의 GameObject를 만든다.
        /// </summary>
        public static GameObject Instantiate(string name)
        {
            // Find<T> already logs on a miss, so a missing name logs twice.
            var goPrefab = Repository.Find<GameObject>(name);
            if (goPrefab == null){
                Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")");
                return null;
            }

            return Object.Instantiate(goPrefab);
        }

        /// <summary>
        /// 해당 이름의 GameObject를 만든다.
        /// </summary>
        public static GameObject Instantiate(string name, Vector3 pos, Quaternion rot)
        {
            var goPrefab = Repository.Find<GameObject>(name);
            if (goPrefab == null){
                Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")");
                return null;
            }

            return Object.Instantiate(goPrefab, pos, rot);
        }

        /// <summary>
        /// 프리팹을 대치한다.
        /// </summary>
        public static void ReplacePrefabToInstance(string name, Object obj)
        {
            // Only names already present can be replaced. Resources is left untouched, so the next
            // Arrange rebuilds NameMap and drops the replacement.
            var dict = Singleton.NameMap;
            if (!dict.ContainsKey(name)) {
                Debug.LogError("Repository.ReplacePrefabToInstance(): Can't fine the name(" + name + ")");
                return;
            }

            dict[name] = obj;
        }

        //////////////////////////////////////////////////////////////////////////
        //

        void Arrange()
        {
            // null 제거
            Resources.RemoveAll((r) => r==null);
            // 중복 제거
            Resources = Resources.Distinct().ToList();
            // 정렬
            Resources.Sort((l, r) => string.CompareOrdinal(l.GetType().Name + l.name, r.GetType().Name + r.name));
            // 맵 갱신
            NameMap.Clear();
            // NameMap is filled in sorted order: type name plus object name, compared ordinally.
            // On a name clash, the first in that order wins and the later ones log an error.
            for(int ii = 0; ii < Resources.Count; ++ii){
                Object res = Resources[ii];
                AddName(res);
            }
        }

        bool AddName(Object resource)
        {
            // Duplicate names are rejected and the first entry is kept.
            if (NameMap.ContainsKey(resource.name)){
                Debug.LogError("Repository: Resource.name(" + resource.name + ") is duplicated");
                return false;
            }

            NameMap.Add(resource.name, resource);
            // The list itself is registered, and its entries are added recursively under their own
            // names.
            var list = resource as ObjectList;
            if (list != null)
                for(int ii=0, ie=list.Objects.Count; ii<ie; ++ii) {
                    var obj = list.Objects[ii];
                    AddName(obj);
                }

            return true;
        }

        void CombineFrom(Repository rhs)
        {
            // Identical objects from rhs are removed by Arrange's Distinct. Distinct objects that
            // share a name are logged as duplicates.
            Resources.AddRange(rhs.Resources);
            Arrange();
        }
    }
}
