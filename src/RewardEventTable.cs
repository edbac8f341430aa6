/*
 * Keeps reward event rows fetched through the "getRewardEventList" API name and returns those
 * whose date window contains the current local time, with each returned row keyed by its event ID.
 */
using System;
using System.Collections.Generic;

public class RewardEventTable : Table<RewardEventTable, RewardEventTableData, String>
{
    protected override String GetFetchApi()
    {
        return "getRewardEventList";
    }

    /// <summary>
    /// Builds no lookup dictionary, so rows are reached only through GetValidList.
    /// </summary>
    protected override void MakeDataDic(String tableId)
    {
    }

    public List<RewardEventTableData> GetValidList()
    {
        var now = DateTime.Now;
        var result = new List<RewardEventTableData>();

        if (Data != null)
        {
            for (int i = 0; i < Data.Length; ++i)
            {
                var target = Data[i];

                DateTime startDate, endDate;
                // A row whose start or end date fails to parse is skipped instead of failing the
                // whole list.
                if (DateTime.TryParse(target.startDate, out startDate) == false ||
                    DateTime.TryParse(target.endDate, out endDate) == false)
                {
                    continue;
                }

                // Both bounds are inclusive, so a row whose end equals now is still returned.
                if (startDate > now ||
                    endDate < now)
                {
                    continue;
                }

                // Since the row is a class instance, this sets Index on the stored row itself.
                target.Index = target.eventID;
                result.Add(target);
            }
        }

        return result;
    }
}

[Serializable]
public class RewardEventTableData : IndexData<string>
{
    public bool repeated;
    public int freeHeart;
    public int freeDiamond;

    public string eventID;
    public string rewardName;

    public string startDate;
    public string endDate;
    public int novelIndex;
    public string itemIndexArray;
}
