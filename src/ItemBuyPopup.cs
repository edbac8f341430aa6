/*
 * Shows a purchase confirmation popup for one item. SetData fills the description, ability value
 * and price labels, re-lays out the table, and starts loading the item image without awaiting it.
 * Show activates the object and plays the in animation. OnYes and OnNo both play the out
 * animation, and only OnYes then invokes the onYes callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class ItemBuyPopup : MonoBehaviour
{
    [SerializeField] private UILabel descLabel;
    [SerializeField] private UITexture itemTexture;
    [SerializeField] private UITexture itemShadowTexture;
    [SerializeField] private UITable table;
    [SerializeField] private UILabel loveLabel;
    [SerializeField] private UILabel priceLabel;
    [SerializeField] private Animator animator;

    public delegate void OnButtonClick();
    public OnButtonClick onYes;

    private ItemData itemData;

    void Start()
    {
    }

    void Update()
    {
    }

    public void Show()
    {
        gameObject.SetActive(true);
        animator.Play("Popup_default_in");

    }

    public void Hide()
    {
        animator.Play("Popup_default_out");
    }

    public void SetData(ItemData data)
    {
        this.itemData = data;
        // A null or empty text hides the description label instead of leaving a blank one visible.
        if (string.IsNullOrEmpty(data.Text))
        {
            descLabel.gameObject.SetActive(false);
        }
        else
        {
            descLabel.gameObject.SetActive(true);
            descLabel.text = data.Text;
        }
        loveLabel.text = itemData.AbilityValue.ToString();
        priceLabel.text = itemData.Price.ToString();

        // This runs after the description label's active state is set, so the layout reflects the
        // current item.
        table.Reposition();


        LoadResourcesAsync();
    }

    public ItemData GetData()
    {
        return itemData;
    }

    public async UniTask LoadResourcesAsync()
    {
        // Clearing first keeps the previous item's image from showing while the load is pending;
        // if the loader returns null, both textures stay empty.
        itemTexture.mainTexture = null;
        itemShadowTexture.mainTexture = null;

        var decoTexture = await Singleton<NovelLoader>.Instance.LoadDecoImgAsync(itemData.ItemImage);
        if (decoTexture != null)
        {
            itemTexture.mainTexture = decoTexture;
            itemShadowTexture.mainTexture = decoTexture;
        }
    }

    public void OnYes()
    {
        this.Hide();
        // The callback is optional and runs after the out animation has been started.
        onYes?.Invoke();
    }

    public void OnNo()
    {
        this.Hide();
    }
}
