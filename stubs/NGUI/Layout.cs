// Stand-in for NGUI's layout and scrolling (UIGrid, UITable, UIScrollView, UICenterOnChild,
// SpringPanel, NGUIMath): grids and tables keep their children in order and place the active ones
// one after another; scroll views move their panel and counter-move its clip offset, as NGUI does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>Cells per row; 0 keeps every cell on one row.</summary>
	public int maxPerLine;
	public bool repositionNow;

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		var list = NGUIMath.ActiveChildren(transform);
		for (int i = 0; i < list.Count; i++)
		{
			int col = maxPerLine > 0 ? i % maxPerLine : i;
			int row = maxPerLine > 0 ? i / maxPerLine : 0;
			list[i].localPosition = new Vector3(col * cellWidth, -row * cellHeight, list[i].localPosition.z);
		}
	}
}

public class UITable : MonoBehaviour
{
	/// <summary>Stacks the active children downwards, each one's top under the previous one's bottom.</summary>
	public void Reposition()
	{
		float y = 0f;
		foreach (var child in NGUIMath.ActiveChildren(transform))
		{
			var b = NGUIMath.CalculateRelativeWidgetBounds(child);
			child.localPosition = new Vector3(child.localPosition.x, y - b.max.y, child.localPosition.z);
			y -= b.size.y;
		}
	}
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public bool disableDragIfFits;
	Vector3 startPosition;
	Vector2 startClipOffset;

	/// <summary>Nothing sets another movement than NGUI's default, horizontal.</summary>
	public bool canMoveHorizontally { get { return true; } }
	public bool canMoveVertically { get { return false; } }
	UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Awake()
	{
		startPosition = transform.localPosition;
		startClipOffset = panel.clipOffset;
	}

	/// <summary>Moves the view back to where it started.</summary>
	public void ResetPosition()
	{
		transform.localPosition = startPosition;
		panel.clipOffset = startClipOffset;
	}

	/// <summary>Moves the content along the view so that it covers the panel's view where it can; true if it moved.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		var p = panel;
		var b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		var r = p.baseClipRegion;
		float cx = r.x + p.clipOffset.x;
		float dx = Constrain(b.min.x, b.max.x, cx - r.z / 2f, cx + r.z / 2f);
		if (dx == 0f) return false;
		var target = transform.localPosition + new Vector3(dx, 0f, 0f);
		if (instant) NGUIMath.MovePanel(p, target);
		else SpringPanel.Begin(gameObject, target, 13f);
		return true;
	}

	/// <summary>How far the content must move along the view: content that fits sits at the view's start (left).</summary>
	static float Constrain(float min, float max, float viewMin, float viewMax)
	{
		if (max - min <= viewMax - viewMin) return viewMin - min;
		if (min > viewMin) return viewMin - min;
		if (max < viewMax) return viewMax - max;
		return 0f;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;

	/// <summary>Springs the scroll view above so that the target sits at the centre of its view.</summary>
	public void CenterOn(Transform target)
	{
		var scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || scrollView == null) return;
		var panel = scrollView.GetComponent<UIPanel>();
		var p = panel.transform.InverseTransformPoint(target.position);
		// The view moves horizontally only.
		var offset = new Vector3(p.x - panel.baseClipRegion.x - panel.clipOffset.x, 0f, 0f);
		SpringPanel.Begin(panel.gameObject, panel.transform.localPosition - offset, springStrength);
	}
}

/// <summary>Moves a panel towards a position on the simulated clock, easing out.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		var pos = Vector3.Lerp(transform.localPosition, target, 1f - (float)Math.Exp(-strength * Time.unscaledDeltaTime));
		if ((pos - target).magnitude < 1f)
		{
			pos = target;
			enabled = false;
		}
		var panel = GetComponent<UIPanel>();
		if (panel != null) NGUIMath.MovePanel(panel, pos);
		else transform.localPosition = pos;
	}
}

public static class NGUIMath
{
	/// <summary>The bounds of every active widget under t (t's own included), in t's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		bool any = false;
		var b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (var w in t.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (var corner in w.localCorners)
			{
				var p = t.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	internal static List<Transform> ActiveChildren(Transform t)
	{
		return t.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();
	}

	/// <summary>Moves a clipping panel while its clip stays where it was on screen.</summary>
	internal static void MovePanel(UIPanel panel, Vector3 pos)
	{
		var delta = pos - panel.transform.localPosition;
		panel.transform.localPosition = pos;
		panel.clipOffset = new Vector2(panel.clipOffset.x - delta.x, panel.clipOffset.y - delta.y);
	}
}
