/// <summary>
/// ShopData.ItemType of the packs sold through the store: hearts, diamonds, and the event packs
/// paid in cash (ShopData.IsEvent).
/// </summary>
public static class IAP_TABLE_TYPE
{
    public const int Heart = 1;
    public const int Diamond = 2;
    public const int Cash = 3;
}
