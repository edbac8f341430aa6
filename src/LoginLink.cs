/// <summary>
/// What loginWithSocial does with an account that is signed in already; its name is sent as
/// setLink. soft links only a free social account, hard takes it over from another user.
/// </summary>
public enum LoginLink
{
    none,
    soft,
    hard,
}
