/// <summary>
/// The kinds of ShopData.ItemType sold through the store: heart packs, diamond packs, and the
/// cash packages (the event groups' packs, ItemType 3, ShopData.IsEvent).
/// </summary>
public static class IAP_TABLE_TYPE
{
    public const int Heart = 1;
    public const int Diamond = 2;
    public const int Cash = 3;
}
