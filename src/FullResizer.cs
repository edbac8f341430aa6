using UnityEngine;

/// <summary>
/// Fits a full-screen picture to the screen: scaled with its aspect kept until it covers the whole
/// screen, and centred. While the gyro is on, turning the device pans the picture across the part
/// that passes the screen's edges.
/// </summary>
public class FullResizer : MonoBehaviour
{
    /// <summary>
    /// UI units the picture moves each frame for a turn of one radian per second.
    /// </summary>
    [SerializeField]
    private float gyroSpeed = 10f;

    private UITexture content;
    private Vector2 margin;
    private bool gyroOn = false;

    public void ResizeContent(UITexture texture)
    {
        content = texture;
        if (texture == null || texture.mainTexture == null)
            return;

        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        float pixelSize = root != null ? root.pixelSizeAdjustment : 1f;
        float screenWidth = Screen.width * pixelSize;
        float screenHeight = Screen.height * pixelSize;

        // The larger ratio wins, so a 1000x1000 picture on a 720x1280 screen becomes 1280x1280.
        float scale = Mathf.Max(screenWidth / texture.mainTexture.width, screenHeight / texture.mainTexture.height);
        texture.width = Mathf.CeilToInt(texture.mainTexture.width * scale);
        texture.height = Mathf.CeilToInt(texture.mainTexture.height * scale);
        texture.transform.localPosition = Vector3.zero;

        margin = new Vector2((texture.width - screenWidth) / 2f, (texture.height - screenHeight) / 2f);
    }

    public void EnableGyro(bool enable)
    {
        gyroOn = enable;
        Input.gyro.enabled = enable;
    }

    void Update()
    {
        if (!gyroOn || content == null)
            return;

        // A turn about the device's y axis moves the picture sideways, about its x axis up and down.
        Vector3 rate = Input.gyro.rotationRateUnbiased;
        Vector3 pos = content.transform.localPosition;
        pos.x = Mathf.Clamp(pos.x + rate.y * gyroSpeed, -margin.x, margin.x);
        pos.y = Mathf.Clamp(pos.y - rate.x * gyroSpeed, -margin.y, margin.y);
        content.transform.localPosition = pos;
    }
}
