// Stand-in for NGUI's NGUITools: children made from prefabs, objects and children destroyed, layers set, the
// search up the hierarchy, and the interface's sound volume.
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume = 1f;

	/// <summary>A copy of the prefab under the parent, named as the prefab (the game finds shown popups so), placed at its origin on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = parent != null ? Object.Instantiate(prefab, parent.transform) : Object.Instantiate(prefab);
		go.name = prefab.name;
		var t = go.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		if (parent != null) go.layer = parent.layer;
		return go;
	}

	/// <summary>Takes every child off t at once and destroys it.</summary>
	public static void DestroyChildren(Transform t)
	{
		while (t.childCount > 0) Destroy(t.GetChild(0).gameObject);
	}

	/// <summary>Destroys obj; an object leaves its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (!obj) return;
		if (obj is GameObject go) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// <summary>The first T on go or above it.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go != null ? go.GetComponentInParent<T>() : null;
	}
}
