// Stand-in for Unity's standard image effects (UnityStandardAssets.ImageEffects): camera components
// that the game switches on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour { }
    public class BlurOptimized : MonoBehaviour { }
    public class Grayscale : MonoBehaviour { }
}
