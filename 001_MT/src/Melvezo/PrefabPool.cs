/*
 * Recycles GameObjects cloned from Resources prefabs, with one pool per prefab name held in a
 * static dictionary. GetOrCreatePool loads the prefab on first use. CreateInstance clones it and
 * stamps a PrefabTag with the prefab name and whether the clone may go back to a pool. Spawn takes
 * an idle clone or makes one, places it, activates it and sends OnSpawn. Despawn reads the tag,
 * clears references, sends OnDespawn, deactivates the clone and parks it under a hidden holder
 * object. Instantiate uses the same pool lookup but marks its clones as not poolable; the Unload
 * methods and Cleanup destroy idle clones and drop pools.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Melvezo
{
  /// <summary>
  /// ゲームオブジェクト（プレハブ）をプール
  ///（マテリアルはプールしないので、別途必要であれば MaterialEx を使ってください。）
  /// </summary>
  public class PrefabPool
  {
    /// <summary>
    /// Prefab is the loaded asset, and Instances holds only idle, deactivated clones.
    /// </summary>
    private class Pool
    {
      public string                       Name;
      public GameObject                   Prefab;
      public List<GameObject> Instances = new List<GameObject>();
    }

    /// <summary>
    /// Keyed by the Resources name passed to Spawn. Each clone's PrefabTag stores the same name,
    /// which is how Despawn finds the pool again.
    /// </summary>
    private static Dictionary<string, Pool> pools = new Dictionary<string, Pool>();

  	//-------------------------------------------------
  	// 名前等
  	//-------------------------------------------------
  	#region Name

    private static GameObject poolObj;
    /// <summary>
    /// Created lazily. Unity's == treats a destroyed object as null, so after Cleanup the next
    /// access builds a new holder.
    /// </summary>
    public  static GameObject PoolObject
    {
      get
      {
        GameObject ret;
        if (poolObj != null)
        {
          ret = poolObj;
        }
        else
        {
          ret     = CreatePoolObject();
          poolObj = ret;
        }
        return ret;
      }
    }

  	/// <summary>
  	/// Spawned clones survive this. Their pool is gone, so a later Despawn destroys them instead of
  	/// keeping them.
  	/// </summary>
  	public static void Cleanup()
    {
      UnloadAll();

      // Object.Destroy cannot be used outside play mode in the editor, so DestroyImmediate is used
      // there.
      if (Application.isEditor && !Application.isPlaying)
      {
        // editor でワンショットイベントを発火した時など
        Object.DestroyImmediate(poolObj);
      }
      else
      {
        Object.Destroy(poolObj);
      }
    }

  	#endregion // Name

    //-------------------------------------------------
    // プールから表示する
    //-------------------------------------------------

    public static GameObject Spawn(string prefabName,
                                   // parent は path か transform を指定。
                                   // 指定したものが優先。
                                   string parentPath = null,
                                   // 名前変える
                                   string instanceName = null,
                                   bool leavePosRotAsIs = false)
    {
      // A null parentPath means no parent; the Transform overload does the actual work.
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Spawn(prefabName, tr, instanceName, leavePosRotAsIs);
    }

    /// <summary>
    /// Every other Spawn overload ends in this one.
    /// </summary>
    public static GameObject Spawn(string prefabName,
                                   // parent は path か transform を指定。
                                   // 指定したものが優先。
                                   Transform parentTr,
                                   // 名前変える
                                   string instanceName = null,
                                   bool leavePosRotAsIs = false)
    {
      // Null only when the prefab cannot be loaded. A reused clone is the last one added to the
      // idle list, and new clones are tagged as poolable.
      var pool = GetOrCreatePool(prefabName);
      if (pool == null) return null;

      // 使い回す or 生成
      var obj = pool.Instances.Count > 0
                  ? pool.Instances.RemoveLast()
                  : CreateInstance(pool, true);

      // 整理する
      Arrange(obj, parentTr, instanceName, leavePosRotAsIs);

      // Activated before OnSpawn, so handlers see the final parent, name and transform.
      obj.SetActive(true);

      // イベント通知
      obj.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);

      return obj;
    }

    public static GameObject Spawn(string prefabName,
                                   string parentPath,
                                   // 名前変える
                                   string instanceName,
                                   // ローカルでのpos,rot
                                   Vector3 pos)
    {
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Spawn(prefabName, tr, instanceName, pos, Quaternion.identity);
    }

    public static GameObject Spawn(string prefabName,
                                   Transform parentTr,
                                   // 名前変える
                                   string instanceName,
                                   // ローカルでのpos,rot
                                   Vector3 pos)
    {
      return Spawn(prefabName, parentTr, instanceName, pos, Quaternion.identity);
    }

    public static GameObject Spawn(string prefabName,
                                   string parentPath,
                                   // 名前変える
                                   string instanceName,
                                   // ローカルでのpos,rot
                                   Vector3 pos,
                                   Quaternion rot)
    {
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Spawn(prefabName, tr, instanceName, pos, rot);
    }

    /// <summary>
    /// Passes leavePosRotAsIs true so Arrange does not zero the transform, then writes pos and rot
    /// in the parent's local space.
    /// </summary>
    public static GameObject Spawn(string prefabName,
                                   Transform parentTr,
                                   // 名前変える
                                   string instanceName,
                                   // ローカルでのpos,rot
                                   Vector3 pos,
                                   Quaternion rot)
    {
      GameObject obj = Spawn(prefabName, parentTr, instanceName, true);
      if (obj != null)
      {
        Transform tr = obj.transform;
        tr.localPosition = pos;
        tr.localRotation = rot;
      }
      return obj;
    }

    //-------------------------------------------------
    // プールに戻す
    //-------------------------------------------------

    public static void Despawn(GameObject obj, bool wash = true)
    {
      // Only objects carrying a PrefabTag, which CreateInstance adds, can be despawned.
      var tag = obj.GetComponent<PrefabTag>();
      if (tag == null)
      {
        Debug.LogError("PrefabPool.Despawn(): Can't find the PrefabTag: " + obj.name);
        return;
      }
      Despawn(tag, wash);
    }

    /// <summary>
    /// Accepts the tag itself or any component on the tagged object. Clones from Instantiate have
    /// UsePool false and are refused with an error, not destroyed.
    /// </summary>
    public static void Despawn(Component comp, bool wash = true)
    {
      // GetComponent looks only at comp's own GameObject, so a component on a child of the clone
      // finds no tag.
      var tag = comp as PrefabTag ?? comp.GetComponent<PrefabTag>();
      if (tag == null)
      {
        Debug.LogError("PrefabPool.Despawn(): Can't find the PrefabTag: " + comp.name);
        return;
      }
      if (!tag.UsePool)
      {
        Debug.LogError("PrefabPool.Despawn(): Created for not Pooled: " + comp.name);
        return;
      }

      Transform tr = tag.transform;
      // With wash false, the clone keeps the receivers and tags it was given, and its next user
      // inherits them.
      if (wash)
      {
        // 参照を切る(再利用しているので、参照し続けたら、動作がおかしくなる）
        WashReference(tr);
      }

      var obj = tag.gameObject;

      // Sent while the object is still active, before it is deactivated.
      obj.SendMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);

      obj.SetActive(false);


      // worldPositionStays false keeps the clone's local position and rotation values unchanged
      // under the holder.
      tr.SetParent(PoolObject.transform, false);


      // プールに戻す
      var pool = pools.GetOrDefault(tag.PrefabName);
      // The pool is missing after Unload, UnloadAll or Cleanup; the clone is then destroyed
      // instead of kept.
      if (pool != null)
      {
        pool.Instances.Add(obj);
      }
      else
      {
        Object.Destroy(obj);
      }
    }

    /// <summary>
    /// Skips null entries, including destroyed objects that Unity compares equal to null. Each
    /// object is despawned with wash true, and the list is cleared afterwards in every case.
    /// </summary>
    public static void DespawnAll<T>(List<T> list) where T : Component
    {
      for (var i = 0; i<list.Count; ++i)
      {
        var val = list[i];
        if (val != null)
        {
          Despawn(val.gameObject);
        }
      }
      list.Clear();
    }

    /// <summary>
    /// Does the same as the generic overload for plain GameObject lists.
    /// </summary>
    public static void DespawnAll(List<GameObject> list)
    {
      for (var i = 0; i<list.Count; ++i)
      {
        var val = list[i];
        if (val != null)
        {
          Despawn(val);
        }
      }
      list.Clear();
    }

    //-------------------------------------------------
    // プール外から生成する
    //-------------------------------------------------
    // 名前等
    //-------------------------------------------------

    public static GameObject Instantiate(string prefabName,
                                         // parent は path か transform を指定。
                                         // 指定したものが優先。
                                         string parentPath = null,
                                         // 名前変える
                                         string instanceName = null,
                                         bool leavePosRotAsIs = false)
    {
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Instantiate(prefabName, tr, instanceName, leavePosRotAsIs);
    }

    /// <summary>
    /// Makes a clone that never returns to a pool. It is tagged UsePool false, keeps the prefab's
    /// own active state and gets no OnSpawn. The pool is still created, which GetOriginal relies
    /// on.
    /// </summary>
    public static GameObject Instantiate(string prefabName,
                                         // parent は path か transform を指定。
                                         // 指定したものが優先。
                                         Transform parentTr,
                                         // 名前変える
                                         string instanceName = null,
                                         bool leavePosRotAsIs = false)
    {
      var pool = GetOrCreatePool(prefabName);
      if (pool == null) return null;

      // 生成
      var obj = CreateInstance(pool, false);

      // 整理する
      Arrange(obj, parentTr, instanceName, leavePosRotAsIs);

      return obj;
    }

    public static GameObject Instantiate(string prefabName,
                                         string parentPath,
                                         // 名前変える
                                         string instanceName,
                                         // ローカルでのpos,rot
                                         Vector3 pos)
    {
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Instantiate(prefabName, tr, instanceName, pos, Quaternion.identity);
    }

    public static GameObject Instantiate(string prefabName,
                                         Transform parentTr,
                                         // 名前変える
                                         string instanceName,
                                         // ローカルでのpos,rot
                                         Vector3 pos)
    {
      return Instantiate(prefabName, parentTr, instanceName, pos, Quaternion.identity);
    }

    public static GameObject Instantiate(string prefabName,
                                         string parentPath,
                                         // 名前変える
                                         string instanceName,
                                         // ローカルでのpos,rot
                                         Vector3 pos,
                                         Quaternion rot)
    {
      Transform tr = parentPath != null ? GameObjectEx.Find<Transform>(parentPath) : null;
      return Instantiate(prefabName, tr, instanceName, pos, rot);
    }

    public static GameObject Instantiate(string prefabName,
                                         Transform parentTr,
                                         // 名前変える
                                         string instanceName,
                                         // ローカルでのpos,rot
                                         Vector3 pos,
                                         Quaternion rot)
    {
      // Passes leavePosRotAsIs true for the same reason as the matching Spawn overload.
      GameObject obj = Instantiate(prefabName, parentTr, instanceName, true);
      if (obj != null)
      {
        Transform tr = obj.transform;
        tr.localPosition = pos;
        tr.localRotation = rot;
      }
      return obj;
    }

    //-------------------------------------------------
    // プール事前準備
    //-------------------------------------------------

    public static void Prepare(string prefabName,
                               // 何個準備するか
                               int count,
                               // ローカル座標など変更しない
                               bool leavePosRotAsIs = false)
    {
      // Fills the idle list up to count in total. With 2 idle clones and count 5, three are made;
      // with count at or below the idle count, nothing happens. Prepared clones are not moved
      // under the holder and stay deactivated until a Spawn reparents them.
      var pool = GetOrCreatePool(prefabName);
      if (pool == null) return;

      while (pool.Instances.Count < count)
      {
        // 生成
        var obj = CreateInstance(pool, true);

        // 表示しない
        obj.SetActive(false);

        // 整理する
        if (!leavePosRotAsIs)
        {
          // These clones have no parent yet, so these local values are world values.
          Transform tr = obj.transform;
          tr.localPosition = Vector3.zero;
          tr.localRotation = Quaternion.identity;
        }

        // 追加
        pool.Instances.Add(obj);
      }
    }

    //-------------------------------------------------
    // 他 メモリ管理
    //-------------------------------------------------

    //   プールにある数を調べる
    // * チェック時にプールしか調べないため、生成したもの（非プール）は含まれません。
    public static int PoolCount(string name)
    {
      // Counts idle clones only; spawned clones and Instantiate clones are not included.
      var pool = pools.GetOrDefault(name);
      if (pool == null) return 0; // なかった

      return pool.Instances.Count;
    }


    //   あるプレハブのプールを破棄する
    // * static変数を消すだけなので注意。使用しているゲームオブジェクトは消えない。
    public static void Unload(string name)
    {
      // Destroys idle clones and forgets the pool. Spawned clones survive, and Despawn later
      // destroys them. A later Spawn reloads the prefab into a new pool.
      var pool = pools.GetOrDefault(name);
      if (pool == null) return; // 最初からなかった

      for (var i = 0; i<pool.Instances.Count; ++i)
      {
        Object.Destroy(pool.Instances[i]);
      }
      pool.Instances.Clear();

      pools.Remove(name);
    }

    //   全てのプレハブのプールを破棄
    public static void UnloadAll()
    {
      // Does what Unload does for every pool, but clears the dictionary once after the loop
      // instead of removing entries inside it.
      foreach (var kv in pools)
      {
        var pool = kv.Value;

        for (var i = 0; i<pool.Instances.Count; ++i)
        {
          Object.Destroy(pool.Instances[i]);
        }
        pool.Instances.Clear();
      }

      pools.Clear();
    }

    //   全てのプレハブのプールを破棄（ マーキングを除く）
    private static HashSet<string> markedNames = new HashSet<string>();
    /// <summary>
    /// Marked names survive UnloadAllExceptMarked. A mark does not need a pool and may name one
    /// that does not exist yet.
    /// </summary>
    public static  void Mark(string name)
    {
      markedNames.Add(name);
    }
    public static  void Unmark(string name)
    {
      markedNames.Remove(name);
    }
    /// <summary>
    /// Reused scratch list, cleared at the end of each UnloadAllExceptMarked call.
    /// </summary>
    private static List<string> unloadTargets = new List<string>();
    /// <summary>
    /// Names are collected first because Unload removes entries from pools, and changing a
    /// Dictionary while enumerating it throws.
    /// </summary>
    public static  void UnloadAllExceptMarked()
    {
      foreach (var kv in pools)
      {
        var name = kv.Key;
        if (!markedNames.Contains(name))
        {
          unloadTargets.Add(name);
        }
      }

      foreach (var name in unloadTargets)
      {
        Unload(name);
      }
      unloadTargets.Clear();
    }

    //   プールオブジェクトの hideFlags を操作
    // （プール中は下のオブジェクは表示しなくていい。実行中に確認したい場合は表示させる）
    public static void ShowPoolObject(bool value)
    {
      var tmpPoolObj = PoolObject;
      // 0 is HideFlags.None, which shows the holder in the hierarchy.
      tmpPoolObj.hideFlags = value ? 0 : HideFlags.HideInHierarchy;
    }

    //   プール生成で使ったprefabを取得
    // （取れない場合は null）
    public static GameObject GetOriginal(Component comp)
    {
      // Resolves through the clone's PrefabTag name, so the result is null, with an error, when
      // the tag is missing or the pool was unloaded.
      return GetOriginal(comp.gameObject);
    }

    public static GameObject GetOriginal(GameObject obj)
    {
      var tag = obj.GetComponent<PrefabTag>();
      if (tag == null)
      {
        Debug.LogError("PrefabPool.GetOriginal(): Can't find the PrefabTag: " + obj.transform.GetFullName());
        return null;
      }
      return GetOriginal(tag.PrefabName);
    }

    public static GameObject GetOriginal(string prefabName)
    {
      var pool = pools.GetOrDefault(prefabName);
      if (pool == null)
      {
        Debug.LogError("PrefabPool.GetOriginal(): Can't find the pool: " + prefabName);
        return null;
      }
      return pool.Prefab;
    }

    //-------------------------------------------------
    // 内部
    //-------------------------------------------------

    private static GameObject CreatePoolObject()
    {
      // This local name hides the static field; PoolObject stores the result. The holder is
      // inactive, so every parked child stays hidden whatever its own active flag is.
      var poolObj = new GameObject("PrefabPool");
      poolObj.SetActive(false); // inspectorで変更すると表示状態になる
      poolObj.hideFlags = HideFlags.HideInHierarchy;
      return poolObj;
    }

    /// <summary>
    /// Loads the prefab only on first request. A failed load caches nothing, so each later call
    /// loads and logs again.
    /// </summary>
    private static Pool GetOrCreatePool(string name)
    {
      var pool = pools.GetOrDefault(name);
      if (pool == null)
      {
        var prefab = Resources.Load<GameObject>(name);
        if (prefab == null)
        {
          Debug.LogError("PrefabPool.GetOrCreatePool(): No such Prefab: " + name);
          return null;
        }

        pool = new Pool();
        pool.Name   = name;
        pool.Prefab = prefab;

        pools.Add(pool.Name, pool);
      }
      return pool;
    }

    private static GameObject CreateInstance(Pool pool, bool usePool)
    {
      var obj = Object.Instantiate(pool.Prefab);
      // GetOrAddComponent keeps a PrefabTag the prefab already has and overwrites its fields, so
      // the tag always names this pool.
      var tag = obj.GetOrAddComponent<PrefabTag>();
      tag.PrefabName = pool.Name;
      tag.UsePool    = usePool;
      return obj;
    }

    /// <summary>
    /// Conditional drops every call to this method unless SUF_DEBUG is defined. It throws when
    /// gameObj is already in the list.
    /// </summary>
    [System.Diagnostics.Conditional("SUF_DEBUG")]
    [AssertionMethod]
    private static void DebugCheckDuplication(List<GameObject> pool, GameObject gameObj)
    {
      if (pool.Contains(gameObj))
      {
        throw new System.Exception("Same object despawned again: " + gameObj.transform.GetFullName());
      }
    }

    private static void Arrange(GameObject       obj,
                                Transform        parentTr,
                                // 名前変える
                                string           instanceName,
                                bool             leavePosRotAsIs)
    {
      Transform tr = obj.transform;
      // worldPositionStays false keeps the prefab's local values under the new parent; a null
      // parentTr puts the object at the scene root.
      tr.SetParent(parentTr, false);

      // 名前を変える
      if (instanceName != null)
      {
        // With no name given, a reused clone keeps the name from its last use.
        obj.name = instanceName;
      }

      // 座標など
      if (!leavePosRotAsIs)
      {
        // The transform is reset to zero and identity relative to the new parent.
        tr.localPosition = Vector3.zero;
        tr.localRotation = Quaternion.identity;
      }
    }

    //-------------------------------------------------
    // 再生成もしやすくしておく
    //-------------------------------------------------

    private static void WashReference(Transform tr)
    {
      // onClick等
      UnityAssistant.SetReceiver(tr, null);
      // PlayMakerの onClick 等
      var tag = tr.GetComponent<TagComponent>();
      // Only the Tag value is cleared; the component stays, so a later user finds it again.
      if (tag != null)
      {
        tag.Tag = null;
      }

      // 再帰
      for (var i = 0; i<tr.childCount; ++i)
      {
        // Recurses into every child, so references are cleared across the whole clone hierarchy.
        WashReference(tr.GetChild(i));
      }
    }

    // プールを使用しないように使った場合用
    private static void Revert(Transform tr, GameObject prefab)
    {
      // 切った参照を復元する
      var r1 = tr.GetComponent<Renderer>();
      // The same prefab is passed down at every level, so each Renderer under tr is compared
      // against the prefab's root Renderer and receives its sharedMaterial.
      var r2 = prefab.GetComponent<Renderer>();
      if (r1 != null && r2 != null)
      {
        r1.sharedMaterial = r2.sharedMaterial;
      }

      // 再帰
      for (var i = 0; i<tr.childCount; ++i)
      {
        Revert(tr.GetChild(i), prefab);
      }
    }
  }
}
