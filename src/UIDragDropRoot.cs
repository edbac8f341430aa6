using UnityEngine;

/// <summary>
/// Attaching this script to an object will make it the root of all drag & drop operations, instead of being
/// the UIRoot (the parent of this object). If you use multiple UI roots, be sure to attach this script to
/// each one.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Drag and Drop Root")]
public class UIDragDropRoot : MonoBehaviour
{
	/// <summary>
	/// Drag & drop root. Set to this script's transform when it is enabled, and cleared when it is disabled.
	/// </summary>

	static public Transform root;

	/// <summary>
	/// The most recently enabled root wins.
	/// </summary>
	void OnEnable () { root = transform; }
	/// <summary>
	/// Only clears the root if it still points here, so disabling an older root never wipes a newer
	/// one.
	/// </summary>
	void OnDisable () { if (root == transform) root = null; }
}
