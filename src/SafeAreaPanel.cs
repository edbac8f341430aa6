/*
 * Every physics step, fits _widget to the device safe area in UI Root units. It finds the UI Root
 * once, scales the bottom and top insets by the root's pixel size adjustment, and shrinks the
 * full-screen rect from the top, the bottom or both, according to the two flags.
 */
using UnityEngine;

public class SafeAreaPanel : MonoBehaviour
{
    [SerializeField] private bool _updateTopSize = true;
    [SerializeField] private bool _updateBottomSize = true;
    [SerializeField] private UIWidget _widget = null;

    private GameObject _uiRoot = null;
    private UIRoot _uiRootScript = null;

    void Start()
    {
    }

    private void FixedUpdate()
    {
        float bottomMargin = Screen.safeArea.y;
        // Screen.safeArea.y is the bottom inset, so the top inset is what lies above the safe
        // rect. For example, height 2436, safe y 102 and safe height 2190 give a top inset of 144.
        float topMargin = Screen.height - Screen.safeArea.height - Screen.safeArea.y;

        if (_uiRoot == null)
        {
            _uiRoot = GameObject.Find("UI Root");
            if (_uiRoot != null)
                _uiRootScript = _uiRoot.GetComponent<UIRoot>();
        }

        // The search repeats each step until a UI Root exists.
        if (_uiRoot == null)
            return;

        // With no top margin, the widget fills the whole root and bottomMargin is ignored.
        if (topMargin > 0f)
        {
            bottomMargin *= _uiRootScript.pixelSizeAdjustment;
            topMargin *= _uiRootScript.pixelSizeAdjustment;
            float rootWidth = Screen.width * _uiRootScript.pixelSizeAdjustment;
            float rootHeight = Screen.height * _uiRootScript.pixelSizeAdjustment;

            // When both flags are false, the widget is left unchanged.
            if (_updateTopSize && _updateBottomSize)
                _widget.SetRect((rootWidth / 2f) * -1f, (rootHeight / 2f) * -1f + bottomMargin, rootWidth, rootHeight - (topMargin + bottomMargin));
            else if (_updateTopSize)
                _widget.SetRect((rootWidth / 2f) * -1f, (rootHeight / 2f) * -1f, rootWidth, rootHeight - topMargin);
            else if (_updateBottomSize)
                _widget.SetRect((rootWidth / 2f) * -1f, (rootHeight / 2f) * -1f + bottomMargin, rootWidth, rootHeight - bottomMargin);
        }
        else
        {
            float rootWidth = Screen.width * _uiRootScript.pixelSizeAdjustment;
            float rootHeight = Screen.height * _uiRootScript.pixelSizeAdjustment;
            _widget.SetRect((rootWidth / 2f) * -1f, (rootHeight / 2f) * -1f, rootWidth, rootHeight);
        }
    }
}
