// Stand-in for NGUI's controls and event plumbing (UIButton, UIToggle, UIProgressBar, UISlider,
// UIInput, UIColorPicker, UICamera, EventDelegate): they keep the values set; a slider's change
// calls what is registered on it; an input shows its value on its label; UICamera keeps the
// control scheme and tells who listens.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	readonly Callback callback;

	public EventDelegate(Callback call) { callback = call; }

	public void Execute() { callback?.Invoke(); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>Calls each registered delegate in order.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var del in list.ToArray()) del.Execute();
	}
}

public class UIButton : MonoBehaviour
{
	public Color defaultColor = Color.white;
}

public class UIToggle : MonoBehaviour
{
	/// <summary>The toggle whose change is being handled.</summary>
	public static UIToggle current;

	[SerializeField] bool mValue;

	public bool value { get { return mValue; } set { mValue = value; } }
}

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose change is being handled.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	/// <summary>From 0 to 1; a change calls onChange with current set to this bar.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			var previous = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = previous; }
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public int characterLimit;
	[SerializeField] string mValue = "";

	/// <summary>The text typed in, which the label shows.</summary>
	public string value { get { return mValue; } set { mValue = value ?? ""; label.text = mValue; } }
}

public class UIColorPicker : MonoBehaviour
{
	/// <summary>The picker whose change is being handled.</summary>
	public static UIColorPicker current;

	public Color value = Color.white;
}

public class UICamera : MonoBehaviour
{
	public enum ControlScheme { Mouse, Touch, Controller }

	public delegate void OnSchemeChange();
	public delegate void VoidDelegate(GameObject go);

	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	public static OnSchemeChange onSchemeChange;
	public static VoidDelegate onClick;
	public static MouseOrTouch currentTouch;
	public static Camera currentCamera;
	public static Vector2 lastEventPosition;

	static ControlScheme scheme = ControlScheme.Touch;

	/// <summary>The kind of input last used; a change tells onSchemeChange.</summary>
	public static ControlScheme currentScheme
	{
		get { return scheme; }
		set
		{
			if (scheme == value) return;
			scheme = value;
			onSchemeChange?.Invoke();
		}
	}
}
