using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Loads each asset bundle by name once and keeps it until UnloadResource; assets are loaded from
/// the kept bundle. InitAssetBundleAsync reads the bundles' manifest (the path table), and a
/// bundle's dependencies are loaded with it.
/// </summary>
public static class ResourceLoader
{
    private const string BundleFolder = "bundles";

    private static AssetBundleManifest manifest;
    private static readonly Dictionary<string, AssetBundleCreateRequest> bundles = new Dictionary<string, AssetBundleCreateRequest>();

    public static async UniTask InitAssetBundleAsync()
    {
        if (manifest == null)
        {
            manifest = await LoadResourceAync<AssetBundleManifest>(BundleFolder, "AssetBundleManifest");
        }
    }

    /// <summary>
    /// null when the bundle or the asset is missing.
    /// </summary>
    public static async UniTask<T> LoadResourceAync<T>(string bundleName, string assetName) where T : Object
    {
        if (string.IsNullOrEmpty(assetName))
        {
            return null;
        }

        var bundle = await LoadBundleAsync(bundleName);
        if (bundle == null)
        {
            return null;
        }

        var request = bundle.LoadAssetAsync<T>(assetName);
        await request;

        var asset = request.asset as T;
        if (asset == null)
        {
            Debug.LogError($"LoadResource {bundleName}: no {assetName}");
        }
        return asset;
    }

    public static async UniTask PreloadResourceAync(string bundleName)
    {
        await LoadBundleAsync(bundleName);
    }

    public static bool IsLoaded(string bundleName)
    {
        AssetBundleCreateRequest request;
        return bundles.TryGetValue(bundleName, out request) && request.isDone && request.assetBundle != null;
    }

    /// <summary>
    /// Assets already loaded from the bundle stay until Resources.UnloadUnusedAssets.
    /// </summary>
    public static void UnloadResource(string bundleName)
    {
        AssetBundleCreateRequest request;
        if (!bundles.TryGetValue(bundleName, out request))
        {
            return;
        }

        bundles.Remove(bundleName);
        if (request.isDone)
        {
            if (request.assetBundle != null) request.assetBundle.Unload(false);
        }
        else
        {
            request.completed += op => { if (request.assetBundle != null) request.assetBundle.Unload(false); };
        }
    }

    /// <summary>
    /// Unloads every kept bundle whose name starts with the folder, e.g. "novel/3/".
    /// </summary>
    public static void UnloadResources(string folder)
    {
        foreach (var bundleName in bundles.Keys.Where(x => x.StartsWith(folder)).ToList())
        {
            UnloadResource(bundleName);
        }
    }

    private static async UniTask<AssetBundle> LoadBundleAsync(string bundleName)
    {
        AssetBundleCreateRequest request;
        if (!bundles.TryGetValue(bundleName, out request))
        {
            request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, BundleFolder, bundleName));
            bundles.Add(bundleName, request);
        }

        if (manifest != null)
        {
            foreach (var dependency in manifest.GetAllDependencies(bundleName))
            {
                await LoadBundleAsync(dependency);
            }
        }

        await request;
        if (request.assetBundle == null)
        {
            Debug.LogError("LoadBundle failed " + bundleName);
            bundles.Remove(bundleName);
        }
        return request.assetBundle;
    }
}
