using UnityEngine;

/// <summary>
/// Makes the speech box of the kind asked under a node: each kind is a prefab of its own name in
/// Resources/Objects/Dialog, and a monologue takes the box of its command (a row's Cmd, such as
/// TEXT) when there is one, else the plain monologue box. The box's typewriter tells its window
/// when the text is out, as the box prefabs wire it.
/// </summary>
public class DialogCreator : MonoBehaviour
{
    private const string PrefabPath = "Objects/Dialog/";

    public GameObject CreateDialog(GameObject parentNode, DialogType type)
    {
        return MakeBox(parentNode, Resources.Load<GameObject>(PrefabPath + type));
    }

    public GameObject CreateDialog(GameObject parentNode, string cmd)
    {
        GameObject prefab = Resources.Load<GameObject>(PrefabPath + DialogType.Monologue + "_" + cmd.ToUpper());
        if (prefab == null)
        {
            prefab = Resources.Load<GameObject>(PrefabPath + DialogType.Monologue);
        }
        return MakeBox(parentNode, prefab);
    }

    private GameObject MakeBox(GameObject parentNode, GameObject prefab)
    {
        GameObject box = NGUITools.AddChild(parentNode, prefab);
        DialogWindow window = box.GetComponent<DialogWindow>();
        EventDelegate.Add(box.GetComponentInChildren<TypewriterEffect>().onFinished, window.TextEffectDone);
        return box;
    }
}
