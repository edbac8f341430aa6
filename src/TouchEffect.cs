/*
 * Plays a touch animation at each UI click through one persistent singleton and a pool of three
 * prefab instances. Awake makes the first instance the singleton and builds the pool, and later
 * duplicates destroy themselves. SetParent destroys the pool, rebuilds it under the given UI root
 * and hooks UICamera.onClick, so each click converts the touch to world space and spawns an
 * effect. CleanUp destroys the pool and leaves it null until SetParent runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouchEffect : MonoBehaviour
{
    [SerializeField] private GameObject touchEffectPrefab = null;

    private const int MaxInstance = 3;

    private int curIndex = 0;

    private List<TouchAnim> anims = null;
    
    private static TouchEffect s_instance = null;

    void Awake()
    {
        InitInstance();
    }

    private void InitInstance()
    {
        if (s_instance == null)
        {
            s_instance = this;
            DontDestroyOnLoad(this.gameObject);
            Init();
        }
        else if (s_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    private void Init()
    {
        anims = new List<TouchAnim>();
        for (int i = 0; i < MaxInstance; i++ )
        {
            GameObject obj = Instantiate(touchEffectPrefab);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
            TouchAnim anim = obj.AddComponent<TouchAnim>();
            anim.Init();
            anims.Add(anim);
            obj.SetActive(false);
            DontDestroyOnLoad(obj);
        }

        curIndex = 0;
    }

    private void _SetParent( GameObject uiRoot)
    {
        if (anims == null)
        {
            // After CleanUp the pool is null, so three fresh instances are made here before
            // reparenting.
            Init();
        }

        for (int i = 0; i < MaxInstance; i++)
        {
            GameObject obj = anims[i].gameObject;
            obj.transform.SetParent(uiRoot.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
        }

        // Assignment replaces any handler already set on onClick instead of adding to it.
        UICamera.onClick = _OnClick;
    }

    void _OnClick(GameObject go)
    {
        Vector3 pos = UICamera.currentTouch.pos;
        // z is the distance from the camera for ScreenToWorldPoint; only x and y are used, and z
        // stays this object's own.
        pos.z = 10f;
        Vector3 worldPos = UICamera.currentCamera.ScreenToWorldPoint(pos);
        Vector3 posPage = this.transform.position;
        posPage.x = worldPos.x;
        posPage.y = worldPos.y;
        Spawn(posPage);
    }

    void Spawn( Vector3 pos )
    {
        int index = 0;
        // The search starts at curIndex; with curIndex 2 it checks slots 2, 0, 1. If all are
        // active, the loop ends on slot (2 + curIndex) % 3, which is reused.
        for (int i = 0; i < MaxInstance; i++ )
        {
            index = (i + curIndex) % MaxInstance;
            if(!anims[index].gameObject.activeSelf)
            {
                break;
            }
        }

        anims[index].Show(pos);
        // curIndex can reach 3; the modulo above wraps it back to 0.
        curIndex = index + 1;
    }

    private void _Cleanup()
    {
        if (anims != null)
        {
            for (int i = 0; i < MaxInstance; i++)
            {
                // An effect already destroyed with the UI root it was parented to is skipped.
                if (anims[i] == null) continue;
                GameObject obj = anims[i].gameObject;
                Destroy(obj);
            }
        }

        anims = null;
    }

    public static void SetParent( GameObject root)
    {
        if (s_instance == null)  return;
        CleanUp();
        s_instance._SetParent(root);
    }

    public static void CleanUp()
    {
        if (s_instance == null) return;
        s_instance._Cleanup();
    }
}
