// Stand-in for the native webview that shows a page over the game: the page is recorded and logged.
using UnityEngine;

public static class WebView
{
    static string current;
    static void Frame() { }

    /// <summary>The page on screen, null when none; a new run of the engine starts with none.</summary>
    public static string page { get { if (Engine.Hook(Frame)) current = null; return current; } }

    public static void Open(string url)
    {
        if (page != null) Close();
        current = url;
        Debug.Log("[WebView] Open " + url);
    }

    public static void Close()
    {
        if (page == null) return;
        Debug.Log("[WebView] Close " + current);
        current = null;
    }
}
