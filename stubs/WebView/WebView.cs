// Stand-in for the native webview that shows a page over the game: the page is recorded and logged.
using UnityEngine;

public static class WebView
{
    sealed class Shown { public string url; }
    static readonly PerRun<Shown> shown = new PerRun<Shown>();

    /// <summary>The page on screen, null when none; a new run of the engine starts with none.</summary>
    public static string page { get { return shown.Value.url; } }

    public static void Open(string url)
    {
        if (page != null) Close();
        shown.Value.url = url;
        Debug.Log("[WebView] Open " + url);
    }

    public static void Close()
    {
        if (page == null) return;
        Debug.Log("[WebView] Close " + page);
        shown.Value.url = null;
    }
}
