/// <summary>
/// Values of ShopData.ItemType that the game picks packs by. The pack offered when a story needs
/// more diamonds is a diamond pack, the store's kind 2 (IAP_TABLE_TYPE.Diamond).
/// </summary>
public static class ItemType
{
    public const int Recommend = 2;
}
