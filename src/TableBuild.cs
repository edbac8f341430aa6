/*
 * Downloads the game's data tables when its object starts, in two stages. The document list comes
 * first; if it succeeds, the novel list and every per-novel table it names are downloaded and
 * awaited together. The overall result is logged and returned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;

public class TableBuild : MonoBehaviour
{
    void Start()
    {
        LoadTables();
    }

    void Update()
    {
        
    }

    private static async UniTask<bool> LoadTables()
    {
        //세번 테이블xml을 다운로드 받는다 
        /*  1. 리스트 테이블
            2. 작품 리스트 테이블 과 작품별 테이블들
            3. 차트 테이블과 갤러리 테이블 
        */


        //1. 리스트 테이블
        bool isSuccess =await DocListTable.Instance.DownloadTable(GameConfig.Instance.DOCLIST_ID, -1);

        //2. 작품 리스트 테이블 다운로드
        if (isSuccess)
        {

            List<UniTask<bool>> tasks = new List<UniTask<bool>>();
            tasks.Add(NovelListTable.Instance.DownloadTable(DocListTable.Instance.DataDic["NovelList"].DocId, -1));

            //작품별 테이블들
            for (int i = 0; i < DocListTable.Instance.Data.Length; i++)
            {
                DocListData data = DocListTable.Instance.Data[i];
                if (string.IsNullOrEmpty(data.DocId))
                    continue;

                // Only indexes of the form Name_N with an integer N are used. "Episode_12"
                // downloads the episode table as instance 12, while "Episode_1_b" (three parts) or
                // a name with no underscore is skipped.
                string[] nameParts = data.Index.Split('_');
                if (nameParts.Length != 2)
                    continue;

                string tableName = nameParts[0];
                int instanceId;
                if (int.TryParse(nameParts[1], out instanceId))
                {
                    Debug.Log(tableName + " " + instanceId);
                    // Each download starts when its call is made, so tables overlap; this delay
                    // only spaces out their starts. An integer-suffixed name not listed below is
                    // logged and delayed but adds no task.
                    await UniTask.Delay(100);
                    if (tableName.Equals("Novel")) 
                    {
                        tasks.Add(NovelTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                    else if (tableName.Equals("Character")) 
                    {
                        tasks.Add(CharacterTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                    else if (tableName.Equals("Branch")) 
                    {
                        tasks.Add(BranchTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                    else if (tableName.Equals("Episode")) 
                    {
                        tasks.Add(EpisodeTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                    else if (tableName.Equals("Item")) 
                    {
                        tasks.Add(ItemTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                    else if (tableName.Equals("Gallery")) 
                    {
                        tasks.Add(GalleryTable.Instance.DownloadTable(data.DocId, instanceId));
                    }
                }
            }

            bool[] result = await UniTask.WhenAll(tasks);
            // Succeeds only if every download, the novel list included, returned true; a single
            // false fails the whole load.
            isSuccess = result.All(x => x);
        }
        Debug.Log("Result " + isSuccess);
        return isSuccess;
    }
}
