/*
 * Copies the color of the active color picker onto the widget on this object.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class SetColorPickerColor : MonoBehaviour
{
	[System.NonSerialized] private UIWidget mWidget;

    public void SetToCurrent()
    {
        // The widget is looked up on the first call and cached.
        if (mWidget == null) mWidget = GetComponent<UIWidget>();

        // When no picker is current, the widget keeps its color.
        if (UIColorPicker.current != null)
            mWidget.color = UIColorPicker.current.value;
    }
}
