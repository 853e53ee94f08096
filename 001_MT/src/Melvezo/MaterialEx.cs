/*
 * Hands out Unity materials through two separate static schemes. The managed scheme keeps one copy
 * per pair of source and state string. The source is either a Resources path or a material the
 * caller passes in, and repeat calls return the same copy until it is unloaded. The spawn scheme
 * keeps pools of material instances per Resources path or per shader: Spawn takes an idle instance
 * or makes a new one and records it as outstanding, and Despawn moves it back to its pool's idle
 * list. SafeDespawn and Cleanup read both schemes, and Cleanup tears everything down in a fixed
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
  /// <summary>
  /// Material 授受管理
  /// （state は、描画状態ごとにキャッシュを区別するために使用します。）
  /// 
  ///   * shader は、material と読み替えて構いません。
  ///     対称になるよう、名前を使用し分けているだけです。
  /// 
  ///   * Create 系メソッドは、遅延作成対応です。
  /// 
  /// * Managed, Spawn
  /// - Managed: 管理下の参照を受け渡す。
  /// - Spawn:   プールから生成する。
  /// </summary>
  public class MaterialEx
  {
    //-------------------------------------------------
    // Managed （管理下）
    //-------------------------------------------------
    // state ごとにマテリアルを共有しつづける。
    // （一度renderer上で個別に変更すると、管理下から脱出する）
    //-------------------------------------------------

    // original管理/StateToMaterial
    private static Dictionary<string, StateMaterial>    pathToMaterial     = new Dictionary<string, StateMaterial>();
    // original管理/StateToMaterial
    private static Dictionary<Material, StateMaterial>  originalToMaterial = new Dictionary<Material, StateMaterial>();
    // state管理
    private static Dictionary<Material, StateMaterial> copyToMaterial      = new Dictionary<Material, StateMaterial>();

    /// <summary>
    /// Pairs a source material with its per-state copies. There is one instance per path in
    /// pathToMaterial and one per source material in originalToMaterial, and copyToMaterial points
    /// each copy made by CreateManagedCopy back to its instance.
    /// </summary>
    private class StateMaterial
    {
      public Material                    Original;
      public Dictionary<string, Material> StateToMaterials = new Dictionary<string, Material>();
    }

    /// <summary>
    /// 普通にマテリアルを生成する
    /// </summary>
    public static Material Instantiate(string path)
    {
      // Makes a plain, untracked clone: nothing records it, so Despawn rejects it with an error
      // and the caller must destroy it.
      var original = Resources.Load<Material>(path);
      if (original == null) return null; // なかった

      return Object.Instantiate(original);
    }

    /// <summary>
    /// 状態ごと（state）にマテリアルを使い回す。
    /// </summary>
    public static Material LoadPathManaged(string path,
                                           string state = "") // state ごとにシェア
    {
      // Looks up twice, first path to StateMaterial, then state to copy. For path P, states "" and
      // "hit" give two distinct copies, and repeating either call returns the same object.
      var material = pathToMaterial.GetOrDefault(path);
      if (material == null)
      {
        var mat = Resources.Load<Material>(path);
        // A failed load is not cached, so each later call with the same path loads and logs again.
        if (mat == null)
        {
          Debug.LogError("MaterialEx.LoadPathManaged(): No such material: " + path);
          return null; // なかった
        }

        material = new StateMaterial();
        material.Original = mat;

        pathToMaterial.Add(path, material);
      }

      var stateMat = material.StateToMaterials.GetOrDefault(state);
      if (stateMat == null)
      {
        // Each state gets its own copy of the loaded asset, so changing one copy never touches the
        // asset or another state.
        stateMat = new Material(material.Original);
        material.StateToMaterials.Add(state, stateMat);
      }

      return stateMat;
    }

    /// <summary>
    /// Destroys one state's copy only. The path entry and its Original stay, so a later
    /// LoadPathManaged for that state makes a fresh copy without reloading.
    /// </summary>
    public static bool UnloadPathManaged(string path,
                                         string state = "") // state ごとにシェア
    {
      var material = pathToMaterial.GetOrDefault(path);
      if (material == null)
      {
        return false; // なかった
      }

      var stateMat = material.StateToMaterials.GetOrDefault(state);
      if (stateMat == null)
      {
        return false; // なかった
      }

      // Anyone still holding this material sees a destroyed object once the frame's Destroy runs.
      Object.Destroy(stateMat); // 直後に破棄

      material.StateToMaterials.Remove(state);

      return true;
    }

    /// <summary>
    /// Destroys every state copy, then drops the path entry, so the next LoadPathManaged for this
    /// path reloads from Resources.
    /// </summary>
    public static bool UnloadPathManagedAllState(string path)
    {
      var material = pathToMaterial.GetOrDefault(path);
      if (material == null)
      {
        return false; // なかった
      }

      foreach (var kv in material.StateToMaterials)
      {
        Object.Destroy(kv.Value); // 直後に破棄
      }
      material.StateToMaterials.Clear();

      pathToMaterial.Remove(path);

      return true;
    }

    /// <summary>
    /// The loaded assets are only dereferenced here; only the per-state copies are destroyed.
    /// </summary>
    public static void UnloadPathManagedAll()
    {
      foreach (var kv in pathToMaterial)
      {
        foreach (var kv2 in kv.Value.StateToMaterials)
        {
          Object.Destroy(kv2.Value); // 直後に破棄
        }
        kv.Value.StateToMaterials.Clear();
        kv.Value.Original = null;
      }

      pathToMaterial.Clear();
    }

    public static Material CreateManagedCopy(Material inputMat,
                                             string state = "")
    {
      // 再コピーは避ける
      var other = copyToMaterial.GetOrDefault(inputMat);
      // Passing a copy made here redirects to its source. If C is the "" copy of M,
      // CreateManagedCopy(C, "x") returns M's "x" copy, so copies never chain. Copies from
      // LoadPathManaged are not in copyToMaterial and count as new sources here.
      if (other != null)
      {
        return CreateManagedCopy(other.Original, state);
      }

      var material = originalToMaterial.GetOrDefault(inputMat);
      if (material == null)
      {
        material = new StateMaterial();
        material.Original = inputMat;
        originalToMaterial.Add(inputMat, material);
      }

      var stateMat = material.StateToMaterials.GetOrDefault(state);
      if (stateMat == null)
      {
        stateMat = new Material(material.Original);
        material.StateToMaterials.Add(state, stateMat);
        // This reverse entry is what makes the redirect above and RemoveManagedCopyAll on a copy
        // work.
        copyToMaterial.Add(stateMat, material);
      }

      return stateMat;
    }

    /// <summary>
    /// Accepts a source or any of its copies, destroys every copy of that source and forgets it.
    /// Returns false when neither map knows the material.
    /// </summary>
    public static bool RemoveManagedCopyAll(Material inputMat)
    {
      // コピー辞書だった
      var other = copyToMaterial.GetOrDefault(inputMat);
      if (other != null)
      {
        return RemoveManagedCopyAll(other.Original);
      }

      // オリジナル辞書
      var material = originalToMaterial.GetOrDefault(inputMat);
      if (material == null)
      {
        return false; // なかった
      }

      foreach (var kv in material.StateToMaterials)
      {
        // Each copy is dropped from the reverse map before it is destroyed, so no entry keeps a
        // destroyed key.
        copyToMaterial.Remove(kv.Value);
        Object.Destroy(kv.Value); // 直後に破棄
      }
      material.StateToMaterials.Clear();
      material.Original = null;

      originalToMaterial.Remove(inputMat);

      return true;
    }

    /// <summary>
    /// Clears both managed-copy maps; the source materials came from callers and are not destroyed.
    /// </summary>
    public static void RemoveManagedCopyAll()
    {
      foreach (var kv in originalToMaterial)
      {
        kv.Value.Original = null;
        foreach (var kv2 in kv.Value.StateToMaterials)
        {
          Object.Destroy(kv2.Value); // 直後に破棄
        }
        kv.Value.StateToMaterials.Clear();
      }

      originalToMaterial.Clear();
      copyToMaterial.Clear();
    }

    //-------------------------------------------------
    // Spawn （プール生成）
    //-------------------------------------------------

    private class Pool
    {
      /// <summary>
      /// Path pools set Path and Original. Shader pools set Shader and create Original only on
      /// their first reuse. Instances holds idle materials only.
      /// </summary>
      public string         Path;
      public Shader         Shader;
      public Material       Original;
      public List<Material> Instances = new List<Material>();
    }

    /// <summary>
    /// The first two maps find a pool. matToPath and matToShader record each outstanding spawned
    /// material and the pool it must return to.
    /// </summary>
    private static Dictionary<string, Pool>   pathToPool   = new Dictionary<string , Pool>();
    private static Dictionary<Shader, Pool>   shaderToPool = new Dictionary<Shader, Pool>();
    private static Dictionary<Material, string> matToPath   = new Dictionary<Material, string>();
    private static Dictionary<Material, Shader> matToShader = new Dictionary<Material, Shader>();

    public static Material Spawn(string path)
    {
      // A missing pool is created on first use; null means the path has no material.
      var pool = pathToPool.GetOrDefault(path) ?? CreatePool(path);
      if (pool == null) return null;

      Material ret;
      if (pool.Instances.Count > 0)
      {
        ret = pool.Instances.RemoveLast();
        // A reused instance may still carry changes from its last user, so the original's
        // properties are copied over it to reset it.
        ret.CopyPropertiesFromMaterial(pool.Original);
      }
      else
      {
        ret = new Material(pool.Original);
      }

      // Dictionary.Add throws if this material is already recorded as outstanding.
      matToPath.Add(ret, path);

      return ret;
    }

    public static Material Spawn(Shader shader)
    {
      // CreatePool(Shader) always returns a pool, so this null check never triggers for shaders.
      var pool = shaderToPool.GetOrDefault(shader) ?? CreatePool(shader);
      if (pool == null) return null;

      Material ret;
      if (pool.Instances.Count > 0)
      {
        ret = pool.Instances.RemoveLast();
        // The reset template is built once, on the first reuse, as a fresh material holding the
        // shader's default properties.
        if (pool.Original == null) pool.Original = new Material(pool.Shader);
        ret.CopyPropertiesFromMaterial(pool.Original);
      }
      else
      {
        // Shader pools have no asset to clone, so new instances come straight from the shader.
        ret = new Material(pool.Shader);
      }

      matToShader.Add(ret, shader);

      return ret;
    }

    /// <summary>
    /// True only while a spawned material is out of its pool; idle pooled instances and managed
    /// materials give false.
    /// </summary>
    public static bool IsSpawned(Material mat)
    {
      return matToPath.GetOrDefault(mat) != null ||
             matToShader.GetOrDefault(mat) != null;
    }

    /// <summary>
    /// Tries path pools first, then shader pools. A material from neither is only logged, never
    /// destroyed.
    /// </summary>
    public static void Despawn(Material mat)
    {
      if (DespawnIfSpawnedByPath(mat)) return;
      if (DespawnIfSpawnedByShader(mat)) return;

      Debug.LogError("MaterialEx.Despawn(): Not pooled instance: " + mat.name);
    }

    /// <summary>
    /// Works like Despawn, but a material the managed scheme still tracks is left alone, and any
    /// other material is destroyed.
    /// </summary>
    public static void SafeDespawn(Material mat)
    {
      if (DespawnIfSpawnedByPath(mat)) return;
      if (DespawnIfSpawnedByShader(mat)) return;
      // Managed materials must stay alive for later lookups.
      if (originalToMaterial.GetOrDefault(mat) != null) return;
      if (copyToMaterial.GetOrDefault(mat) != null) return;
      // Path-managed copies are not in copyToMaterial, so every path entry's states are scanned.
      foreach (var kv in pathToMaterial)
      {
        if (kv.Value.StateToMaterials.ContainsValue(mat)) return;
      }

      Object.Destroy(mat, 0); // 直後に破棄
    }

    /// <summary>
    /// Destroys idle instances only. The pool and its Original remain, so outstanding materials can
    /// still be despawned back into it.
    /// </summary>
    public static void Unload(string path)
    {
      var pool = pathToPool.GetOrDefault(path);
      if (pool == null) return;

      for (var i = 0; i<pool.Instances.Count; ++i)
      {
        Object.Destroy(pool.Instances[i], 0);
      }
      pool.Instances.Clear();
    }

    public static void Unload(Shader shader)
    {
      var pool = shaderToPool.GetOrDefault(shader);
      if (pool == null) return;

      for (var i = 0; i<pool.Instances.Count; ++i)
      {
        Object.Destroy(pool.Instances[i], 0);
      }
      pool.Instances.Clear();
    }

    /// <summary>
    /// Unload never changes the dictionaries, so iterating them here does not throw.
    /// </summary>
    public static void UnloadAll()
    {
      foreach (var kv in pathToPool)
      {
        Unload(kv.Key);
      }
      foreach (var kv in shaderToPool)
      {
        Unload(kv.Key);
      }
    }

    /// <summary>
    /// Order matters. Managed materials go first, then outstanding spawned materials are logged and
    /// forgotten, then idle instances are destroyed, and only after that are the pools and
    /// templates dropped. A material spawned before this call later fails Despawn with "Not pooled
    /// instance".
    /// </summary>
    public static void Cleanup()
    {
      UnloadPathManagedAll();
      RemoveManagedCopyAll();

      foreach (var kv in matToPath)
      {
        Debug.LogError("MaterialEx.Cleanup(): Material(from Path) is not despawned: " + kv.Key.name + " / " + kv.Value);
      }
      matToPath.Clear();
      foreach (var kv in matToShader)
      {
        Debug.LogError("MaterialEx.Cleanup(): Material(from Shader) is not despawned: " + kv.Key.name + " / " + kv.Value.name);
      }
      matToShader.Clear();

      UnloadAll();

      foreach (var kv in pathToPool)
      {
        Object.Destroy(kv.Value.Original);
      }
      pathToPool.Clear();
      foreach (var kv in shaderToPool)
      {
        // A shader pool has an Original only if one of its instances was ever reused.
        if (kv.Value.Original != null) Object.Destroy(kv.Value.Original);
      }
      shaderToPool.Clear();
    }

    private static Pool CreatePool(string path)
    {
      // Only path pools are registered here; a failed load caches nothing, so the next Spawn tries
      // again.
      var original = Resources.Load<Material>(path);
      if (original == null)
      {
        Debug.LogError("MaterialEx.CreatePool(): No such material: " + path);
        return null;
      }

      var ret = new Pool(); // new 使用はここだけ
      ret.Path     = path;
      ret.Shader   = null; // 未使用
      ret.Original = original;

      pathToPool.Add(path, ret);

      return ret;
    }

    private static Pool CreatePool(Shader shader)
    {
      var ret = new Pool(); // new 使用はここだけ
      ret.Path     = null; // 未使用
      ret.Shader   = shader;
      ret.Original = null; // 再利用時の初期値として遅延作成

      shaderToPool.Add(shader, ret);

      return ret;
    }

    private static bool DespawnIfSpawnedByPath(Material mat)
    {
      // Returns true whenever the material was recorded as spawned from a path, even if no pool is
      // found, so Despawn stops here and logs nothing further.
      var path = matToPath.GetOrDefault(mat);
      if (path == null) return false;

      // Removed first so the material no longer counts as spawned for IsSpawned, whatever happens
      // to the pool lookup.
      matToPath.Remove(mat);

      var pool = pathToPool.GetOrDefault(path);
      if (pool != null)
      {
        pool.Instances.Add(mat);
      }
      else
      {
        Debug.LogError("MaterialEx.Despawn(): No such pool!!!: " + path);
      }
      return true;
    }

    private static bool DespawnIfSpawnedByShader(Material mat)
    {
      var shader = matToShader.GetOrDefault(mat);
      if (shader == null) return false;

      matToShader.Remove(mat);

      var pool = shaderToPool.GetOrDefault(shader);
      if (pool != null)
      {
        pool.Instances.Add(mat);
      }
      else
      {
        Debug.LogError("MaterialEx.Despawn(): No such pool!!!: " + shader.name);
      }
      return true;
    }
  }
}
