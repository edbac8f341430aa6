/*
 * Holds episode rows loaded by the base table and answers queries over them. Each row carries a
 * type code and an optional release date string, which IsReleased and ReleaseDateTime parse with
 * DateTime.TryParse. GetEpisodeCount filters on both type and release, while GetEpisodes filters
 * on type alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EpisodeTable : Table<EpisodeTable, EpisodeData, int>
{
    protected override string GetFetchApi()
    {
        return "getEpisodeList";
    }

    protected override void DoAfterLoad()
    {
    }

    public int GetEpisodeCount()
    {
        if (Data == null)
        {
            return 0;
        }

        // Unlike GetEpisodes, this count also drops rows that are not yet released.
        return Data.Count(x => x.Type == (int) EpisodeType.Episode && x.IsReleased);
    }

    public List<int> GetEpisodes()
    {
        if (Data == null)
        {
            // Returns null rather than an empty list when no data is loaded, so callers must
            // check.
            return null;
        }

        var list = new List<int>();
        for (var i = 0; i < Data.Length; i++)
        {
            if (Data[i].Type == (int) EpisodeType.Episode)
            {
                list.Add(Data[i].Index);
            }
        }

        return list;
    }
}

[Serializable]
public class EpisodeData : IndexData<int>
{
    public int Type;
    public int OpenHeart;
    public int OpenDiamond;
    public int OpenEpisode;
    public string ReleaseDate;
    public int ReleaseDiamond;
    public string Name;
    public string Text;
    public string CharacterText;
    public string EpisodeImage;
    public int ItemReward;
    public string ButtonImage;
    public string Color;
    public string SubColor;

    public bool IsReleased
    {
        get
        {
            if (string.IsNullOrEmpty(ReleaseDate))
            {
                return true;
            }

            // When the TestVars switch is off, or the date fails to parse, the episode counts as
            // released.
            if (TestVars.useReleaseDate)
            {
                DateTime date;
                if (DateTime.TryParse( ReleaseDate, out date))
                {
                    return DateTime.Now >= date;
                }
            }

            return true;
        }
    }

    public DateTime ReleaseDateTime
    {
        get
        {
            DateTime date;
            if (DateTime.TryParse(ReleaseDate, out date))
            {
                return date;
            }

            // A missing or unparsable date falls back to the current time.
            return DateTime.Now;
        }
    }    
}
