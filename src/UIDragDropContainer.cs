using UnityEngine;

/// <summary>
/// Attaching this script to objects makes it possible to parent similar Drag & Drop objects under them.
/// Instead of dragging the object directly into the container, drag it inside the container's trigger,
/// and the script will parent the object under the container.
///
/// Example use:
/// Suppose you want to have a Quake-style inventory where there is a backpack, and you have slots on it
/// for weapons: boots, helmet, etc. To do this, you create a panel with a widget that has a collider
/// which will serve as slots: make it a trigger (Is Trigger = true), and specify the panel's size.
/// Next you specify the slot type, such as Weapons. Now create several similar panels with colliders
/// for your weapons, and set their type to Weapons as well. You will now be able to drag and drop these
/// panels (having UIDragDropItem script attached) on top of the backpack, and they will be parented under
/// it, automatically resizing the slot to fit. This is assuming that the tooltips which would otherwise
/// pop up actually pop up in a panel that's not constrained by the backpack's bounds.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Drag and Drop Container")]
public class UIDragDropContainer : MonoBehaviour
{
public Transform reparentTarget;

/// <summary>
/// A missing target defaults to this object, so dropped items are parented under the container
/// itself.
/// </summary>
protected virtual void Start()
{
    if (reparentTarget == null)
        reparentTarget = transform;
}

}
