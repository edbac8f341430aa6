/*
 * Detail popup for one novel. SetData fills the text, tint, genre objects and callbacks, then
 * sends a view event. LoadResourcesAsync uses the data from SetData. It loads the info image,
 * title texture and episode table in parallel, then writes the episode summary. The close, reset
 * and enter handlers each send an event with the novel index through BranchManager. Reset and
 * enter also call the callbacks given to SetData.
 */
using UnityEngine;
using DG.Tweening;
using UniRx.Async;

public class NovelInfoPopup : BasePopup
{
    [SerializeField] private UITexture titleImage;
    [SerializeField] private UITexture infoImage;
    [SerializeField] private UILabel epiLabel;
    [SerializeField] private UILabel epiTotalLabel;
    [SerializeField] private UILabel descLabel;
    [SerializeField] private UILabel writerLabel;
    [SerializeField] private UILabel startButtonLabel;

    [SerializeField] private UIWidget[] colorWidgets;

    [SerializeField] private GameObject glObj;
    [SerializeField] private GameObject blObj;

    [SerializeField] private GameObject buttonObj;
    [SerializeField] private GameObject comingSoonObj;

    [SerializeField] private GameObject resetButton;

    private NovelListData data;

    private System.Action onSelect;
    private System.Action onReset;

    private void Start()
    {

    }

    public void SetData(NovelListData data, System.Action onSelect, System.Action onReset)
    {
        this.data = data;
        this.onSelect = onSelect;
        this.onReset = onReset;

        epiLabel.text = data.Title;
        descLabel.text = data.BannerText;
        writerLabel.text = LocaleTable.GetString("novelinfopopup_start_devname", data.Writer, data.Artist, data.OriginalWriter);
        startButtonLabel.text = LocaleTable.GetString("novelinfopopup_start_button");

        Color col;
        // If Color does not parse as an HTML colour such as #FF8800, the widgets keep their
        // colours. Null entries in colorWidgets are skipped.
        if (ColorUtility.TryParseHtmlString(data.Color, out col))
        {
            for (int i = 0; i < colorWidgets.Length; i++)
            {
                if (colorWidgets[i] != null)
                    colorWidgets[i].color = col;
            }
        }

        // A Genre1 of 4 hides the start button, shows the coming-soon object and later skips the
        // episode load. Genre2 shows glObj for 1, blObj for 2, and neither otherwise.
        buttonObj.SetActive(data.Genre1 != 4);
        comingSoonObj.SetActive(data.Genre1 == 4);
        glObj.SetActive(data.Genre2 == 1);
        blObj.SetActive(data.Genre2 == 2);

        // The reset button is hidden every time data is set. Nothing in this class shows it again.
        resetButton.SetActive(false);

        Singleton<BranchManager>.Instance.SendContenEvent("View_Content", data.Index.ToString(), null);
    }

    public async UniTask LoadResourcesAsync()
    {
        infoImage.mainTexture = null;
        titleImage.mainTexture = null;

        NovelLoader.Instance.SetNovel(data.Index);
        var infoImageTask = ResourceLoader.LoadResourceAync<Texture2D>("lobby/banner/info", data.InfoImage);
        var titleTask = NovelLoader.Instance.LoadTitle(data);
        // For Genre1 4, LoadNull returns ParseError instead of loading the table, so the label
        // falls through to the coming-soon text.
        var epiTask = data.Genre1 == 4 ? LoadNull() : EpisodeTable.Instance.LoadTableInstance(data.Index);

        // Waits for all three loads. The tuple items follow the order of the arguments.
        var tuple = await UniTask.WhenAll(infoImageTask, titleTask, epiTask);
        var infoImgResult = tuple.Item1;
        var titleImgResult = tuple.Item2;
        var epiResult = tuple.Item3;


        if (infoImgResult != null)
            infoImage.mainTexture = infoImgResult;
        if (titleImgResult != null)
            titleImage.mainTexture = titleImgResult;
        // On success, the label shows the episode count. If Day is set, the Day text and " | "
        // come before the count.
        if (TableResultHelper.IsSuccess(epiResult))
        {
            int episodeCount = EpisodeTable.Instance.GetEpisodeCount();

            if (string.IsNullOrEmpty(data.Day))
            {
                epiTotalLabel.text = LocaleTable.GetString("novelinfopopup_episodenumber_text", episodeCount);
            }
            else
            {
                epiTotalLabel.text = LocaleTable.GetString("novelinfopopup_day_text", data.Day) + " | " + LocaleTable.GetString("novelinfopopup_episodenumber_text", episodeCount);
            }
        }
        else
        {
            epiTotalLabel.text = LocaleTable.GetString("secretstory_comingsoon_button");
        }
    }

    /// <summary>
    /// Has no await, so it finishes synchronously with ParseError.
    /// </summary>
    private async UniTask<TableResult> LoadNull()
    {
        return TableResult.ParseError;
    }

    public void OnCloseClick()
    {
        // Like the reset and enter handlers, this reads data.Index, so SetData must have run
        // first.
        Hide(false);
        Singleton<BranchManager>.Instance.SendContenEvent("Close_Content", data.Index.ToString(), null);
    }

    public void OnResetClick()
    {
        onReset?.Invoke();
        Singleton<BranchManager>.Instance.SendContenEvent("Reset_Content", data.Index.ToString(), null);
    }

    public void OnEnterClick()
    {
        onSelect?.Invoke();
        Singleton<BranchManager>.Instance.SendContenEvent("Enter_Content", data.Index.ToString(), null);
    }
}
