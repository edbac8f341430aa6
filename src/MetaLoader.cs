/*
 * Keeps two maps from table id to hash: one saved to the MetaTable JSON file under
 * persistentDataPath, and one fetched from the server's getMetaList endpoint. Init must run first;
 * it resets state and reads the saved file. Load merges server hashes into the current map,
 * IsHashSame compares a table's current hash with its saved one, SaveHash copies current into
 * saved and marks it dirty, and SaveMeta writes the file on pause or quit. Update polls the server
 * every 60 seconds and notifies a handler on change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UniRx.Async;
using Debug = UnityEngine.Debug;

/// <summary>
/// サーバーにアクセスし、meta 情報を取得する
/// 失敗したとき、リトライメッセージを表示する
/// </summary>
public class MetaLoader : Singleton<MetaLoader>
{
    private bool isLoaded = false;

    /// <summary>
    /// Table id to hash as last persisted; null until Init runs, then at least an empty map outside
    /// Google-sheet mode.
    /// </summary>
    private Dictionary<string, string> savedMetas;
    /// <summary>
    /// Table id to hash as reported by the server; Init empties it, so the first successful Load
    /// counts every listed table as changed.
    /// </summary>
    private Dictionary<string, string> currentMetas;
    private string metaHash;
    public string MetaHash => metaHash;

    /// <summary>
    /// Set by SaveHash and cleared after a successful write, so SaveMeta touches the disk only when
    /// savedMetas has changed.
    /// </summary>
    private bool isSaveMetaDirty = false;
    private string filePath;

    private const float RefreshInterval = 60f;

    /// <summary>
    /// The number of attempts allowed when no error handler is set; with a handler, failures do not
    /// count toward it.
    /// </summary>
    private const int TryCount = 3;

    /// <summary>
    /// Receives a callback that resumes Load; after a failure, Load waits until the handler invokes
    /// that callback.
    /// </summary>
    private Action<Action> onNetworkError;

    private float lastTableCheckTime = 0;
    private const float TableCheckInterval = 60;

    private Action onTableUpdated;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init()
    {
        isLoaded = false;
        isSaveMetaDirty = false;

        savedMetas = null;
        currentMetas = null;
        // Polling is measured from Init, so the first background check comes about 60 seconds
        // later.
        lastTableCheckTime = Time.realtimeSinceStartup;

        var dir = Application.persistentDataPath + "/tables";
        Directory.CreateDirectory(dir);

        // Google-sheet mode leaves filePath and both maps null; Load, IsHashSame, SaveHash and
        // SaveMeta check the same flag and return early.
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            return;
        }

        filePath = Application.persistentDataPath + "/tables/MetaTable";
        if (File.Exists(filePath))
        {
            using (var file = File.Open(filePath, FileMode.Open))
            {
                try
                {
                    // メモリストリームを配置
                    file.Position = 0;
                    using (var reader = new StreamReader(file))
                    {
                        // If parsing throws, the error is only logged and savedMetas stays null,
                        // so the fallback below starts from an empty map and every table looks
                        // unsaved.
                        savedMetas = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                    }
                    file.Close();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
        else
        {
        }

        if (savedMetas == null)
        {
            savedMetas = new Dictionary<string, string>();
        }

        currentMetas = new Dictionary<string, string>();
    }

    /// <summary>
    /// サーバーから情報を収集する
    /// </summary>
    /// <returns></returns>
    public async UniTask<TableResult> Load(bool ignoreFail)
    {
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            return TableResult.SuccessLocal;
        }

        // エラー表示を行う
        bool waitForConfirm = false;
        int tryCount = 0;

        var now = DateTime.Now;
        // The timestamp has minute resolution, so requests within the same minute share a URL; the
        // URI is built once, so every retry reuses it.
        string timestampStr = now.ToString("yyyyMMddHHmm");

        var uri = GameConfig.GetGetUrl() + "/api/getMetaList?t=" + timestampStr;

        while (tryCount < TryCount)
        {
            using (var request = new HTTPRequest(new Uri(uri)))
            {
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Accept-Encoding", "gzip, identity");
                Debug.Log("Req: " + uri);
                await request.Send();

                // Only a Finished request reaches parsing; every other state takes one of the
                // three failure paths below.
                if (request.State != HTTPRequestStates.Finished)
                {
                    // Background polling passes true, which means one attempt, no retry and no
                    // error dialog.
                    if (ignoreFail)
                    {
                        return TableResult.NetworkError;
                    }

                    if (onNetworkError == null)
                    {
                        // Without a handler, Load waits 100 ms and retries; after the third
                        // failure the loop ends and NetworkError is returned.
                        await UniTask.Delay(100);
                        tryCount++;
                        Debug.LogError($"Meta {request.Exception?.Message}");
                        continue;
                    }
                    else
                    {
                        waitForConfirm = true;
                        // The callback clears the flag, and tryCount is not incremented here, so
                        // with a handler Load keeps retrying as long as the handler keeps calling
                        // back.
                        onNetworkError(() => { waitForConfirm = false; });

                        // 確定ボタンが押されるまで待つ
                        await UniTask.WaitWhile(() => waitForConfirm);

                        if (request.Exception != null)
                        {
                            Debug.LogError($"Meta Error state: {request.State} {request.Exception.Message}");
                        }
                        else
                        {
                            Debug.LogError($"Meta Error state: {request.State}");
                        }
                        continue;
                    }
                }
                else
                {
                    // A missing root, data or metaList returns ParseError at once without a retry,
                    // while metaHash is optional.
                    var result = request.Response.DataAsText;
                    var root = JSON.Parse(result);
                    bool isChanged = false;

                    if (root != null)
                    {
                        var data = root["data"];
                        if (data != null)
                        {
                            var reqHash = data["metaHash"];
                            if (reqHash != null)
                            {
                                metaHash = (string)reqHash;
                            }

                            var metas = data["metaList"];
                            if (metas != null)
                            {

                                // Entries with a missing or empty updateHash are skipped, and
                                // tables absent from the reply keep their old hash in
                                // currentMetas.
                                foreach (string id in metas.Keys)
                                {
                                    var updateHash = metas[id]["updateHash"];
                                    if (updateHash != null && !string.IsNullOrEmpty(updateHash.Value))
                                    {
                                        // Example: if currentMetas holds A=h1, a reply of A=h2
                                        // replaces it and marks a change, A=h1 changes nothing,
                                        // and a new B=h3 is added and also marks a change.
                                        if (currentMetas.TryGetValue(id, out var originalHash))
                                        {
                                            if (!updateHash.Value.Equals(originalHash))
                                            {
                                                currentMetas[id] = updateHash.Value;
                                                Debug.Log($"Meta changed {id} {originalHash} => {updateHash.Value}");
                                                isChanged = true;
                                            }
                                        }
                                        else
                                        {
                                            currentMetas[id] = updateHash.Value;

                                            isChanged = true;
                                        }
                                    }
                                }

                                Debug.Log("Load Table From Server: Meta changed: " + isChanged.ToString());

                                // SuccessRemote means at least one hash was added or replaced
                                // since the last Load, not that it differs from the saved file.
                                return isChanged ? TableResult.SuccessRemote : TableResult.SuccessLocal;
                            }
                            else
                            {
                                return TableResult.ParseError;
                            }
                        }
                        else
                        {
                            return TableResult.ParseError;
                        }
                    }
                    else
                    {
                        // error
                        return TableResult.ParseError;
                    }
                }
            }
        }

        return TableResult.NetworkError;
    }

    /// <summary>
    /// 同じであるかチェック
    /// </summary>
    /// <param name="tableId"></param>
    /// <param name="curHash"></param>
    /// <returns></returns>
    public bool IsHashSame(string tableId, ref string curHash)
    {
        // Returns true only when both maps hold the table and their hashes match; curHash receives
        // the server hash whenever currentMetas has the table, even if the result is false.
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            return false;
        }

        if (currentMetas == null)
        {
            return false;
        }

        if (currentMetas.TryGetValue(tableId, out var current))
        {
            curHash = current;
        }
        else
        {
            return false;
        }

        if (savedMetas == null)
        {
            return false;
        }

        if (savedMetas.TryGetValue(tableId, out var saved))
        {
            return saved.Equals(current);
        }

        return false;
    }

    /// <summary>
    /// Hashの保存
    /// </summary>
    /// <param name="tableId"></param>
    public void SaveHash(string tableId)
    { 
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            return;
        }

        if (currentMetas == null || savedMetas == null)
        {
            return;
        }

        // Only the server's hash is copied, so a table the server never listed, or any table
        // before the first Load, records nothing.
        if (currentMetas.TryGetValue(tableId, out var current))
        {
            savedMetas[tableId] = current;
            isSaveMetaDirty = true;
        }
    }

    /// すべてのアドレスを保存
    private void SaveMeta()
    {
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            return;
        }

        // Skips the write unless SaveHash has changed something since the last successful write.
        if (!isSaveMetaDirty)
        {
            Debug.Log("SaveMeta: not changed");
            return;
        }

        if (savedMetas == null)
        {
            return;
        }
        var dir = Application.persistentDataPath + "/tables";
        Directory.CreateDirectory(dir);

        // FileMode.Create truncates any existing file, so the whole map is rewritten each time.
        using (var file = new FileStream(filePath, FileMode.Create))
        {
            try
            {
                // メモリストリームを配置
                file.Position = 0;
                using (var writer = new StreamWriter(file))
                {
                    writer.Write(JsonConvert.SerializeObject(savedMetas));
                }
                file.Close();

                // Cleared only after the write succeeds; on an exception the flag stays set and
                // the next pause or quit tries again.
                isSaveMetaDirty = false;
                Debug.Log($"SaveMeta {filePath}");
            }
            catch (Exception e)
            {
                Debug.LogError($"SaveMeta {filePath}" + e);
            }
        }
    }


    /// <summary>
    /// エラー発生時のアクションを変更する
    /// </summary>
    /// <param name="action"></param>
    public void SetErrorHandler(Action<Action> action)
    {
        onNetworkError = action;
    }

    /// <summary>
    /// Runs every frame, but the interval check in CheckTableUpdate limits server calls to one per
    /// 60 seconds.
    /// </summary>
    private void Update()
    {
        CheckTableUpdate();
    }

    public void SetTableUpdateHandler(Action action)
    {
        onTableUpdated = action;
    }

    private async void CheckTableUpdate()
    {
        float now = Time.realtimeSinceStartup;
        if (now - lastTableCheckTime > TableCheckInterval)
        {
            // Stamped before awaiting, so frames that run during a slow request do not start
            // overlapping polls.
            lastTableCheckTime = now;

            // A single-attempt load: failures are silent, and only a change in server hashes
            // triggers the handler.
            var result = await Load(true);
            if (result == TableResult.SuccessRemote)
            {
                // 変更されていたら表示する
                onTableUpdated?.Invoke();
            }
        }
    }

    #region --- MONO ---
    void OnApplicationPause(bool pauseStatus)
    {
        // Pending hashes are written when the app is paused; resuming (false) does nothing.
        if (pauseStatus)
        {
            SaveMeta();
        }
    }

    private void OnApplicationQuit()
    {
        SaveMeta();
    }
    #endregion
}
