/*
 * Keeps the index of the novel being read and turns it into table loads and asset-bundle paths, so
 * SetNovel must run before any load that uses the current novel. Table loads run together and
 * report one success flag. Asset loads go through ResourceLoader, which keeps each bundle open
 * after its first load, so the preload and unload methods decide which bundles stay in memory.
 * Novel bundles live under "novel/{index}/" and shared ones under "novel/common/"; coroutine
 * wrappers let non-async callers wait on the loads.
 */
using System;
using System.Collections;
using System.Linq;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Holds the current novel, loads its tables, and loads assets from the novel's bundles
/// ("novel/{index}/...") or the common ones ("novel/common/...").
/// </summary>
public class NovelLoader : Singleton<NovelLoader>
{
    /// <summary>
    /// Stays 0 until SetNovel runs, so any earlier load uses novel 0's tables and its "novel/0/"
    /// bundles.
    /// </summary>
    private int novelIndex = 0;

    public void SetNovel(int index)
    {
        novelIndex = index;
    }

    public int GetNovelIndex()
    {
        return novelIndex;
    }

    /// <summary>
    /// With novelIndex 3, "icon" becomes "novel/3/icon".
    /// </summary>
    private string NovelBundle(string bundleName)
    {
        return $"novel/{novelIndex}/{bundleName}";
    }

    #region Tables
    /// <summary>
    /// The viewer's tables of the current novel: script, episodes, characters, branches, items and gallery.
    /// </summary>
    public async UniTask<bool> LoadTables()
    {
        // All six loads start at once, and all of them finish before any result is checked.
        var results = await UniTask.WhenAll(
            NovelTable.Instance.LoadTableInstance(novelIndex),
            EpisodeTable.Instance.LoadTableInstance(novelIndex),
            CharacterTable.Instance.LoadTableInstance(novelIndex),
            BranchTable.Instance.LoadTableInstance(novelIndex),
            ItemTable.Instance.LoadTableInstance(novelIndex),
            GalleryTable.Instance.LoadTableInstance(novelIndex));
        // True only when every table's result passes IsSuccess; one failed table makes the whole
        // load false.
        return results.All(TableResultHelper.IsSuccess);
    }

    /// <summary>
    /// The lobby's tables of the current novel: episodes, characters, items (deco) and gallery.
    /// </summary>
    public async UniTask<bool> LoadTablesForLobby(Action<Action> onNetworkError)
    {
        // The handlers are set before the loads start, so they are in place for these loads; the
        // script and branch tables are not in the lobby set.
        EpisodeTable.Instance.SetErrorHandler(onNetworkError);
        CharacterTable.Instance.SetErrorHandler(onNetworkError);
        ItemTable.Instance.SetErrorHandler(onNetworkError);
        GalleryTable.Instance.SetErrorHandler(onNetworkError);

        var results = await UniTask.WhenAll(
            EpisodeTable.Instance.LoadTableInstance(novelIndex),
            CharacterTable.Instance.LoadTableInstance(novelIndex),
            ItemTable.Instance.LoadTableInstance(novelIndex),
            GalleryTable.Instance.LoadTableInstance(novelIndex));
        return results.All(TableResultHelper.IsSuccess);
    }

    /// <summary>
    /// The novel's bundles that the viewer draws from while it plays.
    /// </summary>
    public async UniTask PreloadForViewerScene()
    {
        // Only opens the four bundles so that ResourceLoader keeps them; later icon, dialog
        // picture, branch picture and accessory loads then find them already open.
        await UniTask.WhenAll(
            ResourceLoader.PreloadResourceAync(NovelBundle("icon")),
            ResourceLoader.PreloadResourceAync(NovelBundle("dialog")),
            ResourceLoader.PreloadResourceAync(NovelBundle("branch")),
            ResourceLoader.PreloadResourceAync(NovelBundle("spine/acc")));
    }

    /// <summary>
    /// Drops the novel's tables, so their next load reads them again.
    /// </summary>
    public void CleanUpTable()
    {
        // The same six tables that LoadTables loads.
        NovelTable.Instance.CleanUp(true);
        EpisodeTable.Instance.CleanUp(true);
        CharacterTable.Instance.CleanUp(true);
        BranchTable.Instance.CleanUp(true);
        ItemTable.Instance.CleanUp(true);
        GalleryTable.Instance.CleanUp(true);
    }

    public void CleanUpAllTables()
    {
        // Adds the tables that do not belong to one novel: document list, novel list, locale,
        // config, shop, event groups and reward events.
        CleanUpTable();
        DocListTable.Instance.CleanUp(true);
        NovelListTable.Instance.CleanUp(true);
        LocaleTable.Instance.CleanUp(true);
        ConfigTable.Instance.CleanUp(true);
        ShopTable.Instance.CleanUp(true);
        EventGroupTable.Instance.CleanUp(true);
        RewardEventTable.Instance.CleanUp(true);
    }
    #endregion

    #region Bundles
    public bool IsLoaded(string bundleName)
    {
        // Checks only the current novel's bundle, and is true only once it has finished opening
        // with a bundle.
        return ResourceLoader.IsLoaded(NovelBundle(bundleName));
    }

    public void UnloadNovelBundles(int index)
    {
        // Uses the given index, not the current one. The trailing slash keeps "novel/3/" from
        // matching "novel/30/" bundles, and the common bundles stay open.
        ResourceLoader.UnloadResources($"novel/{index}/");
    }

    public UniTask<Texture2D> LoadTitle(NovelListData data)
    {
        // Uses the list entry's own index, so titles of novels other than the current one can
        // load; the title image and its background share one "title" bundle.
        return ResourceLoader.LoadResourceAync<Texture2D>($"novel/{data.Index}/title", data.TitleImage);
    }

    public UniTask<Texture2D> LoadTitleBg(NovelListData data)
    {
        return ResourceLoader.LoadResourceAync<Texture2D>($"novel/{data.Index}/title", data.TitleBG);
    }

    public UniTask<Texture2D> LoadTextureAsync(string bundleName, string assetName)
    {
        // Resolves to null when assetName is empty or when the bundle or the asset is missing.
        return ResourceLoader.LoadResourceAync<Texture2D>(NovelBundle(bundleName), assetName);
    }

    public UniTask<GameObject> LoadGameObjectAsync(string bundleName, string assetName)
    {
        return ResourceLoader.LoadResourceAync<GameObject>(NovelBundle(bundleName), assetName);
    }

    public UniTask<Texture2D> LoadBranchImgAsync(string assetName)
    {
        return LoadTextureAsync("branch", assetName);
    }

    public UniTask<Texture2D> LoadCharacterIconAsync(string assetName)
    {
        return LoadTextureAsync("icon", assetName);
    }

    public UniTask<Texture2D> LoadDialogCharacterAsync(string assetName)
    {
        return LoadTextureAsync("dialog", assetName);
    }

    public UniTask<Texture2D> LoadDecoImgAsync(string assetName)
    {
        return LoadTextureAsync("deco", assetName);
    }

    public UniTask<Texture2D> LoadSecretImgAsync(string assetName)
    {
        return LoadTextureAsync("secretstory", assetName);
    }

    public UniTask<Texture2D> LoadNovelLoadingBGAsync(string assetName)
    {
        return LoadTextureAsync("loading", assetName);
    }

    public UniTask<Texture2D> LoadPopupEventCharacterAsync(string assetName)
    {
        return LoadTextureAsync("event/popup/character", assetName);
    }

    // The event and popup paths are the ones ViewerScene.UnloadGameEvent unloads.
    public UniTask<GameObject> LoadEventObject(string assetName)
    {
        // Each illustration has a bundle of its own, named after it: asset "ev01" of novel 3 loads
        // from "novel/3/event/illust/prefab/ev01".
        return LoadGameObjectAsync("event/illust/prefab/" + assetName, assetName);
    }

    public UniTask<GameObject> LoadPopupEventAsync(string assetName)
    {
        return LoadGameObjectAsync("event/popup/event/prefab/" + assetName, assetName);
    }

    public UniTask<GameObject> LoadPhoneEventObject(string bundleName)
    {
        return LoadGameObjectAsync("event/phone/" + bundleName, bundleName);
    }

    // The common paths are the ones BackgroundManager unloads.
    public UniTask<GameObject> LoadGameEffectObject(string assetName)
    {
        // Only the bundle name is lowercased: "Rain" loads asset "Rain" from
        // "novel/common/effects/rain". These bundles sit outside any novel index, so
        // UnloadNovelBundles leaves them open.
        return ResourceLoader.LoadResourceAync<GameObject>("novel/common/effects/" + assetName.ToLower(), assetName);
    }

    public UniTask<GameObject> LoadBackgroundObjectAsync(string assetName)
    {
        return ResourceLoader.LoadResourceAync<GameObject>("novel/common/background/prefab/" + assetName.ToLower(), assetName);
    }

    public UniTask<GameObject> LoadCharacterAnimAsync(int charIndex)
    {
        // charIndex 5 gives the current novel's bundle "spine/character_5" and the asset
        // "character_5".
        return LoadGameObjectAsync("spine/character_" + charIndex, "character_" + charIndex);
    }

    public UniTask<GameObject> LoadCharacterAccAsync()
    {
        return LoadGameObjectAsync("spine/acc", "acc");
    }

    /// <summary>
    /// Hands on the prefab, or null; the callers instantiate it.
    /// </summary>
    public IEnumerator LoadBackgroundObject(string assetName, Action<GameObject> onLoaded)
    {
        // The coroutine checks the task once per frame until it completes.
        var load = LoadBackgroundObjectAsync(assetName).GetAwaiter();
        yield return new WaitUntil(() => load.IsCompleted);
        // The result is passed on even when it is null, unlike LoadInstance.
        onLoaded(load.GetResult());
    }

    /// <summary>
    /// Hands on a new instance of the character's skeleton; nothing is called when it fails to load.
    /// </summary>
    public IEnumerator LoadCharacterAnim(int charIndex, Action<GameObject> onLoaded)
    {
        return LoadInstance(LoadCharacterAnimAsync(charIndex), onLoaded);
    }

    public IEnumerator LoadCharacterAcc(Action<GameObject> onLoaded)
    {
        return LoadInstance(LoadCharacterAccAsync(), onLoaded);
    }

    private IEnumerator LoadInstance(UniTask<GameObject> task, Action<GameObject> onLoaded)
    {
        var load = task.GetAwaiter();
        yield return new WaitUntil(() => load.IsCompleted);
        var prefab = load.GetResult();
        // For a null prefab onLoaded is never called, so a caller cannot count on the callback to
        // learn that loading has ended.
        if (prefab != null)
        {
            onLoaded(Instantiate(prefab));
        }
    }
    #endregion
}
