using UnityEngine;

/// <summary>
/// Turns the attached UI slider to be the sound volume slider.
/// </summary>

[RequireComponent(typeof(UISlider))]
[AddComponentMenu("NGUI/Interaction/Sound Volume")]
public class UISoundVolume : MonoBehaviour
{
	void Awake ()
	{
		UISlider slider = GetComponent<UISlider>();
		// Set before subscribing, so the initial value does not trigger OnChange.
		slider.value = NGUITools.soundVolume;
		EventDelegate.Add(slider.onChange, OnChange);
	}

	void OnChange () { NGUITools.soundVolume = UIProgressBar.current.value; }
}
