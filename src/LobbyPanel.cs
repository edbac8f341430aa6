/*
 * Drives a novel's lobby screen. Init stores the novel, episode and reset flag, which InitUI and
 * LoadResourcesAsync then read to fill the episode count, price, colors, theme, start label, and
 * the title and button textures. SetCharacter and UpdateLoveUI show a character's description,
 * name and affection percentage. Move plays the enter and leave animations. Every button handler
 * forwards to a public delegate that the owner must assign beforehand, since each is invoked
 * without a null check.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class LobbyPanel : MonoBehaviour
{
	[SerializeField] private UITexture titleImage = null;
	[SerializeField] private UITexture buttonImage = null;
	[SerializeField] private UIWidget buttonBg1 = null;
	[SerializeField] private UIWidget buttonBg2 = null;

	[SerializeField] private GameObject charDecoObject = null;
	[SerializeField] private UILabel charDescLabel = null;
	[SerializeField] private UILabel charNameLabel = null;
	[SerializeField] private UILabel loveTypeLabel = null;
	[SerializeField] private UILabel loveLabel = null;
	[SerializeField] private UISlider loveSlider = null;

	[SerializeField] private UILabel episodeLabel = null;
	[SerializeField] private UILabel episodeNameLabel = null;

	[SerializeField] private UIGrid charIconRoot = null;
	[SerializeField] private GameObject charIconPrefab = null;

	private List<CharIconSlot> charIconSlots = null;

	[SerializeField] private UIButton zoomButton;
	[SerializeField] private UISprite zoomSprite;

	[SerializeField] private GameObject eventPanel;

	[SerializeField] private UIWidget[] colorButtonWidgets = null;

	[SerializeField] private GameObject middleObject;

	[SerializeField] private Animator inoutAnimator;

	[SerializeField] private Animator decoButtonAnimator;

	[SerializeField] private GameObject priceObject;
	[SerializeField] private GameObject heartObject;
	[SerializeField] private GameObject diaObject;
	[SerializeField] private UILabel heartLabel;

	[SerializeField] private Animator heartAnimator;

	[SerializeField] private UITexture testProfileTexture;

	[SerializeField] private GameObject leftButton;
	[SerializeField] private GameObject rightButton;
	[SerializeField] private GameObject leftButtonContent;
	[SerializeField] private GameObject rightButtonContent;

	[SerializeField] private UILabel startButtonLabel;

	[SerializeField] private UIGrid leftBtnGrid;
	[SerializeField] private GameObject resetButton;
	[SerializeField] private GameObject debugButton;

	/// <summary>
	/// Assigned only by Init; InitUI and LoadResourcesAsync do nothing useful until Init has
	/// supplied an episode.
	/// </summary>
	private NovelListData novelListData;
	private EpisodeData episodeData;
	private bool resetAvail = false;

	public delegate void OnButtonClick();
	public OnButtonClick onStart;
	public OnButtonClick onVoice;
	public OnButtonClick onGallery;
	public OnButtonClick onSecret;
	public OnButtonClick onZoom;
	public OnButtonClick onLeft;
	public OnButtonClick onRight;
	public OnButtonClick onEpisode;
	public OnButtonClick onDeco;
	public OnButtonClick onCharClick;
	public OnButtonClick onClose;
	public OnButtonClick onReset;
	public OnButtonClick onDebug1;
	public OnButtonClick onDebug2;
	public OnButtonClick onDebug3;
	public OnButtonClick onDebug4;
	public OnButtonClick onDebug5;

	public delegate void OnCharSelect(int index);
	public OnCharSelect onCharSelect;

	public void Start()
	{
		eventPanel.SetActive(false);
		charDecoObject.SetActive(false);

		titleImage.gameObject.SetActive(false);
		buttonImage.gameObject.SetActive(false);

		heartAnimator.enabled = false;

		// The debug button is only visible when a LunarConsole instance exists.
		debugButton.SetActive(LunarConsolePlugin.LunarConsole.instance != null);
	}

	public void Init(NovelListData novelListData, EpisodeData episodeData, bool resetAvail)
	{
		this.novelListData = novelListData;
		this.episodeData = episodeData;
		this.resetAvail = resetAvail;
	}

	public void InitUI()
	{
		if (episodeData == null)
			return;

		// The total is raised to the current index so the label never reads lower than the current
		// episode. With 10 episodes in the table and current index 12, it shows 12 of 12.
		int totalEpi = Singleton<EpisodeTable>.Instance.GetEpisodeCount();
		int curEpi = episodeData.Index;
		if (curEpi > totalEpi)
			totalEpi = curEpi;

		episodeLabel.text = LocaleTable.GetString("lobby_episode_text", curEpi, totalEpi);
		episodeNameLabel.text = episodeData.Name;

		// An open episode hides the price. Otherwise hearts take precedence over diamonds when
		// both are positive. Either amount is written into heartLabel, and with neither set the
		// price stays hidden.
		if (Singleton<UserManager>.Instance.IsEpisodeOpen(novelListData.Index, episodeData.Index))
		{
			priceObject.SetActive(false);
		}
		else if (episodeData.OpenHeart > 0)
		{
			priceObject.SetActive(true);
			heartObject.SetActive(true);
			diaObject.SetActive(false);
			heartLabel.text = episodeData.OpenHeart.ToString();
		}
		else if (episodeData.OpenDiamond > 0)
		{
			priceObject.SetActive(true);
			heartObject.SetActive(false);
			diaObject.SetActive(true);
			heartLabel.text = episodeData.OpenDiamond.ToString();
		}
		else
		{
			priceObject.SetActive(false);
		}

		// Each color is applied only when its string parses; otherwise the widget keeps its
		// current color.
		if (ColorUtility.TryParseHtmlString(episodeData.Color, out Color color))
		{
			buttonBg1.color = color;
		}
		if (ColorUtility.TryParseHtmlString(episodeData.SubColor, out Color gradient))
		{
			buttonBg2.color = gradient;
		}

		ThemeChange themeChange = GetComponent<ThemeChange>();
		if (themeChange != null)
		{
			themeChange.ChangeTheme(novelListData.LobbyTheme);
		}

		// The start button reads as a reset when Init was given resetAvail = true.
		startButtonLabel.text = LocaleTable.GetString(resetAvail ? "lobby_reset_text" : "lobby_start_text");
	}

	/// <summary>
	/// Clears both textures, then loads title and button in parallel; WhenAll returns results in
	/// argument order. An image is shown only if its texture loaded; otherwise it stays hidden as
	/// Start left it. The result is always true.
	/// </summary>
	public async UniTask<bool> LoadResourcesAsync()
	{
		if (episodeData == null)
		{
			return true;
		}

		titleImage.mainTexture = null;
		buttonImage.mainTexture = null;

		var titleTask = Singleton<NovelLoader>.Instance.LoadTitle(novelListData);
		var buttonTask = Singleton<NovelLoader>.Instance.LoadTextureAsync("ui_texture", episodeData.ButtonImage);
		Texture2D[] result = await UniTask.WhenAll(titleTask, buttonTask);

		if (result[0] != null)
		{
			titleImage.mainTexture = result[0];
			titleImage.gameObject.SetActive(true);
		}

		if (result[1] != null)
		{
			buttonImage.mainTexture = result[1];
			buttonImage.gameObject.SetActive(true);
		}

		return true;
	}

	public void SetCharacter(int charIndex)
	{
		var data = Singleton<CharacterTable>.Instance.Get(charIndex);
		charDescLabel.text = data.Text;
		charDecoObject.SetActive(true);

		if (ColorUtility.TryParseHtmlString(data.Color, out Color color))
		{
			for (int i = 0; i < colorButtonWidgets.Length; ++i)
			{
				colorButtonWidgets[i].color = color;
			}
		}

		// UpdateLoveUI also refreshes the description label, so it can be called on its own when
		// only affection changes.
		UpdateLoveUI(charIndex);
	}

	public void UpdateLoveUI(int charIndex)
	{
		var data = Singleton<CharacterTable>.Instance.Get(charIndex);
		charDescLabel.text = data.Text;
		// Only Type 1 is labeled as a main love interest; every other type gets the sub label.
		if (data.Type == 1)
		{
			loveTypeLabel.text = LocaleTable.GetString("lobby_love_main");
		}
		else
		{
			loveTypeLabel.text = LocaleTable.GetString("lobby_love_sub");
		}

		var user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), true);
		// Affection as a percentage: the ceiling of 100 × love ÷ LoveMax, clamped to 0–100, or 0
		// when LoveMax is not positive. For example, love 37 with max 120 gives 30.83, so 31, and
		// the slider becomes 0.31.
		int love = (data.LoveMax > 0) ? Mathf.Clamp(Mathf.CeilToInt((100 * user.GetLove(charIndex)) / (float)(data.LoveMax)), 0, 100) : 0;

		charNameLabel.text = $"{user.GetCharacterLastName(charIndex)}{user.GetCharacterFirstName(charIndex)}";
		loveLabel.text = love.ToString();
		loveSlider.value = love * 0.01f;
	}

	private void CharacterUpdated()
	{
	}

	public void StartHeartEffect()
	{
		heartAnimator.enabled = true;
	}

	public void Move(bool towardIn)
	{
		if (towardIn)
		{
			inoutAnimator.Play("UI_NovelLobby_in");
			middleObject.SetActive(true);
			decoButtonAnimator.Play("btn_CharacterInfo_in");
		}
		else
		{
			inoutAnimator.Play("UI_NovelLobby_out");

			////// 돌아가는 애니메이션 호출
			string clipName = "btn_CharacterInfo_out";
			// The animator controller must contain a clip with this name, or First throws. The
			// clip's length sets how long the middle section stays visible.
			AnimationClip clip = decoButtonAnimator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
			float duration = clip ? clip.length : 0;
			StartCoroutine(HideMiddle(duration));

			decoButtonAnimator.Play(clipName);
		}
	}

	IEnumerator HideMiddle(float duration)
	{
		yield return new WaitForSeconds(duration);
		middleObject.SetActive(false);
	}

	public void SetZoomIn(bool zoomIn)
	{
		zoomSprite.spriteName = zoomIn ? "icon_zoomIn" : "icon_zoomOut";
	}

	/// <summary>
	/// A null character hides the profile texture. Otherwise the texture is cleared, loaded, and
	/// kept empty if loading fails, before the character info is filled.
	/// </summary>
	public async UniTask ChangeCharacterProfile(CharacterData charData)
	{
		if (charData == null)
		{
			testProfileTexture.gameObject.SetActive(false);
		}
		else
		{
			testProfileTexture.gameObject.SetActive(true);
			testProfileTexture.mainTexture = null;

			var texture = await Singleton<NovelLoader>.Instance.LoadDialogCharacterAsync(charData.Asset);
			if (texture != null)
				testProfileTexture.mainTexture = texture;

			SetCharacter(charData.Index);
		}
	}

	public void UpdateLeftRight(bool showLeft, bool showRight)
	{
		// Either content object may be unassigned, in which case that side is skipped.
		if (leftButtonContent != null)
		{
			leftButtonContent.SetActive(showLeft);
		}

		if (rightButtonContent != null)
		{
			rightButtonContent.SetActive(showRight);
		}
	}

	/// <summary>
	/// Each handler below assumes its delegate has been assigned; an unset one throws when the
	/// button is pressed.
	/// </summary>
	public void OnStartClick()
	{
		onStart();
	}

	public void OnVoiceClick()
	{
		onVoice();
	}

	public void OnPictureClick()
	{
		onGallery();
	}

	public void OnSecretClick()
	{
		onSecret();
	}

	public void OnZoomClick()
	{
		onZoom();
	}

	public void OnLeftClick()
	{
		onLeft();
	}

	public void OnRightClick()
	{
		onRight();
	}

	public void OnCloseClick()
	{
		onClose();
	}

	public void OnEpisodeClick()
	{
		onEpisode();
	}

	public void OnDecoClick()
	{
		onDeco();
	}

	public void OnCharClick()
	{
		onCharClick();
	}

	public void OnResetClick()
	{
		onReset();
	}

	public void OnDebug1Click()
	{
		onDebug1();
	}

	public void OnDebug2Click()
	{
		onDebug2();
	}

	public void OnDebug3Click()
	{
		onDebug3();
	}

	public void OnDebug4Click()
	{
		onDebug4();
	}

	public void OnDebug5Click()
	{
		onDebug5();
	}


	public void HideReset()
	{
		StartCoroutine(HideResetEffect());
	}

	/// <summary>
	/// The button is hidden first, and two frames pass before the grid is told to reposition.
	/// </summary>
	IEnumerator HideResetEffect()
	{
		resetButton.SetActive(false);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		leftBtnGrid.repositionNow = true;
	}
}
