/*
 * Shows or hides a target object to match UICamera's current control scheme, using one flag per
 * scheme.
 */
using UnityEngine;

public class UIShowControlScheme : MonoBehaviour
{
    public bool mouse = false;
    public bool touch = false;
    public bool controller = true;
    public GameObject target;

    void OnEnable()
    {
        UICamera.onSchemeChange += OnScheme;
        // The current scheme is applied at once, because the event only reports later changes.
        OnScheme();
    }

    void OnDisable()
    {
        UICamera.onSchemeChange -= OnScheme;
    }

    void OnScheme()
    {
        if (target != null)
        {
            var cs = UICamera.currentScheme;
            if (cs == UICamera.ControlScheme.Mouse) target.SetActive(mouse);
            else if (cs == UICamera.ControlScheme.Touch) target.SetActive(touch);
            else if (cs == UICamera.ControlScheme.Controller) target.SetActive(controller);
        }
    }
}
