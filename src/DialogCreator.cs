using UnityEngine;

/// <summary>
/// Makes the speech box of the kind asked under a node: each kind is a prefab of its own name in
/// Resources/Objects/Dialog, and a monologue takes the box of its command (a row's Cmd, such as
/// TEXT) when there is one, else the plain monologue box.
/// </summary>
public class DialogCreator : MonoBehaviour
{
    private const string PrefabPath = "Objects/Dialog/";

    public GameObject CreateDialog(GameObject parentNode, DialogType type)
    {
        return NGUITools.AddChild(parentNode, Resources.Load<GameObject>(PrefabPath + type));
    }

    public GameObject CreateDialog(GameObject parentNode, string cmd)
    {
        GameObject prefab = Resources.Load<GameObject>(PrefabPath + DialogType.Monologue + "_" + cmd.ToUpper());
        if (prefab == null)
        {
            prefab = Resources.Load<GameObject>(PrefabPath + DialogType.Monologue);
        }
        return NGUITools.AddChild(parentNode, prefab);
    }
}
