// Stand-in for the Unity engine's Texture: an image asset; nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
