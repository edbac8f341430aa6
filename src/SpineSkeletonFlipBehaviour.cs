using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// 스파인 캐릭터 플립
/// </summary>

[Serializable]
public class SpineSkeletonFlipBehaviour : PlayableBehaviour
{
	/// <summary>
	/// Flip flags stored per timeline clip; this behaviour only holds them.
	/// </summary>
	public bool flipX;
	public bool flipY;
}
