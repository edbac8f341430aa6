/*
 * Triggers screen effects through static calls that add effect components to the GameObject of one
 * shared camera, which is taken from Camera.main whenever none is set. One-shot effects such as
 * MangaFlash, Blur, Pitch or Shockwave add a fresh component on every call, set its duration and
 * parameters, and keep no reference, so repeated calls stack. Toggled effects each keep one stored
 * component and a public switch: the _ON call adds and configures that component once, and the
 * matching _OFF call reuses it to set a fade-out duration and raise CamTurnOff. Every parameter is
 * written right after AddComponent, when the new component's Awake has run but its Start and first
 * Update have not.
 */
using UnityEngine;


/// <summary>
/// All entry points are static, so none of them needs an instance of this class; an instance placed
/// in a scene only contributes its Awake reset of CurrentCamera.
/// </summary>
public class CameraPlay : MonoBehaviour
{

    #region Privates

    /// <summary>
    /// Stored components of the toggled effects. Each is written by its _ON method and read by its
    /// _OFF method. Unity's overloaded equality makes a destroyed component compare equal to null,
    /// and only then does the null guard in _ON let a new component be added.
    /// </summary>
    static CameraPlay_Inverse CamInverse;
    static CameraPlay_Drunk CamDrunk;
    static CameraPlay_BlackWhite CamBlackWhite;

    #endregion


    #region Public
    /// <summary>
    /// Camera whose GameObject receives every effect component. Each entry point fills it from
    /// Camera.main when it is null. If no camera is tagged MainCamera it stays null, and the
    /// AddComponent call that follows throws a NullReferenceException. Assigning another camera
    /// redirects later calls only: toggled components already added stay on the old camera, and
    /// their stored references keep pointing there.
    /// </summary>
    public static Camera CurrentCamera;
    #endregion


    #region CamView

    [HideInInspector]
    static CameraPlay_RainDrop CamRainDrop;
    /// <summary>
    /// Public per-effect flags that record that an _ON call got as far as configuring its
    /// component. _ON returns early while its flag is true, and _OFF returns early while it is
    /// false. Nothing in this class sets a flag back to false, so once set it blocks every later
    /// _ON call of that effect for as long as it stays true.
    /// </summary>
    public static bool Inverse_Switch=false;
    public static bool Drunk_Switch = false;
    public static bool BlackWhite_Switch = false;
    public static bool RainDrop_Switch = false;
    public static bool Colored_Switch = false;
    public static bool NightVision_Switch = false;
    public static bool WidescreenH_Switch = false;
    public static bool Fade_Switch = false;
    public static bool Thermavision_Switch = false;
    public static bool SniperScope_Switch = false;
    public static bool FlyVision_Switch = false;
    public static bool Infrared_Switch = false;
    public static bool Pixel_Switch = false;

    /// <summary>
    /// Matches CameraPlay_Drunk.Drunk_Preset by integer value only. The Drunk_ON overloads use a
    /// plain enum cast, so Drunk_Poison (3) becomes whichever member has value 3 in the component's
    /// enum. Renumbering or reordering one enum without the other silently changes the preset that
    /// is applied.
    /// </summary>
    public enum Drunk_Preset
    {
        Default = 0,
        Drunk_A_Lot = 1,
        Drunk_Vodka = 2,
        Drunk_Poison = 3,
        Drunk_Yellow = 4,
        Drunk_Dark = 5,
        Drunk_Cold = 6,
        Drunk_Burn = 7,
        Drunk_Blood = 8,
        Drunk_To_Much = 9
    }

    [HideInInspector]
    static CameraPlay_Colored CamColored;

    [HideInInspector]
    static CameraPlay_NightVision CamNightVision;

    /// <summary>
    /// Matches CameraPlay_NightVision.NightVision_Preset by integer value through a plain cast in
    /// the NightVision_ON overloads. For example, Night_Vision_Dark (3) arrives as value 3 of the
    /// component's enum, so the two lists must stay in the same order.
    /// </summary>
    public enum NightVision_Preset
    {
        Night_Vision_FX = 0,
        Night_Vision_Classic = 1,
        Night_Vision_Full = 2,
        Night_Vision_Dark = 3,
        Night_Vision_Sharp = 4,
        Night_Vision_BlueSky = 5,
        Night_Vision_Low_Light = 6,
        Night_Vision_Pinky = 7,
        Night_Vision_RedBurn = 8,
        Night_Vision_PurpleShadow = 9

    }

    [HideInInspector]
    static CameraPlay_WidescreenH CamWidescreenH;

    [HideInInspector]
    static CameraPlay_Fade CamFade;

    [HideInInspector]
    static CameraPlay_Thermavision CamThermavision;

    [HideInInspector]
    static CameraPlay_SniperScope CamSniperScope;

    [HideInInspector]
    static CameraPlay_FlyVision CamFlyVision;

    [HideInInspector]
    static CameraPlay_Infrared CamInfrared;

    [HideInInspector]
    static CameraPlay_Pixel CamPixel;
    #endregion


    #region CamsEffect
    /// <summary>
    /// Adds a new flash component on every call with no guard, so overlapping calls run side by
    /// side. Only the duration is set here; position, speed and colour keep the component's own
    /// values.
    /// </summary>
    public static void MangaFlash(float Time)
    {
        // Filled lazily, so the static API works even when no CameraPlay instance has run Awake.
        // Every other entry point repeats this line.
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_MangaFlash CamMangaFlash;
        CamMangaFlash = CurrentCamera.gameObject.AddComponent<CameraPlay_MangaFlash>();
        CamMangaFlash.Duration = Time;
    }

    /// <summary>
    /// A centred flash with duration 4. The point 0.5, 0.5 is the middle of the same 0..1 screen
    /// scale that PosScreenX and PosScreenY return.
    /// </summary>
    public static void MangaFlash()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_MangaFlash CamMangaFlash;
        CamMangaFlash = CurrentCamera.gameObject.AddComponent<CameraPlay_MangaFlash>();
        CamMangaFlash.PosX = 0.5f;
        CamMangaFlash.PosY = 0.5f;
        CamMangaFlash.Duration = 4;
    }

    /// <summary>
    /// sx and sy use the same 0..1 screen scale as the 0.5 centre defaults, so values from
    /// PosScreenX and PosScreenY can be passed straight in. SpeedFPS is copied to Speed unchanged.
    /// </summary>
    public static void MangaFlash(float sx, float sy, float Time, int SpeedFPS, Color color)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_MangaFlash CamMangaFlash;
        CamMangaFlash = CurrentCamera.gameObject.AddComponent<CameraPlay_MangaFlash>();
        CamMangaFlash.Duration = Time;
        CamMangaFlash.PosX = sx;
        CamMangaFlash.PosY = sy;
        CamMangaFlash.Speed = SpeedFPS;
        CamMangaFlash.Color = color;
    }

    /// <summary>
    /// Sets position and duration only; speed and colour keep the component's own values, unlike
    /// the two-argument overload below.
    /// </summary>
    public static void MangaFlash(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_MangaFlash CamMangaFlash;
        CamMangaFlash = CurrentCamera.gameObject.AddComponent<CameraPlay_MangaFlash>();
        CamMangaFlash.Duration = Time;
        CamMangaFlash.PosX = sx;
        CamMangaFlash.PosY = sy;
    }

    /// <summary>
    /// Sets every field, with duration 4, speed 5 and opaque white as defaults.
    /// </summary>
    public static void MangaFlash(float sx, float sy)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_MangaFlash CamMangaFlash;
        CamMangaFlash = CurrentCamera.gameObject.AddComponent<CameraPlay_MangaFlash>();
        CamMangaFlash.Duration = 4;
        CamMangaFlash.PosX = sx;
        CamMangaFlash.PosY = sy;
        CamMangaFlash.Speed = 5;
        CamMangaFlash.Color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Checks run in a fixed order: the stored component, then the switch, and only then is a
    /// component added. The CamTurnOff test straight after AddComponent catches a component that
    /// starts out turning off. In that case the method returns with CamInverse stored but the
    /// switch still false, so later _ON and _OFF calls both return early until that component is
    /// destroyed. Otherwise the switch is raised and the fade-in duration is set to 1.
    /// </summary>
    public static void Inverse_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamInverse != null) { return; }

        if (Inverse_Switch) { return; }

        CamInverse = CurrentCamera.gameObject.AddComponent<CameraPlay_Inverse>();


        if (CamInverse.CamTurnOff) { return; }

        Inverse_Switch = true;
        CamInverse.Duration = 1;
    }

    /// <summary>
    /// Follows the same guarded path as Inverse_ON(), but uses the given fade-in duration instead
    /// of 1.
    /// </summary>
    public static void Inverse_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamInverse != null) { return; }

        if (Inverse_Switch) { return; }

        CamInverse = CurrentCamera.gameObject.AddComponent<CameraPlay_Inverse>();

        if (CamInverse.CamTurnOff) { return; }

        Inverse_Switch = true;
        CamInverse.Duration = time;
    }

    /// <summary>
    /// Does not remove anything. It reuses the stored component, sets a fade-out duration of 1 and
    /// raises CamTurnOff, and leaves the component to act on that flag. The switch and CamInverse
    /// stay as they are, so a second call made before the component goes away just writes the same
    /// values again.
    /// </summary>
    public static void Inverse_OFF()
    {
        if (CamInverse == null) { return; }

        if (!Inverse_Switch) { return; }

        CamInverse.Duration = 1;
        CamInverse.CamTurnOff = true;
    }

    /// <summary>
    /// Same as Inverse_OFF(), with the caller's fade-out duration.
    /// </summary>
    public static void Inverse_OFF(float time)
    {
        if (CamInverse == null) { return; }

        if (!Inverse_Switch) { return; }

        CamInverse.Duration = time;
        CamInverse.CamTurnOff = true;
    }

    /// <summary>
    /// Leaves the drunk preset at the component's own initial value; only the Drunk_Preset
    /// overloads set it.
    /// </summary>
    public static void Drunk_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamDrunk != null) { return; }

        if (Drunk_Switch) { return; }

        CamDrunk = CurrentCamera.gameObject.AddComponent<CameraPlay_Drunk>();
        if (CamDrunk.CamTurnOff) { return; }

        Drunk_Switch = true;
        CamDrunk.Duration = 1;



    }

    /// <summary>
    /// Returns early unless a stored component exists and Drunk_Switch is true, then sets fade-out
    /// duration 1 and raises CamTurnOff on that same component.
    /// </summary>
    public static void Drunk_OFF()
    {
        if (CamDrunk == null) { return; }

        if (!Drunk_Switch) { return; }

        CamDrunk.Duration = 1;
        CamDrunk.CamTurnOff = true;
    }

    public static void Drunk_OFF(float time)
    {
        if (CamDrunk == null) { return; }

        if (!Drunk_Switch) { return; }

        CamDrunk.Duration = time;
        CamDrunk.CamTurnOff = true;
    }

    /// <summary>
    /// Preset is cast and assigned after Duration, and both are written before the component's
    /// first Update. For example, Drunk_ON(Drunk_Preset.Drunk_Blood) applies value 8 with fade-in
    /// duration 1.
    /// </summary>
    public static void Drunk_ON(Drunk_Preset Preset)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamDrunk != null) { return; }

        if (Drunk_Switch) { return; }

        CamDrunk = CurrentCamera.gameObject.AddComponent<CameraPlay_Drunk>();
        if (CamDrunk.CamTurnOff) { return; }

        Drunk_Switch = true;
        CamDrunk.Duration = 1;
        CamDrunk.Preset = (CameraPlay_Drunk.Drunk_Preset)Preset;

    }

    /// <summary>
    /// Combines a preset with a custom fade-in duration, following the same guards as the other
    /// Drunk_ON overloads.
    /// </summary>
    public static void Drunk_ON(Drunk_Preset Preset, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamDrunk != null) { return; }

        if (Drunk_Switch) { return; }

        CamDrunk = CurrentCamera.gameObject.AddComponent<CameraPlay_Drunk>();
        if (CamDrunk.CamTurnOff) { return; }

        Drunk_Switch = true;
        CamDrunk.Duration = time;
        CamDrunk.Preset = (CameraPlay_Drunk.Drunk_Preset)Preset;

    }

    /// <summary>
    /// Same guarded pattern as Inverse_ON: a single stored component, fade-in duration 1, and the
    /// switch raised only when the new component is not already turning off.
    /// </summary>
    public static void BlackWhite_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamBlackWhite != null) { return; }

        if (BlackWhite_Switch) { return; }

        CamBlackWhite = CurrentCamera.gameObject.AddComponent<CameraPlay_BlackWhite>();
        if (CamBlackWhite.CamTurnOff) { return; }

        BlackWhite_Switch = true;
        CamBlackWhite.Duration = 1;


    }

    public static void BlackWhite_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamBlackWhite != null) { return; }

        if (BlackWhite_Switch) { return; }

        CamBlackWhite = CurrentCamera.gameObject.AddComponent<CameraPlay_BlackWhite>();
        if (CamBlackWhite.CamTurnOff) { return; }

        BlackWhite_Switch = true;
        CamBlackWhite.Duration = time;

    }

    /// <summary>
    /// Fade-out with duration 1 on the stored component; this returns early when BlackWhite_ON
    /// never raised the switch.
    /// </summary>
    public static void BlackWhite_OFF()
    {

        if (CamBlackWhite == null) { return; }

        if (!BlackWhite_Switch) { return; }

        CamBlackWhite.Duration = 1;
        CamBlackWhite.CamTurnOff = true;

    }

    public static void BlackWhite_OFF(float time)
    {

        if (CamBlackWhite == null) { return; }

        if (!BlackWhite_Switch) { return; }

        CamBlackWhite.Duration = time;
        CamBlackWhite.CamTurnOff = true;

    }

    /// <summary>
    /// Overwrites CurrentCamera unconditionally, so a camera assigned through the static field
    /// before this object wakes is replaced by Camera.main.
    /// </summary>
    void Awake()
    {
        CurrentCamera = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Converts a world position to a horizontal screen fraction: WorldToScreenPoint gives pixels,
    /// which are then divided by Screen.width. For example, a point projected to x = 480 on a
    /// screen 1920 pixels wide gives 0.25. Points left or right of the view give values below 0 or
    /// above 1.
    /// </summary>
    public static float PosScreenX(Vector3 Pos)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        Pos = CurrentCamera.WorldToScreenPoint(Pos);
        return Pos.x / Screen.width;
    }

    /// <summary>
    /// Same conversion on the vertical axis. Unity screen y counts up from the bottom, so 0 is the
    /// bottom edge and 1 the top; for example, y = 270 on a screen 1080 pixels high gives 0.25.
    /// </summary>
    public static float PosScreenY(Vector3 Pos)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        Pos = CurrentCamera.WorldToScreenPoint(Pos);
        return Pos.y / Screen.height;
    }


    /// <summary>
    /// One-shot blur with the given duration. Each call adds another component.
    /// </summary>
    public static void Blur(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Blur CamBlur;
        CamBlur = CurrentCamera.gameObject.AddComponent<CameraPlay_Blur>();
        CamBlur.Duration = Time;
    }

    /// <summary>
    /// One-shot blur with duration 3.
    /// </summary>
    public static void Blur()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Blur CamBlur;
        CamBlur = CurrentCamera.gameObject.AddComponent<CameraPlay_Blur>();
        CamBlur.Duration = 3;
    }

    /// <summary>
    /// Always sets Zoom 0.2 and Distortion 1, so between the two RainDrop_ON overloads only the
    /// fade-in duration differs.
    /// </summary>
    public static void RainDrop_ON(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamRainDrop != null) { return; }

        // A true switch stops the call before any component is added, which keeps a single
        // rain-drop component per camera.
        if (RainDrop_Switch) { return; }

        CamRainDrop = CurrentCamera.gameObject.AddComponent<CameraPlay_RainDrop>();
        if (CamRainDrop.CamTurnOff) { return; }

        RainDrop_Switch = true;
        CamRainDrop.Duration = Time;
        CamRainDrop.Zoom = 0.2f;
        CamRainDrop.Distortion = 1;

    }

    public static void RainDrop_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamRainDrop != null) { return; }

        if (RainDrop_Switch) { return; }

        CamRainDrop = CurrentCamera.gameObject.AddComponent<CameraPlay_RainDrop>();
        if (CamRainDrop.CamTurnOff) { return; }

        RainDrop_Switch = true;
        CamRainDrop.Zoom = 0.2f;
        CamRainDrop.Distortion = 1;
        CamRainDrop.Duration = 1;


    }

    /// <summary>
    /// Sets only the duration before CamTurnOff, so flashy keeps whatever value it already has; the
    /// parameterless overload sets it to 1.
    /// </summary>
    public static void RainDrop_OFF(float Time)
    {
        if (CamRainDrop == null) { return; }

        if (!RainDrop_Switch) { return; }

        CamRainDrop.Duration = Time;
        CamRainDrop.CamTurnOff = true;
    }

    /// <summary>
    /// Fade-out duration 1, with flashy set to 1 before CamTurnOff is raised.
    /// </summary>
    public static void RainDrop_OFF()
    {
        if (CamRainDrop == null) { return; }

        if (!RainDrop_Switch) { return; }

        CamRainDrop.Duration = 1;
        CamRainDrop.flashy = 1;
        CamRainDrop.CamTurnOff = true;
    }
    /// <summary>
    /// Centred at 0.5, 0.5 with distortion 1. Every Pitch overload adds a new component, so
    /// repeated calls overlap rather than restart one effect.
    /// </summary>
    public static void Pitch(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pitch CamPitch;
        CamPitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pitch>();
        CamPitch.Duration = Time;
        CamPitch.PosX = 0.5f;
        CamPitch.PosY = 0.5f;
        CamPitch.Distortion = 1;
    }

    /// <summary>
    /// Centred pitch with duration 4 and distortion 1.
    /// </summary>
    public static void Pitch()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pitch CamPitch;
        CamPitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pitch>();
        CamPitch.Duration = 4;
        CamPitch.PosX = 0.5f;
        CamPitch.PosY = 0.5f;
        CamPitch.Distortion = 1;
    }

    /// <summary>
    /// dist goes to Distortion while the centre stays at 0.5, 0.5.
    /// </summary>
    public static void Pitch(float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pitch CamPitch;
        CamPitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pitch>();
        CamPitch.Duration = Time;
        CamPitch.PosX = 0.5f;
        CamPitch.PosY = 0.5f;
        CamPitch.Distortion = dist;
    }

    /// <summary>
    /// Full form: position on the 0..1 screen scale, duration and distortion.
    /// </summary>
    public static void Pitch(float sx, float sy, float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pitch CamPitch;
        CamPitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pitch>();
        CamPitch.Duration = Time;
        CamPitch.PosX = sx;
        CamPitch.PosY = sy;
        CamPitch.Distortion = dist;
    }

    /// <summary>
    /// Positioned pitch with distortion fixed at 1.
    /// </summary>
    public static void Pitch(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pitch CamPitch;
        CamPitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pitch>();
        CamPitch.Duration = Time;
        CamPitch.PosX = sx;
        CamPitch.PosY = sy;
        CamPitch.Distortion = 1;
    }

    /// <summary>
    /// HitColor is left at the component's own value here; only the Color overloads set it.
    /// </summary>
    public static void Hit(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Hit CamHit;
        CamHit = CurrentCamera.gameObject.AddComponent<CameraPlay_Hit>();
        CamHit.Duration = Time;
    }


    /// <summary>
    /// One-shot hit with duration 3.
    /// </summary>
    public static void Hit()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Hit CamHit;
        CamHit = CurrentCamera.gameObject.AddComponent<CameraPlay_Hit>();
        CamHit.Duration = 3;
    }

    /// <summary>
    /// Sets both the colour and the duration.
    /// </summary>
    public static void Hit(Color col, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Hit CamHit;
        CamHit = CurrentCamera.gameObject.AddComponent<CameraPlay_Hit>();
        CamHit.Duration = Time;
        CamHit.HitColor = col;
    }


    /// <summary>
    /// When only a colour is given, the duration defaults to 1, not the 3 that Hit() uses.
    /// </summary>
    public static void Hit(Color col)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Hit CamHit;
        CamHit = CurrentCamera.gameObject.AddComponent<CameraPlay_Hit>();
        CamHit.Duration = 1;
        CamHit.HitColor = col;
    }

    /// <summary>
    /// Position and size stay at the component's values; only the four-argument overload sets MovX,
    /// MovY and Size.
    /// </summary>
    public static void Radial(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Radial CamRadial;
        CamRadial = CurrentCamera.gameObject.AddComponent<CameraPlay_Radial>();
        CamRadial.Duration = Time;
    }

    /// <summary>
    /// One-shot radial effect with duration 4.
    /// </summary>
    public static void Radial()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Radial CamRadial;
        CamRadial = CurrentCamera.gameObject.AddComponent<CameraPlay_Radial>();
        CamRadial.Duration = 4;
    }

    /// <summary>
    /// sx and sy go to MovX and MovY, rather than to the PosX and PosY used by the other positioned
    /// effects.
    /// </summary>
    public static void Radial(float sx, float sy, float Time, float size)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Radial CamRadial;
        CamRadial = CurrentCamera.gameObject.AddComponent<CameraPlay_Radial>();
        CamRadial.Duration = Time;
        CamRadial.MovX = sx;
        CamRadial.MovY = sy;
        CamRadial.Size = size;
    }

    /// <summary>
    /// One-shot glitch with the given duration.
    /// </summary>
    public static void Glitch2(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch2 CamGlitch2;
        CamGlitch2 = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch2>();
        CamGlitch2.Duration = Time;
    }

    /// <summary>
    /// Default duration 3.
    /// </summary>
    public static void Glitch2()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch2 CamGlitch2;
        CamGlitch2 = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch2>();
        CamGlitch2.Duration = 3;
    }
    /// <summary>
    /// Tints red by default with fade-in duration 1. The colour is written only after the
    /// CamTurnOff check, so a component that starts out turning off keeps its own colour.
    /// </summary>
    public static void Colored_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamColored != null) { return; }

        if (Colored_Switch) { return; }

        CamColored = CurrentCamera.gameObject.AddComponent<CameraPlay_Colored>();
        if (CamColored.CamTurnOff) { return; }

        Colored_Switch = true;
        CamColored.Colored = Color.red;
        CamColored.Duration = 1;


    }

    /// <summary>
    /// Red tint with a custom fade-in duration.
    /// </summary>
    public static void Colored_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamColored != null) { return; }

        if (Colored_Switch) { return; }

        CamColored = CurrentCamera.gameObject.AddComponent<CameraPlay_Colored>();
        if (CamColored.CamTurnOff) { return; }

        Colored_Switch = true;
        CamColored.Colored = Color.red;
        CamColored.Duration = time;
    }

    /// <summary>
    /// Caller-chosen tint and fade-in duration, following the same guards as the other Colored_ON
    /// overloads.
    /// </summary>
    public static void Colored_ON(Color col, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamColored != null) { return; }

        if (Colored_Switch) { return; }

        CamColored = CurrentCamera.gameObject.AddComponent<CameraPlay_Colored>();
        if (CamColored.CamTurnOff) { return; }

        Colored_Switch = true;
        CamColored.Colored = col;
        CamColored.Duration = time;
    }

    public static void Colored_ON(Color col)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamColored != null) { return; }

        if (Colored_Switch) { return; }

        CamColored = CurrentCamera.gameObject.AddComponent<CameraPlay_Colored>();
        if (CamColored.CamTurnOff) { return; }


        Colored_Switch = true;
        CamColored.Colored = col;
        CamColored.Duration = 1;
    }

    /// <summary>
    /// Resets the colour to red while fading out, whatever colour _ON used. To fade out with
    /// another colour, use the (Color, float) overload.
    /// </summary>
    public static void Colored_OFF()
    {
        if (CamColored == null) { return; }

        if (!Colored_Switch) { return; }

        CamColored.Duration = 1;
        CamColored.Colored = Color.red;
        CamColored.CamTurnOff = true;
    }

    /// <summary>
    /// Also forces red while fading out, with the given duration.
    /// </summary>
    public static void Colored_OFF(float time)
    {
        if (CamColored == null) { return; }

        if (!Colored_Switch) { return; }

        CamColored.Duration = time;
        CamColored.Colored = Color.red;
        CamColored.CamTurnOff = true;
    }

    /// <summary>
    /// Both the colour and the flag are written in this same call, so the component sees the new
    /// colour and CamTurnOff together on its next frame.
    /// </summary>
    public static void Colored_OFF(Color col, float time)
    {
        if (CamColored == null) { return; }

        if (!Colored_Switch) { return; }

        CamColored.Duration = time;
        CamColored.CamTurnOff = true;
        CamColored.Colored = col;
    }
    /// <summary>
    /// Preset stays at the component's own value; only the NightVision_Preset overloads set it.
    /// </summary>
    public static void NightVision_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamNightVision != null) { return; }

        if (NightVision_Switch) { return; }

        CamNightVision = CurrentCamera.gameObject.AddComponent<CameraPlay_NightVision>();
        if (CamNightVision.CamTurnOff) { return; }

        NightVision_Switch = true;
        CamNightVision.Duration = 1;


    }

    /// <summary>
    /// Night vision with a custom fade-in duration and the component's preset.
    /// </summary>
    public static void NightVision_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamNightVision != null) { return; }

        if (NightVision_Switch) { return; }

        CamNightVision = CurrentCamera.gameObject.AddComponent<CameraPlay_NightVision>();
        if (CamNightVision.CamTurnOff) { return; }

        NightVision_Switch = true;
        CamNightVision.Duration = time;
    }

    /// <summary>
    /// The preset is passed on by integer value; for example, Night_Vision_Pinky (7) becomes value
    /// 7 of CameraPlay_NightVision.NightVision_Preset. Fade-in duration is 1.
    /// </summary>
    public static void NightVision_ON(NightVision_Preset Preset)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamNightVision != null) { return; }

        if (NightVision_Switch) { return; }

        CamNightVision = CurrentCamera.gameObject.AddComponent<CameraPlay_NightVision>();
        if (CamNightVision.CamTurnOff) { return; }

        NightVision_Switch = true;
        CamNightVision.Duration = 1;
        CamNightVision.Preset = (CameraPlay_NightVision.NightVision_Preset)Preset;
    }

    /// <summary>
    /// Preset plus custom fade-in duration, written after the switch is raised.
    /// </summary>
    public static void NightVision_ON(NightVision_Preset Preset, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamNightVision != null) { return; }

        if (NightVision_Switch) { return; }

        CamNightVision = CurrentCamera.gameObject.AddComponent<CameraPlay_NightVision>();
        if (CamNightVision.CamTurnOff) { return; }

        NightVision_Switch = true;
        CamNightVision.Duration = time;
        CamNightVision.Preset = (CameraPlay_NightVision.NightVision_Preset)Preset;

    }

    /// <summary>
    /// Fade-out with duration 1 on the stored night-vision component.
    /// </summary>
    public static void NightVision_OFF()
    {
        if (CamNightVision == null) { return; }

        if (!NightVision_Switch) { return; }

        CamNightVision.Duration = 1;
        CamNightVision.CamTurnOff = true;
    }

    public static void NightVision_OFF(float time)
    {
        if (CamNightVision == null) { return; }

        if (!NightVision_Switch) { return; }

        CamNightVision.Duration = time;
        CamNightVision.CamTurnOff = true;
    }
    /// <summary>
    /// Adds a new shake component on every call and keeps no reference, so overlapping calls shake
    /// together. When omitted, Speed defaults to 15, Size to 2 and duration to 1 across the
    /// overloads.
    /// </summary>
    public static void EarthQuakeShake(float duration, float Speed, float Size)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shake cShake;
        cShake = CurrentCamera.gameObject.AddComponent<CameraPlay_Shake>();
        cShake.Duration = duration;
        cShake.Speed = Speed;
        cShake.Size = Size;
    }

    /// <summary>
    /// Size fixed at 2.
    /// </summary>
    public static void EarthQuakeShake(float duration, float Speed)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        CameraPlay_Shake cShake;
        cShake = CurrentCamera.gameObject.AddComponent<CameraPlay_Shake>();
        cShake.Duration = duration;
        cShake.Speed = Speed;
        cShake.Size = 2;
    }

    /// <summary>
    /// Speed 15 and Size 2, with the given duration.
    /// </summary>
    public static void EarthQuakeShake(float duration)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shake cShake;
        cShake = CurrentCamera.gameObject.AddComponent<CameraPlay_Shake>();
        cShake.Duration = duration;
        cShake.Speed = 15;
        cShake.Size = 2;
    }

    /// <summary>
    /// All defaults: duration 1, Speed 15, Size 2.
    /// </summary>
    public static void EarthQuakeShake()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shake cShake;
        cShake = CurrentCamera.gameObject.AddComponent<CameraPlay_Shake>();
        cShake.Duration = 1;
        cShake.Speed = 15;
        cShake.Size = 2;
    }

    /// <summary>
    /// The centre is picked with Random.Range(0.1f, 0.9f) on each axis, which keeps it at least a
    /// tenth of the screen from every edge; the float form of Range can return either bound.
    /// </summary>
    public static void Pinch()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pinch CamPinch;
        CamPinch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pinch>();
        CamPinch.PosX = Random.Range(0.1f, 0.9f);
        CamPinch.PosY = Random.Range(0.1f, 0.9f);
        CamPinch.Duration = 1;
    }

    /// <summary>
    /// Pinch at a given 0..1 screen point with duration 1.
    /// </summary>
    public static void Pinch(float x, float y)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pinch CamPinch;
        CamPinch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pinch>();
        CamPinch.PosX = x;
        CamPinch.PosY = y;
        CamPinch.Duration = 1;
    }

    /// <summary>
    /// Pinch at a given point with a custom duration.
    /// </summary>
    public static void Pinch(float x, float y, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pinch CamPinch;
        CamPinch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pinch>();
        CamPinch.PosX = x;
        CamPinch.PosY = y;
        CamPinch.Duration = time;
    }

    /// <summary>
    /// Only this overload sets Size; the others leave the component's value.
    /// </summary>
    public static void Pinch(float x, float y, float time, float size)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Pinch CamPinch;
        CamPinch = CurrentCamera.gameObject.AddComponent<CameraPlay_Pinch>();
        CamPinch.PosX = x;
        CamPinch.PosY = y;
        CamPinch.Duration = time;
        CamPinch.Size = size;
    }

    /// <summary>
    /// Same guarded pattern with fade-in duration 1. ColorFade is left as it is; the Color
    /// overloads set it before Duration.
    /// </summary>
    public static void WidescreenH_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamWidescreenH != null) { return; }

        if (WidescreenH_Switch) { return; }

        CamWidescreenH = CurrentCamera.gameObject.AddComponent<CameraPlay_WidescreenH>();
        if (CamWidescreenH.CamTurnOff) { return; }

        WidescreenH_Switch = true;
        CamWidescreenH.Duration = 1;

    }

    public static void WidescreenH_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamWidescreenH != null) { return; }

        if (WidescreenH_Switch) { return; }

        CamWidescreenH = CurrentCamera.gameObject.AddComponent<CameraPlay_WidescreenH>();
        if (CamWidescreenH.CamTurnOff) { return; }

        WidescreenH_Switch = true;
        CamWidescreenH.Duration = time;
    }

    /// <summary>
    /// Colour and fade-in duration are both written only when the new component is not already
    /// turning off.
    /// </summary>
    public static void WidescreenH_ON(Color col, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamWidescreenH != null) { return; }

        if (WidescreenH_Switch) { return; }

        CamWidescreenH = CurrentCamera.gameObject.AddComponent<CameraPlay_WidescreenH>();
        if (CamWidescreenH.CamTurnOff) { return; }

        WidescreenH_Switch = true;
        CamWidescreenH.ColorFade = col;
        CamWidescreenH.Duration = time;
    }

    public static void WidescreenH_ON(Color col)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamWidescreenH != null) { return; }

        if (WidescreenH_Switch) { return; }

        CamWidescreenH = CurrentCamera.gameObject.AddComponent<CameraPlay_WidescreenH>();
        if (CamWidescreenH.CamTurnOff) { return; }

        WidescreenH_Switch = true;
        CamWidescreenH.ColorFade = col;
        CamWidescreenH.Duration = 1;
    }

    /// <summary>
    /// Reuses the stored component, so the fade-out colour is the one set at _ON unless an OFF
    /// overload that takes a Color replaces it.
    /// </summary>
    public static void WidescreenH_OFF()
    {
        if (CamWidescreenH == null) { return; }

        if (!WidescreenH_Switch) { return; }

        CamWidescreenH.Duration = 1;
        CamWidescreenH.CamTurnOff = true;
    }

    public static void WidescreenH_OFF(float time)
    {
        if (CamWidescreenH == null) { return; }

        if (!WidescreenH_Switch) { return; }

        CamWidescreenH.Duration = time;
        CamWidescreenH.CamTurnOff = true;
    }

    /// <summary>
    /// Replaces ColorFade and uses fade-out duration 1 before raising CamTurnOff.
    /// </summary>
    public static void WidescreenH_OFF(Color col)
    {
        if (CamWidescreenH == null) { return; }

        if (!WidescreenH_Switch) { return; }

        CamWidescreenH.Duration = 1;
        CamWidescreenH.ColorFade = col;
        CamWidescreenH.CamTurnOff = true;
    }

    /// <summary>
    /// Custom colour and duration for the fade-out, both written before the flag is raised.
    /// </summary>
    public static void WidescreenH_OFF(Color col, float time)
    {
        if (CamWidescreenH == null) { return; }

        if (!WidescreenH_Switch) { return; }

        CamWidescreenH.Duration = time; ;
        CamWidescreenH.ColorFade = col;
        CamWidescreenH.CamTurnOff = true;
    }


    /// <summary>
    /// Same guarded pattern with fade-in duration 1, keeping the component's own ColorFade.
    /// </summary>
    public static void Fade_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFade != null) { return; }

        if (Fade_Switch) { return; }

        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_Fade>();
        if (CamFade.CamTurnOff) { return; }

        Fade_Switch = true;
        CamFade.Duration = 1;


    }

    public static void Fade_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFade != null) { return; }

        if (Fade_Switch) { return; }

        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_Fade>();
        if (CamFade.CamTurnOff) { return; }

        Fade_Switch = true;
        CamFade.Duration = time;
    }

    /// <summary>
    /// Sets ColorFade before Duration; both land before the component's first Update.
    /// </summary>
    public static void Fade_ON(Color col, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFade != null) { return; }

        if (Fade_Switch) { return; }

        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_Fade>();
        if (CamFade.CamTurnOff) { return; }

        Fade_Switch = true;
        CamFade.ColorFade = col;
        CamFade.Duration = time;
    }

    public static void Fade_ON(Color col)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFade != null) { return; }

        if (Fade_Switch) { return; }

        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_Fade>();
        if (CamFade.CamTurnOff) { return; }

        Fade_Switch = true;
        CamFade.ColorFade = col;
        CamFade.Duration = 1;
    }

    /// <summary>
    /// Fade-out with duration 1. Unlike WidescreenH_OFF, no Fade_OFF overload changes the colour.
    /// </summary>
    public static void Fade_OFF()
    {
        if (CamFade == null) { return; }

        if (!Fade_Switch) { return; }

        CamFade.Duration = 1;
        CamFade.CamTurnOff = true;
    }

    public static void Fade_OFF(float time)
    {
        if (CamFade == null) { return; }

        if (!Fade_Switch) { return; }

        CamFade.Duration = time;
        CamFade.CamTurnOff = true;
    }

    /// <summary>
    /// One-shot glitch variant; the parameterless form defaults to duration 1.
    /// </summary>
    public static void Glitch3(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch3 CamGlitch3;
        CamGlitch3 = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch3>();
        CamGlitch3.Duration = Time;
    }

    public static void Glitch3()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch3 CamGlitch3;
        CamGlitch3 = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch3>();
        CamGlitch3.Duration = 1;
    }

    /// <summary>
    /// One-shot glitch with the given duration; the parameterless form below defaults to 3, not the
    /// 1 used by Glitch3().
    /// </summary>
    public static void Glitch(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch CamGlitch;
        CamGlitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch>();
        CamGlitch.Duration = Time;
    }

    public static void Glitch()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Glitch CamGlitch;
        CamGlitch = CurrentCamera.gameObject.AddComponent<CameraPlay_Glitch>();
        CamGlitch.Duration = 3;
    }

    /// <summary>
    /// Same guarded pattern as the other toggled effects, with fade-in duration 1.
    /// </summary>
    public static void Thermavision_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamThermavision != null) { return; }

        if (Thermavision_Switch) { return; }


        CamThermavision = CurrentCamera.gameObject.AddComponent<CameraPlay_Thermavision>();
        if (CamThermavision.CamTurnOff) { return; }

        Thermavision_Switch = true;
        CamThermavision.Duration = 1;


    }

    public static void Thermavision_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamThermavision != null) { return; }

        if (Thermavision_Switch) { return; }


        CamThermavision = CurrentCamera.gameObject.AddComponent<CameraPlay_Thermavision>();
        if (CamThermavision.CamTurnOff) { return; }

        Thermavision_Switch = true;
        CamThermavision.Duration = time;
    }
    /// <summary>
    /// Returns early unless the stored component exists and the switch is true, then fades out over
    /// duration 1.
    /// </summary>
    public static void Thermavision_OFF()
    {
        if (CamThermavision == null) { return; }

        if (!Thermavision_Switch) { return; }

        CamThermavision.Duration = 1;
        CamThermavision.CamTurnOff = true;
    }

    public static void Thermavision_OFF(float time)
    {
        if (CamThermavision == null) { return; }

        if (!Thermavision_Switch) { return; }

        CamThermavision.Duration = time;
        CamThermavision.CamTurnOff = true;
    }

    /// <summary>
    /// Scope with a custom fade-in duration; guards match the other _ON methods.
    /// </summary>
    public static void SniperScope_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamSniperScope != null) { return; }

        if (SniperScope_Switch) { return; }

        CamSniperScope = CurrentCamera.gameObject.AddComponent<CameraPlay_SniperScope>();
        if (CamSniperScope.CamTurnOff) { return; }


        SniperScope_Switch = true;
        CamSniperScope.Duration = time;
    }

    /// <summary>
    /// Defaults to fade-in duration 0.5, half the 1 that SniperScope_OFF() uses.
    /// </summary>
    public static void SniperScope_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamSniperScope != null) { return; }

        if (SniperScope_Switch) { return; }

        CamSniperScope = CurrentCamera.gameObject.AddComponent<CameraPlay_SniperScope>();
        if (CamSniperScope.CamTurnOff) { return; }

        SniperScope_Switch = true;
        CamSniperScope.Duration = 0.5f;
    }

    public static void SniperScope_OFF(float time)
    {
        if (CamSniperScope == null) { return; }

        if (!SniperScope_Switch) { return; }

        CamSniperScope.Duration = time;
        CamSniperScope.CamTurnOff = true;
    }

    public static void SniperScope_OFF()
    {
        if (CamSniperScope == null) { return; }

        if (!SniperScope_Switch) { return; }

        CamSniperScope.Duration = 1;
        CamSniperScope.CamTurnOff = true;
    }

    /// <summary>
    /// One-shot noise with the given duration; the parameterless form uses 3.
    /// </summary>
    public static void Noise(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Noise CamNoise;
        CamNoise = CurrentCamera.gameObject.AddComponent<CameraPlay_Noise>();
        CamNoise.Duration = Time;
    }

    public static void Noise()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Noise CamNoise;
        CamNoise = CurrentCamera.gameObject.AddComponent<CameraPlay_Noise>();
        CamNoise.Duration = 3;
    }

    /// <summary>
    /// Number defaults to 16 in every overload except the one that takes number. Position, speed
    /// and colour stay at the component's values here.
    /// </summary>
    public static void XRay(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.Duration = Time;
        CamXRay.Number = 16;
    }

    /// <summary>
    /// Centred at 0.5, 0.5 with duration 4 and Number 16; speed and colour keep the component's
    /// values.
    /// </summary>
    public static void XRay()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.PosX = 0.5f;
        CamXRay.PosY = 0.5f;
        CamXRay.Duration = 4;
        CamXRay.Number = 16;
    }

    /// <summary>
    /// SpeedFPS is copied to Speed, and Number is fixed at 16.
    /// </summary>
    public static void XRay(float sx, float sy, float Time, int SpeedFPS, Color color)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.Duration = Time;
        CamXRay.PosX = sx;
        CamXRay.PosY = sy;
        CamXRay.Speed = SpeedFPS;
        CamXRay.Color = color;
        CamXRay.Number = 16;
    }

    /// <summary>
    /// The only overload that lets the caller change Number from 16.
    /// </summary>
    public static void XRay(float sx, float sy, float Time, int SpeedFPS, Color color, int number)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.Duration = Time;
        CamXRay.PosX = sx;
        CamXRay.PosY = sy;
        CamXRay.Speed = SpeedFPS;
        CamXRay.Color = color;
        CamXRay.Number = number;
    }

    public static void XRay(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.Duration = Time;
        CamXRay.PosX = sx;
        CamXRay.PosY = sy;
        CamXRay.Number = 16;
    }

    /// <summary>
    /// Sets every field, with defaults duration 4, speed 5, Number 16 and opaque white, matching
    /// MangaFlash(float, float) apart from Number.
    /// </summary>
    public static void XRay(float sx, float sy)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_XRay CamXRay;
        CamXRay = CurrentCamera.gameObject.AddComponent<CameraPlay_XRay>();
        CamXRay.Duration = 4;
        CamXRay.PosX = sx;
        CamXRay.PosY = sy;
        CamXRay.Speed = 5;
        CamXRay.Number = 16;
        CamXRay.Color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// One-shot flash; the colour is left at the component's _ColorFade value.
    /// </summary>
    public static void FlashLight(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FlashLight CamFlashLight;
        CamFlashLight = CurrentCamera.gameObject.AddComponent<CameraPlay_FlashLight>();
        CamFlashLight.Duration = Time;
    }

    public static void FlashLight()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FlashLight CamFlashLight;
        CamFlashLight = CurrentCamera.gameObject.AddComponent<CameraPlay_FlashLight>();
        CamFlashLight.Duration = 1;
    }

    /// <summary>
    /// The colour goes to _ColorFade, not to a field named Color as in MangaFlash and XRay.
    /// </summary>
    public static void FlashLight(Color color, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FlashLight CamFlashLight;
        CamFlashLight = CurrentCamera.gameObject.AddComponent<CameraPlay_FlashLight>();
        CamFlashLight.Duration = Time;
        CamFlashLight._ColorFade = color;
    }

    /// <summary>
    /// Colour only, with duration 1.
    /// </summary>
    public static void FlashLight(Color color)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FlashLight CamFlashLight;
        CamFlashLight = CurrentCamera.gameObject.AddComponent<CameraPlay_FlashLight>();
        CamFlashLight.Duration = 1;
        CamFlashLight._ColorFade = color;
    }

    /// <summary>
    /// Random position from 0.1 to 0.9 on each axis, as in Pinch, with duration 1.
    /// </summary>
    public static void DropWater()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_DropWater CamDropWater;
        CamDropWater = CurrentCamera.gameObject.AddComponent<CameraPlay_DropWater>();
        CamDropWater.PosX = Random.Range(0.1f, 0.9f);
        CamDropWater.PosY = Random.Range(0.1f, 0.9f);
        CamDropWater.Duration = 1;
    }

    public static void DropWater(float x, float y)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_DropWater CamDropWater;
        CamDropWater = CurrentCamera.gameObject.AddComponent<CameraPlay_DropWater>();
        CamDropWater.PosX = x;
        CamDropWater.PosY = y;
        CamDropWater.Duration = 1;
    }

    public static void DropWater(float x, float y, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_DropWater CamDropWater;
        CamDropWater = CurrentCamera.gameObject.AddComponent<CameraPlay_DropWater>();
        CamDropWater.PosX = x;
        CamDropWater.PosY = y;
        CamDropWater.Duration = time;
    }

    /// <summary>
    /// Only this overload sets Size.
    /// </summary>
    public static void DropWater(float x, float y, float time, float size)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_DropWater CamDropWater;
        CamDropWater = CurrentCamera.gameObject.AddComponent<CameraPlay_DropWater>();
        CamDropWater.PosX = x;
        CamDropWater.PosY = y;
        CamDropWater.Duration = time;
        CamDropWater.Size = size;
    }

    /// <summary>
    /// One-shot chromatic effect; the parameterless form uses duration 3.
    /// </summary>
    public static void Chromatical(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Chromatical CamChromatical;
        CamChromatical = CurrentCamera.gameObject.AddComponent<CameraPlay_Chromatical>();
        CamChromatical.Duration = Time;
    }

    public static void Chromatical()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Chromatical CamChromatical;
        CamChromatical = CurrentCamera.gameObject.AddComponent<CameraPlay_Chromatical>();
        CamChromatical.Duration = 3;
    }

    /// <summary>
    /// Same layout as Pitch: centre 0.5, 0.5 and distortion 1 unless given, with each call adding a
    /// new component.
    /// </summary>
    public static void FishEye(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FishEye CamFishEye;
        CamFishEye = CurrentCamera.gameObject.AddComponent<CameraPlay_FishEye>();
        CamFishEye.Duration = Time;
        CamFishEye.PosX = 0.5f;
        CamFishEye.PosY = 0.5f;
        CamFishEye.Distortion = 1;
    }

    public static void FishEye()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FishEye CamFishEye;
        CamFishEye = CurrentCamera.gameObject.AddComponent<CameraPlay_FishEye>();
        CamFishEye.Duration = 4;
        CamFishEye.PosX = 0.5f;
        CamFishEye.PosY = 0.5f;
        CamFishEye.Distortion = 1;
    }

    public static void FishEye(float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FishEye CamFishEye;
        CamFishEye = CurrentCamera.gameObject.AddComponent<CameraPlay_FishEye>();
        CamFishEye.Duration = Time;
        CamFishEye.PosX = 0.5f;
        CamFishEye.PosY = 0.5f;
        CamFishEye.Distortion = dist;
    }

    /// <summary>
    /// Full form: position, duration and distortion.
    /// </summary>
    public static void FishEye(float sx, float sy, float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FishEye CamFishEye;
        CamFishEye = CurrentCamera.gameObject.AddComponent<CameraPlay_FishEye>();
        CamFishEye.Duration = Time;
        CamFishEye.PosX = sx;
        CamFishEye.PosY = sy;
        CamFishEye.Distortion = dist;
    }
    public static void FishEye(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FishEye CamFishEye;
        CamFishEye = CurrentCamera.gameObject.AddComponent<CameraPlay_FishEye>();
        CamFishEye.Duration = Time;
        CamFishEye.PosX = sx;
        CamFishEye.PosY = sy;
        CamFishEye.Distortion = 1;
    }

    /// <summary>
    /// Unlike Pitch and FishEye, the overloads without a position pick a random point from 0.1 to
    /// 0.9 on each axis instead of the centre.
    /// </summary>
    public static void BulletHole(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BulletHole CamBulletHole;
        CamBulletHole = CurrentCamera.gameObject.AddComponent<CameraPlay_BulletHole>();
        CamBulletHole.Duration = Time;
        CamBulletHole.PosX = Random.Range(0.1f, 0.9f);
        CamBulletHole.PosY = Random.Range(0.1f, 0.9f);
        CamBulletHole.Distortion = 1;
    }

    /// <summary>
    /// Random position, duration 4, distortion 1.
    /// </summary>
    public static void BulletHole()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BulletHole CamBulletHole;
        CamBulletHole = CurrentCamera.gameObject.AddComponent<CameraPlay_BulletHole>();
        CamBulletHole.Duration = 4;
        CamBulletHole.PosX = Random.Range(0.1f, 0.9f);
        CamBulletHole.PosY = Random.Range(0.1f, 0.9f);
        CamBulletHole.Distortion = 1;
    }

    /// <summary>
    /// Random position with the caller's distortion.
    /// </summary>
    public static void BulletHole(float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BulletHole CamBulletHole;
        CamBulletHole = CurrentCamera.gameObject.AddComponent<CameraPlay_BulletHole>();
        CamBulletHole.Duration = Time;
        CamBulletHole.PosX = Random.Range(0.1f, 0.9f);
        CamBulletHole.PosY = Random.Range(0.1f, 0.9f);
        CamBulletHole.Distortion = dist;
    }


    /// <summary>
    /// Fixed position on the 0..1 screen scale, for example from PosScreenX and PosScreenY of a
    /// world hit point.
    /// </summary>
    public static void BulletHole(float sx, float sy, float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BulletHole CamBulletHole;
        CamBulletHole = CurrentCamera.gameObject.AddComponent<CameraPlay_BulletHole>();
        CamBulletHole.Duration = Time;
        CamBulletHole.PosX = sx;
        CamBulletHole.PosY = sy;
        CamBulletHole.Distortion = dist;
    }
    public static void BulletHole(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BulletHole CamBulletHole;
        CamBulletHole = CurrentCamera.gameObject.AddComponent<CameraPlay_BulletHole>();
        CamBulletHole.Duration = Time;
        CamBulletHole.PosX = sx;
        CamBulletHole.PosY = sy;
        CamBulletHole.Distortion = 1;
    }

    /// <summary>
    /// Zoom amount 1 and centre 0.5, 0.5 unless given.
    /// </summary>
    public static void Zoom(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Zoom CamZoom;
        CamZoom = CurrentCamera.gameObject.AddComponent<CameraPlay_Zoom>();
        CamZoom.Duration = Time;
        CamZoom.PosX = 0.5f;
        CamZoom.PosY = 0.5f;
        CamZoom.Zoom = 1;
    }

    public static void Zoom()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Zoom CamZoom;
        CamZoom = CurrentCamera.gameObject.AddComponent<CameraPlay_Zoom>();
        CamZoom.Duration = 4;
        CamZoom.PosX = 0.5f;
        CamZoom.PosY = 0.5f;
        CamZoom.Zoom = 1;
    }

    /// <summary>
    /// The second float, named dist, is written to Zoom as the zoom amount, not to a distortion
    /// field.
    /// </summary>
    public static void Zoom(float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Zoom CamZoom;
        CamZoom = CurrentCamera.gameObject.AddComponent<CameraPlay_Zoom>();
        CamZoom.Duration = Time;
        CamZoom.PosX = 0.5f;
        CamZoom.PosY = 0.5f;
        CamZoom.Zoom = dist;
    }
    /// <summary>
    /// Position, duration and zoom amount all given.
    /// </summary>
    public static void Zoom(float sx, float sy, float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Zoom CamZoom;
        CamZoom = CurrentCamera.gameObject.AddComponent<CameraPlay_Zoom>();
        CamZoom.Duration = Time;
        CamZoom.PosX = sx;
        CamZoom.PosY = sy;
        CamZoom.Zoom = dist;
    }

    public static void Zoom(float sx, float sy, float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Zoom CamZoom;
        CamZoom = CurrentCamera.gameObject.AddComponent<CameraPlay_Zoom>();
        CamZoom.Duration = Time;
        CamZoom.PosX = sx;
        CamZoom.PosY = sy;
        CamZoom.Zoom = 1;
    }

    /// <summary>
    /// Always writes color: red, unless the three-argument overload supplies one. Distortion
    /// defaults to 1.
    /// </summary>
    public static void BloodHit(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BloodHit CamBloodHit;
        CamBloodHit = CurrentCamera.gameObject.AddComponent<CameraPlay_BloodHit>();
        CamBloodHit.Duration = Time;
        CamBloodHit.Distortion = 1;
        CamBloodHit.color = Color.red;
    }

    /// <summary>
    /// Duration 4, distortion 1, red.
    /// </summary>
    public static void BloodHit()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BloodHit CamBloodHit;
        CamBloodHit = CurrentCamera.gameObject.AddComponent<CameraPlay_BloodHit>();
        CamBloodHit.Duration = 4;
        CamBloodHit.Distortion = 1;
        CamBloodHit.color = Color.red;
    }

    public static void BloodHit(float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BloodHit CamBloodHit;
        CamBloodHit = CurrentCamera.gameObject.AddComponent<CameraPlay_BloodHit>();
        CamBloodHit.Duration = Time;
        CamBloodHit.Distortion = dist;
        CamBloodHit.color = Color.red;
    }

    /// <summary>
    /// Full form, with the colour as the first argument.
    /// </summary>
    public static void BloodHit(Color color, float Time, float dist)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_BloodHit CamBloodHit;
        CamBloodHit = CurrentCamera.gameObject.AddComponent<CameraPlay_BloodHit>();
        CamBloodHit.Duration = Time;
        CamBloodHit.Distortion = dist;
        CamBloodHit.color = color;
    }

    /// <summary>
    /// Zoom and Distortion are written only after the CamTurnOff check, so a component that starts
    /// out turning off keeps its own values.
    /// </summary>
    public static void FlyVision_ON(float Time, float Zoom, float distortion)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFlyVision != null) { return; }

        if (FlyVision_Switch) { return; }

        CamFlyVision = CurrentCamera.gameObject.AddComponent<CameraPlay_FlyVision>();

        if (CamFlyVision.CamTurnOff) { return; }

        FlyVision_Switch = true;
        CamFlyVision.Duration = Time;
        CamFlyVision.Zoom = Zoom;
        CamFlyVision.Distortion = distortion;
    }

    public static void FlyVision_ON(float Time, float Zoom)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFlyVision != null) { return; }

        if (FlyVision_Switch) { return; }

        CamFlyVision = CurrentCamera.gameObject.AddComponent<CameraPlay_FlyVision>();

        if (CamFlyVision.CamTurnOff) { return; }

        FlyVision_Switch = true;
        CamFlyVision.Duration = Time;
        CamFlyVision.Zoom = Zoom;
        CamFlyVision.Distortion = 1;
    }

    /// <summary>
    /// Defaults to Zoom 0.2 and Distortion 1, the same values RainDrop_ON uses.
    /// </summary>
    public static void FlyVision_ON(float Time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFlyVision != null) { return; }

        if (FlyVision_Switch) { return; }

        CamFlyVision = CurrentCamera.gameObject.AddComponent<CameraPlay_FlyVision>();
        if (CamFlyVision.CamTurnOff) { return; }

        FlyVision_Switch = true;
        CamFlyVision.Duration = Time;
        CamFlyVision.Zoom = 0.2f;
        CamFlyVision.Distortion = 1;

    }

    public static void FlyVision_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamFlyVision != null) { return; }

        if (FlyVision_Switch) { return; }

        CamFlyVision = CurrentCamera.gameObject.AddComponent<CameraPlay_FlyVision>();
        if (CamFlyVision.CamTurnOff) { return; }

        FlyVision_Switch = true;
        CamFlyVision.Zoom = 0.2f;
        CamFlyVision.Distortion = 1;
        CamFlyVision.Duration = 1;


    }

    /// <summary>
    /// Fade-out duration 1 with flashy set to 1, mirroring RainDrop_OFF(); the other FlyVision_OFF
    /// overloads leave flashy alone.
    /// </summary>
    public static void FlyVision_OFF()
    {
        if (CamFlyVision == null) { return; }

        if (!FlyVision_Switch) { return; }

        CamFlyVision.Duration = 1;
        CamFlyVision.flashy = 1;
        CamFlyVision.CamTurnOff = true;
    }

    /// <summary>
    /// Only the duration changes before CamTurnOff; zoom, distortion and flashy keep their current
    /// values.
    /// </summary>
    public static void FlyVision_OFF(float Time)
    {
        if (CamFlyVision == null) { return; }

        if (!FlyVision_Switch) { return; }

        CamFlyVision.Duration = Time;
        CamFlyVision.CamTurnOff = true;
    }

    /// <summary>
    /// Raises CamTurnOff, then writes the fade-out duration and new zoom and distortion values, so
    /// the fade-out can use different parameters from the fade-in.
    /// </summary>
    public static void FlyVision_OFF(float Time, float Zoom, float distortion)
    {
        if (CamFlyVision == null) { return; }

        if (!FlyVision_Switch) { return; }

        CamFlyVision.CamTurnOff = true;
        CamFlyVision.Duration = Time;
        CamFlyVision.Zoom = Zoom;
        CamFlyVision.Distortion = distortion;
    }
    /// <summary>
    /// One-shot, unlike Fade_ON: the component is neither stored nor guarded, so each call adds its
    /// own. The local CamFade hides the static CamFade field of the same name inside these methods.
    /// The colour is left at the component's value.
    /// </summary>
    public static void FadeInOut(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FadeInOut CamFade;
        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_FadeInOut>();
        CamFade.Duration = time;
    }

    /// <summary>
    /// Sets both duration and ColorFade on a new component.
    /// </summary>
    public static void FadeInOut(Color color, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FadeInOut CamFade;
        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_FadeInOut>();
        CamFade.Duration = time;
        CamFade.ColorFade = color;
    }

    /// <summary>
    /// Given colour with default duration 3.
    /// </summary>
    public static void FadeInOut(Color color)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FadeInOut CamFade;
        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_FadeInOut>();
        CamFade.Duration = 3;
        CamFade.ColorFade = color;
    }

    /// <summary>
    /// Sets black explicitly, with duration 3.
    /// </summary>
    public static void FadeInOut()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_FadeInOut CamFade;
        CamFade = CurrentCamera.gameObject.AddComponent<CameraPlay_FadeInOut>();
        CamFade.ColorFade = Color.black;
        CamFade.Duration = 3;
    }

    /// <summary>
    /// Random centre from 0.1 to 0.9 on each axis, duration 1; each call adds a new wave.
    /// </summary>
    public static void Shockwave()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shockwave CamShockwave;
        CamShockwave = CurrentCamera.gameObject.AddComponent<CameraPlay_Shockwave>();
        CamShockwave.PosX = Random.Range(0.1f, 0.9f);
        CamShockwave.PosY = Random.Range(0.1f, 0.9f);
        CamShockwave.Duration = 1;
    }

    public static void Shockwave(float x, float y)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shockwave CamShockwave;
        CamShockwave = CurrentCamera.gameObject.AddComponent<CameraPlay_Shockwave>();
        CamShockwave.PosX = x;
        CamShockwave.PosY = y;
        CamShockwave.Duration = 1;
    }

    public static void Shockwave(float x, float y, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shockwave CamShockwave;
        CamShockwave = CurrentCamera.gameObject.AddComponent<CameraPlay_Shockwave>();
        CamShockwave.PosX = x;
        CamShockwave.PosY = y;
        CamShockwave.Duration = time;
    }

    /// <summary>
    /// Only this overload sets Size.
    /// </summary>
    public static void Shockwave(float x, float y, float time, float size)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }

        CameraPlay_Shockwave CamShockwave;
        CamShockwave = CurrentCamera.gameObject.AddComponent<CameraPlay_Shockwave>();
        CamShockwave.PosX = x;
        CamShockwave.PosY = y;
        CamShockwave.Duration = time;
        CamShockwave.Size = size;
    }

    /// <summary>
    /// Same guarded pattern with fade-in duration 1.
    /// </summary>
    public static void Infrared_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamInfrared != null) { return; }

        if (Infrared_Switch) { return; }

        CamInfrared = CurrentCamera.gameObject.AddComponent<CameraPlay_Infrared>();
        if (CamInfrared.CamTurnOff) { return; }

        Infrared_Switch = true;
        CamInfrared.Duration = 1;


    }

    public static void Infrared_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamInfrared != null) { return; }

        if (Infrared_Switch) { return; }

        CamInfrared = CurrentCamera.gameObject.AddComponent<CameraPlay_Infrared>();
        if (CamInfrared.CamTurnOff) { return; }

        Infrared_Switch = true;
        CamInfrared.Duration = time;
    }

    /// <summary>
    /// Returns early unless the stored component exists and the switch is true, then fades out over
    /// duration 1.
    /// </summary>
    public static void Infrared_OFF()
    {
        if (CamInfrared == null) { return; }

        if (!Infrared_Switch) { return; }

        CamInfrared.Duration = 1;
        CamInfrared.CamTurnOff = true;
    }

    public static void Infrared_OFF(float time)
    {
        if (CamInfrared == null) { return; }

        if (!Infrared_Switch) { return; }

        CamInfrared.Duration = time;
        CamInfrared.CamTurnOff = true;
    }

    /// <summary>
    /// Pixel size 4 by default, written along with the fade-in duration only when the new component
    /// is not already turning off.
    /// </summary>
    public static void Pixel_ON()
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamPixel != null) { return; }

        if (Pixel_Switch) { return; }

        CamPixel = CurrentCamera.gameObject.AddComponent<CameraPlay_Pixel>();
        if (CamPixel.CamTurnOff) { return; }

        Pixel_Switch = true;
        CamPixel.PixelSize = 4;
        CamPixel.Duration = 1;


    }

    public static void Pixel_ON(float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamPixel != null) { return; }

        if (Pixel_Switch) { return; }

        CamPixel = CurrentCamera.gameObject.AddComponent<CameraPlay_Pixel>();
        if (CamPixel.CamTurnOff) { return; }

        Pixel_Switch = true;
        CamPixel.PixelSize = 4;
        CamPixel.Duration = time;
    }

    /// <summary>
    /// size goes straight to PixelSize, for example Pixel_ON(8, 2) gives blocks of size 8 fading in
    /// over duration 2.
    /// </summary>
    public static void Pixel_ON(float size, float time)
    {
        if (CurrentCamera == null) { CurrentCamera = Camera.main; }
        if (CamPixel != null) { return; }

        if (Pixel_Switch) { return; }

        CamPixel = CurrentCamera.gameObject.AddComponent<CameraPlay_Pixel>();
        if (CamPixel.CamTurnOff) { return; }

        Pixel_Switch = true;
        CamPixel.PixelSize = size;
        CamPixel.Duration = time;
    }

    /// <summary>
    /// Fade-out with duration 1 on the stored pixel component; PixelSize is left unchanged.
    /// </summary>
    public static void Pixel_OFF()
    {
        if (CamPixel == null) { return; }

        if (!Pixel_Switch) { return; }

        CamPixel.Duration = 1;
        CamPixel.CamTurnOff = true;
    }

    public static void Pixel_OFF(float time)
    {
        if (CamPixel == null) { return; }

        if (!Pixel_Switch) { return; }

        CamPixel.Duration = time;
        CamPixel.CamTurnOff = true;
    }

    #endregion
}
