/// <summary>
/// Script row types (NovelData.Type) that an event group plays: a dialog line, a feedback toast,
/// the row that opens a monologue group, and the episode end.
/// </summary>
public enum ContentType
{
    Normal = 2,
    Feedback = 3,
    MonologueBegin = 902,
    Episode = 1000,
}
