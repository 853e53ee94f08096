using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo {
	/// <summary>
	/// 필드에 리소스, 트리, 하위 오브젝트를 자동으로 등록해주는 Utility 클래스.
	/// </summary>
	public class AssetInjector {
		#region public

		/// <summary>
		/// <para>해당 obj에 Attribute된 필드에 리소스, 트리, 하위 오브젝트를 자동으로 설정.</para>
		/// <para>project-setting/execution-order 설정이 필요합니다!! 한 프레임 당 1회만 호출해야 합니다!!</para>
		/// </summary>
		/// <param name="obj"></param>
		public static void Inject(object obj) {
			// The runtime type is used, so a derived instance also receives its base classes'
			// members. ClassInfo is built once per type and then taken from the cache.
			Type type = obj.GetType();
			ClassInfo classInfo = GetOrCreateClassInfo(type);
			// One working set serves every member in this call, so members with the same path or
			// prefab name share one instance. The set is emptied and returned to the pool at the
			// end, so nothing is shared across calls.
			WorkingSet workingSet = SpawnWorkingSet();

			foreach (var info in classInfo.GameObjectInfos) {
				InjectGameObj(obj, info, workingSet);
			}
			foreach (var info in classInfo.SceneObjectInfos) {
				InjectSceneObj(obj, info);
			}
			foreach (var info in classInfo.AssetInfos) {
				InjectAsset(obj, info);
			}
			foreach (var info in classInfo.PrefabInfos) {
				InjectPrefab(obj, info, workingSet);
			}

			DespawnWorkingSet(workingSet);
		}

		/// <summary>
		/// <para>Inject 해제</para>
		/// </summary>
		/// <param name="obj"></param>
		public static void Uninject(object obj) {
			Type type = obj.GetType();
			ClassInfo classInfo = classInfos.GetOrDefault(type);
			if (classInfo == null) {
				Debug.LogError("AssetInjector.Uninject(): This type have never injected: " + type.Name);
				return;
			}
			WorkingSet workingSet = SpawnWorkingSet();

			// Managed members are released first, then the other kinds in the reverse of Inject's
			// order. Nothing is destroyed until PurgeInstantiatedGameObj runs at the end, so every
			// member can still read its own value to find what it must release.
			foreach (var info in classInfo.ManagedInfos) {
				UninjectManaged(obj, info);
			}
			foreach (var info in classInfo.PrefabInfos) {
				UninjectPrefab(obj, info, workingSet);
			}
			foreach (var info in classInfo.AssetInfos) {
				UninjectAsset(obj, info);
			}
			foreach (var info in classInfo.SceneObjectInfos) {
				UninjectSceneObj(obj, info);
			}
			foreach (var info in classInfo.GameObjectInfos) {
				UninjectGameObj(obj, info, workingSet);
			}

			PurgeInstantiatedGameObj(workingSet);
			DespawnWorkingSet(workingSet);
		}

		/// <summary>
		/// <para>(static 멤버에만 적용)해당 obj에 Attribute된 필드에 리소스, 트리, 하위 오브젝트를 자동으로 설정.</para>
		/// <para>project-setting/execution-order 설정이 필요합니다!! 한 프레임 당 1회만 호출해야 합니다!!</para>
		/// </summary>
		/// <param name="type"></param>
		public static void Inject(Type type) {
			ClassInfo classInfo = GetOrCreateClassInfo(type);
			WorkingSet workingSet = SpawnWorkingSet();

			foreach (var info in classInfo.StaticGameObjectInfos) {
				// Static members are set through reflection with a null target.
				InjectGameObj(null, info, workingSet);
			}
			foreach (var info in classInfo.StaticSceneObjectInfos) {
				InjectSceneObj(null, info);
			}
			foreach (var info in classInfo.StaticAssetInfos) {
				InjectAsset(null, info);
			}
			foreach (var info in classInfo.StaticPrefabInfos) {
				InjectPrefab(null, info, workingSet);
			}

			DespawnWorkingSet(workingSet);
		}

		/// <summary>
		/// <para>(static 멤버에만 적용)Inject 해제</para>
		/// </summary>
		/// <param name="type"></param>
		public static void Uninject(Type type) {
			// Only the static lists are released here. A type never passed to Inject has no
			// ClassInfo and is refused with an error.
			ClassInfo classInfo = classInfos.GetOrDefault(type);
			if (classInfo == null) {
				Debug.LogError("AssetInjector.Uninject(): This type have never injected: " + type.Name);
				return;
			}
			WorkingSet workingSet = SpawnWorkingSet();

			foreach (var info in classInfo.StaticManagedInfos) {
				UninjectManaged(null, info);
			}
			foreach (var info in classInfo.StaticPrefabInfos) {
				UninjectPrefab(null, info, workingSet);
			}
			foreach (var info in classInfo.StaticAssetInfos) {
				UninjectAsset(null, info);
			}
			foreach (var info in classInfo.StaticSceneObjectInfos) {
				UninjectSceneObj(null, info);
			}
			foreach (var info in classInfo.StaticGameObjectInfos) {
				UninjectGameObj(null, info, workingSet);
			}

			PurgeInstantiatedGameObj(workingSet);
			DespawnWorkingSet(workingSet);
		}

		#endregion // public

		#region private

		#region container

		class InfoBase {
			public MemberInfo		Member;
			public PropertyInfo		Property;
			public bool				IsVirtual;
			public FieldInfo		Field;
			public Type				TargetType;
			public bool				IsStatic;
		}

		/// <summary>
		/// 하위 GameObject를 등록하기 위해 필요한 정보를 가진 컨테이너
		/// </summary>
		class GameObjectInfo : InfoBase {
			public GameObjectAttribute	Attr;
			public string				RawPath;
		}

		/// <summary>
		/// Scene의 고유 GameObject를 등록하기 위해 필요한 정보를 가진 컨테이너
		/// </summary>
		class SceneObjectInfo : InfoBase {
			public SceneObjectAttribute Attr;
		}

		/// <summary>
		/// Resource를 등록하기 위해 필요한 정보를 가진 컨테이너
		/// </summary>
		class AssetInfo : InfoBase {
			public AssetAttribute Attr;
		}

		/// <summary>
		/// Prefab을 등록하기 위해 필요한 정보를 가진 컨테이너
		/// </summary>
		class PrefabInfo : InfoBase {
			public bool		UsePool;
			public string	RawName;
			public string	PrefabName;
			public string	Id;
			public string	ParentPath;
			public string	InstanceName;
			public string	ChildPath;
			public bool		DoNotInitializeTransform;
		}

		/// <summary>
		/// 관리 대상을 등록하기 위해 필요한 정보를 가진 컨테이너
		/// </summary>
		class ManagedInfo : InfoBase {
			public ManagedAttribute Attr;
		}

		/// <summary>
		/// 클래스에 대한 Inject/Uninject 정보를 담는 컨테이너
		/// </summary>
		class ClassInfo {
			public Type							Type;
			public Type							ParentType;
			public List<GameObjectInfo>			GameObjectInfos				= new List<GameObjectInfo>();
			public List<SceneObjectInfo>		SceneObjectInfos			= new List<SceneObjectInfo>();
			public List<AssetInfo>				AssetInfos					= new List<AssetInfo>();
			public List<PrefabInfo>				PrefabInfos					= new List<PrefabInfo>();
			public List<ManagedInfo>			ManagedInfos				= new List<ManagedInfo>();

			public List<GameObjectInfo>			StaticGameObjectInfos		= new List<GameObjectInfo>();
			public List<SceneObjectInfo>		StaticSceneObjectInfos		= new List<SceneObjectInfo>();
			public List<AssetInfo>				StaticAssetInfos			= new List<AssetInfo>();
			public List<PrefabInfo>				StaticPrefabInfos			= new List<PrefabInfo>();
			public List<ManagedInfo>			StaticManagedInfos			= new List<ManagedInfo>();
		}

		/// <summary>
		/// Inject 중 사용할 스택 객체.
		/// </summary>
		class WorkingSet {
			public Dictionary<string, GameObject>	InstantiatedGameObjs	= new Dictionary<string, GameObject>();
			public Dictionary<string, GameObject>	InstantiatedPrefabs		= new Dictionary<string, GameObject>();
			public Dictionary<string, GameObject>	SpawnedPrefabs			= new Dictionary<string, GameObject>();
		}

		#endregion // container

		// member variable

		/// <summary>
		/// 타입에 대한 정보 캐시. Type당 한번만 수집한다.
		/// </summary>
		static Dictionary<Type, ClassInfo> classInfos = new Dictionary<Type, ClassInfo>();
		
		/// <summary>
		/// 수집 과정에서 사용할 Pool.
		/// </summary>
		static Pool<WorkingSet> pool = new Pool<WorkingSet>();

		/// <summary>
		/// Type에 대한 정보를 제공한다.
		/// 등록되지 않은 Type인 경우에는 새로 생성한다.
		/// </summary>
		/// <param name="t">Type</param>
		static ClassInfo GetOrCreateClassInfo(Type t) {
			return classInfos.GetOrDefault(t) ?? CreateClassInfo(t);
		}

		/// <summary>
		/// Type에 대한 정보 수집 객체 생성
		/// </summary>
		/// <param name="type">Type</param>
		/// <returns>수집 완료된 객체</returns>
		static ClassInfo CreateClassInfo(Type type) {
			// base class에 대한 inject/uninject 정보 준비
			Type		parentType = type.BaseType;
			// Base classes are built and cached first, stopping at object. Their lists are copied
			// in before this type's own members are added. Inherited members therefore come first
			// in every list, and the info objects are shared by reference with the base ClassInfo.
			ClassInfo	parentInfo = (parentType != typeof(object)) ? GetOrCreateClassInfo(parentType) : null;

			ClassInfo info = new ClassInfo();
			info.Type = type;
			info.ParentType = parentType;

			// 부모 클래스의 정보를 상속한다
			if (parentInfo != null) {
				info.GameObjectInfos.AddRange(parentInfo.GameObjectInfos);
				info.SceneObjectInfos.AddRange(parentInfo.SceneObjectInfos);
				info.AssetInfos.AddRange(parentInfo.AssetInfos);
				info.PrefabInfos.AddRange(parentInfo.PrefabInfos);
				info.ManagedInfos.AddRange(parentInfo.ManagedInfos);

				// Static members of base classes are copied too, so Inject(Type) on a derived type
				// also sets its base types' static members.
				info.StaticGameObjectInfos.AddRange(parentInfo.StaticGameObjectInfos);
				info.StaticSceneObjectInfos.AddRange(parentInfo.StaticSceneObjectInfos);
				info.StaticAssetInfos.AddRange(parentInfo.StaticAssetInfos);
				info.StaticPrefabInfos.AddRange(parentInfo.StaticPrefabInfos);
				info.StaticManagedInfos.AddRange(parentInfo.StaticManagedInfos);
			}

			// 멤버를 순회하며 Inject/Uninject 정보 수집
			InspectMember(info);

			// 캐싱
			classInfos.Add(info.Type, info);
			return info;
		}

		/// <summary>
		/// <para>Type에 선언된 멤버 중 Attribute된 멤버를 찾아 저장.</para>
		/// </summary>
		/// <param name="classInfo">수집 완료된 객체</param>
		static void InspectMember(ClassInfo classInfo) {
			// 멤버 정보의 로드
			BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
			// DeclaredOnly is used because inherited members already arrive through the parent
			// ClassInfo. Without it they would be registered twice.
			foreach (MemberInfo m in classInfo.Type.GetMembers(flags)) {
				// A member carrying several attributes is registered once for each attribute kind.
				ParseGameObj(classInfo, m);
				ParseSceneObj(classInfo, m);
				ParseAsset(classInfo, m);
				ParsePrefab(classInfo, m);
				ParseManaged(classInfo, m);
			}
		}

		/// <summary>
		/// member를 Reflection해서 얻을 수 있는 최소한의 정보를 담은 객체를 생성한다.
		/// </summary>
		/// <typeparam name="T">필요한 정보만 담은 sub-class.</typeparam>
		/// <param name="m">대상 멤버</param>
		/// <returns>생성된 정보 컨테이너</returns>
		static T ComposeInfo<T>(MemberInfo m) where T : InfoBase, new() {
			T info = new T();

			// Get MemberInfo.
			info.Member = m;

			// Decopmose MemberInfo.
			info.Property = m as PropertyInfo;
			if (info.Property != null) {
				// Both accessors are required: Inject sets the property, and Uninject reads it
				// back before clearing it. A null return makes the caller skip the member after
				// the logged error.
				if (info.Property.CanRead == false || info.Property.CanWrite == false) {
					Debug.LogError("AssetInjector.ComposeInfo(): Property should be able to read and write: " + m.DumpString());
					return null;
				}
				info.IsVirtual = info.Property.IsVirtual();
			}

			info.Field = m as FieldInfo;
			info.TargetType = m.GetFieldOrPropertyType();

			if (info.TargetType == null) {
				Debug.LogError("AssetInjector.ComposeInfo(): WTH??: " + m.DumpString());
				return null;
			}

			info.IsStatic = m.IsStatic();
			return info;
		}
		
		/// <summary>
		/// Reflection으로 얻어와 생성된 info들을 윈하는 list에 분류해서 등록
		/// </summary>
		static void AddInfo<T>(List<T> instanceList, List<T> staticList, T info) where T : InfoBase {
			if (info.IsVirtual) {
				// Virtual member는 기존 등록된 것이 있다면 그 대신 삽입되어야 한다.
				MethodInfo getter = info.Property.GetGetMethod(true);
				for (int i = 0; i < instanceList.Count; i++) {
					T target = instanceList[i];
					if (target.IsVirtual == false) {
						continue;
					}
					MethodInfo targetGetter = target.Property.GetGetMethod(true);
					// Getters are compared by base definition, so an override in a derived class
					// replaces the entry its base class contributed. The member is then injected
					// once, through the most derived declaration. Only the first match is removed,
					// and static lists are not searched.
					if (targetGetter.GetBaseDefinition() == getter.GetBaseDefinition()) {
						instanceList.RemoveAt(i);
						break;
					}
				}
			}

			if (info.IsStatic) {
				staticList.Add(info);
			} else {
				instanceList.Add(info);
			}
		}

		/// <summary>
		/// GameObjectAttribute를 Parsing하여 정보를 수집
		/// </summary>
		/// <param name="classInfo"></param>
		/// <param name="m"></param>
		static void ParseGameObj(ClassInfo classInfo, MemberInfo m) {
			GameObjectAttribute attr = m.GetAttribute<GameObjectAttribute>(false);
			if (attr == null) {
				return;
			}

			GameObjectInfo info = ComposeInfo<GameObjectInfo>(m);
			if (info == null) {
				return;
			}

			info.Attr = attr;
			// For example, ParentPath "UI" and Name "Hud" give "UI/Hud". This string is only the
			// sharing key; the object itself is created from Name and ParentPathTokens.
			info.RawPath = attr.ParentPath + "/" + attr.Name;

			// Only GameObject or a Component subclass is accepted. Anything else is dropped here
			// and never reaches Inject.
			if (info.TargetType != typeof(GameObject) && info.TargetType.IsSubclassOf(typeof(Component)) == false) {
				Debug.LogError("AssetInjector.ParseGameObj(): Invalid GameObject type: " + m.DumpString());
				return;
			}

			AddInfo(classInfo.GameObjectInfos, classInfo.StaticGameObjectInfos, info);
		}

		/// <summary>
		/// SceneObjectAttribute를 Parsing하여 정보를 수집
		/// </summary>
		/// <param name="classInfo"></param>
		/// <param name="m"></param>
		static void ParseSceneObj(ClassInfo classInfo, MemberInfo m) {
			SceneObjectAttribute attr = m.GetAttribute<SceneObjectAttribute>(false);
			if (attr == null) {
				return;
			}

			SceneObjectInfo info = ComposeInfo<SceneObjectInfo>(m);
			if (info == null) {
				return;
			}

			info.Attr = attr;

			if (info.TargetType != typeof(GameObject) && info.TargetType.IsSubclassOf(typeof(Component)) == false) {
				Debug.LogError("AssetInjector.ParseSceneObj(): Invalid SceneObject type: " + m.DumpString());
				return;
			}

			AddInfo(classInfo.SceneObjectInfos, classInfo.StaticSceneObjectInfos, info);
		}

		/// <summary>
		/// AssetAttribute를 Parsing하여 정보를 수집
		/// </summary>
		/// <param name="classInfo"></param>
		/// <param name="m"></param>
		static void ParseAsset(ClassInfo classInfo, MemberInfo m) {
			AssetAttribute attr = m.GetAttribute<AssetAttribute>(false);
			if (attr == null) {
				return;
			}

			AssetInfo info = ComposeInfo<AssetInfo>(m);
			if (info == null) {
				return;
			}

			info.Attr = attr;

			// string and byte[] are allowed because InjectAsset fills them from a TextAsset's text
			// or bytes.
			if (info.TargetType.IsSubclassOf(typeof(UnityEngine.Object)) == false
				&& info.TargetType != typeof(string)
				&& info.TargetType != typeof(byte[])) {
				Debug.LogError("AssetInjector.ParseAsset(): Invalid asset type: " + m.DumpString());
				return;
			}

			AddInfo(classInfo.AssetInfos, classInfo.StaticAssetInfos, info);
		}

		/// <summary>
		/// PrefabAttribute를 Parsing하여 정보를 수집
		/// </summary>
		/// <param name="classInfo"></param>
		/// <param name="m"></param>
		static void ParsePrefab(ClassInfo classInfo, MemberInfo m) {
			PrefabAttribute attr = m.GetAttribute<PrefabAttribute>(false);
			if (attr == null) {
				return;
			}

			PrefabInfo info = ComposeInfo<PrefabInfo>(m);
			if (info == null) {
				return;
			}

			info.UsePool				= attr.UsePool;
			info.RawName				= attr.PrefabName;
			info.ParentPath				= attr.ParentPath;
			info.InstanceName			= attr.InstanceName;
			info.ChildPath				= attr.ChildPath;
			info.DoNotInitializeTransform = attr.DoNotInitializeTransform;

			// "Enemy#boss" splits into "Enemy" and "boss", and "Enemy" gives an empty Id. "A#B#c"
			// splits at the last '#', giving "A#B" and "c". RawName, not PrefabName, is the
			// sharing key, so "Enemy#a" and "Enemy#b" become two instances while two "Enemy#a"
			// members share one.
			ParseNamePart(info.RawName, out info.PrefabName, out info.Id);

			AddInfo(classInfo.PrefabInfos, classInfo.StaticPrefabInfos, info);
		}

		/// <summary>
		/// ManagedAttribute을 Parsing하여 정보를 수집
		/// </summary>
		/// <param name="classInfo"></param>
		/// <param name="m"></param>
		static void ParseManaged(ClassInfo classInfo, MemberInfo m) {
			ManagedAttribute attr = m.GetAttribute<ManagedAttribute>(false);
			if (attr == null) {
				return;
			}

			ManagedInfo info = ComposeInfo<ManagedInfo>(m);
			if (info == null) {
				return;
			}

			info.Attr = attr;

			Type t = info.TargetType;
			bool isValid = false;

			// 명시적으로 Managed 대상인 것들
			isValid |= t.IsSubclassOfInclusive(typeof(Chore));
			// EntityBase itself is rejected and only its subclasses pass, while the Chore check
			// also accepts Chore itself.
			isValid |= t.IsSubclassOf(typeof(EntityBase));
			isValid |= (t == typeof(GameObject));
			// 컨테이너
			isValid |= t.IsList();
			isValid |= t.IsHashSet();
			isValid |= t.IsDictionary();
			// value는 정책 상 auto 관리 대상이 될 수 없다.(disposable이나 generic을 구별할 방법이 없음)
			isValid |= t.IsArray && !t.GetElementTypeEx().IsValueType;

			if (isValid == true) {
				AddInfo(classInfo.ManagedInfos, classInfo.StaticManagedInfos, info);
			} else {
				Debug.LogError("AssetInjector.ParseManaged(): Invalid target type: " + m.DumpString());
			}
		}

		/// <summary>
		/// Prefab의 Name을 부분별로 분해하는 메소드
		/// </summary>
		/// <param name="rawName">원본 이름</param>
		/// <param name="name">Prefab 이름</param>
		/// <param name="id">ID</param>
		static void ParseNamePart(string rawName, out string name, out string id) {
			int i = rawName.LastIndexOf('#');
			if (i == -1) {
				name = rawName;
				id = string.Empty;
			} else {
				name = rawName.Substring(0, i);
				// A trailing '#', as in "Enemy#", leaves nothing after it, so Id falls back to
				// empty with a warning.
				if (rawName.Length <= (i + 1)) {
					Debug.LogWarning("PrefabPool.ParseNamePart(): No Id Part: " + rawName);
					id = string.Empty;
				} else {
					id = rawName.Substring(i + 1, rawName.Length - i - 1);
				}
			}
		}

		/// <summary>
		/// GameObj를 수집 정보 기반 등록 작업 수행
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		/// <param name="set"></param>
		static void InjectGameObj(object obj, GameObjectInfo info, WorkingSet set) {
			// Objects are keyed by RawPath within one call. A GameObject field and a Transform
			// field with the same ParentPath and Name therefore receive the same object instead of
			// two.
			GameObject gameObj = set.InstantiatedGameObjs.GetOrDefault(info.RawPath);
			if (gameObj == null) {
				gameObj = GameObjectEx.Create(info.Attr.Name, info.Attr.ParentPathTokens, false);
				set.InstantiatedGameObjs.Add(info.RawPath, gameObj);
			}

			if (info.TargetType == typeof(GameObject)) {
				SetValue(info, obj, gameObj);
			} else if (info.TargetType == typeof(Transform)) {
				SetValue(info, obj, gameObj.transform);
			} else {
				Component c = gameObj.GetOrAddComponent(info.TargetType);
				SetValue(info, obj, c);
			}
		}

		/// <summary>
		/// GameObj 등록 작업 해제
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		/// <param name="set"></param>
		static void UninjectGameObj(object obj, GameObjectInfo info, WorkingSet set) {
			GameObject gameObj = set.InstantiatedGameObjs.GetOrDefault(info.RawPath);
			// The set starts empty during Uninject, so the first member for a path recovers the
			// object from its own value. A GameObject value is used as it is, and a Component
			// contributes its gameObject.
			if (gameObj == null) {
				if (info.TargetType == typeof(GameObject)) {
					gameObj = GetValue(info, obj) as GameObject;
				} else {
					Component component = GetValue(info, obj) as Component;
					if (component != null) {
						gameObj = component.gameObject;
					}
				}
				if (gameObj == null) {
					Debug.LogError("AssetInjector.UninjectGameObj(): Do not modify injected value: " + info.Member.DumpString());
					return;
				}

				// The recovered object is registered under its path, so later members with the
				// same path reuse it and PurgeInstantiatedGameObj destroys it only once.
				set.InstantiatedGameObjs.Add(info.RawPath, gameObj);
			}

			SetValue(info, obj, null);
		}

		/// <summary>
		/// GameObj를 삭제하는 작업
		/// </summary>
		/// <param name="set"></param>
		static void PurgeInstantiatedGameObj(WorkingSet set) {
			// Prefabs
			if (0 < set.InstantiatedPrefabs.Count) {
				foreach (var pair in set.InstantiatedPrefabs) {
					GameObject gameObj = pair.Value;
					GameObject.Destroy(gameObj);
				}
				set.InstantiatedPrefabs.Clear();
			}

			// Pooled Prefabs
			if (0 < set.SpawnedPrefabs.Count) {
				// Pooled prefabs are despawned before the created GameObjects are destroyed. A
				// pooled instance parented under one of those objects would otherwise be destroyed
				// along with it instead of returned to the pool.
				foreach (var pair in set.SpawnedPrefabs) {
					GameObject gameObj = pair.Value;
					PrefabPool.Despawn(gameObj, true);
				}
				set.SpawnedPrefabs.Clear();
			}

			// GameObjs
			if (0 < set.InstantiatedGameObjs.Count) {
				foreach (var pair in set.InstantiatedGameObjs) {
					GameObject gameObj = pair.Value;
					// Unity reports a destroyed object as null, so objects already gone are
					// skipped.
					if (gameObj != null) {
						GameObjectEx.Destroy(gameObj);
					}
				}
				set.InstantiatedGameObjs.Clear();
			}
		}

		/// <summary>
		/// GameObject 등록
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		static void InjectSceneObj(object obj, SceneObjectInfo info) {
			GameObject gameObj;
			// LocalPath searches below obj's own GameObject, so it needs an instance that is a
			// Component. Static members (obj null) and non-Component owners are refused. Every
			// failure below leaves the member unchanged.
			if (info.Attr.IsLocalPath) {
				if (obj == null) {
					Debug.LogError("AssetInjector.InjectSceneObj(): Static field can't use LocalPath: " + info.Member.DumpString() + " / " + info.Attr.Path);
					return;
				}
				Component c = obj as Component;
				if (c == null) {
					Debug.LogError("AssetInjector.InjectSceneObj(): Only component type can use LocalPath: " + info.Member.DumpString() + " / " + info.Attr.Path);
					return;
				}
				gameObj = c.gameObject.FindChild(info.Attr.PathTokens);
			} else {
				gameObj = GameObjectEx.Find(info.Attr.PathTokens);
			}
			if (gameObj == null) {
				Debug.LogError("AssetInjector.InjectSceneObj(): Can't find the SceneObject: " + info.Member.DumpString() + " / " + info.Attr.Path);
				return;
			}

			if (info.TargetType == typeof(GameObject)) {
				SetValue(info, obj, gameObj);
			} else {
				Component c = gameObj.GetComponent(info.TargetType);
				if (c == null) {
					Debug.LogError("AssetInjector.InjectSceneObj(): Can't find the Component: " + info.Member.DumpString() + " / " + info.Attr.Path);
					return;
				}

				SetValue(info, obj, c);
			}
		}

		/// <summary>
		/// GameObject 등록 해제
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		static void UninjectSceneObj(object obj, SceneObjectInfo info) {
			// Scene objects are found, not created, so Uninject only clears the member.
			SetValue(info, obj, null);
		}

		/// <summary>
		/// Asset 등록
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		static void InjectAsset(object obj, AssetInfo info) {
			UnityEngine.Object asset = UnityEngine.Resources.Load(info.Attr.Path);
			if (asset == null) {
				Debug.LogError("AssetInjector.InjectAsset(): No such asset: " + info.Member.DumpString() + " / " + info.Attr.Path);
				return;
			}
			// With Instancing the member receives a copy, which UninjectAsset later destroys.
			// Without it, the loaded asset itself is assigned, and Uninject only clears the
			// member.
			if (info.Attr.Instancing == true) {
				asset = UnityEngine.Object.Instantiate(asset);
			}
			if (info.TargetType == typeof(string)) {
				UnityEngine.TextAsset textAsset = asset as UnityEngine.TextAsset;
				if (textAsset == null) {
					Debug.LogError("AssetInjector.InjectAsset(): Asset is not a TextAsset: " + info.Member.DumpString() + " / " + info.Attr.Path);
					return;
				}
				SetValue(info, obj, textAsset.text);
			} else if (info.TargetType == typeof(byte[])) {
				UnityEngine.TextAsset textAsset = asset as UnityEngine.TextAsset;
				if (textAsset == null) {
					Debug.LogError("AssetInjector.InjectAsset(): Asset is not a TextAsset: " + info.Member.DumpString() + " / " + info.Attr.Path);
					return;
				}
				SetValue(info, obj, textAsset.bytes);
			} else {
				// A Component target means the asset must be a GameObject, and the component is
				// taken from it, or from its copy when Instancing is set.
				if (info.TargetType.IsSubclassOf(typeof(Component))) {
					GameObject gameObj = asset as GameObject;
					if (gameObj == null) {
						Debug.LogError("AssetInjector.InjectAsset(): Asset is not a GameObject: " + info.Member.DumpString() + " / " + info.Attr.Path);
						return;
					}

					Component c = gameObj.GetComponent(info.TargetType);
					if (c == null) {
						Debug.LogError("AssetInjector.InjectAsset(): Can't find the Component: " + info.Member.DumpString() + " / " + info.Attr.Path);
						return;
					}

					SetValue(info, obj, c);
				} else {
					SetValue(info, obj, asset);
				}
			}
		}

		/// <summary>
		/// Asset 등록 해제
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		static void UninjectAsset(object obj, AssetInfo info) {
			if (info.Attr.Instancing) {
				object value = GetValue(info, obj);
				Component component = value as Component;
				// A Component value is taken to be part of an instanced GameObject, so the whole
				// GameObject is destroyed, not just the component.
				GameObject.Destroy(component != null ? component.gameObject : value as UnityEngine.Object);
			}

			SetValue(info, obj, null);
		}

		/// <summary>
		/// Prefab 등록
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		/// <param name="set"></param>
		static void InjectPrefab(object obj, PrefabInfo info, WorkingSet set) {
			GameObject gameObj = CreatePrefab(info, set);
			if (gameObj == null) {
				Debug.LogError("AssetInjector.InjectPrefab(): Can't find the Prefab: " + info.RawName);
				return;
			}

			if (!info.ChildPath.IsNullOrEmpty()) {
				// ChildPath narrows the member to a descendant, while the whole instance stays
				// registered in the set.
				gameObj = gameObj.FindChild(info.ChildPath);
				if (gameObj == null) {
					Debug.LogError("AssetInjector.InjectPrefab(): Can't find the Child: " + info.RawName + " / " + info.ChildPath);
					return;
				}
			}

			if (info.TargetType == typeof(GameObject)) {
				SetValue(info, obj, gameObj);
			} else {
				Component component = gameObj.GetComponent(info.TargetType);
				if (component == null) {
					Debug.LogError("AssetInjector.InjectPrefab(): Can't find the Component: " + info.Member.DumpString() + " / " + info.RawName);
					return;
				}

				SetValue(info, obj, component);
			}
		}

		/// <summary>
		/// Prefab 등록 해제
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		/// <param name="set"></param>
		static void UninjectPrefab(object obj, PrefabInfo info, WorkingSet set) {
			// The value must be read before the member is cleared, because it is the only way back
			// to the instance here. The member is cleared even when the read yields nothing.
			GameObject gameObj = null;
			if (info.TargetType == typeof(GameObject)) {
				gameObj = GetValue(info, obj) as GameObject;
			} else {
				Component component = GetValue(info, obj) as Component;
				if (component != null) {
					gameObj = component.gameObject;
				}
			}
			SetValue(info, obj, null);

			if (gameObj == null) {
				Debug.LogError("AssetInjector.UninjectPrefab(): Injected member should not be set to null: " + info.Member.DumpString());
				return;
			}

			if (!info.ChildPath.IsNullOrEmpty()) {
				// With a ChildPath the member holds a descendant, so this walks up to the object
				// carrying PrefabTag. That object is the instance that was actually spawned or
				// instantiated.
				gameObj = FindPrefabRoot(gameObj);
			}

			if (info.UsePool) {
				// Several members can share one RawName and so one instance. TryAdd keeps the
				// first registration and ignores the rest, so the purge releases each instance
				// once.
				set.SpawnedPrefabs.TryAdd(info.RawName, gameObj);
			} else {
				set.InstantiatedPrefabs.TryAdd(info.RawName, gameObj);
			}
		}

		/// <summary>
		/// Managed 등록 해제
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="info"></param>
		static void UninjectManaged(object obj, ManagedInfo info) {
			object value = GetValue(info, obj);

			if (value != null) {
				CleanupManaged(value, info.TargetType);
			}

			// Container는 필드의 초기화를 시도하지 않는다.
			if (info.TargetType.IsContainer() == false) {
				SetValue(info, obj, null);
			}
		}

		/// <summary>
		/// Managed에 해당하는 Cleanup Code
		/// 
		/// 재귀적으로 컨테이너를 분석한다.
		/// 
		/// Chore는 Cancel(), EntityBase는 Cleanup() 메소드를 호출한다.
		/// GameObject는 Pool 대상이면 Despawn, 아니면 파괴한다.
		/// 컨테이너는 원소를 각각 정리한 뒤 비운다.
		/// </summary>
		/// <param name="value">정리해야 하는 값. 생성 대상.</param>
		/// <param name="t">값의 Actual Type</param>
		static void CleanupManaged(object value, Type t) {
			// Dispatch uses the declared type t, not each element's runtime type. Nested
			// containers recurse with their element type. Containers of value types skip element
			// cleanup but are still emptied.
			if (t.IsSubclassOfInclusive(typeof(Chore))) {
				Chore chore = value as Chore;
				if (chore != null) {
					chore.Cancel();
				}
			} else if (t.IsSubclassOf(typeof(EntityBase))) {
				EntityBase entity = value as EntityBase;
				if (entity != null) {
					entity.Cleanup();
				}
			} else if (t == typeof(GameObject)) {
				GameObject gameObj = value as GameObject;
				if (gameObj != null) {
					PrefabTag tag = gameObj.GetComponent<PrefabTag>();
					if (tag != null) {
						// A PrefabTag marks a pool instance, which goes back to the pool; any
						// other GameObject is destroyed.
						PrefabPool.Despawn(tag, true);
					} else {
						GameObjectEx.Destroy(gameObj);
					}
				}
			} else if (t.IsList()) {
				IList coll = value as IList;
				Type eleT = t.GetElementTypeEx();
				if (eleT.IsValueType == false) {
					for (int i = 0; i < coll.Count; i++) {
						CleanupManaged(coll[i], eleT);
					}
				}
				coll.Clear();
			} else if (t.IsHashSet()) {
				Type eleT = t.GetElementTypeEx();
				if (eleT.IsValueType == false) {
					IEnumerable coll = value as IEnumerable;
					foreach (var item in coll) {
						CleanupManaged(item, eleT);
					}
				}
				HashSetAccessor.Clear(value);
			} else if (t.IsArray) {
				IList coll = value as IList;
				Type eleT = t.GetElementTypeEx();
				if (eleT.IsValueType == false) {
					for (int i = 0; i < coll.Count; i++) {
						CleanupManaged(coll[i], eleT);
						// Array에 담긴 GameObj를 free시키면 Array에 Null이 담긴다.
						coll[i] = null;
					}
				}
			} else if (t.IsDictionary()) {
				IDictionary coll = value as IDictionary;
				Type keyT = t.GetGenericElementType(0);
				Type eleT = t.GetGenericElementType(1);
				if (keyT.IsValueType == false) {
					// Keys are cleaned but stay in place until Clear, since a key cannot be
					// replaced.
					foreach (var key in coll.Keys) {
						CleanupManaged(key, keyT);
						// Key는 변경할 수 없기 때문에 Null을 넣을 수 없다.
					}
				}
				if (eleT.IsValueType == false) {
					foreach (var ele in coll.Values) {
						CleanupManaged(ele, eleT);
					}
				}
				coll.Clear();
			}
		}

		/// <summary>
		/// Prefab을 생성한다.
		/// </summary>
		/// <param name="info">Prefab 정보</param>
		/// <param name="set">관리되는 객체 캐시</param>
		/// <returns>해당 Prefab</returns>
		static GameObject CreatePrefab(PrefabInfo info, WorkingSet set) {
			if (info.UsePool) {
				// Pooled and non-pooled instances live in separate dictionaries, so one RawName
				// used both with and without UsePool yields two instances. A failed spawn is not
				// recorded, so the next member with that name tries again.
				GameObject gameObj = set.SpawnedPrefabs.GetOrDefault(info.RawName);
				if (gameObj == null) {
					gameObj = PrefabPool.Spawn(info.PrefabName, info.ParentPath, info.InstanceName, info.DoNotInitializeTransform);
					if (gameObj != null) {
						// Pooled Object가 null이 리턴되기도 한다. Resource에 Prefab도 미리 등록되어 있지 않으면...
						set.SpawnedPrefabs.Add(info.RawName, gameObj);
					}
				}

				return gameObj;
			} else {
				GameObject gameObj = set.InstantiatedPrefabs.GetOrDefault(info.RawName);
				if (gameObj == null) {
					gameObj = PrefabPool.Instantiate(info.PrefabName, info.ParentPath, info.InstanceName, info.DoNotInitializeTransform);
					if (gameObj != null) {
						set.InstantiatedPrefabs.Add(info.RawName, gameObj);
					}
				}

				return gameObj;
			}
		}

		/// <summary>
		/// Prefab의 root object를 추출
		/// </summary>
		/// <param name="gameObj">대상 Prefab</param>
		/// <returns>추출된 object</returns>
		static GameObject FindPrefabRoot(GameObject gameObj) {
			// This checks the object itself and then each parent in turn. The nearest one with a
			// PrefabTag is returned, or null when there is none.
			for (Transform t = gameObj.transform; t != null; t = t.parent) {
				PrefabTag tag = t.GetComponent<PrefabTag>();
				if (tag != null) {
					return t.gameObject;
				}
			}
			return null;
		}

		#region reflection

		static object GetValue(InfoBase info, object obj) {
			return (info.Field != null) ? info.Field.GetValue(obj) : info.Property.GetValue(obj, null);
		}

		static void SetValue(InfoBase info, object obj, object value) {
			if (info.Field != null) {
				info.Field.SetValue(obj, value);
			} else {
				info.Property.SetValue(obj, value, null);
			}
		}

		#endregion

		private const BindingFlags FLAGS = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

		#region wrap call

		static WorkingSet SpawnWorkingSet() {
			return pool.Spawn();
		}

		static void DespawnWorkingSet(WorkingSet set) {
			// The set is cleared before it goes back to the pool, so a pooled set never carries
			// objects into the next call.
			set.InstantiatedGameObjs.Clear();
			set.InstantiatedPrefabs.Clear();
			set.SpawnedPrefabs.Clear();
			pool.Despawn(set);
		}

		#endregion // wrap call

		#endregion // private
	}
}
