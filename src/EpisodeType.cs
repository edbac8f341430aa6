/// <summary>
/// EpisodeData.Type of a story episode.
/// </summary>
public enum EpisodeType
{
    Episode = 1,
}
