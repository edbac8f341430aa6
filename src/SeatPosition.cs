/// <summary>
/// Where a character stands on the viewer's stage; None for one not seated.
/// </summary>
public enum SeatPosition
{
    None,
    Left,
    Right,
    Center,
}
