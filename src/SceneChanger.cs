/*
 * Switches Unity scenes asynchronously behind an optional common loading panel, then can free
 * unused assets. ChangeSceneAsync blocks overlapping calls with a flag. It then shows the panel
 * and waits for its animation and three frames, and runs the caller's prepare callback. Only if
 * that callback yields true does OnLoadSuccess load the new scene additively, activate it and
 * unload the previously active scene. GoToTitle instead clears loader state and handlers and loads
 * "LoadingScene" directly. Init supplies the UI root handed to the loading panel.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx.Async;
using Phoenix.Tranmission;
using Common;

public class SceneChanger : MonoBehaviour
{
    GameObject uiRoot;
    CommonLoadingPanel commonLoadingPanel;
    AsyncOperation asyncScene;
    float startTime;

    public void Init(GameObject uiRoot)
    {
        this.uiRoot = uiRoot;
    }

    bool isStarted;

    public delegate UniTask<bool> OnPrepareLoad();

    public async UniTask<bool> ChangeSceneAsync(string newScene, OnPrepareLoad onPrepareLoad, bool cleanMem = false, bool useCommonLoading = true)
    {
        // A second call while one is running returns false at once and touches nothing. The
        // finally block clears the flag again.
        if (isStarted)
        {
            Debug.Log("ChangeSceneAsync Already Started");
            return false;
        }
        isStarted = true;
        startTime = Time.realtimeSinceStartup;

        if (useCommonLoading)
        {
            commonLoadingPanel = PopupManager.Instance.ShowCommonLoading(uiRoot);
            float animDelay = commonLoadingPanel.duration;
            if (animDelay > 0f)
            {
                // The duration is treated as seconds, so 0.5 becomes a 500 ms wait.
                int delay = (int)(commonLoadingPanel.duration * 1000f);
                await UniTask.Delay(delay);
            }
        }
        // 캔버스를 올려준 후 로딩스크린이 처리를 시작한다
        await UniTask.DelayFrame(3);
        // A prepare callback or scene load that throws still clears the flag, so later changes can run.
        try
        {
            // check preload
            bool prepared = true;
            if (onPrepareLoad != null)
                prepared = await onPrepareLoad();

            // A null callback counts as prepared. A false result hides the panel and returns false
            // without loading anything.
            if (prepared)
            {
                float now = Time.realtimeSinceStartup;
                int elapse = (int)((now - startTime) * 1000f);
                Debug.Log(string.Format("SceneChanger.OnPrepare: {0}ms", elapse));
                // Resetting the start time makes the load log measure only the scene load, not the
                // panel wait and preparation.
                startTime = now;
                await OnLoadSuccess(newScene);
                if (cleanMem)
                {
                    UnloadAssets();
                }

                return true;
            }
            else
            {
                if (commonLoadingPanel != null)
                {
                    commonLoadingPanel.Hide(false);
                }
            }
            return false;
        }
        finally
        {
            isStarted = false;
        }
    }

    private async UniTask OnLoadSuccess(string newScene)
    {
        string last = SceneManager.GetActiveScene().name;
        asyncScene = SceneManager.LoadSceneAsync(newScene, LoadSceneMode.Additive);
        // With activation held back, Unity stops progress at 0.9 once the data is loaded. The wait
        // therefore ends before the scene activates.
        asyncScene.allowSceneActivation = false;
        await UniTask.WaitWhile(() => asyncScene.progress < 0.9f);

        int elapse = (int)((Time.realtimeSinceStartup - startTime) * 1000f);
        Debug.Log(string.Format("SceneChanger.LoadSuccess {0}ms ", elapse) + newScene);

        await UniTask.DelayFrame(1);
        asyncScene.allowSceneActivation = true;
        await UniTask.WaitWhile(() => asyncScene.isDone == false);
        // The old scene name is captured before loading, so the correct scene is unloaded after
        // the new one becomes active.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(newScene));
        await SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName(last));
        Debug.Log("SceneChanger.ActiveScene " + newScene);
    }

    /// <summary>
    /// The method is async void, so callers cannot await it. It returns at the first await and lets
    /// the caller continue while the assets unload.
    /// </summary>
    public async static void UnloadAssets()
    {
        float start = Time.realtimeSinceStartup;

        await Resources.UnloadUnusedAssets();
        GC.Collect();

        var memory = GC.GetTotalMemory(false);
        int elapse = (int)((Time.realtimeSinceStartup - start) * 1000f);
        Debug.Log(string.Format("Memory: {0} GC: {1}ms", memory, elapse));
    }

    public static void GoToTitle()
    {
        TouchEffect.CleanUp();
        Singleton<NovelLoader>.Instance.CleanUpAllTables();
        Singleton<NovelLoader>.Instance.UnloadNovelBundles(Singleton<NovelLoader>.Instance.GetNovelIndex());

        Singleton<MetaLoader>.Instance.SetTableUpdateHandler(null);
        PopupManager.Instance.ClearDefaultNetworkHandler();
        UnloadAssets();
        // 여기서 씬 전환
        // 씬 전환하면 바로 Awake, OnEnable이 호출, set handler가 어차피 active 시 등록함
        SceneManager.LoadScene("LoadingScene");
    }
}
