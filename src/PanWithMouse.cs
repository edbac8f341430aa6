using UnityEngine;

/// <summary>
/// Attaching this script to a panel will make it rotate based on where the mouse is.
/// </summary>

[AddComponentMenu("NGUI/Examples/Pan With Mouse")]
public class PanWithMouse : MonoBehaviour
{
    /// <summary>
    /// Vector2 containing the degrees by which the panel will tilt left or right, up or down.
    /// </summary>

    public Vector2 degrees = new Vector2(5f, 3f);

    /// <summary>
    /// Range within which the panel will respond to the mouse movements. X = -1 to 1, representing left-right, Y = -1 to 1 representing up-down.
    /// </summary>

    public float range = 1f;

    Transform mTrans;
    Quaternion mStart;
    Vector2 mRot = Vector2.zero;

    void Start ()
    {
        mTrans = transform;
        mStart = mTrans.localRotation;
    }

    /// <summary>
    /// Uses RealTime, so tilt still follows the mouse when timeScale is 0.
    /// </summary>
    void Update ()
    {
        float delta = RealTime.deltaTime;

        // Get the local mouse position relative to the UI
        var pos = (Vector3)UICamera.lastEventPosition;
        float halfWidth = Screen.width * 0.5f;
        float halfHeight = Screen.height * 0.5f;

        // Ensure that there is always some movement by setting some minimum range
        if (range < 0.1f) range = 0.1f;

        // Where the scroll view should be based on the mouse position
        float x = Mathf.Clamp((pos.x - halfWidth ) / halfWidth / range, -1f, 1f);
        float y = Mathf.Clamp((pos.y - halfHeight ) / halfHeight / range, -1f, 1f);

        // Eases toward the target at a rate of 5 per second instead of snapping.
        mRot = Vector2.Lerp(mRot, new Vector2(x, y), delta * 5f);
        mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * degrees.y, mRot.x * degrees.x, 0f);
    }
}
