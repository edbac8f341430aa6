/*
 * A full-screen image effect that blits each frame through a shader, passing it a fade value.
 * Update ramps that value from 0 to 1 over Duration seconds after the component is enabled, and
 * ramps it back down once CamTurnOff is set. At that point the component clears
 * CameraPlay.WidescreenH_Switch and removes itself. The material is created lazily from SCShader
 * and destroyed in OnDisable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraPlay_WidescreenH : MonoBehaviour
{
    private string ShaderName = "CameraPlay/WidescreenH";
    public Shader SCShader;

    private float TimeX = 1.0f;
    [HideInInspector]
    public float _Fade = 1f;
    [HideInInspector]
    public bool CamTurnOff = false;
    [HideInInspector]
    public Color ColorFade = new Color(0f,0f,0f,1f);
    [HideInInspector]
    public float flashy = 0.0f;
    [HideInInspector]
    public float Duration = 1.0f;
    [HideInInspector]
    private float Timer = 1.0f;
    private Vector4 ScreenResolution;

    private Material SCMaterial;
    /// <summary>
    /// HideAndDontSave keeps the material out of the scene and away from automatic unloading, which
    /// is why OnDisable destroys it explicitly.
    /// </summary>
    private Material material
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


    void OnEnable()
    {
        Timer = 0.0f;
    }

    // Use this for initialization
    void Start()
    {
        // Start replaces any shader assigned in the inspector with the one found by name; if none
        // is found, OnRenderImage falls back to a plain copy.
        SCShader = Shader.Find(ShaderName);
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (SCShader != null)
        {
            TimeX += Time.deltaTime;
            if (TimeX > 100) TimeX = 0;

            // The curve is rebuilt every frame; its keys map flashy values 0, 0.5 and 1 to the
            // same values.
            AnimationCurve FadeCurve = new AnimationCurve();
            FadeCurve.AddKey(0.0f, 0.0f);
            FadeCurve.AddKey(0.5f, 0.5f);
            FadeCurve.AddKey(1.0f, 1.0f);
            
            float fade = FadeCurve.Evaluate(flashy);

            material.SetFloat("_TimeX", TimeX);
            material.SetFloat("_Fade", fade);
            material.SetColor("_ColorFade", ColorFade);
            
            material.SetVector("_ScreenResolution", new Vector4(sourceTexture.width, sourceTexture.height, 0.0f, 0.0f));


            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            Graphics.Blit(sourceTexture, destTexture);
        }
    }

    // Update
    void Update ()
    {
        if (!CamTurnOff)
        {
            // Example: with Duration 2 and a 0.1 s frame, each frame adds 0.05, so Timer reaches
            // the clamp at 1 after 20 frames, about 2 seconds.
            Timer += Time.deltaTime * (1.0f / Duration);
            if (Timer > 1.0f) Timer = 1.0f;
            flashy = Timer;

        }

        if (CamTurnOff)
        {
            // Fading out is not clamped: once Timer drops below 0, the switch is cleared and only
            // this component is destroyed; Unity disables it first, so OnDisable releases the
            // material.
            Timer -= Time.deltaTime * (1.0f / Duration);
            flashy = Timer;
            if (Timer < 0.0f)
            {
                CameraPlay.WidescreenH_Switch = false;
                Destroy(this);
            }
        }
    }

    // Remove shaders
    void OnDisable()
    {
        if (SCMaterial)
        {
            DestroyImmediate(SCMaterial);
        }
    }


}
