/*
 * Shrinks a background widget to the device safe area once, converting the top and bottom insets
 * from screen pixels into NGUI units with the UI root's pixelSizeAdjustment. GetNotch reports
 * whether there is a top inset, running the check first if Start has not yet done so. _start stops
 * the check from running twice.
 */
using UnityEngine;


public class SafeAreaNode : MonoBehaviour
{
    [SerializeField]
    private UIRoot _uiRoot;

    [SerializeField]
    private UIWidget _bg;

    private bool _notch = false;

    public float _bottomsize = 0f;
    public float _topsize = 0f;

    private bool _start = false;

    private void Start()
    {
        SafeAreaCheck();
    }

    private void SafeAreaCheck()
    {
        if (_start)
            return;

        float bottomsize = Screen.safeArea.y;
        // For example, with Screen.height 2436 and a safe area at y 102 with height 2202, the top
        // inset is 2436 - 2202 - 102 = 132 pixels and the bottom inset is 102.
        float topsize = Screen.height - Screen.safeArea.height - Screen.safeArea.y;

        Debug.Log("=================================================");
        Debug.Log("SafeAreaNode()");
        Debug.Log("topsize = " + topsize);
        Debug.Log("bottomsize = " + bottomsize);

        if (topsize > 0f)
            _notch = true;

        Debug.Log("pixelSizeAdjustment = " + _uiRoot.pixelSizeAdjustment);

        bottomsize = bottomsize * _uiRoot.pixelSizeAdjustment;
        topsize = topsize * _uiRoot.pixelSizeAdjustment;

        Debug.Log("pixel topsize = " + topsize);
        Debug.Log("pixel bottomsize = " + bottomsize);

        _bottomsize = bottomsize;
        // The SetRect that follows treats the widget as centered: x is minus half its width, y is
        // minus half its height raised by the bottom inset, and the height loses both insets.
        _topsize = topsize;

        //center 고정 이후에 세팅
        _bg.SetRect((_bg.width / 2) * -1, (_bg.height / 2) * -1 + bottomsize, _bg.width, _bg.height - (topsize + bottomsize));

        _start = true;
    }

    public bool GetNotch()
    {
        if (_start)
        {
            return _notch;
        }
        else
        {
            SafeAreaCheck();
            return _notch;
        }
    }
}
