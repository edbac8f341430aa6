/*
 * Shows a reset popup offering to reset either the current episode or the whole novel, with heart
 * costs read from ConfigTable. Show stores the indices that the button handlers later pass to
 * onResetEpisode and onResetNovel.
 */
using System;
using UnityEngine;

public class NovelResetPopup : BasePopup
{
    [SerializeField] private UILabel resetEpisodeTitle;
    [SerializeField] private UILabel resetEpisodeDesc;
    [SerializeField] private UILabel resetEpisodeHeart;

    [SerializeField] private UILabel resetNovelTitle;
    [SerializeField] private UILabel resetNovelDesc;
    [SerializeField] private UILabel resetNovelHeart;
    [SerializeField] private UIWidget resetNovelWidget;
    [SerializeField] private UITable table;

    public Action<int, int> onResetEpisode;
    public Action<int> onResetNovel;

    private int novelIndex;
    private int episodeIndex;
    private int contentHeight;
    private int boxHeight;

    public void Show(int novelIndex, int episodeIndex)
    {
        this.novelIndex = novelIndex;
        this.episodeIndex = episodeIndex;
        // Heights are read here, before any shrinking, so the subtraction below starts from the
        // current layout.
        contentHeight = contents.height;
        boxHeight = resetNovelWidget.height;

        resetEpisodeTitle.text = LocaleTable.GetString("reset_episode_name", episodeIndex);
        resetEpisodeDesc.text = LocaleTable.GetString("reset_episode_desc", episodeIndex);
        resetNovelHeart.text = ConfigTable.ResetAllHeart.ToString();
        resetEpisodeHeart.text = ConfigTable.ResetEpisodeHeart.ToString();
        // For episode 1 or lower, the whole-novel option is hidden. Example: contents 600 high
        // with a 200-high box gives 400, and the table is repositioned to close the gap.
        if (episodeIndex <= 1)
        {
            resetNovelWidget.gameObject.SetActive(false);
            contents.height = contentHeight - boxHeight;
            table.Reposition();
        }
        Show();
    }

    public void OnResetEpisode()
    {
        // Does nothing when no callback is assigned.
        onResetEpisode?.Invoke(novelIndex, episodeIndex);
    }

    public void OnResetNovel()
    {
        onResetNovel?.Invoke(novelIndex);
    }

    public void OnClose()
    {
        Hide(true);
    }
}
