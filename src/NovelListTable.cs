/// <summary>
/// Points the generic table at the "getNovelList" fetch API, so its rows load as NovelListData
/// keyed by an int index.
/// </summary>
public class NovelListTable : Table<NovelListTable, NovelListData, int>
{
    protected override string GetFetchApi()
    {
        return "getNovelList";
    }
}

[System.Serializable]
public class NovelListData : IndexData<int>
{
    public string Locale;

    public string Title;

    public int Genre1;

    public int Genre2;

    public string CoverImage;

    public string Writer;

    public string OriginalWriter;

    public string Artist;

    public string ReleaseDate;

    public string Day;

    public int Order;

    public int Mark;

    public int BannerOrder;

    public string BannerTitle;

    public string BannerText;

    public string BannerImage;

    public string InfoImage;

    public string TitleImage;

    public string ButtonImage;

    public int LobbyTheme;

    public string Color;

    public string BannerColor1;

    public string BannerColor2;

    public string BannerColor3;

    public string TitleBG;

    public string LobbyBG;

    public string MainBgm;

    /// <summary>
    /// A novel counts as released when ReleaseDate is empty, when TestVars.useReleaseDate is off,
    /// or when the date cannot be parsed. Only a parsable date with the flag on can hold a novel
    /// back.
    /// </summary>
    public bool IsReleased
    {
        get
        {
            if (string.IsNullOrEmpty(ReleaseDate))
                return true;

            if (TestVars.useReleaseDate)
            {
                if (System.DateTime.TryParse(ReleaseDate, out System.DateTime releaseDate))
                {
                    // DateTime.Now follows the device's local clock and time zone. A date without
                    // a time parses as midnight at the start of that day.
                    return System.DateTime.Now >= releaseDate; // 출시 날짜가 현재보다 과거, 즉 다른 말로 출시되면 true
                }
            }

            return true;
        }
    }
}
