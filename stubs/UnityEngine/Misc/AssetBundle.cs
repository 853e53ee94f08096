// Stand-in for UnityEngine.AssetBundle: bundle files cannot be read headless, so loading one finishes at once with no bundle.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.SetDone();
            return request;
        }

        public string[] GetAllAssetNames() { return new string[0]; }
        public string[] GetAllScenePaths() { return new string[0]; }
        public Object LoadAsset(string name, System.Type type) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }

        public AssetBundleRequest LoadAssetAsync(string name, System.Type type)
        {
            // Finishes at once with a null asset, where Unity would load the named asset from the
            // bundle.
            var request = new AssetBundleRequest();
            request.SetDone();
            return request;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get { return null; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get { return null; } }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
        public string[] GetDirectDependencies(string assetBundleName) { return new string[0]; }
    }
}
