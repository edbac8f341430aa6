/*
 * Shows one item in a list slot and passes clicks on it to the owner. SetData stores the ItemData
 * and fills the text labels. LoadResourcesAsync then loads the item image, and one of
 * SetAvailState, SetWearState or SetWearOtherState switches the status overlays. SetData must run
 * first, because every later call reads the stored itemData. OnItemClick and OnItemSelect pass
 * that same stored data to the onClick and onSelect delegates.
 */
using UniRx.Async;
using UnityEngine;

public class ItemSlot : MonoBehaviour
{
    /// <summary>
    /// Signature shared by onClick and onSelect; handlers get the slot's stored ItemData, which is
    /// null until SetData has run.
    /// </summary>
    public delegate void OnButtonClick(ItemData itemData);

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UITexture itemTexture;

    [SerializeField]
    private UITexture itemShadowTexture;

    [SerializeField]
    private GameObject useObj;

    [SerializeField]
    private GameObject useOtherObj;

    [SerializeField]
    private UILabel charNameLabel;

    [SerializeField]
    private UITexture charTexture;

    [SerializeField]
    private GameObject loveObj;

    [SerializeField]
    private UILabel loveLabel;

    [SerializeField]
    private GameObject selectObj;

    [SerializeField]
    private GameObject priceObj;

    [SerializeField]
    private GameObject haveObj;

    [SerializeField]
    private GameObject saleObj;

    [SerializeField]
    private GameObject shareObj;

    [SerializeField]
    private UILabel priceLabel;

    public OnButtonClick onClick;
    public OnButtonClick onSelect;

    /// <summary>
    /// Set only by SetData; read by the image load, by SetAvailState for the sale badge, and by
    /// both click forwarders.
    /// </summary>
    private ItemData itemData;

    public ItemData GetItemData()
    {
        return itemData;
    }

    public void SetData(ItemData data)
    {
        this.itemData = data;
        // Renames the GameObject after the item index, e.g. index 7 gives "Slot_7".
        this.gameObject.name = "Slot_" + data.Index;

        nameLabel.text = data.Name;
        loveLabel.text = itemData.AbilityValue.ToString();

        priceLabel.text = itemData.Price.ToString();

        // The share overlay shows only when CharacterIndex is 0; any other value hides it.
        shareObj.SetActive(itemData.CharacterIndex == 0);

        // The price overlay is hidden on every SetData call, and nothing in this class turns it
        // back on.
        this.priceObj.SetActive(false);
    }

    public async UniTask LoadResourcesAsync()
    {
        // Clears both textures first so a reused slot shows no image from its previous item while
        // the new one loads.
        itemTexture.mainTexture = null;
        itemShadowTexture.mainTexture = null;
        // Captures the current data so the check after the await can tell whether SetData ran
        // again in the meantime.
        var data = itemData;
        Texture2D tex = await Singleton<NovelLoader>.Instance.LoadDecoImgAsync(data.ItemImage);
        // A load overtaken by newer data does not overwrite the newer item's image.
        if (tex != null && data == itemData)
        {
            itemTexture.mainTexture = tex;
            itemShadowTexture.mainTexture = tex;
        }
        
    }

    /// <summary>
    /// Empties the icon, then fills it with the loaded profile icon; a null result leaves it empty.
    /// </summary>
    async UniTask LoadCharAsync(CharacterData charData)
    {
        charTexture.mainTexture = null;
        Texture2D tex = await Singleton<NovelLoader>.Instance.LoadCharacterIconAsync(charData.Profile);
        if (tex != null)
        {
            charTexture.mainTexture = tex;
        }
    }

    /// <summary>
    /// With isBuy true the love overlay shows, plus the sale badge when Sale &gt; 0; with false
    /// only the have overlay shows. E.g. isBuy true and Sale 0 gives love on and sale off.
    /// </summary>
    public void SetAvailState(bool isBuy)
    {
        this.loveObj.SetActive(isBuy);
        this.useObj.SetActive(false);
        this.useOtherObj.SetActive(false);
        this.haveObj.SetActive(!isBuy);
        this.saleObj.SetActive(isBuy && itemData.Sale > 0);
    }

    public void SetWearState()
    {
        this.loveObj.SetActive(false);
        this.useObj.SetActive(true);
        this.useOtherObj.SetActive(false);
        this.haveObj.SetActive(false);
        this.saleObj.SetActive(false);
    }

    /// <summary>
    /// A failed character lookup only logs the index and leaves the love, use and use-other
    /// overlays as they were. The have and sale overlays are set in both branches.
    /// </summary>
    public void SetWearOtherState(int charIndex)
    {
        CharacterData charData = Singleton<CharacterTable>.Instance.Get(charIndex);
        if(charData == null)
        {
            Debug.LogError("SetWearOtherState " + charIndex);
        }
        else
        {
            charNameLabel.text = charData.FirstName;
            this.loveObj.SetActive(false);
            this.useObj.SetActive(false);
            this.useOtherObj.SetActive(true);
            // Not awaited, so the method returns at once and the character icon appears later.
            LoadCharAsync(charData);
        }
        this.haveObj.SetActive(true);
        this.saleObj.SetActive(false);
    }

    public void SetSelected(bool isSelected)
    {
        this.selectObj.SetActive(isSelected);
    }

    public void OnItemClick()
    {
        // The null check lets the slot be clicked when no handler is attached.
        if (onClick != null)
            onClick(itemData);
    }

    public void OnItemSelect()
    {
        if (onSelect != null)
            onSelect(itemData);
    }
}
