/// <summary>
/// Values of UserNovel.State, numbered as an episode's state: 1 opened, 2 read to the end.
/// </summary>
public static class NovelState
{
    public const int Completed = 2;
}
