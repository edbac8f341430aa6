using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// A heart or diamond pack in the shop's list, and the pack that RecommendPurchase offers: its
/// name, amount and price. A tap hands the pack to onShopClick.
/// </summary>
public class ShopItem : MonoBehaviour
{
    [SerializeField] UILabel nameLabel;
    [SerializeField] UILabel valueLabel;
    [SerializeField] UILabel priceLabel;

    [HideInInspector] public ShopData shopData;

    public delegate bool OnButtonClick(ShopData shopData);
    public OnButtonClick onShopClick;

    public void SetData(ShopData shopData)
    {
        this.shopData = shopData;

        nameLabel.text = shopData.ItemName;
        valueLabel.text = (shopData.ItemType == IAP_TABLE_TYPE.Heart ? shopData.Heart : shopData.Diamond).ToString();
        ProductMetadata meta = Singleton<StoreUtil>.Instance.GetProductMeta(shopData);
        if (meta == null || meta.localizedPriceString == null)
        {
            priceLabel.text = shopData.Price.ToString();
        }
        else
        {
            priceLabel.text = meta.localizedPriceString.Replace("US$", "$");
        }
    }

    public void OnShopClick()
    {
        this.onShopClick?.Invoke(shopData);
    }
}
