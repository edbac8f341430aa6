using UnityEngine;

/// <summary>
/// Attaching this script to an object will center the scroll view on it when the game object is clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Click")]
public class UICenterOnClick : MonoBehaviour
{
	void OnClick ()
	{
		// First we find a UICenterOnChild and a UIPanel that contain this object
		UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
			UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);

		// A UICenterOnChild parent takes priority. When it is disabled, nothing moves, even inside
		// a clipped panel.
		if (center != null)
		{
			if (center.enabled)
				center.CenterOn(transform);
		}
		else if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
		{
			UIScrollView sv = panel.GetComponent<UIScrollView>();
			// Negating the item's position in panel space gives the panel offset that brings the
			// item to the origin. Axes that cannot scroll keep the panel's current position.
			Vector3 offset = -panel.cachedTransform.InverseTransformPoint(transform.position);


			if (!sv.canMoveHorizontally) offset.x = panel.cachedTransform.localPosition.x;
			if (!sv.canMoveVertically) offset.y = panel.cachedTransform.localPosition.y;

			SpringPanel.Begin(panel.cachedGameObject,offset, 6f);
		}
	}
}
