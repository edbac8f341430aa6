/*
 * Full-screen flash effect. Each rendered frame is blitted through a CameraPlay/FlashLight
 * material whose fade rises from 0 to 1 and back to 0 over Duration seconds, after which the
 * component destroys itself. OnEnable restarts the timer, OnRenderImage advances it and drives the
 * shader, and OnDisable frees the lazily created material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraPlay_FlashLight : MonoBehaviour
{

    #region Variables
    public Shader SCShader;
    private float TimeX = 1.0f;
    private Vector4 ScreenResolution;
    private Material SCMaterial;

    [HideInInspector]
    [Range(0.0f, 1.0f)]
    public float _Fade = 1.0f;

    [HideInInspector]
    [Range(0.0f, 1.0f)]
    public Color _ColorFade = new Color(1, 1, 1, 1);

    [HideInInspector]
    public float Duration = 1;
    [HideInInspector]
    private float Timer = 1;

    #endregion

    #region Properties
    /// <summary>
    /// Created on first use from SCShader and flagged HideAndDontSave, so OnDisable must destroy it
    /// explicitly.
    /// </summary>
    Material material
    {
        get
        {
            if (SCMaterial == null)
            {
                SCMaterial = new Material(SCShader);
                SCMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return SCMaterial;
        }
    }
    #endregion

    void Start()
    {
        // Looks the shader up by name. If it is not found, SCShader is null and frames are copied
        // unchanged.
        SCShader = Shader.Find("CameraPlay/FlashLight");
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }


    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (SCShader != null)
        {
            // TimeX wraps back to 0 once it passes 100.
            TimeX += Time.deltaTime;
            if (TimeX > 100) TimeX = 0;
            // Timer advances by deltaTime divided by Duration. With Duration 0.5 at 60 frames a
            // second, it reaches 1 after about 30 frames.
            Timer += Time.deltaTime * (1 / Duration);
            if (Timer > 1) Destroy(this);
            _Fade = Timer;
            // The curve peaks at the midpoint: Timer 0.25 gives fade 0.75, 0.5 gives 1, and 1
            // gives 0.
            AnimationCurve Curve = new AnimationCurve();
            Curve.AddKey(0f, 0f);
            Curve.AddKey(0.25f, 0.75f);
            Curve.AddKey(0.5f, 1f);
            Curve.AddKey(0.75f, 0.75f);
            Curve.AddKey(1f, 0f);
            float fade = Curve.Evaluate(_Fade);

            material.SetFloat("_TimeX", TimeX);
            material.SetFloat("_Fade", fade);
            material.SetColor("_ColorFade", _ColorFade);
            material.SetVector("_ScreenResolution", new Vector2(Screen.width, Screen.height));
            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            Graphics.Blit(sourceTexture, destTexture);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Resets progress so that each enable replays the flash from fade 0.
    /// </summary>
    void OnEnable()
    {
        _Fade = 0;
        Timer = 0;
    }

    void OnDisable()
    {
        if (SCMaterial)
        {
            DestroyImmediate(SCMaterial);
        }
    }
}
