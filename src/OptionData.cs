/*
 * Holds the sound and music toggles as a lazily created singleton that reads both from PlayerPrefs
 * when it is built, with on as the default. Each setter writes PlayerPrefs only when the value
 * actually changes, storing 1 for on and 0 for off.
 */
using UnityEngine;

public sealed class OptionData {
	OptionData() {
		Init();
    }

    private bool isInitiated=false;
    public void Init()
	{
        if (isInitiated) { return; }
        Debug.Log("OptionData.Init");
        isInitiated = true;
        _isSoundOn = (PlayerPrefs.GetInt("IsSoundOn", 1) == 1);
		_isMusicOn = (PlayerPrefs.GetInt("IsMusicOn", 1) == 1);
	}

	/// <summary>
	/// The nested class puts off building the instance until Instance is first read.
	/// </summary>
	static class Nested {
		internal static readonly OptionData instance = new OptionData();
	}
	public static OptionData Instance
	{
		get {
			return Nested.instance;
		}
	}

	private bool _isSoundOn;
	public bool IsSoundOn
	{
		get
		{
			return _isSoundOn;
		}
		set
		{
			if (_isSoundOn == value)
			{
				return;
			}
			PlayerPrefs.SetInt("IsSoundOn", value ? 1 : 0);
			_isSoundOn = value;
		}
	}

	private bool _isMusicOn;
	public bool IsMusicOn
	{
		get
		{
			return _isMusicOn;
		}
		set
		{
			if (_isMusicOn == value)
			{
				return;
			}
			PlayerPrefs.SetInt("IsMusicOn", value ? 1 : 0);
			_isMusicOn = value;
		}
	}
}
