/*
 * Defines the asset bundle module contract and an emulated implementation of it.
 * `BundleModule.Create` returns the emulated module when
 * `EditorOnlyVariables.UseAssetBundleEmulation` is set, and `AssetBundleModule` otherwise, so
 * callers work against the abstract members and the nested request and call message types.
 * `EmulBundleModule` keeps bundle descriptions in a dictionary keyed by bundle name. Each of its
 * lookup-based methods and handlers first resolves the name there, and logs an error and fails
 * when the name is absent. Unregistering clears that dictionary and resets the initialized flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Melvezo {
	public abstract class BundleModule : Module {
		public abstract bool IsInitialized { get; }
		public abstract bool IsEmulMode { get; }
		public abstract List<string> BundleNames { get; }
		public abstract List<string> Variants { get; }

		protected BundleModule() {}
		public string BasePath { get; set; }

		/// <summary>
		/// Computed on every read, so a change to BasePath takes effect at once; the result is
		/// placed under Unity's persistent data directory.
		/// </summary>
		public string BaseFullPath { get { return UnityPath.PlatformCombine(Application.persistentDataPath, BasePath); } }

		/// <summary>
		/// Maps the build target to a platform folder name. WebGL running in the editor yields the
		/// Windows name "x64", and any unlisted platform yields null, so callers must handle a null
		/// result.
		/// </summary>
		public static string PlatformString() {
			if(UnityPlatform.IsForAndroid) return @"Android";
			else if(UnityPlatform.IsForWindows) return @"x64";
			else if(UnityPlatform.IsForIOS) return @"iOS";
			else if(UnityPlatform.IsForWebGL) return (Application.isEditor) ? @"x64" : @"WebGL";
			else return null;
		}

		/// <summary>
		/// The choice between emulated and real bundles is made on each call, from the editor-only
		/// emulation flag.
		/// </summary>
		public static BundleModule Create() {
			if(EditorOnlyVariables.UseAssetBundleEmulation) return new EmulBundleModule();
			else return new AssetBundleModule();
		}

		public class Initialized : SuccessMessageBase {}

		/// <summary>
		/// Request to load one asset by bundle and asset name; the loaded object comes back in the
		/// reply field Object.
		/// </summary>
		public class LoadRequest : SuccessRequestBase {
			public string BundleName;
			public string AssetName;
			public Type Type;
			public bool IsAsync;

			[Reply] public UnityEngine.Object Object;
		}

		public class LoadSceneRequest : SuccessRequestBase {
			public string BundleName;
			public string SceneName;
			public bool Additive;
		}

		public class InstantiateRequest : RequestBase {
			public string BundleName;
			public string PrefabName;

			[Reply] public GameObject GameObject;
		}

		public class ListAssetsRequest : SuccessRequestBase {
			public string BundleName;

			[Reply] public List<string> AssetNames;
		}

		public class ListScenesRequest : SuccessRequestBase {
			public string BundleName;

			[Reply] public List<string> ScenePaths;
		}

		/// <summary>
		/// Asks for a bundle to be made ready; the reply also carries IsFileCorrupted alongside the
		/// success result.
		/// </summary>
		public class SettleBundleRequest : SuccessRequestBase {
			public string BundleName;

			[Reply] public bool IsFileCorrupted;
		}

		public class UnsettleBundleCall : MessageBase {
			public string BundleName;
		}

		public abstract void Initialize();
		public abstract T LoadAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object;
		public abstract bool LoadScene(string bundleName, string sceneName, bool additive = false);
		public abstract string[] ListAssetNames(string bundleName);
		public abstract string[] ListScenePaths(string bundleName);
		public abstract bool SettleBundleAsync(string bundleName);
		public abstract bool UnsettleBundle(string bundleName);
		public abstract bool IsBundleOnMemory(string bundleName);
		public abstract string DumpString();
	}

	public class EmulBundleModule : BundleModule {
		private bool isInitialized = false;
		private List<string> bundleNames = new List<string>();
		private List<string> variants = new List<string>();

		class AssetInfo {
			public string Path;
			public string Filename;
			public string Ext;
		}

		class SceneInfo {
			public string Path;
			public string Filename;
			public string AssetPathWithoutExt;
		}

		class BundleInfo {
			public string Name;
			public string Path;
			public List<string> Dependencies = new List<string>();
			public List<string> DirectDependencies = new List<string>();
			public List<AssetInfo> AssetInfos = new List<AssetInfo>();
			public List<SceneInfo> SceneInfos = new List<SceneInfo>();
		}

		/// <summary>
		/// Bundle descriptions keyed by bundle name; the per-bundle asset and scene lists feed the
		/// listing methods and the scene-name lookup.
		/// </summary>
		private Dictionary<string, BundleInfo> bundleInfos = new Dictionary<string, BundleInfo>();

		public override bool IsInitialized { get { return isInitialized; } }
		public override bool IsEmulMode { get { return true; } }
		public override List<string> BundleNames { get { return bundleNames; } }
		public override List<string> Variants { get { return variants; } }

		public override void OnRegistered() {}
		public override void Update() {}
		public override void OnUnregistering() {
			UnloadAll();
		}

		public override void Initialize() {}

		public override T LoadAsset<T>(string bundleName, string assetName) {
			return null;
		}
		/// <summary>
		/// Validates the bundle and then the scene name so that each failure logs its own error,
		/// but returns false on every path because scene loading is not available in emulation.
		/// </summary>
		public override bool LoadScene(string bundleName, string sceneName, bool additive = false) {
			var info = bundleInfos.GetOrDefault(bundleName);
			if(info == null) {
				Debug.LogError("BundleModule.LoadScene(): No such bundle: " + bundleName);
				return false;
			}
			string path = SelectProperScenePath(info, sceneName);
			if(path == null) {
				Debug.LogError("BundleModule.LoadScene(): No such scene: " + sceneName);
				return false;
			}
			Debug.LogError("EmulBundleModule.LoadScene(): SceneLoad can't be supported in EmulBundle.");
			return false;
		}

		public override string[] ListAssetNames(string bundleName)  {
			var info = bundleInfos.GetOrDefault(bundleName);
			if(info == null) {
				Debug.LogError("BundleModule.ListAssetNames(): No such bundle: " + bundleName);
				return null;
			}
			// Returns file names only, in list order; a known bundle with no assets gives an empty
			// array, while an unknown bundle gives null.
			return info.AssetInfos.Select(a => a.Filename).ToArray();
		}

		public override string[] ListScenePaths(string bundleName) {
			var info = bundleInfos.GetOrDefault(bundleName);
			if(info == null) {
				Debug.LogError("BundleModule.ListScenePaths(): No such bundle: " + bundleName);
				return null;
			}
			return info.SceneInfos.Select(s => s.Filename).ToArray();
		}

		public override bool SettleBundleAsync(string bundleName) {
			return true;
		}

		public override bool UnsettleBundle(string bundleName) {
			return true;
		}

		/// <summary>
		/// Returns true for any name, including names that are not in bundleInfos.
		/// </summary>
		public override bool IsBundleOnMemory(string bundleName) {
			return true;
		}

		/// <summary>
		/// Writes one bundle name per line, in dictionary enumeration order; an empty dictionary
		/// yields an empty string.
		/// </summary>
		public override string DumpString() {
			var sb = new StringBuilder();
			foreach(var pair in bundleInfos) {
				var info = pair.Value;
				sb.AppendFormat("{0}\n", info.Name);
			}
			return sb.ToString();
		}

		[RequestHandler]
		IEnumerator Handler(SettleBundleRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.Handler_SettleBundleRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			req.ReplyResult(true);
		}

		[Handler]
		void Handler(UnsettleBundleCall msg) {
		}

		/// <summary>
		/// Success mirrors whether req.Object is already non-null when the handler runs, since the
		/// handler itself never assigns Object.
		/// </summary>
		[RequestHandler]
		IEnumerator Handler(LoadRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.Handler_LoadRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			req.ReplyResult(req.Object != null);
		}

		/// <summary>
		/// A missing scene and the unsupported case differ only in what is logged; the reply is
		/// false on every path.
		/// </summary>
		[RequestHandler]
		IEnumerator Handler(LoadSceneRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.Handler_LoadSceneRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			string path = SelectProperScenePath(info, req.SceneName);
			if(path == null) {
				Debug.LogError("BundleModule.Handler_LoadSceneRequest(): No such scene: " + req.SceneName);
			}
			else {
				Debug.LogError("EmulBundleModule.Handler_LoadSceneRequest(): SceneLoad can't be supported in EmulBundle.");
			}
			req.ReplyResult(false);
		}

		/// <summary>
		/// InstantiateRequest has no success flag, so both paths simply call Reply without
		/// assigning GameObject.
		/// </summary>
		[RequestHandler]
		IEnumerator Handler(InstantiateRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.Handler_InstantiateRequest(): No such Bundle: " + req.BundleName);
				req.Reply();
				yield break;
			}
			req.Reply();
		}

		/// <summary>
		/// Fills AssetNames with file names, the same values that ListAssetNames returns.
		/// </summary>
		[RequestHandler]
		IEnumerator RequestHandler(ListAssetsRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.RequestHandler_ListAssetsRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			req.AssetNames = info.AssetInfos.Select(a => a.Filename).ToList();
			req.ReplyResult(true);
		}

		/// <summary>
		/// Replies with each scene's Path. ToList never returns null, so a known bundle always
		/// replies true, even when it has no scenes.
		/// </summary>
		[RequestHandler]
		IEnumerator Handler(ListScenesRequest req) {
			var info = bundleInfos.GetOrDefault(req.BundleName);
			if(info == null) {
				Debug.LogError("BundleModule.Handler_ListScenesRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			req.ScenePaths = info.SceneInfos.Select(s => s.Path).ToList();
			req.ReplyResult(req.ScenePaths != null);
		}

		/// <summary>
		/// Called from OnUnregistering; after it runs, every bundle-name lookup misses and
		/// IsInitialized reads false.
		/// </summary>
		private void UnloadAll() {
			bundleInfos.Clear();
			isInitialized = false;
		}

		/// <summary>
		/// Matches on exact, case-sensitive file name and returns the first match's path without
		/// extension, or null when no scene matches.
		/// </summary>
		private string SelectProperScenePath(BundleInfo info, string sceneName) {
			foreach(var sceneInfo in info.SceneInfos) {
				if(sceneInfo.Filename == sceneName) return sceneInfo.AssetPathWithoutExt;
			}
			return null;
		}

		/// <summary>
		/// The first exact file-name match wins; the type argument plays no part in the match.
		/// </summary>
		private string SelectProperAssetPath(BundleInfo info, string assetName, System.Type type) {
			foreach(var assetInfo in info.AssetInfos) {
				if(assetInfo.Filename == assetName) return assetInfo.Path;
			}
			return null;
		}

		/// <summary>
		/// Compares the extension exactly, so "png" matches but ".png" and "PNG" do not. Texture
		/// types accept png, jpg, gif and dds. Only exactly TextAsset, not its subclasses, accepts
		/// the text-like extensions. Audio clip types accept mp3, ogg, wav and pcm. Any other type
		/// returns false.
		/// </summary>
		private bool IsProperExt(System.Type type, string ext) {
			if(type.IsSubclassOfInclusive(typeof(Texture))) {
				switch(ext) {
					case "png":
					case "jpg":
					case "gif":
					case "dds":
						return true;
					default:
						break;
				}
			}
			else if(type == typeof(TextAsset)) {
				switch(ext) {
					case "txt":
					case "html":
					case "htm":
					case "bytes":
					case "json":
					case "csv":
					case "yaml":
					case "fnt":
						return true;
				}
			}
			else if(type.IsSubclassOfInclusive(typeof(AudioClip))) {
				switch(ext) {
					case "mp3":
					case "ogg":
					case "wav":
					case "pcm":
						return true;
				}
			}
			return false;
		}
	}
}
