// Stand-in for the camera-effect pack's effect components that src does not carry (CameraPlay_*):
// nothing is drawn. A one-shot effect stays on the camera for its Duration, then removes itself.
// A toggled effect fades in over Duration; once CamTurnOff is set it fades out over Duration,
// clears its switch on CameraPlay (<Name>_Switch) and removes itself, as the pack's own effects in
// src do.
using System;
using System.Linq;
using UnityEngine;

public abstract class CameraPlayEffect : MonoBehaviour
{
    [HideInInspector] public float Duration = 1f;
    float elapsed;

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= Duration) Destroy(this);
    }
}

public abstract class CameraPlayToggledEffect : MonoBehaviour
{
    [HideInInspector] public float Duration = 1f;
    [HideInInspector] public bool CamTurnOff = false;
    float timer;

    void OnEnable() { timer = 0; }

    void Update()
    {
        if (!CamTurnOff)
        {
            timer = Mathf.Min(1f, timer + Time.deltaTime / Duration);
            return;
        }
        timer -= Time.deltaTime / Duration;
        if (timer < 0)
        {
            ClearSwitch();
            Destroy(this);
        }
    }

    void ClearSwitch()
    {
        var facade = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("CameraPlay")).FirstOrDefault(t => t != null);
        facade?.GetField(GetType().Name.Substring("CameraPlay_".Length) + "_Switch")?.SetValue(null, false);
    }
}

public class CameraPlay_BloodHit : CameraPlayEffect { public float Distortion = 1; public Color color = Color.red; }
public class CameraPlay_Blur : CameraPlayEffect { }
public class CameraPlay_BulletHole : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Distortion = 1; }
public class CameraPlay_Chromatical : CameraPlayEffect { }
public class CameraPlay_DropWater : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Size = 1; }
public class CameraPlay_FadeInOut : CameraPlayEffect { public Color ColorFade = Color.black; }
public class CameraPlay_FishEye : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Distortion = 1; }
public class CameraPlay_Glitch : CameraPlayEffect { }
public class CameraPlay_Glitch2 : CameraPlayEffect { }
public class CameraPlay_Glitch3 : CameraPlayEffect { }
public class CameraPlay_Hit : CameraPlayEffect { public Color HitColor = Color.red; }
public class CameraPlay_MangaFlash : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Speed = 5; public Color Color = Color.white; }
public class CameraPlay_Noise : CameraPlayEffect { }
public class CameraPlay_Pinch : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Size = 1; }
public class CameraPlay_Pitch : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Distortion = 1; }
public class CameraPlay_Radial : CameraPlayEffect { public float MovX = 0.5f, MovY = 0.5f, Size = 1; }
public class CameraPlay_Shake : CameraPlayEffect { public float Speed = 15, Size = 2; }
public class CameraPlay_Shockwave : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Size = 1; }
public class CameraPlay_XRay : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Speed = 5; public Color Color = Color.white; public int Number = 16; }
public class CameraPlay_Zoom : CameraPlayEffect { public float PosX = 0.5f, PosY = 0.5f, Zoom = 1; }

public class CameraPlay_BlackWhite : CameraPlayToggledEffect { }
public class CameraPlay_Colored : CameraPlayToggledEffect { public Color Colored = Color.red; }
public class CameraPlay_Fade : CameraPlayToggledEffect { public Color ColorFade = Color.black; }
public class CameraPlay_FlyVision : CameraPlayToggledEffect { public float Zoom = 0.2f, Distortion = 1, flashy; }
public class CameraPlay_Infrared : CameraPlayToggledEffect { }
public class CameraPlay_Inverse : CameraPlayToggledEffect { }
public class CameraPlay_RainDrop : CameraPlayToggledEffect { public float Zoom = 0.2f, Distortion = 1, flashy; }
public class CameraPlay_SniperScope : CameraPlayToggledEffect { }

public class CameraPlay_Drunk : CameraPlayToggledEffect
{
    public enum Drunk_Preset { Default, Drunk_A_Lot, Drunk_Vodka, Drunk_Poison, Drunk_Yellow, Drunk_Dark, Drunk_Cold, Drunk_Burn, Drunk_Blood, Drunk_To_Much }
    public Drunk_Preset Preset;
}

public class CameraPlay_NightVision : CameraPlayToggledEffect
{
    public enum NightVision_Preset { Night_Vision_FX, Night_Vision_Classic, Night_Vision_Full, Night_Vision_Dark, Night_Vision_Sharp, Night_Vision_BlueSky, Night_Vision_Low_Light, Night_Vision_Pinky, Night_Vision_RedBurn, Night_Vision_PurpleShadow }
    public NightVision_Preset Preset;
}
