/*
 * A single audio manager owns two AudioSources: one loops background music and the other plays
 * effects as one-shots. The music and sound flags are read from OptionData and written back to it.
 * While music is off, play requests only record currentMusicClip. Game clips load from asset
 * bundles named by a path prefix plus the lower-cased asset name. They are cached in two
 * dictionaries and released together by UnloadGameSound. Fades run as a two-second coroutine, and
 * the async methods wait on _bFadeEffect before they switch or stop tracks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Keys are the asset name exactly as passed, but the bundle name is lower-cased, so names that
	/// differ only in case are cached under separate keys.
	/// </summary>
	private Dictionary<string, AudioClip> _bgmList = new Dictionary<string, AudioClip>();
	private Dictionary<string, AudioClip> _sfxList = new Dictionary<string, AudioClip>();
	#region static variable

	private static SoundManager _instance;
	private static object _lock = new object();
	/// <summary>
	/// Set by OnDestroy of any SoundManager; from then on Instance returns null.
	/// </summary>
	private static bool applicationIsQuitting = false;

	#endregion

	#region static function

	/// <summary>
	/// On first use it takes a SoundManager already in the scene. If none exists, it builds a
	/// persistent GameObject with two AudioSources (music first, effects second) and calls Init. If
	/// more than one exists, it logs an error and returns the first one found.
	/// </summary>
	public static SoundManager Instance
	{
		get
		{
			if (applicationIsQuitting)
			{
				return null;
			}

			lock (_lock)
			{
				if (_instance == null)
				{
					_instance = (SoundManager)FindObjectOfType(typeof(SoundManager));

					if (FindObjectsOfType(typeof(SoundManager)).Length > 1)
					{
						Debug.LogError(
							"[Singleton] Something went really wrong " +
							" - there should never be more than 1 singleton!" +
							" Reopening the scene might fix it.");
						return _instance;
					}


					if (_instance == null)
					{
						var singleton = new GameObject();
						_instance = singleton.AddComponent<SoundManager>();
						singleton.name = "(singleton) " + typeof(SoundManager).ToString();

						_instance.bgmSource = singleton.AddComponent<AudioSource>();
						_instance.fxSource = singleton.AddComponent<AudioSource>();

						_instance.Init();

						DontDestroyOnLoad(singleton);
					}
				}

				return _instance;
			}
		}
	}


	public void OnDestroy()
	{
		applicationIsQuitting = true;
	}

	#endregion

	#region public function

	/// <summary>
	/// Maps sound on/off to NGUI's global sound volume of 1 or 0.
	/// </summary>
	public void Init()
	{
		isMusicOn = OptionData.Instance.IsMusicOn;
		isSoundOn = OptionData.Instance.IsSoundOn;

		NGUITools.soundVolume = isSoundOn ? 1 : 0;
	}

	/// <summary>
	/// Stop resets the playback position, so a later resume starts the track from its beginning.
	/// </summary>
	public void PauseMusic()
	{
		if (isMusicOn == false) return;

		bgmSource.Stop();
	}

	public void ResumeMusic()
	{
		if (bgmSource.isPlaying == false)
		{
			if (currentMusicClip == null)
			{
				return;
			}

			if (currentMusicClip == bgmSource.clip)
			{
				bgmSource.Play();
			}
			else
			{
				bgmSource.clip = currentMusicClip;
				bgmSource.Play();
			}
		}
	}

	public void SetMusicOn(bool isOn)
	{
		// The resume or pause runs before isMusicOn changes, because PauseMusic returns early
		// while the flag is false; turning music off needs the old true value.
		if (isMusicOn == isOn) return;

		if (isOn)
			ResumeMusic();
		else
			PauseMusic();

		OptionData.Instance.IsMusicOn = isOn;
		isMusicOn = isOn;
	}

	/// <summary>
	/// With music off, only the clip is recorded, and a null clip clears it. The current clip is
	/// restarted only if it has stopped; a new clip replaces it and loops.
	/// </summary>
	public void PlayMusic(AudioClip clip)
	{
		if (isMusicOn == false)
		{
			currentMusicClip = clip;
			return;
		}

		if (clip == null)
		{
			currentMusicClip = null;
			return;
		}

		if (currentMusicClip == clip)
		{
			if (bgmSource.isPlaying == false)
			{
				bgmSource.Play();
			}
		}
		else
		{
			currentMusicClip = clip;
			bgmSource.clip = clip;
			bgmSource.loop = true;
			bgmSource.Play();
		}
	}

	public void SetSoundOn(bool isOn)
	{
		if (isSoundOn == isOn) return;

		OptionData.Instance.IsSoundOn = isOn;

		NGUITools.soundVolume = isOn ? 1 : 0;
		isSoundOn = isOn;
	}

	public void PlaySound(AudioClip clip)
	{
		if (clip == null || !isSoundOn)
		{
			return;
		}

		fxSource.PlayOneShot(clip);
	}

  public async UniTask<AudioClip> LoadClip(string assetBundleName, string assetName)
  {
    return await ResourceLoader.LoadResourceAync<AudioClip>(assetBundleName, assetName);
  }

  public async UniTask PlayMusicAsync(string assetName)
  {
    // For example, "Title" loads the asset "Title" from the bundle "lobby/sound/bgm/title".
    string assetBundleName = "lobby/sound/bgm/" + assetName.ToLower() ;
    AudioClip clip = await LoadClip(assetBundleName, assetName);
    if (clip != null)
    {
      Debug.Log("PlayMusicAsync " + assetName);
      PlayMusic(clip);
    }
  }

  public void UnloadMusic(string assetName)
  {
    this.bgmSource.Stop();
    currentMusicClip = null;
    bgmSource.clip = null;
    string assetBundleName = "lobby/sound/bgm/" + assetName.ToLower();
    ResourceLoader.UnloadResource(assetBundleName);
  }
  
  public async UniTask PreloadGameBgm(string assetName)
  {
    // Names already cached are skipped; a failed load caches nothing, so a later call retries.
    if (!_bgmList.ContainsKey(assetName))
    {
      string assetBundleName = "novel/common/sound/bgm/" + assetName.ToLower() ;
      AudioClip clip = await LoadClip(assetBundleName, assetName);
      if (clip != null) _bgmList[assetName] = clip;
    }
  }
  
  public async UniTask PreloadGameSfx(string assetName)
  {
    if (!_sfxList.ContainsKey(assetName))
    {
      string assetBundleName = "novel/common/sound/effect/" + assetName.ToLower() ;
      AudioClip clip = await LoadClip(assetBundleName, assetName);
      if (clip != null) _sfxList[assetName] = clip;
    }
  }

  /// <summary>
  /// Makes the clip current but leaves playback stopped, so it is heard only after a resume.
  /// </summary>
  public async UniTask GameMusicAsync(string assetName)
  {
    if (_bgmList.ContainsKey(assetName))
    {
      currentMusicClip = _bgmList[assetName];
      bgmSource.clip = currentMusicClip;
      bgmSource.loop = true;
      bgmSource.Stop();
    }
    else
    {
      string assetBundleName = "novel/common/sound/bgm/" + assetName.ToLower() ;
      AudioClip clip = await LoadClip(assetBundleName, assetName);
      if (clip != null)
      {
        Debug.Log("GamePlayMusicAsync " + assetName);
        _bgmList[assetName] = clip;
        currentMusicClip = clip;
        bgmSource.clip = clip;
        bgmSource.loop = true;
        bgmSource.Stop();
      }
    }
  }
  
  /// <summary>
  /// A requested fade-out starts first, so for an uncached clip the load overlaps the fade. Both
  /// paths wait for the fade to end before PlayMusic, then fade in from silence or set the volume
  /// back to 1.
  /// </summary>
  public async UniTask GamePlayMusicAsync(string assetName, bool fade = false)
  {
    if(fade) FadeOut();

    if (_bgmList.ContainsKey(assetName))
    {
      await UniTask.WaitWhile(() => _bFadeEffect);
      
      PlayMusic(_bgmList[assetName]);

      if (fade)
      {
        FadeIn();
      }
      else
      {
        bgmSource.volume = 1f;
      }
    }
    else
    {
      string assetBundleName = "novel/common/sound/bgm/" + assetName.ToLower() ;
      AudioClip clip = await LoadClip(assetBundleName, assetName);

      await UniTask.WaitWhile(() => _bFadeEffect);
      
      if (clip != null)
      {
        Debug.Log("GamePlayMusicAsync " + assetName);
        _bgmList[assetName] = clip;
        PlayMusic(clip);
        if (fade)
        {
          FadeIn();
        }
        else
        {
          bgmSource.volume = 1f;
        }
      }
    }
  }
  
  public async UniTask GamePlaySoundAsync(string assetName)
  {
    // Returns before any loading while sound is off; a loaded effect is cached and played.
    if (!isSoundOn)
    {
      return;
    }

    if (_sfxList.ContainsKey(assetName))
    {
      fxSource.PlayOneShot(_sfxList[assetName]);
    }
    else
    {
      string assetBundleName = "novel/common/sound/effect/" + assetName.ToLower() ;
      AudioClip clip = await LoadClip(assetBundleName, assetName);
      if (clip != null)
      {
        Debug.Log( "GamePlaySoundAsync " + assetName );
        _sfxList[assetName] = clip;
        fxSource.PlayOneShot(clip);
      }
    }
  }

  public void GameStopSound()
  {
    fxSource.Stop();
  }
  
  public async UniTask GamePauseMusic(bool fade = false)
  {
    if (!isMusicOn)
    {
      return;
    }

    if(fade) FadeOut();

    // Waits for any running fade, including the one just started, so the stop comes after the fade
    // finishes.
    await UniTask.WaitWhile(() => _bFadeEffect);
    
    bgmSource.Stop();
  }
  
  public void GameResumeMusic(bool fade = false)
  {
    if (!isMusicOn)
    {
      return;
    }

    if (bgmSource.isPlaying == false)
    {
      if (currentMusicClip == null)
      {
        return;
      }

      if (currentMusicClip == bgmSource.clip)
      {
        bgmSource.Play();
        if(fade) FadeIn();
      }
      else
      {
        bgmSource.clip = currentMusicClip;
        bgmSource.Play();
        if(fade) FadeIn();
      }
    }
  }

  public void UnloadGameSound()
  {
    bgmSource.Stop();
    fxSource.Stop();
    
    foreach (KeyValuePair<string,AudioClip> kv in _bgmList)
    {
      string assetBundleName = "novel/common/sound/bgm/" + kv.Key.ToLower();
      ResourceLoader.UnloadResource(assetBundleName);
      kv.Value.UnloadAudioData();
    }
    
    foreach (KeyValuePair<string,AudioClip> kv in _sfxList)
    {
      string assetBundleName = "novel/common/sound/effect/" + kv.Key.ToLower();
      ResourceLoader.UnloadResource(assetBundleName);
      kv.Value.UnloadAudioData();
    }

    _bgmList.Clear();
    _sfxList.Clear();
    // Clearing the flag ends any running fade loop at its next check, and the volume is reset to 1
    // so later music is not left faded out.
    _bFadeEffect = false;
    bgmSource.volume = 1f;
  }

	#endregion

	#region private function
	
	/// <summary>
	/// Both fades share _fadeTime and _bFadeEffect, and starting either one resets the shared timer
	/// to zero.
	/// </summary>
	void FadeIn()
	{
		_bFadeEffect = true;
		_bFadeIn = true;
		_fadeTime = 0;
		StartCoroutine(FadeEffect());
	}

	void FadeOut()
	{
		_bFadeEffect = true;
		_bFadeIn = false;
		_fadeTime = 0;
		StartCoroutine(FadeEffect());
	}

	/// <summary>
	/// Each frame adds deltaTime, capped at 2 s, and sets the volume linearly: at 0.5 s a fade-in
	/// gives 0.25 and a fade-out gives 0.75. The loop ends at 2 s, when the flag is cleared, or one
	/// frame after the music stops. The flag is then cleared so waiting methods continue.
	/// </summary>
	IEnumerator FadeEffect()
	{
		while (_fadeTime < 2f && _bFadeEffect )
		{
			if(bgmSource.isPlaying == false) _bFadeEffect = false;
			
			_fadeTime += Time.deltaTime;
			if (_fadeTime > 2f) _fadeTime=2f;
			if (_bFadeIn)
			{
				bgmSource.volume = _fadeTime / 2f;
			}
			else
			{
				bgmSource.volume = 1 - (_fadeTime / 2f);
			}
			yield return new WaitForEndOfFrame();
		}

		_bFadeEffect = false;
	}
	#endregion
	
	#region  private variable

	bool isMusicOn = true;
	bool isSoundOn = true;
	AudioSource bgmSource;
	AudioSource fxSource;
	AudioClip currentMusicClip;
	private bool _bFadeEffect;
	private bool _bFadeIn;
	private float _fadeTime;
	#endregion
}
