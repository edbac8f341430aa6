/// <summary>
/// Item slot group, from ItemData.GetSlotType. The values match the deco panel's categories.
/// </summary>
public enum SlotType
{
    None = 0,
    Hair = 1,
    Wear = 2,
    Acc = 3,
}
