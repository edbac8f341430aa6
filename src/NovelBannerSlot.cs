/*
 * Displays one novel banner with its title and a banner image, and reports clicks. SetData stores
 * the novel and callback, fills the labels and starts the image load. OnSlotClick passes the
 * novel's Index to the stored callback.
 */
using UnityEngine;
using UniRx.Async;

public class NovelBannerSlot : MonoBehaviour
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel textLabel;
    [SerializeField] private UITexture imageTexture;

    private NovelListData data;
    private System.Action<int> onSelect;

    public NovelListData Data => data;

    public void SetData(NovelListData data, System.Action<int> onSelect)
    {
        this.data = data;
        this.onSelect = onSelect;
        titleLabel.text = data.Title;
        textLabel.text = data.BannerTitle;
        LoadResourcesAsync();
    }

    private async UniTask LoadResourcesAsync()
    {
        // Clearing first keeps a recycled slot from showing the previous novel's image while the
        // load runs.
        imageTexture.mainTexture = null;
        var loading = data;
        UniTask<Texture2D> loadImageTask = ResourceLoader.LoadResourceAync<Texture2D>("lobby/banner/lobby", data.BannerImage);
        // Both loads run together. Only the banner image, textures[0], is applied here, and the
        // title result is left unused.
        UniTask<Texture2D> loadTitleTask = NovelLoader.Instance.LoadTitle(data);
        Texture2D[] textures = await UniTask.WhenAll(new[] { loadImageTask, loadTitleTask });
        // A null image leaves the texture cleared; a load overtaken by newer data leaves it alone.
        if (textures[0] != null && loading == data)
        {
            imageTexture.mainTexture = textures[0];
        }
    }

    public void OnSlotClick()
    {
        // Uses the data from the latest SetData call.
        onSelect.Invoke(data.Index);
    }

    public void CleanUp()
    {

    }
}
