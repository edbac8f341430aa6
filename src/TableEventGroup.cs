/*
 * Loads event group rows from the "getEventGroupList" API. After loading, each row's
 * comma-separated ShopIndex string is turned into an int array. IsOnTime reports whether the local
 * current time falls between the row's start and end dates.
 */
using System;
using UniRx.Async;

public class EventGroupTable : Table<EventGroupTable, EventGroupData, int>
{
    protected override string GetFetchApi()
    {
        return "getEventGroupList";
    }

    protected override void DoAfterLoad()
    {
        // With nothing loaded there are no rows to post-process.
        if (this.Data == null)
        {
            return;
        }

        for (int i = 0; i < this.Data.Length; ++i)
        {
            EventGroupData data = this.Data[i];

            if (!string.IsNullOrEmpty(data.ShopIndex))
            {
                var strList = data.ShopIndex.Split(',');
                // The array length equals the number of split pieces, so a piece that fails to
                // parse stays 0; for example, "3,x,5" gives [3, 0, 5]. Rows with an empty
                // ShopIndex leave shopIndexList unset.
                data.shopIndexList = new int[strList.Length];
                for (int j = 0; j < strList.Length; ++j)
                {
                    if (int.TryParse(strList[j], out int shopIndex))
                    {
                        data.shopIndexList[j] = shopIndex;
                    }
                }
            }
        }
    }
}

[Serializable]
public class EventGroupData : IndexData<int>
{
    public int ItemType;
    public string ShopIndex; //상점에 연결되는 인덱스

    public int[] shopIndexList;

    public int DateType; //1이면 SET 시간
    public string StartDate; //시작날짜
    public string EndDate; //종료날짜
    public int Duration; //기간 => 몇번 받았는지 체크에 사용
    public int UserType; //0이면 구매 무조건, 1 잠겨진 유저만, 2 잠겨지지 않은 유저만
    public string EventName; //세부 내용

    /// <summary>
    /// Uses local time, with the start inclusive and the end exclusive. A start or end that fails
    /// to parse makes the event count as not on time.
    /// </summary>
    public bool IsOnTime
    {
        get
        {
            System.DateTime now = System.DateTime.Now;

            System.DateTime start;
            if (!System.DateTime.TryParse(StartDate, out start))
            {
                return false;
            }

            if (now < start)
            {
                return false;
            }

            System.DateTime end;
            if (!System.DateTime.TryParse(EndDate, out end))
            {
                return false;
            }

            if (now >= end)
            {
                return false;
            }

            return true;
        }
    }
}
