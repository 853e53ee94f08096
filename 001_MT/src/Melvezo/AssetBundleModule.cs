/*
 * Loads Unity asset bundles listed in a platform-named manifest bundle and keeps a
 * reference-counted record for each bundle. Initialize reads the manifest once and creates one
 * BundleInfo per bundle, with its file path and dependencies. SettleBundleRequest is the single
 * way bundles get loaded. It first settles each dependency, then loads the bundle file, and merges
 * requests that arrive during a load into one. Load, scene, instantiate and list requests settle a
 * bundle only when they need to and release that reference once their work is done. UnsettleBundle
 * decrements a count and, when it reaches zero, unloads the bundle and releases its dependencies
 * in turn.
 */
namespace Melvezo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class AssetBundleModule : BundleModule
    {
        /// <summary>
        /// Per-bundle record; Requests holds the settle requests waiting on a load in progress, the
        /// first of which drives the load.
        /// </summary>
        private class BundleInfo
        {
            // runtime info
            public string Name;
            public string Path;
            public AssetBundle Bundle; // null if not loaded
            public int RefCount; // bundle itself + dependent bundles

            // at the first load
            public bool LoadedOnce;

            /// <summary>
            /// Dependencies comes from GetAllDependencies and is the list walked when settling and
            /// unsettling; DirectDependencies comes from GetDirectDependencies and is not read by
            /// the settle or unsettle code.
            /// </summary>
            public List<string> Dependencies = new List<string>();
            public List<string> DirectDependencies = new List<string>();

            public List<string> Assets = new List<string>();
            public List<string> ScenePaths = new List<string>();

            // runtime data
            public List<SettleBundleRequest> Requests = new List<SettleBundleRequest>();
        }

        private bool isInitialized;
        private AssetBundleManifest manifest;
        private List<string> bundleNames = new List<string>();
        private List<string> variants = new List<string>();
        /// <summary>
        /// Keyed by bundle name; a name that is not here is reported as no such bundle.
        /// </summary>
        private Dictionary<string, BundleInfo> bundleInfos = new Dictionary<string, BundleInfo>();

        public AssetBundleModule()
        { }

        public override bool IsInitialized { get { return this.isInitialized; } }

        public override bool IsEmulMode { get { return false; } }

        public override List<string> BundleNames { get { return this.bundleNames; } }

        public override List<string> Variants { get { return this.variants; } }

        public override void OnRegistered()
        { }

        public override void Update()
        { }

        public override void OnUnregistering()
        {
            UnloadAll();
        }

        /// <summary>
        /// Runs InitializeChore, which later dispatches Initialized with the outcome.
        /// </summary>
        public override void Initialize()
        {
            Chore.Execute(InitializeChore);
        }

        /// <summary>
        /// Synchronous lookup that works only on a bundle already settled; an unloaded but known
        /// bundle gives default without an error log.
        /// </summary>
        public override T LoadAsset<T>(string bundleName, string assetName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.LoadAsset(): No such bundle: " + bundleName);
                return default(T);
            }
            if (info.Bundle == null)
            {
                return default(T);
            }

            return info.Bundle.LoadAsset<T>(assetName);
        }

        public override bool LoadScene(string bundleName, string sceneName, bool additive = false)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.LoadScene(): No such bundle: " + bundleName);
                return false;
            }
            if (info.Bundle == null)
            {
                return false;
            }

            // Loads by scene name through SceneManager once the bundle is known to be loaded.
            SceneManager.LoadScene(sceneName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            return true;
        }

        public override string[] ListAssetNames(string bundleName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.ListAssetNames(): No such bundle: " + bundleName);
                return null;
            }
            if (info.Bundle == null)
            {
                return null;
            }

            return info.Bundle.GetAllAssetNames();
        }

        public override string[] ListScenePaths(string bundleName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.ListScenePaths(): No such bundle: " + bundleName);
                return null;
            }
            if (info.Bundle == null)
            {
                return null;
            }

            return info.Bundle.GetAllScenePaths();
        }

        /// <summary>
        /// Returns true as soon as the bundle name is known; the load itself happens later in the
        /// SettleBundleRequest handler, with no callback.
        /// </summary>
        public override bool SettleBundleAsync(string bundleName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.SettleBundleAsync(): No such bundle: " + bundleName);
                return false;
            }

            var req = new SettleBundleRequest
            {
                BundleName = bundleName
            };
            GameSystem.Request(req, null);

            return true;
        }

        public override bool UnsettleBundle(string bundleName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.UnsettleBundle(): No such bundle: " + bundleName);
                return false;
            }

            UnsettleBundle(info);
            return true;
        }

        /// <summary>
        /// Unknown names count as not in memory.
        /// </summary>
        public override bool IsBundleOnMemory(string bundleName)
        {
            var info = this.bundleInfos.GetOrDefault(bundleName);
            if (info == null)
                return false;

            return info.Bundle != null;
        }

        /// <summary>
        /// One line per bundle in the form name : reference count.
        /// </summary>
        public override string DumpString()
        {
            var sb = new StringBuilder();
            foreach (var kv in this.bundleInfos)
            {
                var info = kv.Value;

                sb.AppendFormat("{0} : {1}\n", info.Name, info.RefCount);
            }
            return sb.ToString();
        }

        #region InitializeChore

        /// <summary>
        /// bundleInfos is not cleared here, so it must be empty, as after construction or
        /// UnloadAll, because Dictionary.Add throws on a repeated name.
        /// </summary>
        private IEnumerator InitializeChore()
        {
            // The manifest bundle is the file named after PlatformString() directly under
            // BaseFullPath.
            var manifestBundlePath = UnityPath.PlatformCombine(this.BaseFullPath, PlatformString());

            var manifestBundleOp = AssetBundle.LoadFromFileAsync(manifestBundlePath);
            yield return WaitFor.Async(manifestBundleOp);

            if (manifestBundleOp.assetBundle == null)
            {
                new Initialized { Success = false }.Dispatch(this);
                yield break;
            }

            // The manifest object inside is loaded by the fixed asset name AssetBundleManifest.
            var op = manifestBundleOp.assetBundle.LoadAssetAsync<AssetBundleManifest>("AssetBundleManifest");
            yield return WaitFor.Async(op);

            this.manifest = op.asset as AssetBundleManifest;
            this.isInitialized = this.manifest != null;

            // Unload(false) frees the manifest bundle but keeps the loaded manifest object alive
            // for later GetAllDependencies calls.
            manifestBundleOp.assetBundle.Unload(false);

            if (this.IsInitialized)
            {
                // setup tables
                this.BundleNames.Clear();
                this.BundleNames.AddRange(this.manifest.GetAllAssetBundles());

                // make datas for bundles
                for (int i = 0; i < this.BundleNames.Count; ++i)
                {
                    var info = CreateBundleInfo(this.BundleNames[i]);
                    this.bundleInfos.Add(info.Name, info);
                }
            }

            new Initialized { Success = this.IsInitialized }.Dispatch(this);
        }
        #endregion

        #region HandlerRequestList

        /// <summary>
        /// Settles a bundle and replies whether it is loaded; each successful reply adds one
        /// reference that its requester must later release with UnsettleBundle.
        /// </summary>
        [RequestHandler]
        IEnumerator Handler(SettleBundleRequest req)
        {
            // delay for red hen
            // delay for resolve conflict between redhen and contained bundle
            yield return WaitFor.Update();

            // find record
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_SettleBundleRequest(): No such Bundle: " + req.BundleName);
                req.ReplyResult(false);
                yield break;
            }

            // A bundle already in memory only gains one reference.
            if (info.Bundle != null)
            {
                // already loaded bundle
                ++info.RefCount;
                req.ReplyResult(true);
                yield break;
            }

            // if another bundle action is going
            if (0 < info.Requests.Count)
            {
                // A load is already in progress; FinishSettleRequest of that load will reply to
                // this request too.
                info.Requests.Add(req); // wait for load
                yield break;
            }

            info.Requests.Add(req);

            // load dependency
            for (int i = 0; i < info.Dependencies.Count; ++i)
            {
                // Each dependency gets one reference from this bundle. A loaded one is counted
                // here, while an unloaded one is settled through a nested request whose reply adds
                // the reference. For example, settling A with dependencies B and C, where B
                // depends on C, leaves C at 2. Unsettling A unloads B, which drops C to 1, then
                // A's own release drops C to 0.
                var dependency = info.Dependencies[i];
                var dependentInfo = this.bundleInfos.GetOrDefault(dependency);
                if (dependentInfo.Bundle != null)
                {
                    dependentInfo.RefCount++;
                }
                else
                {
                    var r = new SettleBundleRequest();
                    r.BundleName = dependency;
                    yield return WaitFor.Reply(r);

                    if (!r.Success)
                    {
                        Debug.LogError("AssetBundleModule.Handler_SettleBundleRequest(): Fail to load dependent bundle: " + r.BundleName + " from " + req.BundleName);
                        // Releases only the dependencies before index i, the ones this loop
                        // already took a reference on.
                        for (int j = 0; j < i; ++j)
                        {
                            UnsettleBundle(info.Dependencies[j]);
                        }

                        FinishSettleRequest(info, false);
                        yield break;
                    }
                }
            }

            // load main bundle
            AssetBundleCreateRequest op = AssetBundle.LoadFromFileAsync(info.Path);
            // Main file is loaded only after every dependency has settled.
            yield return WaitFor.Async(op);

            if (op.assetBundle == null)
            {
                foreach (var dependency in info.Dependencies)
                {
                    UnsettleBundle(dependency);
                }

                // A missing bundle after LoadFromFileAsync is reported to every waiter with
                // IsFileCorrupted set.
                FinishSettleRequest(info, true);
                yield break;
            }

            info.Bundle = op.assetBundle;
            // Asset names and scene paths are cached on the first successful load so the list
            // requests can answer later without loading again.
            if (info.LoadedOnce == false)
            {
                // setup content lists
                info.Assets = info.Bundle.GetAllAssetNames().ToList();
                info.ScenePaths = info.Bundle.GetAllScenePaths().ToList();
                info.LoadedOnce = true;
            }

            FinishSettleRequest(info, false);
        }

        [Handler]
        void Handler(UnsettleBundleCall msg)
        {
            UnsettleBundle(msg.BundleName);
        }

        /// <summary>
        /// Loads one asset, settling the bundle first only if it is not already in memory.
        /// </summary>
        [RequestHandler]
        IEnumerator Handler(LoadRequest req)
        {
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_LoadRequest(): No such Bundle: " + req.BundleName);
                req.Success = false;
                req.Reply();
                yield break;
            }

            // if not loaded bundle, try load bundle
            var loaded = false;
            // loaded is true only when this handler's own settle succeeded, so it releases only
            // the reference it added.
            if (info.Bundle == null)
            {
                var settleReq = new SettleBundleRequest();
                settleReq.BundleName = req.BundleName;
                yield return WaitFor.Reply(settleReq);

                loaded = settleReq.Success;
            }

            // return result
            if (info.Bundle != null)
            {
                // IsAsync chooses between LoadAssetAsync and a direct LoadAsset with the requested
                // name and type.
                if (req.IsAsync)
                {
                    var asyncOp = info.Bundle.LoadAssetAsync(req.AssetName, req.Type);
                    yield return WaitFor.Async(asyncOp);
                    req.Object = asyncOp.asset;
                }
                else
                {
                    req.Object = info.Bundle.LoadAsset(req.AssetName, req.Type);
                }
            }
            req.Success = (req.Object != null);
            req.Reply();

            // Released after the reply; UnsettleBundle uses Unload(false), which leaves the
            // returned asset alive.
            if (loaded)
            {
                UnsettleBundle(info);
            }
        }

        /// <summary>
        /// Replies as soon as the scene load starts, with Success meaning only that the bundle was
        /// available.
        /// </summary>
        [RequestHandler]
        IEnumerator Handler(LoadSceneRequest req)
        {
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_LoadSceneRequest(): No such Bundle: " + req.BundleName);
                req.Success = false;
                req.Reply();
                yield break;
            }

            // if not loaded bundle, try load bundle
            var loaded = false;
            if (info.Bundle == null)
            {
                var settleReq = new SettleBundleRequest();
                settleReq.BundleName = req.BundleName;
                yield return WaitFor.Reply(settleReq);

                loaded = settleReq.Success;
            }

            // return result
            AsyncOperation sceneOp = null;
            if (info.Bundle != null)
            {
                sceneOp = SceneManager.LoadSceneAsync(req.SceneName, req.Additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            }
            req.Success = (info.Bundle != null);
            req.Reply();

            // A bundle settled here is held until the scene operation finishes, so it stays loaded
            // while the scene is read.
            if (loaded)
            {
                if (sceneOp != null)
                    yield return WaitFor.Async(sceneOp);
                UnsettleBundle(info);
            }
        }

        /// <summary>
        /// Instantiates a prefab from the bundle; the reply carries no Success flag, and GameObject
        /// is left unset when the bundle or prefab is missing.
        /// </summary>
        [RequestHandler]
        IEnumerator Handler(InstantiateRequest req)
        {
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_InstantiateRequest(): No such Bundle: " + req.BundleName);
                req.Reply();
                yield break;
            }

            // if not loaded bundle, try load bundle
            var loaded = false;
            if (info.Bundle == null)
            {
                var settleReq = new SettleBundleRequest();
                settleReq.BundleName = req.BundleName;
                yield return WaitFor.Reply(settleReq);

                loaded = settleReq.Success;
            }

            // return result
            if (info.Bundle != null)
            {
                var prefab = info.Bundle.LoadAsset<GameObject>(req.PrefabName);
                if (prefab != null)
                    req.GameObject = UnityEngine.Object.Instantiate(prefab);
            }
            req.Reply();

            if (loaded)
            {
                UnsettleBundle(info);
            }
        }

        [RequestHandler]
        IEnumerator RequestHandler(ListAssetsRequest req)
        {
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_ListAssetsRequest(): No such Bundle: " + req.BundleName);
                req.Success = false;
                req.Reply();
                yield break;
            }

            var loaded = false;
            // Answered from the names cached at the first load; the bundle is settled only if it
            // has never been loaded.
            if (info.LoadedOnce == false)
            {
                var settleReq = new SettleBundleRequest();
                settleReq.BundleName = req.BundleName;
                yield return WaitFor.Reply(settleReq);

                loaded = settleReq.Success;
            }

            // return result
            if (info.LoadedOnce)
            {
                req.AssetNames = info.Assets;
            }
            // Success follows whether a list was set on the request.
            req.Success = (req.AssetNames != null);
            req.Reply();

            if (loaded)
            {
                UnsettleBundle(info);
            }
        }

        [RequestHandler]
        IEnumerator Handler(ListScenesRequest req)
        {
            var info = this.bundleInfos.GetOrDefault(req.BundleName);
            if (info == null)
            {
                Debug.LogError("AssetBundleModule.Handler_ListScenesRequest(): No such Bundle: " + req.BundleName);
                req.Success = false;
                req.Reply();
                yield break;
            }

            var loaded = false;
            if (info.LoadedOnce == false)
            {
                var settleReq = new SettleBundleRequest();
                settleReq.BundleName = req.BundleName;
                yield return WaitFor.Reply(settleReq);

                loaded = settleReq.Success;
            }

            // return result
            if (info.LoadedOnce)
            {
                req.ScenePaths = info.ScenePaths;
            }
            req.Success = (req.ScenePaths != null);
            req.Reply();

            if (loaded)
            {
                UnsettleBundle(info);
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Needs manifest to be set, so it is called only after InitializeChore has loaded it.
        /// </summary>
        BundleInfo CreateBundleInfo(string name)
        {
            var info = new BundleInfo();
            info.Name = name;
            info.Path = UnityPath.PlatformCombine(this.BaseFullPath, name);
            info.Dependencies.AddRange(manifest.GetAllDependencies(name));
            info.DirectDependencies.AddRange(manifest.GetDirectDependencies(name));

            return info;
        }

        /// <summary>
        /// Drops one reference and returns true only when the count reaches zero and the bundle is
        /// unloaded.
        /// </summary>
        bool ReleaseBundle(BundleInfo info)
        {
            if (info.Bundle == null)
            {
                // While a load is pending, the release is counted against it as a negative count;
                // with no pending load it is only logged.
                if (info.Requests.Count == 0)
                    Debug.LogError("AssetBundleModule.ReleaseBundle(): Not loaded: " + info.Name);
                else
                    info.RefCount--;

                return false;
            }

            --info.RefCount;
            if (info.RefCount != 0)
                return false;

            // Unload(false) leaves objects already loaded from the bundle in place.
            info.Bundle.Unload(false);
            info.Bundle = null;

            return true;
        }

        /// <summary>
        /// Checks only that every dependency name has a record; it does not look at whether those
        /// bundles are in memory.
        /// </summary>
        bool IsDependenciesLoaded(BundleInfo info)
        {
            for (int i = 0; i < info.Dependencies.Count; ++i)
            {
                var name = info.Dependencies[i];
                var dependentInfo = this.bundleInfos.GetOrDefault(name);
                if (dependentInfo == null)
                {
                    return false;
                }
            }
            return true;
        }

        void UnloadAll()
        {
            foreach (var kv in this.bundleInfos)
            {
                var info = kv.Value;
                var bundle = info.Bundle;
                if (bundle != null)
                {
                    // Unload(true) also destroys objects loaded from each bundle, and the records
                    // and manifest are discarded, so Initialize must run again before further use.
                    bundle.Unload(true);
                }
            }
            this.bundleInfos.Clear();
            Resources.UnloadAsset(this.manifest);
            this.manifest = null;
            this.isInitialized = false;
        }

        /// <summary>
        /// Replies to every queued settle request at once; isCurrupted is copied to each as
        /// IsFileCorrupted.
        /// </summary>
        void FinishSettleRequest(BundleInfo info, bool isCurrupted)
        {
            bool success = info.Bundle != null;
            // Each waiting requester holds one reference, so the count rises by the number of
            // queued requests.
            if (success)
                info.RefCount += info.Requests.Count;
            else
            {
                // On failure the count is reset so that releases made during the load leave
                // nothing behind.
                info.RefCount = 0;
                Debug.LogError("AssetBundleModule.FinishSettleRequest(): Load Failed: " + info.Name);
            }

            foreach (var req in info.Requests)
            {
                req.IsFileCorrupted = isCurrupted;
                req.ReplyResult(success);
            }
            info.Requests.Clear();

            if (success)
            {
                // Releases made during the load can cancel every reference. For example, with one
                // queued request and one release during the load, the count goes -1 + 1 = 0. It is
                // then raised to 1 so that UnsettleBundle unloads the bundle and releases its
                // dependencies.
                if (info.RefCount == 0)
                {
                    ++info.RefCount;
                    UnsettleBundle(info);
                }
            }
        }

        bool UnsettleBundle(BundleInfo info)
        {
            if (ReleaseBundle(info))
            {
                // Runs only when this bundle was actually unloaded; each dependency then loses the
                // reference this bundle took when it was settled.
                for (int i = 0; i < info.Dependencies.Count; ++i)
                {
                    var name = info.Dependencies[i];
                    var dependentInfo = this.bundleInfos.GetOrDefault(name);
                    UnsettleBundle(dependentInfo);
                }
                return true;
            }
            return false;
        }
        #endregion
    }
}
