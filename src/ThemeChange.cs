using UnityEngine;

/// <summary>
/// Dresses the lobby panel in a novel's lobby theme (NovelListData.LobbyTheme): one root per theme,
/// and only the theme's root is shown. A theme that has no root leaves the panel as it is.
/// </summary>
public class ThemeChange : MonoBehaviour
{
    [SerializeField]
    private GameObject[] themeObjs = null;

    public void ChangeTheme(int lobbyTheme)
    {
        if (lobbyTheme < 0 || lobbyTheme >= themeObjs.Length)
            return;

        for (int i = 0; i < themeObjs.Length; i++)
        {
            themeObjs[i].SetActive(i == lobbyTheme);
        }
    }
}
