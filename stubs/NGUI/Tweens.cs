// Stand-in for NGUI's tweens (UITweener, TweenAlpha) and TypewriterEffect: they run on the engine's
// simulated clock (unscaled, as NGUI's tweens are by default) and call onFinished when done.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool started;
	float startTime;

	void Update()
	{
		float now = Time.unscaledTime;
		if (!started) { started = true; startTime = now + delay; }
		if (now < startTime) return;
		float factor = duration > 0f ? Mathf.Clamp01((now - startTime) / duration) : 1f;
		OnUpdate(factor);
		if (factor < 1f) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	/// <summary>Back to the start: the tween shows its first value and plays again after its delay.</summary>
	public void ResetToBeginning()
	{
		started = false;
		OnUpdate(0f);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor)
	{
		var rect = GetComponent<UIRect>();
		if (rect == null) rect = GetComponentInChildren<UIRect>();
		if (rect != null) rect.alpha = Mathf.Lerp(from, to, factor);
	}
}

/// <summary>Shows its label's text a few characters at a time.</summary>
[RequireComponent(typeof(UILabel))]
public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UILabel label;
	string fullText = "";
	float shown;
	bool reset = true;
	bool active;

	void OnEnable()
	{
		reset = true;
		active = true;
	}

	public void ResetToBeginning()
	{
		reset = true;
		active = true;
		Update();
	}

	/// <summary>Shows the whole text at once and reports the end.</summary>
	public void Finish()
	{
		if (!active) return;
		if (reset) Begin();
		active = false;
		label.text = fullText;
		EventDelegate.Execute(onFinished);
	}

	void Begin()
	{
		label = GetComponent<UILabel>();
		fullText = label.text;
		shown = 0f;
		reset = false;
	}

	void Update()
	{
		if (!active) return;
		if (reset) Begin();
		else shown += charsPerSecond * Time.unscaledDeltaTime;
		int count = System.Math.Min(fullText.Length, (int)shown);
		label.text = fullText.Substring(0, count);
		if (count < fullText.Length) return;
		active = false;
		EventDelegate.Execute(onFinished);
	}
}
