/*
 * Test hook that blurs the camera by 5 when its button fires.
 */
using UnityEngine;

public class CameraTest : MonoBehaviour
{
    public void TestBtn()
    {
        CameraPlay.Blur(5);
    }
}
