/*
 * Shows one line of novel dialogue and reports back to its DialogManager when the text has
 * finished appearing. Show fills the name labels and tints the name background and the "next"
 * indicator sprites from a parsed color. For portrait types it also loads a Spine model or a flat
 * texture, then stages the text. Text is revealed in one of two modes: by the typewriter
 * component, fed by the TextEffect coroutine, or all at once, with completion timed by _animator
 * in Update. Both modes end in TextEffectDone, which starts TextTypingDone. Close notifies the
 * manager and destroys the window.
 */
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using UniRx.Async;
using UnityEngine;

public class DialogWindow : MonoBehaviour
{
	[SerializeField] private Animator _animator = null;
	[SerializeField] private bool _turnOffTypewriterEffect = false;
	/// <summary>
	/// When true, the _endAnimator object is hidden at Start and is only shown, playing "Next_in",
	/// once the text completes.
	/// </summary>
	[SerializeField] private bool _nextEffect = false;
	[SerializeField] private UILabel _textLabel = null;
	/// <summary>
	/// Holds the full converted text; in typewriter mode it is the source that TextEffect copies
	/// into _textLabel.
	/// </summary>
	[SerializeField] private UILabel _textSizeLabel = null;
	[SerializeField] private TypewriterEffect _typewriter = null;
	[SerializeField] private Animator _endAnimator = null;
	[Header("- Name -")]
	[SerializeField] private UISprite _nameBg = null;
	[SerializeField] private UILabel _nameLabel = null;
	[SerializeField] private UILabel _nameSizeLabel = null;
	[Header("- Profile -")]
	[SerializeField] private GameObject _spineRoot = null;
	[SerializeField] private GameObject _maskObj = null;
	[SerializeField] private GameObject _facebone = null;
	[SerializeField] private Shader _maskShader = null;
	[SerializeField] private UITexture _imageTexture = null;

	private DialogManager _dialogManager = null;
	private CharacterManager _characterManager = null;
	/// <summary>
	/// Set true one frame after the manager is told the text finished; reset to false each time
	/// TextEffect arms the window.
	/// </summary>
	private bool _textFinish = false;
	/// <summary>
	/// Armed by TextEffect and cleared by the first TextEffectDone, so the completion sequence runs
	/// at most once per arming.
	/// </summary>
	private bool _textEffectFlag = false;
	/// <summary>
	/// Set by Close so that completion calls arriving afterwards are ignored.
	/// </summary>
	private bool _close = false;
	private int _characterIdx = 0;
	private DialogType _type = DialogType.Normal;
	private bool _spineFlag = false;
	private GameObject _spineChar = null;
	private SkeletonAnimation _spineAni = null;
	private int _spineLoadCnt = 0;

	private void Start()
	{
		if (_nextEffect == true)
			_endAnimator.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (_turnOffTypewriterEffect == true)
		{
			if (_textFinish == false)
			{
				// Fires once the current state on layer 0 has played through. Because _textFinish
				// only turns true a frame after completion, this can call TextFinish on several
				// frames; the _textEffectFlag check keeps all but the first from doing anything.
				if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
				{
					TextFinish();
				}
			}
		}

		if (_spineFlag == true)
		{
			// LoadSpine parents the model on layer 0, so once _spineFlag is set the layer and the
			// "UI Spine" sorting layer are forced here and re-applied on any frame they have
			// changed.
			if (_spineChar.layer != 5)
			{
				_spineChar.layer = 5;
				_spineChar.GetComponent<MeshRenderer>().sortingLayerName = "UI Spine";
			}
		}
	}

	public void Show(DialogManager root, DialogType type, NovelData data, CharacterManager characterManager)
	{
		// A coroutine runs synchronously up to its first yield. With the typewriter off,
		// TextEffect arms the flags at once. With it on, it waits two frames, by which time the
		// rest of Show has filled _textSizeLabel.
		StartCoroutine(TextEffect());

		_dialogManager = root;

		_type = type;
		_characterManager = characterManager;

		// Notice and Monologue keep whatever name the labels already hold, and Cover shows the
		// novel title. Only the remaining types record _characterIdx and take the name from data.
		switch (type)
		{
			case DialogType.Notice:
				break;
			case DialogType.Monologue:
				break;
			case DialogType.Cover:
				NovelListData novelListData = Singleton<NovelListTable>.Instance.Get(Singleton<NovelLoader>.Instance.GetNovelIndex());
				_nameLabel.text = novelListData.Title;
				break;
			default:
				_characterIdx = data.CharacterIndex;
				_nameLabel.text = data.Name;
				_nameSizeLabel.text = data.Name;
				break;
		}

		// Portrait types: characters with Type up to 3 get a Spine model via coroutine, higher
		// types a texture from the character's asset. Data without a character index falls back to
		// data.Asset. The texture load is not awaited, so it lands after Show returns.
		if (type == DialogType.Profile
		   || type == DialogType.ProfileHeart
		   || type == DialogType.PhoneDown
		   || type == DialogType.PhoneDownHeart
		   || type == DialogType.EventDown
		   || type == DialogType.EventDownHeart)
		{
			if (data.CharacterIndex > 0)
			{
				var charData = Singleton<CharacterTable>.Instance.Get(data.CharacterIndex);
				if (charData != null)
				{
					if (charData.Type <= 3)
					{
						StartCoroutine(LoadSpine(data.CharacterIndex, data));
					}
					else
					{
						LoadProfile(charData.Asset);
					}
				}
			}
			else if (string.IsNullOrEmpty(data.Asset) == false)
			{
				LoadProfile(data.Asset);
			}
		}

		UserNovel user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

		string str = "";

		// For character Type 1 or 2, the name shown is the player's saved last name followed by
		// first name with no separator. For example, "Kim" and "Minji" become "KimMinji". Other
		// types show data.Name.
		if (data.CharacterIndex > 0)
		{
			CharacterData charData = Singleton<CharacterTable>.Instance.Get(data.CharacterIndex);

			if (charData != null)
			{
				if (type != DialogType.Notice && type != DialogType.Monologue)
				{
					if (charData.Type <= 2)
					{
						str = $"{user.GetCharacterLastName(data.CharacterIndex)}{user.GetCharacterFirstName(data.CharacterIndex)}";
						_nameLabel.text = str;
						_nameSizeLabel.text = str;
					}
					else
					{
						str = $"{charData.LastName}{charData.FirstName}";
						_nameLabel.text = data.Name;
						_nameSizeLabel.text = data.Name;
					}
				}
				if (_nameBg != null)
				{
					// On a failed parse, the name background and indicator keep their current
					// colors. Every child of _endAnimator must carry a UISprite, since the result
					// of GetComponent is used directly.
					if (ColorUtility.TryParseHtmlString(charData.DialogColor, out var color))
					{
						_nameBg.color = color;

						for (int i = 0; i < _endAnimator.gameObject.transform.childCount; ++i)
						{
							GameObject obj = _endAnimator.gameObject.transform.GetChild(i).gameObject;
							UISprite uiSprite = obj.GetComponent<UISprite>();
							uiSprite.color = color;
						}
					}
				}
			}
		}

		// Notice dialogs are tinted from the novel's color rather than a character's, and this
		// does not depend on _nameBg.
		if (type == DialogType.Notice)
		{
			NovelListData novelData = Singleton<NovelListTable>.Instance.Get(Singleton<NovelLoader>.Instance.GetNovelIndex());

			if (ColorUtility.TryParseHtmlString(novelData.Color, out var color))
			{
				for (int i = 0; i < _endAnimator.gameObject.transform.childCount; ++i)
				{
					GameObject obj = _endAnimator.gameObject.transform.GetChild(i).gameObject;
					UISprite uiSprite = obj.GetComponent<UISprite>();
					uiSprite.color = color;
				}
			}
		}

		string text = DramaUtil.CharacterNameConversion(user, data.Text);

		// With the typewriter off, both labels get the full text immediately. Otherwise only the
		// size label is filled here, and TextEffect copies it over two frames later.
		if (_turnOffTypewriterEffect == true)
		{
			_textLabel.text = _textSizeLabel.text = text;
		}
		else
		{
			_textSizeLabel.text = text;
			TextShow();
		}
	}

	/// <summary>
	/// Loads and dresses a Spine character under _spineRoot, centers it on its FocusPoint, then
	/// enables the mask. If the loader yields no object, nothing is shown.
	/// </summary>
	private IEnumerator LoadSpine(int idx, NovelData data)
	{
		GameObject spineChar = null;

		yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAnim(idx, (obj) =>
		{
			spineChar = obj;

			spineChar.layer = 0;
			spineChar.transform.SetParent(_spineRoot.transform);
			spineChar.transform.localScale = new Vector3(115f, 115f, 115f);
			// A zero-duration tween, so the Z offset is applied immediately.
			spineChar.transform.DOLocalMoveZ(20.0f, 0.0f);
		}));

		yield return new WaitForEndOfFrame();

		if (spineChar != null)
		{
			_spineAni = spineChar.GetComponent<SkeletonAnimation>();

			UserNovel user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
			var charData = Singleton<CharacterTable>.Instance.Get(idx);
			if (charData != null)
			{
				// Show sends Type 3 here as well; such characters fall to the sub-character dress,
				// while Types 1 and 2 are dressed from the player's data and accessories.
				if (charData.Type < 3)
				{
					DramaSpine.DialogDress(user, idx, _spineAni, _characterManager.GetCharacterAcc());
				}
				else
				{
					DramaSpine.SetSubCharacterDress(_spineAni);
				}
			}

			DramaSpine.DefaultAction(_spineAni);
			// Action values below 10 leave the model in its default action.
			if (data.Action >= 10)
			{
				DramaSpine.DialogCharacterAction(_spineAni, data.Action);
			}
			else
			{
				DramaSpine.DefaultAction(_spineAni);
			}

			yield return new WaitForEndOfFrame();

			// Moves the model so its FocusPoint sits at a fixed spot: the offset is negated and
			// scaled by the same 115 used for localScale, then raised by 180. For example, a
			// FocusPoint at (0.5, 2) gives (-57.5, -50, 0).
			Transform anchorTr = spineChar.transform.Find("FocusPoint");
			if (anchorTr != null)
			{
				Vector3 anchorVec = new Vector3(-anchorTr.localPosition.x * 115.0f,
												-anchorTr.localPosition.y * 115.0f + 180f,
												0f);

				spineChar.transform.localPosition = anchorVec;
			}

			yield return new WaitForEndOfFrame();

			DramaSpine.ChangeShader(_spineAni, true);
			// These are set only after dressing and positioning, so Update does not start forcing
			// the layer until the model is ready.
			_spineFlag = true;
			_spineChar = spineChar;

			_maskObj.SetActive(true);
		}
	}

	/// <summary>
	/// A null texture leaves the previous image in place.
	/// </summary>
	private async UniTask LoadProfile(string asset)
	{
		var texture = await Singleton<NovelLoader>.Instance.LoadDialogCharacterAsync(asset);
		if (texture != null)
			_imageTexture.mainTexture = texture;
	}

	public void TextShow()
	{
		_typewriter.enabled = true;
	}

	public void TextFinish()
	{
		// With the typewriter off this completes directly. Otherwise it asks the typewriter to
		// finish, but only while the text is not yet marked finished.
		if (_turnOffTypewriterEffect == true)
		{
			TextEffectDone();
		}
		else
		{
			if (_textFinish == false)
				_typewriter.Finish();
		}
	}

	public void TextEffectDone()
	{
		if (_textEffectFlag == true && _close == false)
		{
			StartCoroutine(TextTypingDone());

			_textEffectFlag = false;
		}
	}

	/// <summary>
	/// The indicator is activated and a frame passes before "Next_in" is played. The manager is
	/// told next, and _textFinish turns true one frame later.
	/// </summary>
	IEnumerator TextTypingDone()
	{
		if (_nextEffect == true)
		{
			_endAnimator.gameObject.SetActive(true);
			yield return new WaitForEndOfFrame();
			_endAnimator.Play("Next_in");
		}

		if (_dialogManager)
		{
			_dialogManager.OnTextFinish();
		}

		yield return new WaitForEndOfFrame();

		_textFinish = true;
	}

	private IEnumerator TextEffect()
	{
		if (_turnOffTypewriterEffect == true)
		{
			_textFinish = false;
			_textEffectFlag = true;
		}
		else
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			_textLabel.text = _textSizeLabel.text;
			_typewriter.enabled = true;
			_typewriter.ResetToBeginning();

			yield return new WaitForEndOfFrame();

			_textFinish = false;
			_textEffectFlag = true;
		}
	}

	/// <summary>
	/// Casts pos to DialogDecoType.Monologue and sets the size label's pivot; the "Half" variants
	/// all use Center. Values outside the listed cases leave the pivot unchanged, but the position
	/// and text pivot are still reset below.
	/// </summary>
	public void MonologuePosUpdate(int pos)
	{
		var uiWidget = _textSizeLabel.gameObject.GetComponent<UIWidget>();
		if (uiWidget != null)
		{
			switch ((DialogDecoType.Monologue)pos)
			{
				case DialogDecoType.Monologue.Left_Top:
					uiWidget.pivot = UIWidget.Pivot.TopLeft;
					break;
				case DialogDecoType.Monologue.Right_Top:
					uiWidget.pivot = UIWidget.Pivot.TopRight;
					break;
				case DialogDecoType.Monologue.Left_Center:
					uiWidget.pivot = UIWidget.Pivot.Left;
					break;
				case DialogDecoType.Monologue.Center:
					uiWidget.pivot = UIWidget.Pivot.Center;
					break;
				case DialogDecoType.Monologue.Right_Center:
					uiWidget.pivot = UIWidget.Pivot.Right;
					break;
				case DialogDecoType.Monologue.Left_Center_Half:
				case DialogDecoType.Monologue.Right_Center_Half:
					uiWidget.pivot = UIWidget.Pivot.Center;
					break;
				case DialogDecoType.Monologue.Center_Top:
					uiWidget.pivot = UIWidget.Pivot.Top;
					break;
				case DialogDecoType.Monologue.Center_Top_Half:
					uiWidget.pivot = UIWidget.Pivot.Center;
					break;
			}
		}

		_textSizeLabel.gameObject.transform.localPosition = Vector2.zero;

		var textWidget = _textLabel.gameObject.GetComponent<UIWidget>();
		textWidget.pivot = UIWidget.Pivot.Top;
	}

	public int GetIdx()
	{
		return _characterIdx;
	}

	public DialogType GetDialogType()
	{
		return _type;
	}

	public void Close()
	{
		// Set before notifying the manager so any completion call made during or after OnClose
		// does nothing; Destroy itself takes effect at the end of the frame.
		_close = true;

		if (_dialogManager)
			_dialogManager.OnClose();

		Destroy(gameObject);
	}
}
