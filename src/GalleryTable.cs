/*
 * Gives the generic Table base the fetch name getGalleryList and declares the serializable
 * GalleryData rows it holds, which are keyed by int.
 */
using UnityEngine;

public class GalleryTable : Table<GalleryTable, GalleryData, int>
{
    protected override string GetFetchApi()
    {
        return "getGalleryList";
    }
}

[System.Serializable]
public class GalleryData : IndexData<int>
{
    public int Type;
    public int Grade;
    public int Emoji;
    public int Order;
    public int EpisodeIndex;
    public string GalleryImage;
    public string Effect;
}
