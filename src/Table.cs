/*
 * Generic base for singleton data tables whose rows are keyed by Index, filled from a local JSON
 * cache or from the network and then indexed into DataDic. With the sheet test flag on, LoadTable
 * posts a docId found in DocListTable to a script endpoint; otherwise it calls the game API with a
 * hash from MetaLoader. The cache file is read when this run already loaded the tableId (sheet
 * mode) or when the hash matches (API mode); after a network load the rows are written to the
 * cache and the hash saved. Network failures either retry or wait on the handler given to
 * SetErrorHandler, which receives a callback to resume.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.Networking;
using BestHTTP;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;

[System.Serializable]
public class IndexData<T>
{
    /// <summary>
    /// The key MakeDataDic uses to build DataDic.
    /// </summary>
    public T Index;
}

public abstract class Table<M, T, I> : Singleton<M> where T : IndexData<I> where M : MonoBehaviour
{
    public Dictionary<I, T> DataDic { get; private set; }

    /// <summary>
    /// Replaced whole by every load and written whole to the cache file by SaveToFile.
    /// </summary>
    public T[] Data;

    /// <summary>
    ///  실패하면 null 리턴
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T Get(I index)
    {
        // Gives default(T), null for class rows, both before a load and for an unknown key,
        // logging which case it was.
        if (!IsLoaded)
        {
            Debug.LogError($"{GetTableId()} Not Loaded");
            return default(T);
        }

        if (DataDic != null && DataDic.TryGetValue(index, out var result))
            return result;

        Debug.LogError($"{GetTableId()} No Index: {index}");
        return default(T);
    }

    public bool IsLoaded { get; private set; } = false;

    /// <summary>
    /// Holds -1 after CleanUp or a LoadTable call without an instance; RefreshTable reuses it to
    /// rebuild the table id.
    /// </summary>
    protected int instanceId = 0;
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each Table&lt;M, T, I&gt;
    /// combination keeps its own map from tableId to whether this run already loaded it.
    /// </summary>
    private static Dictionary<string, bool> useLocalDic = new Dictionary<string, bool>();

    private const string ApiUrl = "https://script.google.com/macros/s/SCRIPT_ID_PLACEHOLDER/exec";
    private const string ApiUrlNull = "";
    /// <summary>
    /// Bounds attempts only when no error handler is set; with a handler, failed attempts are not
    /// counted and the loop runs again after each confirmation.
    /// </summary>
    private const int TryCount = 1;
    private static string TableCachePath = null; //  초기화시 셋팅
    private const string gateWay = "https://api.table-gateway.example/Stage";

    /// <summary>
    /// The handler receives a resume action; the waiting load loop continues only after the handler
    /// invokes it.
    /// </summary>
    private Action<Action> onNetworkError;

    private void Start()
    {
    }

    /// <summary>
    /// LoadTable also sets this path on each call, so loading does not depend on Init having run.
    /// </summary>
    public static void Init()
    {
        Debug.Log("Table.Init");
        TableCachePath = Application.persistentDataPath + "/tables";
    }

    public void SetErrorHandler(Action<Action> action)
    {
        onNetworkError = action;
    }

    protected virtual void DoBeforeLoad() { }
    protected virtual void DoAfterLoad() { }

    /// <summary>
    /// Strips a trailing "Table" from the class name and appends the instance id when it is 0 or
    /// more: StoryTable with 3 gives "Story_3", with -1 gives "Story". This id names the cache file
    /// and is the key for DocList lookups, useLocalDic and MetaLoader hashes.
    /// </summary>
    protected string GetTableId(int instanceId = -1)
    {
        string res = this.GetType().Name;
        if (res.EndsWith("Table"))
        {
            res = res.Substring(0, res.Length - 5);
        }

        if (instanceId >= 0)
        {
            res = res + "_" + instanceId;
        }
        return res;
    }

    /// <summary>
    /// docId를 받아서 네트워크로부터 docId 에 있는 데이터(시트)를 파일에 쓴다. 로드를 하지는 않는다.
    /// </summary>
    /// <param name="docId"></param>
    /// <param name="instanceId"></param>
    /// <returns></returns>
    public async UniTask<bool> DownloadTable(string docId, int instanceId = -1)
    {
        // Writes under streamingAssets, not the persistent cache LoadTable reads. LoadFromGoogle
        // replaces Data, rebuilds DataDic and sets IsLoaded on the way, since SaveToFile writes
        // whatever Data holds.
        var tableId = GetTableId(instanceId);
        var filePath = Application.streamingAssetsPath + "/tables/" + tableId;

        var result = await LoadFromGoogle(tableId, docId);
        if (TableResultHelper.IsSuccess(result) && SaveToFile(filePath))
        {
            Debug.Log($"Download {tableId}");
            return true;
        }
        else
        {
            Debug.LogError($"Download Fail {tableId} ");
            return false;
        }
    }

    /// <summary>
    /// 도큐먼트 아이디가 없을 때
    /// DocList 에서 찾아서 로드 한다.
    /// </summary>
    /// <returns></returns>
    public async UniTask<TableResult> LoadTable()
    {
        // In sheet mode the docId comes from DocListTable under the plain table id; in API mode no
        // docId is needed, so null is passed.
        if (TestVars.readFromGoogleSheet.BoolValue)
        {
            // This early return exists only in sheet mode; API mode decides in the other overload
            // through the hash check.
            if (IsLoaded)
            {
                return TableResult.AlreadyLoaded;
            }

            var key = GetTableId();
            if (Singleton<DocListTable>.Instance.Data == null || Singleton<DocListTable>.Instance.Data.Length == 0)
            {
                Debug.LogError("DocList Not Loaded");
                return TableResult.DocListNull;
            }

            var docData = Singleton<DocListTable>.Instance.Get(key);
            if (docData == null)
            {
                Debug.LogError("Not Found in DocList " + key);
                return TableResult.InvalidDocId;
            }
            return await LoadTable(docData.DocId);
        }
        else
        {
            return await LoadTable(null);
        }
    }

    /// <summary>
    /// DocId가 있을 경우( 바로 로드할 경우)
    /// </summary>
    /// <returns></returns>
    public async UniTask<TableResult> LoadTable(string docId, int instanceId = -1)
    {
        // -1 stores -1 as the current instance; a different id of 0 or more sets
        // instanceIdChanged, which forces a reread even when Data is present. Loading instance 5
        // after instance 2 gives tableId "X_5" and skips the AlreadyLoaded shortcut; ids below -1
        // leave the stored id as it is.
        bool instanceIdChanged = false;

        if (instanceId == -1)
        {
            this.instanceId = instanceId;
        }
        else if (instanceId >= 0)
        {
            if (this.instanceId != instanceId)
            {
                instanceIdChanged = true;
                this.instanceId = instanceId;
            }
        }

        var tableId = GetTableId(instanceId);
        bool isLoadedFromFile = false;

        DoBeforeLoad();

        var startTime = Time.realtimeSinceStartup;

        TableCachePath = Application.persistentDataPath + "/tables";
        filePath = TableCachePath + "/" + tableId;

        // Any earlier successful load of this tableId in this run, from file or server, sets the
        // flag to true. CleanUp(true) sets it back to false, so the next LoadTable reads the file
        // or server again instead of returning AlreadyLoaded; after CleanUp() the data is gone,
        // so the file is read again too.
        if (useLocalDic.TryGetValue(tableId, out isLoadedFromFile))
        {
            //  이미 받은 적이 있다. 로컬에서 바로 읽는다. (if 문 내용은 공통)
        }

        // Starts as "0" and is passed by ref so IsHashSame can replace it; whatever it then holds
        // is sent to the server as the h parameter.
        string curHash = "0";
        if( TestVars.readFromGoogleSheet.BoolValue )
        {
            // In sheet mode the first load of a tableId in each run always goes to the sheet; only
            // later loads read the cached file.
            if( isLoadedFromFile )
            {
                if(!instanceIdChanged && Data != null)
                {
                    IsLoaded = true;
                    Debug.Log("Already Loaded " + tableId);
                    return TableResult.AlreadyLoaded;
                }
                isLoadedFromFile = LoadFromFile(filePath, tableId);
            }
        }
        else
        {
            // A matching hash means the cached file is current, so it is read; a mismatch, or a
            // missing or unreadable file, leads to a server fetch below.
            if (Singleton<MetaLoader>.Instance.IsHashSame(tableId, ref curHash))
            {
                if (isLoadedFromFile && !instanceIdChanged && Data != null)
                {
                    IsLoaded = true;
                    Debug.Log("Already Loaded " + tableId);
                    return TableResult.AlreadyLoaded;
                }
                isLoadedFromFile = LoadFromFile(filePath, tableId);
            }
            else
            {
                isLoadedFromFile = false;
            }
        }

        
        // Data and DataDic are already filled here, so DoAfterLoad can use them; _tableId is kept
        // so CleanUp knows which useLocalDic entry to reset.
        if (isLoadedFromFile)
        {
            useLocalDic[tableId] = true;
            _tableId = tableId;

            DoAfterLoad();
            IsLoaded = true;

            // Seconds to whole milliseconds, truncated: 0.0425 s gives 42.
            var elapseTime = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            Debug.Log($"Load Table From File: {tableId} ({elapseTime}ms)");
            return TableResult.SuccessLocal;
        }

        // 실제 값을 네트워크로부터 받아 로드
        var result = TestVars.readFromGoogleSheet.BoolValue ? await LoadFromGoogle(tableId, docId) : await LoadFromApiServer(tableId, instanceId, curHash);
        // On failure the error result is returned and useLocalDic and the hash stay unchanged. If
        // the fetch succeeds but the file write fails, the success result is still returned with
        // Data loaded, but the hash is not saved and DoAfterLoad does not run.
        if (TableResultHelper.IsSuccess(result) && SaveToFile(filePath))
        {
            //  버전을 놓고 이 놈을 읽어서 저장해준다.
            Singleton<MetaLoader>.Instance.SaveHash(tableId);

            useLocalDic[tableId] = true;
            _tableId = tableId;

            DoAfterLoad();
            IsLoaded = true;

            var elapseTime = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            Debug.Log($"Load Table From Server: {tableId} ({elapseTime}ms)");
        }

        return result;
    }

    /// <summary>
    /// Needs a prior LoadTable, which sets filePath and instanceId. A matching hash returns
    /// SuccessLocal without touching the data; otherwise it fetches with ignoreFail, so a failure
    /// returns at once without calling the error handler.
    /// </summary>
    public async UniTask<TableResult> RefreshTable()
    {
        var tableId = GetTableId(instanceId);

        string curHash = "0";
        if (Singleton<MetaLoader>.Instance.IsHashSame(tableId, ref curHash))
        {
            return TableResult.SuccessLocal;
        }

        var startTime = Time.realtimeSinceStartup;

        //  네트워크 단 버전으로 새로 갱신한다.
        var result = await LoadFromApiServer(tableId, instanceId, curHash, true);
        if (TableResultHelper.IsSuccess(result) && SaveToFile(filePath))
        {
            //  버전을 놓고 이 놈을 읽어서 저장해준다.
            Singleton<MetaLoader>.Instance.SaveHash(tableId);

            DoAfterLoad();

            var elapseTime = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            Debug.Log($"Re-Load Table From Server: {tableId} ({elapseTime}ms)");
        }

        return result;
    }

    /// <summary>
    /// Instance ID 만으로 로드 할 경우
    /// </summary>
    /// <returns></returns>
    public async UniTask<TableResult> LoadTableInstance(int instanceId)
    {
        // The key is only used in sheet mode; API mode passes the instance straight to LoadTable.
        var key = GetTableId(instanceId);

        if (!TestVars.readFromGoogleSheet.BoolValue)
        {
            return await LoadTable(null, instanceId);
        }
        else
        {
            if (this.instanceId == instanceId && IsLoaded)
            {
                return TableResult.AlreadyLoaded;
            }
            if (Singleton<DocListTable>.Instance.Data == null || Singleton<DocListTable>.Instance.Data.Length == 0)
            {
                Debug.LogError("DocList Not Loaded");
                return TableResult.DocListNull;
            }
            var docData = Singleton<DocListTable>.Instance.Get(key);
            if (docData == null)
            {
                Debug.LogError("Not Found in DocList " + key);
                return TableResult.InvalidDocId;
            }
            return await LoadTable(docData.DocId, instanceId);
        }
    }

    private string filePath = null;
    private string _tableId = null;
    /// <summary>
    /// Resets only the useLocalDic entry for the last table loaded; MetaLoader's hash is untouched,
    /// so API mode may still read the cached file afterwards.
    /// </summary>
    public void CleanUp(bool withHash = false)
    {
        Data = null;
        if (DataDic != null)
        {
            DataDic.Clear();
            DataDic = null;
        }
        IsLoaded = false;
        instanceId = -1;

        if (withHash == true)
        {
            if (!string.IsNullOrEmpty(_tableId))
                useLocalDic[_tableId] = false;
        }
    }

    public bool SaveToFile(string filePath)
    {
        // The stream is opened outside the try, so an error opening it propagates to the caller;
        // only serialize and write errors return false. FileMode.Create replaces any existing
        // file.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
        {
            try
            {
                fileStream.Position = 0;
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    // Written as a JSON array of T, the same shape LoadFromFile reads back.
                    writer.Write(JsonConvert.SerializeObject(Data));
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"SaveToTable {filePath}" + e);
                return false;
            }
        }
        return true;
    }

    protected abstract string GetFetchApi();

    private async UniTask<TableResult> LoadFromGoogle(string tableId, string docId)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();

        form.Add("type", "Sheet1");
        form.Add("ssid", docId);

        var waitForConfirm = false;
        var tryCount = 0;

        while (tryCount < TryCount)
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Post(ApiUrl, form))
            {
                await webRequest.SendWebRequest();

                // Without a handler it waits 100 ms and counts the attempt; with one it blocks
                // until the handler calls back, then posts again without counting.
                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    if (onNetworkError == null)
                    {
                        await UniTask.Delay(100);
                        tryCount++;
                    }
                    else
                    {
                        waitForConfirm = true;
                        onNetworkError(() => waitForConfirm = false);
                        //  OK를 눌러 waitForConfirm false  될 때까지 대기
                        await UniTask.WaitWhile(() => waitForConfirm);
                    }
                    Debug.LogError($"{tableId} {webRequest.error}");
                }
                else
                {
                    try
                    {
                        string text = webRequest.downloadHandler.text;
                        var response = JsonHelper.Parse<T>(text);

                        // A false result gives ParseError at once, with no retry.
                        if (response.result)
                        {
                            Data = response.data;
                            MakeDataDic(tableId);
                            IsLoaded = true;
                        }
                        else
                        {
                            Debug.LogError($"{tableId} result false");
                            return TableResult.ParseError;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"{tableId} {e.ToString()}");
                        return TableResult.ParseError;
                    }
                    return TableResult.SuccessRemote;
                }
            }
        }

        return TableResult.NetworkError;
    }

    private async UniTask<TableResult> LoadFromApiServer(string tableId, int instanceId, string hash, bool ignoreFail = false)
    {
        var waitForConfirm = false;
        var tryCount = 0;

        // Only a positive instanceId adds novelIndex, so 0 and -1 both send just the hash:
        // instance 4 with hash "ab" gives "?novelIndex=4&h=ab".
        var uriString = $"{GameConfig.GetGetUrl()}/api/{GetFetchApi()}";

        if (instanceId > 0)
        {
            uriString += $"?novelIndex={instanceId}&h={hash}";
        }
        else
        {
            uriString += $"?h={hash}";
        }

        while (tryCount < TryCount)
        {
            //  웹에서 보내는 HTML 헤더, 브라우저 속도 내기
            using (var request = new HTTPRequest(new Uri(uriString)))
            {
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Accept-Encoding", "gzip, identity");

                Debug.Log($"Req: {uriString}");

                await request.Send();

                // Any state other than Finished, such as an error or timeout, lands here.
                if (request.State != HTTPRequestStates.Finished)
                {
                    if (ignoreFail)
                    {
                        return TableResult.NetworkError;
                    }

                    if (onNetworkError == null)
                    {
                        await UniTask.Delay(100);
                        tryCount++;
                        Debug.LogError($"{tableId} {request.Exception?.Message}");
                    }
                    else
                    {
                        waitForConfirm = true;
                        onNetworkError(() => waitForConfirm = false);
                        //  OK를 눌러 waitForConfirm false  될 때까지 대기
                        await UniTask.WaitWhile(() => waitForConfirm);

                        if (request.Exception != null)
                        {
                            Debug.LogError($"{tableId} Error state: {request.State} {request.Exception.Message}");
                        }
                        else
                        {
                            Debug.LogError($"{tableId} Error state: {request.State}");
                        }
                    }
                }
                else
                {
                    try
                    {
                        string text = request.Response.DataAsText;
                        var response = JsonHelper.Parse<T>(text);

                        if (response.result)
                        {
                            Data = response.data;
                            MakeDataDic(tableId);
                            IsLoaded = true;
                            // A differing hash from the server is only logged; the caller saves
                            // the hash through MetaLoader after writing the file.
                            if (!string.IsNullOrEmpty(response.updateHash) && !response.updateHash.Equals(hash))
                            {
                                Debug.Log($"{tableId} hash mismatch req: {hash} res: {response.updateHash}");
                            }
                            return TableResult.SuccessRemote;
                        }
                        else
                        {
                            Debug.LogError($"{tableId} result false");
                        }

                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"{tableId} {e.ToString()}");
                    }

                    // After a false result or parse error: ignoreFail returns NetworkError, no
                    // handler returns ParseError, and a handler is waited on before the request is
                    // sent again.
                    if (ignoreFail)
                    {
                        return TableResult.NetworkError;
                    }

                    waitForConfirm = true;
                    if (onNetworkError == null)
                    {
                        return TableResult.ParseError;
                    }
                    else
                    {
                        onNetworkError(() => waitForConfirm = false);
                        //  OK를 눌러 waitForConfirm false  될 때까지 대기
                        await UniTask.WaitWhile(() => waitForConfirm);
                    }
                }
            }
        }
        return TableResult.NetworkError;
    }
    //  filePath 에서 읽어서 현 객체에 넣는다.
    private bool LoadFromFile(string filePath, string tableId)
    {
        if (File.Exists(filePath))
        {
            try
            {
                using (FileStream fileStream = File.Open(filePath, FileMode.Open))
                {
                    fileStream.Position = 0;

                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        Data = JsonConvert.DeserializeObject<T[]>(reader.ReadToEnd());
                    }
                    MakeDataDic(tableId);

                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        return false;
    }

    /// <summary>
    /// A repeated key keeps the first row and logs the rest: indices 1, 2, 2 give two entries. Data
    /// keeps all rows, so Data.Length can exceed DataDic.Count.
    /// </summary>
    protected virtual void MakeDataDic(string tableId)
    {
        DataDic = new Dictionary<I, T>();
        for (int i = 0; i < Data.Length; i++)
        {
            var index = Data[i].Index;
            if (DataDic.ContainsKey(index))
            {
                Debug.LogError($"Duplicate Index in {tableId}: {index}");
                continue;
            }
            DataDic.Add(index, Data[i]);
        }
    }
}
