/*
 * Drives up to three characters on a visual-novel stage. Script commands arriving through
 * CharacterMove bring a character in, move it or take it out. Each command finishes by clearing
 * the busy flag and, outside simulation, calling the viewer scene's TurnEnd. Occupancy lives in
 * the _seat array, where a seat whose _Idx is 0 is empty, and _count mirrors how many seats
 * CharacterActive has filled. Entries and moves may first clear other seats, and _queueCount with
 * the callbacks KickDone, MoveOutDone and OutDone chains those tweens so the next step starts only
 * after the last one ends; in simulation mode positions are set at once and the callbacks run
 * synchronously.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameDBData;
using Spine.Unity;
using DG.Tweening;

public class CharacterManager : MonoBehaviour
{
	[SerializeField]
	private Camera _mainCamera;
	[SerializeField]
	private CameraManager _cameraManager;
	[SerializeField]
	private ViewerScene _viewerScene;
	[SerializeField]
	private BackgroundManager _backgroundManager;
	[SerializeField]
	public GameObject[] _effectPrefabList;
	[SerializeField]
	private Shader _spinShader;
	/// <summary>
	/// Every loop here runs i from 0 to 2, so exactly three seats are expected; a seat counts as
	/// occupied when its _Idx is above 0.
	/// </summary>
	[SerializeField]
	private CharacterSeat[] _seat;
	public GameObject _loadSeatNode;
	[SerializeField]
	private GameObject _accNode;

	/// <summary>
	/// Scales chosen in Start: _outCharScale on entry, _frontCharScale for the focused character,
	/// _rearCharScale for the others.
	/// </summary>
	private Vector3 _outCharScale;
	private Vector3 _frontCharScale;
	private Vector3 _rearCharScale;

	private int _count= 0;		// 캐릭터 몇명인지
	/// <summary>
	/// Pending completion callbacks from kick and out tweens; KickDone and OutDone both decrement
	/// this one shared counter and act only when it reaches zero.
	/// </summary>
	private int _queueCount= 0; // 캐릭터 이동 숫자
	private SkeletonAnimation _accSA= null;

	/// <summary>
	/// Busy flag: set when CharacterMove accepts a command and cleared by InDone, MoveDone, OutDone
	/// or CmdMoveCharacter; while it is set, CharacterMove refuses new commands.
	/// </summary>
	private bool _characterRun= false;
	/// <summary>
	/// _characterIn tells KickDone to start CmdInCharacter once kicks finish; _characterMove tells
	/// MoveOutDone to run CmdMoveCharacter.
	/// </summary>
	private bool _characterIn= false;
	private bool _characterMove= false;
	/// <summary>
	/// The command in progress, read later by coroutines and tween callbacks, so it must stay set
	/// until that command ends.
	/// </summary>
	private NovelData _lastData= null;
	private bool _simulation= false;

	/// <summary>
	/// Which branch effect is open (102, 103, 107 or 110) and whether one is open; BranchEffect
	/// uses both to undo the matching effect.
	/// </summary>
	private int _effectType= 0;
	private bool _branch= false;

	private void Start() {
		// Screen height minus the safe area's height and y offset. Any positive remainder, e.g.
		// 2436 − 2202 − 102 = 132, picks the 85/83 scales, otherwise 88/86; rear stays two units
		// below front.
		float bottomPadding = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
		if (bottomPadding > 0f)
		{
			_outCharScale = new Vector3(85f, 85f, 85f);
			_frontCharScale = new Vector3(85f, 85f, 85f);
			_rearCharScale = new Vector3(83f, 83f, 83f);
		}
		else
		{
			_outCharScale = new Vector3(88,88, 88);
			_frontCharScale = new Vector3(88, 88, 88);
			_rearCharScale = new Vector3(86, 86, 86);
		}
		// Preloads the shared accessory skeleton that every dress call receives as _accSA.
		StartCoroutine(LoadCharacterAcc());
	}

	public bool GetCharacterRun() {
		return _characterRun;
	}

	/// <summary>
	/// Loads only while _accSA is null; CmdInCharacter runs the same load, so whichever callback
	/// lands second destroys its object.
	/// </summary>
	private IEnumerator LoadCharacterAcc() {
		if (_accSA == null) {
			yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAcc((GameObject obj) => {
				// acc node; dropped when the other load (Start's or an entry's) came first
				if (_accSA != null) { Destroy(obj); return; }
				obj.transform.SetParent(_accNode.transform);
				_accSA = obj.GetComponent<SkeletonAnimation>();
			}));
		}
	}

	public SkeletonAnimation GetCharacterAcc() {
		return _accSA;
	}

	public void SetSimulationMode() {
		_simulation = true;
	}

	/// <summary>
	/// Ignores an empty seat; otherwise re-poses all characters with this one in front and moves
	/// the camera toward its face bone over 0.2 s.
	/// </summary>
	public void CameraFocus(int index)
	{
		if (_seat[index]._Idx > 0)
		{
			CharacterFocus(index);
			_cameraManager.CameraMoveCheck(_seat[index]._facebone.transform.position, 0.2f);
		}
	}

	/// <summary>
	/// index is a seat index 0–2, not a character index. The body is taken as the seat's first
	/// child, which CmdInCharacter keeps true by detaching old children before parenting the new
	/// one.
	/// </summary>
	public void CharacterFocus(int index)
	{
		for (int i = 0; i < 3; i++)
		{
			if (_seat[i]._Idx > 0)
			{
				// The focused seat goes to front scale at y −1300, z 1; the others go to rear
				// scale at y −1250, z 2, so they sit behind it. All tweens take 0.3 s.
				if (i == index)
				{
					GameObject characterBody = _seat[i].transform.GetChild(0).gameObject;
					// Flipped characters keep a negative x scale, so x and y are tweened
					// separately instead of with a uniform DOScale.
					if (_seat[i]._flip)
					{
						
  						characterBody.transform.DOScaleX(_frontCharScale.x*-1, 0.3f);
  						characterBody.transform.DOScaleY(_frontCharScale.y, 0.3f);
					} else
					{
						characterBody.transform.DOScale(_frontCharScale.x, 0.3f);
					}
					characterBody.transform.DOLocalMoveY(-1300, 0.3f);
					characterBody.transform.DOLocalMoveZ(1, 0.3f);
				} else
				{
					GameObject characterBody = _seat[i].transform.GetChild(0).gameObject;
					if (_seat[i]._flip)
					{

  						characterBody.transform.DOScaleX(_rearCharScale.x * -1, 0.3f);
  						characterBody.transform.DOScaleY(_rearCharScale.y, 0.3f);
					}
					else
					{
						characterBody.transform.DOScale(_rearCharScale.x, 0.3f);
					}

					characterBody.transform.DOLocalMoveY(-1250, 0.3f);
					characterBody.transform.DOLocalMoveZ(2, 0.3f);
				}
			}
		}
	}
	
	public void CharacterOutFocus(int index)
	{
		
	}
	
	/// <summary>
	/// Returns false only when a command is still running, leaving the caller to resubmit. Every
	/// other path returns true, including errors, which end the turn through InDone. simulation is
	/// stored on each call and replaces any earlier SetSimulationMode.
	/// </summary>
	public bool CharacterMove(NovelData data, bool simulation= false) {
		_simulation = simulation;
		// 캐릭터 아웃이고 all 일경우는 체크 안함.
		if (!(data.Cmd.ToUpper() == "OUT" && data.Param1.ToUpper() == "ALL"))
		{
			// A zero character index is rejected before the busy check and ends the turn without
			// touching _characterRun.
			if (data.CharacterIndex == 0) {
				Debug.LogError("CharacterIdx 가 0 이 입력 되었습니다.");
				if (!_simulation) _viewerScene.TurnEnd();
				return true;
			}
		}
		if (_characterRun) return false;
		_lastData = data;
		_characterRun = true;

		switch (_lastData.Cmd.ToUpper()) {
			case "IN":
			case "INBASIC":
			case "INSPECIAL":
				// IN applies only to a character not already seated. When KickCharacterPos returns
				// true it has started clearing seats, and KickDone starts the entry after the last
				// kick; otherwise the entry starts now.
				if (GetIndex(_lastData.CharacterIndex) == -1) {
					_characterIn = true;
					switch (_lastData.Param1.ToUpper()) {
						case "LEFT":
							if (!KickCharacterPos(SeatPosition.Left)) {
								StartCoroutine(CmdInCharacter());
							}
							break;
						case "RIGHT":
							if (!KickCharacterPos(SeatPosition.Right)) {
								StartCoroutine(CmdInCharacter());
							}
							break;
						case "CENTER":
							if (!KickCharacterPos(SeatPosition.Center)) {
								StartCoroutine(CmdInCharacter());
							}
							break;
						default:
							Debug.LogWarning("Index = " + data.Index);
							Debug.LogError("CharacterMove() In.Param1 에러 : data.Param1 = " + _lastData.Param1);
							InDone();
							break;
					}
				} else {
					Debug.LogWarning("Index = " + data.Index);
					Debug.LogError("CharacterMove() 이미 화면에 있는 캐릭터에 대해 In 명령.");
					InDone();
				}
				break;
			case "MOVE":
				int moveIndex= GetIndex(data.CharacterIndex);
				// Same pattern as IN: if MoveCharacterPos starts removing another character,
				// MoveOutDone runs CmdMoveCharacter after that slide; otherwise the move runs at
				// once.
				if (moveIndex >= 0) {
					_characterMove = true;
					switch (_lastData.Param1.ToUpper()) {
						case "LEFT":
							if (!MoveCharacterPos(data.CharacterIndex, SeatPosition.Left)) {
								CmdMoveCharacter();
							}
							break;
						case "RIGHT":
							if (!MoveCharacterPos(data.CharacterIndex, SeatPosition.Right)) {
								CmdMoveCharacter();
							}
							break;
						case "CENTER":
							if (!MoveCharacterPos(data.CharacterIndex, SeatPosition.Center)) {
								CmdMoveCharacter();
							}
							break;
						default:
							Debug.LogWarning("Index = " + data.Index);
							Debug.LogError("CharacterMove() 잘못된 Move 명령. : _lastData.Param1 = " + data.CharacterIndex);
							InDone();
							break;
					}
				} else {
					Debug.LogWarning("Index = " + data.Index);
					Debug.LogError("CharacterMove() 화면에 없는 캐릭터에 대해 Move 명령. : data.CharacterIdx = " + data.CharacterIndex);
					InDone();
				}
				break;
			case "OUT":
				// With no seated characters an OUT only logs and ends the turn, which also covers
				// OUT ALL on an empty stage.
				if (_count > 0) {
					switch (_lastData.Param1.ToUpper()) {
						case "IDX":
							int outIndex= GetIndex(data.CharacterIndex);
							if (outIndex >= 0) {
								OutCharacterIndex(outIndex);
							} else {
								Debug.LogWarning("Index = " + data.Index);
								Debug.LogError("CharacterMove() 화면에 없는 캐릭터에 대해 Out 명령. : data.CharacterIdx = " + data.CharacterIndex);
								InDone();
							}
							break;
						case "ALL":
							// Each occupied seat adds one to _queueCount, so OutDone ends the
							// command only after the last exit tween finishes.
							for (int i = 0; i < 3; i++) {
								if (_seat[i]._Idx > 0)
									OutCharacterIndex(i);
							}
							break;
						default:
							Debug.LogWarning("Index = " + data.Index);
							Debug.LogError("CharacterMove() 잘못된 Out 명령. : _lastData.Param1 = " + data.CharacterIndex);
							InDone();
							break;
					}
				} else {
					Debug.LogWarning("Index = " + data.Index);
					Debug.LogError("CharacterMove() 화면에 캐릭터가 없는데 Out 명령");
					InDone();
				}
				break;
			default:
				Debug.LogWarning("Index = " + data.Index);
				Debug.LogError("CharacterMove() 없는 명령 입니다. : data.Cmd = " + data.Cmd);
				InDone();
				break;
		}
		return true;
	}

	/// <summary>
	/// SCHEDULE and MIX are accepted but do nothing here; any other command only logs an error.
	/// </summary>
	public void CharacterRun(NovelData data) {
		switch (data.Cmd.ToUpper()) {
			case "SCHEDULE":
				break;
			case "MIX":
				break;
			default:
				Debug.LogError("CharacterRun() 없는 명령 입니다.");
				break;
		}
	}

	/// <summary>
	/// Runs the entry for _lastData once any kicks are done. bLoadFail stays true if the loader
	/// never invokes its callback, and in that case the command is ended below through InDone.
	/// </summary>
	private IEnumerator CmdInCharacter() 
	{
		if (_accSA == null) {
			yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAcc((GameObject obj) => {
				// acc node; dropped when the other load (Start's or an entry's) came first
				if (_accSA != null) { Destroy(obj); return; }
				obj.transform.SetParent(_accNode.transform);
				_accSA = obj.GetComponent<SkeletonAnimation>();
			}));
		}
		bool bLoadFail = true;
		yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAnim(_lastData.CharacterIndex, (GameObject obj) => {
			bLoadFail = false;
			_characterIn = false;
			_cameraManager.SetBlur(true);

			// 비어있는 시트위치를 찾는다.
			for (int i = 0; i < 3; i++) {
				// Only the first empty seat is used; the i = 3 at the end of this block stops the
				// search.
				if (_seat[i]._Idx == 0) {
					if(_seat[i].transform.childCount > 0)
					{
						// Leftover children are detached before Destroy, since Destroy is deferred
						// to the end of the frame. Detaching lets the new body become child 0,
						// which CharacterFocus relies on.
						for(int j= _seat[i].transform.childCount-1; j >=0; j--)
						{
							GameObject targetObject= _seat[i].transform.GetChild(j).gameObject;
							targetObject.transform.parent= null;
							Destroy(targetObject);
						}
					}
					obj.layer = 8;
					obj.transform.SetParent(_seat[i].transform);
					_seat[i]._load = true;
					// Starts at y −1300 with the entry scale; only the seat's x is animated below.
					obj.transform.localPosition = new Vector3(0,-1300);
					
					// The FLIP marker comes from MsgBox; the stored _flip keeps later focus tweens
					// mirrored.
					if (_lastData.MsgBox.ToUpper() == "FLIP")
					{
						_seat[i]._flip = true;
						obj.transform.localScale = new Vector3(_outCharScale.x*-1, _outCharScale.y);
					}
					else
					{
						_seat[i]._flip = false;
						obj.transform.localScale = new Vector3(_outCharScale.x, _outCharScale.y);
					}

					obj.GetComponent<MeshRenderer>().sortingOrder = 5;

					// _skeletonAnimation must be assigned before RunCharacterAction, which reads
					// it from the seat.
					var skeletonAnimation = _seat[i]._skeletonAnimation = obj.GetComponent<SkeletonAnimation>();
					// Values of 10 or more are packed action/emotion codes (see
					// RunCharacterAction(int, int)); smaller values fall back to Base with Nor.
					if (_lastData.Action >= 10) {
						RunCharacterAction(i, _lastData.Action);
					} else {
						RunCharacterAction(i, CharacterAction.Base, CharacterEmotion.Nor);
					}

					// Load Dress
					CharacterActive(i, _lastData.CharacterIndex, true);
					UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
					var cdata = Singleton<CharacterTable>.Instance.Get(_lastData.CharacterIndex);
					if (cdata != null) {
						// Types below 3 get dresses. IN uses the user's saved novel state. INBASIC
						// and INSPECIAL parse Asset as a dress number and fall back to the saved
						// state when it is not an integer. Other types get the sub-character
						// dress.
						if (cdata.Type < 3) {
							switch (_lastData.Cmd.ToUpper()) {
								case "IN":
									DramaSpine.UpdateDress(novel, _lastData.CharacterIndex, skeletonAnimation, _accSA);
									break;
								case "INBASIC":
									if (int.TryParse(_lastData.Asset, out int inBasicDress)) {
										DramaSpine.BasicAddDress(cdata, _lastData.CharacterIndex, inBasicDress, skeletonAnimation, _accSA);
									} else {
										Debug.LogError("Param2 가 숫자가 아니여서 소설 데이터 캐릭터를 추가하였습니다.");
										DramaSpine.UpdateDress(novel, _lastData.CharacterIndex, skeletonAnimation, _accSA);
									}
									break;
								case "INSPECIAL":
									if (int.TryParse(_lastData.Asset, out int inSpecialDress)) {
										DramaSpine.ShopDress(novel, _lastData.CharacterIndex, inSpecialDress, skeletonAnimation, _accSA);
									} else {
										Debug.LogError("Param2 가 숫자가 아니여서 소설 데이터 캐릭터를 추가하였습니다.");
										DramaSpine.UpdateDress(novel, _lastData.CharacterIndex, skeletonAnimation, _accSA);
									}
									break;
							}
						} else {
							DramaSpine.SetSubCharacterDress(skeletonAnimation);
						}
					}

					if (skeletonAnimation != null && skeletonAnimation.skeleton != null) {
						// 캐릭터가 반전될 경우 제스쳐(말풍선) 위치를 잡아줄 페이스본 셋업
						_seat[i]._facebone = new GameObject().AddComponent<BoneFollower>().gameObject;
						_seat[i]._facebone.transform.SetParent(_seat[i].transform);
						_seat[i]._facebone.name = "face bone";
						BoneFollower bf = _seat[i]._facebone.GetComponent<BoneFollower>();
						bf.SkeletonRenderer = skeletonAnimation;
						// 캐릭터 리소스 얼굴 본 이름 확인
						if (skeletonAnimation.skeleton.FindBone("face") != null) {
							bf.SetBone("face");
						} else {
							Debug.LogError("캐릭터에 face본이 누락되었거나 잘못되었습니다. 확인해 주세요.");
						}
					}
					DramaSpine.ChangeShader(skeletonAnimation, false);

					// 화면 이동
					switch (_lastData.Param1.ToUpper()) {
						case "LEFT":
							_seat[i]._position = SeatPosition.Left;
							// Simulation sets the final x directly and ends the command
							// synchronously.
							if (_simulation) {
								_seat[i].gameObject.transform.localPosition = new Vector3(-180f, 0, 1);
								InDone();
							} else {
								// FADE places the character at its resting x at once and fades it
								// in, so the 0.2 s tween to the same x only delays InDone. Without
								// FADE it slides in from x ±1000 over 1 s.
								if (_lastData.Param2.ToUpper() == "FADE") {
									_seat[i].gameObject.transform.localPosition = new Vector3(-180f, 0, 1);
									StartCoroutine(_seat[i].CharacterFadeIn(0.1f));
									_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.2f).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
								else {
									_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
									_seat[i].gameObject.transform.DOLocalMoveX(-180, 1).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
							}
							break;
						case "RIGHT":
							_seat[i]._position = SeatPosition.Right;
							if (_simulation) {
								_seat[i].gameObject.transform.localPosition = new Vector3(180, 0, 1);
								InDone();
							} else {
								if (_lastData.Param2.ToUpper() == "FADE") {
									_seat[i].gameObject.transform.localPosition = new Vector3(180, 0, 1);
									StartCoroutine(_seat[i].CharacterFadeIn(0.1f));
									_seat[i].gameObject.transform.DOLocalMoveX(180, 0.2f).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
								else {
									_seat[i].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
									_seat[i].gameObject.transform.DOLocalMoveX(180, 1).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
							}
							break;
						case "CENTER":
							_seat[i]._position = SeatPosition.Center;
							if (_simulation) {
								_seat[i].gameObject.transform.localPosition = new Vector3(0, 0, 1);
								InDone();
							} else {
								if (_lastData.Param2.ToUpper() == "FADE") {
									_seat[i].gameObject.transform.localPosition = new Vector3(0, 0, 1);
									StartCoroutine(_seat[i].CharacterFadeIn(0.1f));
									_seat[i].gameObject.transform.DOLocalMoveX(0, 0.2f).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
								else {
									// Center entries slide in from the left side.
									_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
									_seat[i].gameObject.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutCubic).OnComplete(InDone);
								}
							}
							break;
					}
					i = 3;
				}
			}
		}));
		if (bLoadFail) {
			Debug.LogError("캐릭터 로드에 실패했습니다. character idx = " + _lastData.CharacterIndex);
			InDone();
		}
		yield return null;
	}

	/// <summary>
	/// Ends an IN, or any command rejected inside CharacterMove: clears the busy flag and, outside
	/// simulation, lets the viewer advance.
	/// </summary>
	private void InDone() {
		_characterRun = false;
		if (!_simulation) _viewerScene.TurnEnd();
	}

	/// <summary>
	/// Clears space for an entry at pos and returns whether any tween was queued. Left removes the
	/// Left character and shifts Center to Right, Right mirrors that, and Center removes everyone.
	/// E.g. with Left and Center seated, an IN to LEFT fades out Left, slides Center to 180 as
	/// Right, and leaves _queueCount at 2.
	/// </summary>
	private bool KickCharacterPos(SeatPosition pos) {
		if (_count < 1) {
			return false;
		}
		switch (pos) {
			case SeatPosition.Left:
				for (int i = 0; i < 3; i++) {
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Left) {
						CharacterActive(i, 0, false);
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						} else {
							// Tweening to −180, the Left resting x, holds it in place for a third
							// of a second while CharacterActive's fade-out plays; simulation puts
							// it offscreen instead.
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.33333334f).OnComplete(KickDone);
						}

						_queueCount++;
					}
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
						_seat[i]._position = SeatPosition.Right;
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(180, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.5f).SetEase(Ease.InOutCubic).OnComplete(KickDone);
						}
						_queueCount++;
					}
				}
				break;
			case SeatPosition.Right:
				for (int i = 0; i < 3; i++) {
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Right) {
						CharacterActive(i, 0, false);
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.33333334f).OnComplete(KickDone);
						}
						_queueCount++;
					}
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
						_seat[i]._position = SeatPosition.Left;
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-180, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.5f).SetEase(Ease.InOutCubic).OnComplete(KickDone);
						}
						_queueCount++;
					}
				}
				break;
			case SeatPosition.Center:
				for (int i = 0; i < 3; i++) {
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Left) {
						CharacterActive(i, 0, false);
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.33333334f).OnComplete(KickDone);
						}
						_queueCount++;
					}
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Right) {
						CharacterActive(i, 0, false);
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.33333334f).OnComplete(KickDone);
						}
						_queueCount++;
					}
					if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
						CharacterActive(i, 0, false);
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(0, 0.33333334f).OnComplete(KickDone);
						}
						_queueCount++;
					}
				}
				break;
		}
		// In simulation KickDone is called once per queued kick; the loop copies the count first,
		// so the last call reaches zero and starts the entry.
		if (_queueCount > 0) {
			if (_simulation) {
				for (int i = _queueCount; i > 0; i--) KickDone();
			}
			return true;
		} else {
			return false;
		}
	}

	private void KickDone() {
		_queueCount--;
		// Only the final completion starts the entry, and only while an IN is pending.
		if (_queueCount <= 0 && _characterIn) StartCoroutine(CmdInCharacter());
	}

	/// <summary>
	/// Finishes a MOVE: sets the moving seat's position and tweens it to x −180, 0 or 180 over 0.5
	/// s, then MoveDone ends the turn. If the current command is not MOVE, it only clears the busy
	/// flag, without TurnEnd.
	/// </summary>
	private void CmdMoveCharacter() {
		_characterMove = false;
		if (_lastData.Cmd.ToUpper() != "MOVE") {
			_characterRun = false;
			return;
		}
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx == _lastData.CharacterIndex) {
				switch (_lastData.Param1.ToUpper()) {
					case "LEFT":
						_seat[i]._position = SeatPosition.Left;
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-180, 0, 1);
							MoveDone();
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.5f).SetEase(Ease.InOutCubic).OnComplete(MoveDone);
						}
						break;
					case "RIGHT":
						_seat[i]._position = SeatPosition.Right;
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(180, 0, 1);
							MoveDone();
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.5f).SetEase(Ease.InOutCubic).OnComplete(MoveDone);
						}
						break;
					case "CENTER":
						_seat[i]._position = SeatPosition.Center;
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(0, 0, 1);
							MoveDone();
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InOutCubic).OnComplete(MoveDone);
						}
						break;
				}
				break;
			}
		}
	}
	
	private void MoveDone() {
		_characterRun = false;
		if (!_simulation) _viewerScene.TurnEnd();
	}

	/// <summary>
	/// With fewer than two seated characters nothing has to make room. Otherwise the first other
	/// occupied seat in index order is removed, whatever its position, and the method returns right
	/// after starting that exit; MoveOutDone then continues the move.
	/// </summary>
	private bool MoveCharacterPos(int Idx, SeatPosition pos) {
		if (_count < 2) 
			return false;
		
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx == Idx)
				continue;
			else {
				if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Left) {
					CharacterActive(i, 0, false);
					if (_simulation) {
						_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						MoveOutDone();
					} else {
						_seat[i].gameObject.transform.DOLocalMoveX(-1000, 0.5f).OnComplete(MoveOutDone);
					}
					return true;
				}
				if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Right) {
					CharacterActive(i, 0, false);
					if (_simulation) {
						_seat[i].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
						MoveOutDone();
					} else {
						_seat[i].gameObject.transform.DOLocalMoveX(1000, 0.5f).OnComplete(MoveOutDone);
					}
					return true;
				}
				if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
					CharacterActive(i, 0, false);
					if (_simulation) {
						_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						MoveOutDone();
					} else {
						_seat[i].gameObject.transform.DOLocalMoveX(-1000, 0.5f).OnComplete(MoveOutDone);
					}
					return true;
				}
			}
		}
		return false;
	}

	private void MoveOutDone() {
		// Runs the move only while a MOVE is pending.
		if (_characterMove) CmdMoveCharacter();
	}

	/// <summary>
	/// index is a seat index. The seat is released first and then tweened: FADE holds it at its
	/// resting x for a third of a second while it fades, otherwise it slides to x ±1000 over 0.5 s.
	/// </summary>
	private void OutCharacterIndex(int index) {
		bool fadeOut = false;
		if (_lastData.Cmd.ToUpper() == "OUT")
			fadeOut = true;
		if (_seat[index]._Idx > 0) {
			CharacterActive(index, 0, false);
			switch (_seat[index]._position) {
				case SeatPosition.Left:
					// In simulation OutDone runs before the _queueCount increment below. The
					// counter drops by one, the command ends at once, and the increment brings the
					// counter back, so each seat nets zero.
					if (_simulation) {
						_seat[index].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						OutDone();
					} else {
						if (fadeOut && _lastData.Param2.ToUpper() == "FADE") {
							_seat[index].gameObject.transform.DOLocalMoveX(-180, 0.33333334f).OnComplete(OutDone);
						}
						else {
							_seat[index].gameObject.transform.DOLocalMoveX(-1000, 0.5f).OnComplete(OutDone);
						}
					}
					break;
				case SeatPosition.Right:
					if (_simulation) {
						_seat[index].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
						OutDone();
					} else {
						if (fadeOut && _lastData.Param2.ToUpper() == "FADE") {
							_seat[index].gameObject.transform.DOLocalMoveX(180, 0.33333334f).OnComplete(OutDone);
						}
						else {
							_seat[index].gameObject.transform.DOLocalMoveX(1000, 0.5f).OnComplete(OutDone);
						}
					}
					break;
				case SeatPosition.Center:
					if (_simulation) {
						_seat[index].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						OutDone();
					} else {
						if (fadeOut && _lastData.Param2.ToUpper() == "FADE") {
							_seat[index].gameObject.transform.DOLocalMoveX(0, 0.33333334f).OnComplete(OutDone);
						}
						else {
							_seat[index].gameObject.transform.DOLocalMoveX(-1000, 0.5f).OnComplete(OutDone);
						}
					}
					break;
			}
			_queueCount++;
		}
	}

	/// <summary>
	/// Called once per exit, and only the last call ends the command. Blur is turned off only when
	/// the stage is empty, so an OUT IDX that leaves others seated keeps it on.
	/// </summary>
	private void OutDone() {
		_queueCount--;
		if (_queueCount > 0) return;
		if (_count == 0) _cameraManager.SetBlur(false);
		_characterRun = false;
		if (!_simulation) _viewerScene.TurnEnd();
	}

	/// <summary>
	/// Hides every seated character without callbacks. It leaves _characterRun and _queueCount
	/// alone, never calls TurnEnd, and always turns blur off.
	/// </summary>
	public void OutAll() {
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx > 0) {
				CharacterActive(i, 0, false);
				switch (_seat[i]._position) {
					case SeatPosition.Left:
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.33333334f);
						}
						break;
					case SeatPosition.Right:
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.33333334f);
						}
						break;
					case SeatPosition.Center:
						if (_simulation) {
							_seat[i].gameObject.transform.localPosition = new Vector3(-1000, 0, 1);
						} else {
							_seat[i].gameObject.transform.DOLocalMoveX(0, 0.33333334f);
						}
						break;
				}
			}
		}
		_cameraManager.SetBlur(false);
	}

	/// <summary>
	/// The only place _count changes. With set true, an empty seat takes character Idx. Otherwise
	/// an occupied seat is released: its tweens are killed, its fade-out starts and its z is pushed
	/// to 5. A seat already in the requested state is left unchanged.
	/// </summary>
	private void CharacterActive(int index, int Idx, bool set) {
		if (set) {
			if (_seat[index]._Idx == 0) {
				_seat[index].ResetFadeValue();
				_seat[index]._Idx = Idx;
				_count++;
			}
		} else {
			if (_seat[index]._Idx > 0) {
				// Stops tweens still running on the body, such as CharacterFocus's scale and move,
				// before the fade-out and z change.
				_seat[index]._skeletonAnimation.gameObject.transform.DOKill();
				
				StartCoroutine(_seat[index].CharacterFadeOut(0.2f));
				_seat[index]._skeletonAnimation.gameObject.transform.DOLocalMoveZ(5, 0f);
				
				_seat[index].Init();
				_count--;
			}
		}
	}

	/// <summary>
	/// Maps a character index to its seat 0–2, or −1 when it is not seated; 0 and negatives return
	/// −1 because 0 marks an empty seat.
	/// </summary>
	public int GetIndex(int Idx) {
		if (Idx <= 0) return -1;
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx == Idx) return i;
		}
		return -1;
	}
	
	public SeatPosition GetSeatPosition(int index) {
		return _seat[index]._position;
	}

	/// <summary>
	/// Seat index of the occupied seat at pos, or −1.
	/// </summary>
	private int GetPositionIndex(SeatPosition pos) {
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx > 0 && _seat[i]._position == pos)
				return i;
		}
		return -1;
	}

	public Vector2 GetCharacterPosition(int index) {
		return _seat[index].transform.position;
	}
	
	public Vector2 GetCharacterFacePosition(int index) {
		return _seat[index]._facebone.transform.position;
	}
	
	public int GetSeatCount() {
		return _count;
	}

	/// <summary>
	/// Opening 102 adds the first effect prefab to each occupied seat on layer 8. Opening 103, 107
	/// or 110 slides characters offscreen, Left and Center to −1000 and Right to 1000; other types
	/// change nothing. Only one effect can be open at a time. Closing 102 only clears the flags,
	/// while closing the others slides characters back to −180, 0 or 180.
	/// </summary>
	public void BranchEffect(bool open, int type) {
		if (open) {
			if (_branch == false) {
				if (type == 102) {  // 중요 분기
					for (int i = 0; i < 3; i++) {
						if (_seat[i]._Idx > 0) {
							_seat[i]._effect = NGUITools.AddChild(_seat[i].gameObject, _effectPrefabList[0]);
							_seat[i]._effect.layer = 8;
							NGUITools.SetChildLayer(_seat[i]._effect.transform, 8);
							_seat[i]._effectAnimator = _seat[i]._effect.GetComponent<Animator>();
						}
					}
					_branch = true;
					_effectType = type;
				} else if (type == 103 || type == 107 || type == 110) {  // 특수, 주간, 신비 분기
					for (int i = 0; i < 3; i++) {
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Left) {
							_seat[i].gameObject.transform.DOLocalMoveX(-1000, 0.5f);
						}
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Right) {
							_seat[i].gameObject.transform.DOLocalMoveX(1000, 0.5f);
						}
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
							_seat[i].gameObject.transform.DOLocalMoveX(-1000, 0.5f);
						}
					}
					_branch = true;
					_effectType = type;
				}
			}
		} else {
			if (_branch == true) {
				if (_effectType == 102) {
					_branch = false;
					_effectType = 0;
				} else if (_effectType == 103 || _effectType == 107 || _effectType == 110) {
					for (int i = 0; i < 3; i++) {
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Left) {
							_seat[i].gameObject.transform.DOLocalMoveX(-180, 0.5f);
						}
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Right) {
							_seat[i].gameObject.transform.DOLocalMoveX(180, 0.5f);
						}
						if (_seat[i]._Idx > 0 && _seat[i]._position == SeatPosition.Center) {
							_seat[i].gameObject.transform.DOLocalMoveX(0, 0.5f);
						}
					}
					_branch = false;
					_effectType = 0;
				}
			}
		}
	}

	/// <summary>
	/// Acts only while a 102 branch is open, playing the select or deselect exit animation on each
	/// seated effect according to paid.
	/// </summary>
	public void BranchBtnEffect(bool paid) {
		if (_branch == true && _effectType == 102) {
			for (int i = 0; i < 3; i++) {
				if (_seat[i]._Idx > 0) {
					if (paid) {
						_seat[i]._effectAnimator.Play("Effect_ImportantBranch_001_select_out");
					} else {
						_seat[i]._effectAnimator.Play("Effect_ImportantBranch_001_deselect_out");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Re-applies the shader change with false to every seated character.
	/// </summary>
	public void ScreenCharacterMask(){
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx > 0) {
				DramaSpine.ChangeShader(_seat[i]._skeletonAnimation, false);
			}
		}
	}

	/// <summary>
	/// Passes the seat's previous action so DramaSpine can go from it to the new one, then records
	/// the new action.
	/// </summary>
	public void RunCharacterAction(int index, CharacterAction action, CharacterEmotion emotion) {
		DramaSpine.RunCharacterAction(_seat[index]._skeletonAnimation, _seat[index]._action, action, emotion);
		_seat[index]._action = action;
	}

	/// <summary>
	/// nextAct packs the action in the tens and the emotion in the units: 23 gives action 2 with
	/// emotion 3.
	/// </summary>
	public void RunCharacterAction(int index, int nextAct) {
		int act= nextAct / 10;
		int emotion= nextAct % 10;
		DramaSpine.RunCharacterAction(_seat[index]._skeletonAnimation, _seat[index]._action, (CharacterAction)act, (CharacterEmotion)emotion);
		_seat[index]._action = (CharacterAction)act;
	}

	/// <summary>
	/// Re-applies the saved novel dress to the seat holding character idx, if any.
	/// </summary>
	public void UpdateCharacterDress(int idx) {
		for (int i = 0; i < 3; i++) {
			if (_seat[i]._Idx == idx) {
				UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
				DramaSpine.UpdateDress(novel, _seat[i]._Idx, _seat[i]._skeletonAnimation, _accSA);
			}
		}
	}
}
