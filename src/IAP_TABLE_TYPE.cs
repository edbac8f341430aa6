/// <summary>
/// Values of ShopData.ItemType for the packs sold through the store: heart packs, diamond packs,
/// and the cash (event) packs.
/// </summary>
public static class IAP_TABLE_TYPE
{
    public const int Heart = 1;
    public const int Diamond = 2;
    public const int Cash = 3;
}
