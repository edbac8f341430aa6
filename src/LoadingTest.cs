/*
 * Test scene that initialises the asset bundle manager from the configured URL, then selects novel
 * 1. It loads character animation 111 and parents the result under charRoot. The nested coroutines
 * run in order, so the animation load starts only after bundle setup finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class LoadingTest : MonoBehaviour
{
    [SerializeField]
    GameObject charRoot;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadTest());
    }

    IEnumerator LoadTest()
    {
        // Waits for bundle initialisation to complete before anything asks the manager for assets.
        yield return StartCoroutine(InitAssetBundle());

        NovelLoader.Instance.SetNovel(1);
        yield return StartCoroutine(NovelLoader.Instance.LoadCharacterAnim(111, (GameObject obj) =>
        {
            obj.transform.SetParent(charRoot.transform);
        }));
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Loads DocListTable, then NovelListTable only if the first load reports success.
    /// </summary>
    async UniTask LoadTables()
    {
        var result = await Singleton<DocListTable>.Instance.Load();
        if (TableResultHelper.IsSuccess(result))
        {
            result = await Singleton<NovelListTable>.Instance.LoadTable();
        }
    }

    IEnumerator InitAssetBundle()
    {
        AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(GameConfig.Instance.ASSET_URL);

        var op = AssetBundles.AssetBundleManager.Initialize();
        // Initialize can return null, and then there is no operation to wait on.
        if (op != null)
        {
            yield return StartCoroutine(op);
        }
    }
}
