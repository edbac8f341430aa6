using System;

/// <summary>
/// One episode of a UserNovel: state 1 is opened and 2 is finished; rewarded once its end reward
/// was given.
/// </summary>
[Serializable]
public class UserEpisode
{
    public bool rewarded;
    public int state;
}
