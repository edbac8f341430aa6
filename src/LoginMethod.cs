/// <summary>
/// How the user signed in; kept as an int in PlayerPrefs "loginMethod", so the values must not move.
/// </summary>
public enum LoginMethod
{
    None = 0,
    Guest = 1,
    Facebook = 2,
    Naver = 3,
    Google = 4,
}
