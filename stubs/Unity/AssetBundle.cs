// Stand-in for Unity's asset bundles: the bundles are art, so each one loaded is blank and gives, for any asset name, a blank asset of the asked type (the same one while the bundle is loaded); a blank manifest lists no dependencies.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = new AssetBundle { name = Path.GetFileName(path) } };
            request.Complete();
            return request;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var key = typeof(T).FullName + ":" + name;
            if (!assets.TryGetValue(key, out var asset)) assets[key] = asset = Engine.BlankAsset(typeof(T), name);
            var request = new AssetBundleRequest { asset = asset };
            request.Complete();
            return request;
        }

        /// <summary>The bundle is gone; with true, so are the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var asset in assets.Values) DestroyImmediate(asset);
            assets.Clear();
            DestroyImmediate(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
    public class AssetBundleRequest : AsyncOperation { public Object asset { get; internal set; } }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
    }

    /// <summary>The bundles are read from files, never downloaded, so no cache holds any to clear.</summary>
    public static class Caching
    {
        public static bool ClearCache() { return true; }
    }
}
