/*
 * Fills one event shop slot from a ShopData and its EventGroupData. SetData sets the name, price,
 * effect text and up to two goods rows, starts a texture load without awaiting it, and picks the
 * idle or purchased animation from the user's purchase record. LoadResourcesAsync fetches the
 * before and after pictures from the group's folder and keeps them only if SetData has not been
 * called again in the meantime. OnShopClick either hands the data to the onShopClick callback or,
 * when a test variable forces an event group, plays the buy animation locally and marks the slot
 * bought.
 */
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class EventShopItem : MonoBehaviour
{
    [SerializeField] GameObject beforeObj;
    [SerializeField] GameObject afterObj;
    [SerializeField] UITexture beforeTexture;
    [SerializeField] UITexture afterTexture;
    [SerializeField] UILabel nameLabel;
    [SerializeField] UILabel priceLabel;
    [SerializeField] UILabel effLabel;
    [SerializeField] UISprite effBg;
    [SerializeField] UILabel dialogLabel;
    [SerializeField] UILabel[] goodsLabels;
    [SerializeField] UISprite[] goodsSprites;
    [SerializeField] Animator animator;

    [HideInInspector] public ShopData shopData;

    /// <summary>
    /// OnShopClick discards the bool this callback returns.
    /// </summary>
    public delegate bool OnButtonClick (ShopData shopData);
    public OnButtonClick onShopClick;

    private EventGroupData eventGroupData;
    private bool isBought = false;

    public void SetData(ShopData shopData, EventGroupData eventGroupData)
    {
        this.shopData = shopData;
        this.eventGroupData = eventGroupData;

        // The purchase record is looked up per shop item and event group pair.
        isBought = Singleton<UserManager>.Instance.User.IsBought(shopData.Index, eventGroupData.Index);

        nameLabel.text = shopData.ItemName;
        ProductMetadata meta = Singleton<StoreUtil>.Instance.GetProductMeta(shopData);
        // Without store metadata or a localized price, the raw Price value is shown unformatted;
        // otherwise a "US$" prefix is shortened to "$".
        if (meta == null || meta.localizedPriceString == null)
        {
            priceLabel.text = shopData.Price.ToString();
        }
        else
        {
            priceLabel.text = meta.localizedPriceString.Replace("US$", "$");
        }
        if (string.IsNullOrEmpty(shopData.ItemText))
        {
            effLabel.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            effLabel.transform.parent.gameObject.SetActive(true);
            effLabel.text = shopData.ItemText;
            Color color;
            // The colour changes only when ItembgImageColor1 parses as an HTML colour such as
            // "#FF0000"; otherwise effBg keeps its current colour, possibly one set by an earlier
            // call.
            if (!string.IsNullOrEmpty(shopData.ItembgImageColor1) && ColorUtility.TryParseHtmlString(shopData.ItembgImageColor1, out color))
            {
                effBg.color = color;
            }
        }
        dialogLabel.text = shopData.ItemDialog;

        // Both rows are hidden first so a reused slot drops old goods, and idx packs visible goods
        // from the front: with Diamond 0 and Heart 5, hearts fill row 0 and row 1 stays hidden.
        int idx = 0;
        goodsLabels[0].gameObject.SetActive(false);
        goodsLabels[1].gameObject.SetActive(false);
        if (shopData.Diamond > 0)
        {
            goodsLabels[idx].gameObject.SetActive(true);
            goodsLabels[idx].text = shopData.Diamond.ToString();
            goodsLabels[idx].color = ShopPanel.diamondColor;
            goodsSprites[idx].spriteName = "icon_gem_2";
            idx++;
        }
        if (shopData.Heart > 0)
        {
            goodsLabels[idx].gameObject.SetActive(true);
            goodsLabels[idx].text = shopData.Heart.ToString();
            goodsLabels[idx].color = ShopPanel.heartColor;
            goodsSprites[idx].spriteName = "icon_heart_2";
            idx++;
        }

        // Not awaited, so the animation below starts while the textures are still loading.
        LoadResourcesAsync();

        if (isBought)
        {
            animator.Play("Slot_Shop_Event_purchased");
        }
        else
        {
            animator.Play("Slot_Shop_Event_idle");
        }
    }

    private async UniTask LoadResourcesAsync()
    {
        beforeTexture.mainTexture = null;
        afterTexture.mainTexture = null;

        // The group's shop count becomes the image suffix, so ItembgImage1 "bg" in a group of 3
        // shops loads "bg_3".
        int cnt = eventGroupData.shopIndexList.Length;
        var beforeTask = ResourceLoader.LoadResourceAync<Texture2D>(string.Format("lobby/shopevent/{0}", eventGroupData.Index), string.Format("{0}_{1}", shopData.ItembgImage1, cnt));
        var afterTask = ResourceLoader.LoadResourceAync<Texture2D>(string.Format("lobby/shopevent/{0}", eventGroupData.Index), string.Format("{0}_{1}", shopData.ItembgImage2, cnt));

        var data = shopData;
        var group = eventGroupData;
        // Both loads run together, and a null result leaves the texture cleared above.
        var result = await UniTask.WhenAll<Texture2D>(new [] { beforeTask , afterTask });
        // A load overtaken by a newer SetData leaves the newer pictures alone.
        if (data != shopData || group != eventGroupData)
        {
            return;
        }
        if (result[0] != null)
        {
            beforeTexture.mainTexture = result[0];
        }
        if (result[1] != null)
        {
            afterTexture.mainTexture = result[1];
        }
    }

    public void OnShopClick()
    {
        if (TestVars.forceEventGroup.IntValue > 0)
        {
            if (!isBought)
            {
                ShowBuyEffect();
            }
        }
        else
        {
            this.onShopClick?.Invoke(shopData);
        }
    }

    public async void ShowBuyEffect()
    {
        string clipName = "Slot_Shop_Event_rotate";
        animator.Play(clipName);
        var clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
        var duration = clip ? clip.length : 0f;

        // The slot switches to the purchased pose after a fixed two-second wait, not after the
        // clip length.
        await UniTask.Delay(2000);

        animator.Play("Slot_Shop_Event_purchased");

        // Only the local flag changes here, so OnShopClick ignores later clicks on this slot while
        // the test variable is set.
        isBought = true;
    }
}
