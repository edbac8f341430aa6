/// <summary>
/// Placements of a decorated box.
/// </summary>
public static class DialogDecoType
{
    /// <summary>
    /// Where a monologue stands: a monologue row's Param1 (1 to 9), which is also the index of
    /// its node in DialogManager.
    /// </summary>
    public enum Monologue
    {
        Left_Top = 1,
        Right_Top,
        Left_Center,
        Center,
        Right_Center,
        Left_Center_Half,
        Right_Center_Half,
        Center_Top,
        Center_Top_Half,
    }
}
