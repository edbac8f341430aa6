/// <summary>
/// Script row types (NovelData.Type) as constants for switch labels.
/// </summary>
public static class CONST
{
    /// <summary>A dialog line: a speech bubble in a chat.</summary>
    public const int NOVEL_TYPE_BALLOON = 2;
    /// <summary>A choice shown inside a chat.</summary>
    public const int NOVEL_TYPE_BRANCH = 106;
    /// <summary>The row that opens an event group (EVENT, PHONE, SMS, MONOLOGUE, POPUPIMAGE).</summary>
    public const int NOVEL_TYPE_GROUP_START = 902;
    /// <summary>The episode's end: Param1 the next episode, Param2 its turn.</summary>
    public const int NOVEL_TYPE_EPISODE_END = 1000;
}
