using System;
using UniRx.Async;

public class DocListTable : Table<DocListTable, DocListData, string>
{
	protected override string GetFetchApi()
	{
		return "";
	}

	// 게임 파일 새로고침 및 로드
	public async UniTask<TableResult> Load()
	{
		// Only Google Sheet mode fetches the doc list. Otherwise nothing is loaded here and local
		// data is reported as success.
		bool isFromServer = TestVars.readFromGoogleSheet.BoolValue; // 서버에서 가져오기.
		if (isFromServer) // 운영 or QA, GoogleSheetMode
		{
			return await LoadTable (GameConfig.Instance.DOCLIST_ID, -1);
		}
		return TableResult.SuccessLocal;
	}

	protected override void DoAfterLoad()
	{
	}
}

[Serializable]
public class DocListData : IndexData<string>
{
	public string DocId;
	public string SchemaDocId;

	// Local Version
	public string Version;
}
