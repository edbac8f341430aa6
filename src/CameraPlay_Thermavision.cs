/*
 * Runs a full-screen thermal-vision image effect that fades in and out. Update moves Timer between
 * 0 and 1 at a rate set by Duration and copies it into flashy. OnRenderImage maps flashy through a
 * fixed curve to the shader's _Fade value and blits the camera image through a material created on
 * first use. Setting CamTurnOff starts the fade-out. When Timer drops below zero, the component
 * clears CameraPlay.Thermavision_Switch and destroys itself.
 */
using UnityEngine;

[ExecuteInEditMode]

public class CameraPlay_Thermavision : MonoBehaviour 
{
    #region Variables
    public Shader SCShader;
    private float TimeX = 1.0f;
    private Vector4 ScreenResolution;
    private Material SCMaterial;

    private string ShaderName = "CameraPlay/Thermavision";
    
	[HideInInspector]
	public float _Fade = 1f;
	[HideInInspector]
	public bool CamTurnOff = false;
	[HideInInspector]
	public float flashy = 0f;
	[HideInInspector]
    public float Duration = 1.0f;
	[HideInInspector]
	private float Timer = 1f;

    #endregion
    /// <summary>
    /// Built from SCShader on first use and hidden from the scene and from saving, so OnDisable has
    /// to destroy it explicitly.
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
		// Resetting here makes each enable fade in from 0.
		Timer = 0f;
    }

    // Use this for initialization
    void Start()
    {
        SCShader = Shader.Find(ShaderName);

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
            TimeX += Time.deltaTime;
            // Wraps the shader time every 100 seconds so it stays small.
            if (TimeX > 100) TimeX = 0;
            
            // The curve eases the fade: flashy 0.25 gives 0.5 and 0.5 gives 0.75. It overshoots to
            // 1.01 at 0.75 before settling at 1.
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0,  0);
            curve.AddKey(0.25f,  0.5f);
            curve.AddKey(0.5f,  0.75f);
            curve.AddKey(0.75f,  1.01f);
            curve.AddKey(1,  1);
            float CurveEval = curve.Evaluate(flashy);
            material.SetFloat("_TimeX", TimeX);
            material.SetFloat("_Fade", CurveEval);
            material.SetVector("_ScreenResolution", new Vector4(sourceTexture.width, sourceTexture.height, 0.0f, 0.0f));
            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            // Without the shader the image passes through unchanged.
            Graphics.Blit(sourceTexture, destTexture);
        }
    }



    // Update is called once per frame
    void Update()
    {
       
            if (CamTurnOff == false)
            {
				// With Duration 2, Timer rises by half of deltaTime each frame, so a full fade-in
				// takes two seconds; it is then clamped at 1.
				Timer += Time.deltaTime * (1f / Duration);
				if(Timer > 1f) Timer = 1f;
				flashy = Timer;
            }
			
            if (CamTurnOff == true)
            {
				Timer -= Time.deltaTime * (1f / Duration);
				flashy = Timer;
                if (Timer < 0f)
                {
                    CameraPlay.Thermavision_Switch = false;
                    // Only this component is destroyed, not the camera; destroying it also runs
                    // OnDisable, which releases the material.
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
