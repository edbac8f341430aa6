/// <summary>
/// Tells whether a server call's result is ErrorCode.Success; every other code counts as failure.
/// </summary>
public static class ErrorCodeHelper
{
    public static bool IsSuccess(ErrorCode code)
    {
        return code == ErrorCode.Success;
    }
}
