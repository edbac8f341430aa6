// Stand-in for the AssetBundle Manager (namespace AssetBundles): bundles named under the source URL are the engine stand-in's blank asset bundles; Initialize loads the manifest bundle and its manifest.
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleManager
    {
        static string sourceURL;

        public static void SetSourceAssetBundleURL(string url)
        {
            sourceURL = url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>The operation to yield as a coroutine: it ends once the manifest is loaded.</summary>
        public static IEnumerator Initialize()
        {
            var bundle = AssetBundle.LoadFromFileAsync(sourceURL + "bundles");
            yield return bundle;
            yield return bundle.assetBundle.LoadAssetAsync<AssetBundleManifest>("AssetBundleManifest");
            Debug.Log("AssetBundleManager: manifest loaded from " + sourceURL);
        }
    }
}
