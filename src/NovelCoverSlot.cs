/*
 * Fills one novel's list cell with a badge, title, cover sprite and optional progress bar. When
 * the cell is clicked, it reports the novel's Index through the callback. The title texture loads
 * asynchronously after SetData returns.
 */
using UnityEngine;
using UniRx.Async;

public class NovelCoverSlot : MonoBehaviour
{
    [SerializeField] private GameObject newBanner;
    [SerializeField] private GameObject hotBanner;
    [SerializeField] private GameObject updateBanner;
    [SerializeField] private UISprite sprite;
    [SerializeField] private UITexture titleImage;
    [SerializeField] private UILabel titleLabel;

    [SerializeField] private GameObject progressObject;
    [SerializeField] private UILabel progressLabel;
    [SerializeField] private UISlider progressSlider;

    private NovelListData data;

    private System.Action<int> onSelect;

    public void SetData(NovelListData data, UIAtlas atlas, bool showProgress, System.Action<int> onSelect)
    {
        this.data = data;

        this.onSelect = onSelect;

        // Mark shows at most one banner: newBanner for 1, hotBanner for 2, updateBanner for 3. Any
        // other value hides all three.
        newBanner.SetActive(data.Mark == 1);
        hotBanner.SetActive(data.Mark == 2);
        updateBanner.SetActive(data.Mark == 3);

        titleImage.gameObject.SetActive(true);
        if (titleLabel != null)
            titleLabel.text = data.Title;
        // Not awaited, so SetData finishes before the title texture arrives. data is assigned
        // first because the load reads it.
        LoadResourcesAsync();

        if (showProgress)
        {
            var novel = UserManager.Instance.GetNovel(data.Index, false);

            if (progressObject != null)
            {
                progressObject.SetActive(true);

                int progVal = UserManager.Instance.GetNovelProgress(data.Index);
                progressLabel.text = LocaleTable.GetString("novellist_progress_text", progVal);
                // Progress is read as a percentage, so 75 sets the slider to 0.75.
                progressSlider.value = progVal / 100f;
            }
        }
        else
        {
            
        }

        sprite.atlas = atlas;
        sprite.spriteName = data.CoverImage;
    }

    /// <summary>
    /// Clearing first stops a reused slot from showing the previous novel's title. A null result
    /// leaves it empty.
    /// </summary>
    private async UniTask LoadResourcesAsync()
    {
        titleImage.mainTexture = null;
        var texture = await NovelLoader.Instance.LoadTitle(data);
        if (texture != null)
            titleImage.mainTexture = texture;
    }

    public void OnSlotClick()
    {
        onSelect.Invoke(data.Index);
    }
}
