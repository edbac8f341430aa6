using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 소설을 불러오기 위한 데이터 테이블 클래스
/// </summary>
public class NovelTable : Table<NovelTable, NovelData, int>
{
    /// <summary>
    /// Names the fetch the base Table uses to load these rows.
    /// </summary>
    protected override string GetFetchApi()
    {
        return "getNovelData";
    }
    
    /// <summary>
    /// The cached total is cleared after every load so it is counted again from the new data.
    /// </summary>
    protected override void DoAfterLoad()
    {
        totalLines = 0;
    }


    int totalLines = 0;

    /// <summary>
    /// Only a non-zero result is cached. A later call returns that cache even with a different
    /// episode list, until the next load.
    /// </summary>
    public int GetTotalLines(List<int> episodes)
    {
        if (totalLines > 0)
        {
            return totalLines;
        }
        else
        {
            totalLines = Data.Count(x => episodes.IndexOf(x.EpisodeIndex) >= 0);
            return totalLines;
        }
    }

    /// <summary>
    /// Rows are counted from the start up to the first row whose Index exceeds readLine. For
    /// indices 1, 2, 5, 7 and readLine 5, the result is 3.
    /// </summary>
    public int GetReadLines(int readLine)
    {
        int count = 0;
        for(int i=0; i<Data.Length; i++)
        {
            if (Data[i].Index > readLine)
                break;
            
            count++;
        }
        Debug.Log($"GetReadLines {readLine} {count}");
        return count;
    }

    /// <summary>
    /// Gives the number of rows before the episode's first row. Episode 0 and an episode that is
    /// absent both give 0, the same as an episode at the start.
    /// </summary>
    public int GetReadLinesOfEpisode(int episodeIndex)
    {
        if (episodeIndex == 0) return 0;

        bool find = false;
        int count = 0;
        for (int i = 0; i < Data.Length; i++)
        {
            if (Data[i].EpisodeIndex == episodeIndex)
            {
                find = true;
                break;
            }
            
            count++;
        }
        if(find == false) return 0;

        Debug.Log($"GetReadLines {episodeIndex} {count}");
        return count;
    }
}
