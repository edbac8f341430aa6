using UnityEngine;

/// <summary>
/// The lobby's episode list. It holds the lobby's handlers for starting an episode and for the
/// reset button.
/// </summary>
public class EpisodeListPanel : MonoBehaviour
{
    public delegate void OnButtonClick();
    public delegate void OnEpisodeSelect(int episodeIndex);

    public OnButtonClick onReset;
    public OnEpisodeSelect onStart;
}
