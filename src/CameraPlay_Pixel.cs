/*
 * A full-screen pixelation effect that fades in when the component is enabled and fades out when
 * CamTurnOff is set. Update moves Timer between 0 and 1 at a rate of 1/Duration per second and
 * copies it into flashy. OnRenderImage maps flashy through a curve to get the _Fade value, and
 * passes it to the shader along with time, pixel size and resolution. Once the fade-out passes
 * zero, the component clears CameraPlay.Pixel_Switch and removes itself.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class CameraPlay_Pixel : MonoBehaviour
{
    /// <summary>
    /// Start looks this name up with Shader.Find, and the result replaces any SCShader assigned in
    /// the Inspector.
    /// </summary>
    private string ShaderName = "CameraPlay/Pixel";
    private float TimeX = 1.0f;

    [HideInInspector]
    public float _Fade = 1;
    [HideInInspector]
    public bool CamTurnOff = false;

    [HideInInspector]
    public float PixelSize = 4f;
    [HideInInspector]
    public float flashy = 0.0f;
    [HideInInspector]
    public float Duration = 1f;
    [HideInInspector]
    private float Timer = 1;

    public Shader SCShader;
    private Vector4 ScreenResolution;

    private Material SCMaterial;

    /// <summary>
    /// The material is built on first use from SCShader and is not saved with the scene. OnDisable
    /// destroys it, so a later render builds a fresh one.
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

    void OnEnable()
    {
        Timer = 0;
    }

    void Start()
    {
        SCShader = Shader.Find(ShaderName);

        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
        }

    }

    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (SCShader != null)
        {
            TimeX += Time.deltaTime;
            // Wrapping back to 0 after 100 keeps _TimeX in the 0 to 100 range.
            if (TimeX > 100) TimeX = 0;

            //https://docs.unity3d.com/cn/current/Manual/EditingCurves.html
            AnimationCurve VFXAnimationCurve = new AnimationCurve();
            VFXAnimationCurve.AddKey(0, 0);
            VFXAnimationCurve.AddKey(.25f, .5f);
            VFXAnimationCurve.AddKey(.5f, .75f);
            VFXAnimationCurve.AddKey(.75f, 1);
            VFXAnimationCurve.AddKey(.88f, 1);
            VFXAnimationCurve.AddKey(1, 1);
            // At the keys, flashy 0.25 gives a fade of 0.5, and 0.5 gives 0.75.
            float fade = VFXAnimationCurve.Evaluate(flashy);

            material.SetFloat("_TimeX", TimeX);
            material.SetFloat("_Fade", fade);

            material.SetFloat("_PixelSize", PixelSize);

            material.SetVector("_ScreenResolution", new Vector4(sourceTexture.width, sourceTexture.height, 0.0f, 0.0f));

            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            // With no shader, the frame is copied unchanged so the camera still shows an image.
            Graphics.Blit(sourceTexture, destTexture);
        }
    }

    void Update()
    {
        if (!CamTurnOff)
        {
            // With Duration 2 and 0.5 seconds elapsed, Timer rises by 0.25; it is clamped at 1.
            Timer += Time.deltaTime * (1f / Duration);
            if (Timer > 1) Timer = 1;
            flashy = Timer;
        }

        if (CamTurnOff)
        {
            // Timer falls at the same rate. Below 0 the component destroys itself, which also runs
            // OnDisable.
            Timer -= Time.deltaTime * (1f / Duration);
            flashy = Timer;
            if (Timer < 0)
            {
                CameraPlay.Pixel_Switch = false;
                Destroy(this);
            }
        }
    }

    void OnDisable()
    {
        if (SCMaterial)
        {
            DestroyImmediate(SCMaterial);
        }
    }

}
