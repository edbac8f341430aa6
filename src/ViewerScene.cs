/*
 * Plays a novel episode row by row from NovelTable, starting from the episode and line stored in
 * the user's saved progress. Start calls ResourcesLoad, which loads the tables and preloads every
 * asset the episode's rows name while it moves a progress bar. Play then begins either at the
 * episode's first row or after LoadEnvironment has rebuilt the background, music and camera state
 * up to a saved line. Once _play and _autoInput are set, Update calls NextContent about every 0.1
 * seconds, and each row's Type chooses dialog, branch, event, sound, camera or episode-end
 * handling, with NextIndex moving _index and reporting the read line from time to time. Branch and
 * event prefabs return control through SelectBranch, TurnEnd, EventReadLine and EndEpisode, and
 * the child counts of _branchRoot and _eventRoot keep one already on screen from being created
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Video;
using UniRx.Async;

public class ViewerScene : MonoBehaviour
{
	[SerializeField] private CameraManager _cameraManager;
	[SerializeField] private CharacterManager _characterManager;
	[SerializeField] private DialogManager _dialogManager;
	[SerializeField] private BackgroundManager _backgroundManager;
	[SerializeField] private GameObject _effectNode;
	[SerializeField] private GameObject _loadingNode;
	[SerializeField] private GameObject _loadingBgNode;
	[SerializeField] private GameObject _loveEffectPrefab;
	/// <summary>
	/// The user's progress record for the loaded novel, fetched in ResourcesLoad; it supplies the
	/// saved episode and line, the secret-episode marker, saved branch choices, names and love
	/// values.
	/// </summary>
	private UserNovel _userNovel;
	/// <summary>
	/// Set once the starting row is known; ResourcesLoad waits on it after starting
	/// LoadEnvironment.
	/// </summary>
	private bool _start = false;
	/// <summary>
	/// Gates Update, NextTouch, BackTouch and JumpBtn. It is false while a jump rebuilds the scene
	/// or an episode is ending, and JumpResourcesLoad waits for LoadEnvironment to set it back.
	/// </summary>
	private bool _play = false;
	/// <summary>
	/// Frame time added up while auto input is on; NextContent runs and this resets once it passes
	/// 0.1 seconds.
	/// </summary>
	private float _autoInputTime = 0.0f;
	private bool _autoInput = false;
	/// <summary>
	/// Set when a COVER dialog is shown and cleared by NextTouch, so that CoverDialogDone advances
	/// only if the player has not already tapped.
	/// </summary>
	private bool _coverNext = false;
	/// <summary>
	/// The row that a save reports: NextIndex stores the row just handled here before _index moves
	/// on.
	/// </summary>
	private int _saveIndex = 0;
	/// <summary>
	/// Current NovelTable row index; ResourcesLoad or LoadEnvironment replaces the initial 1 before
	/// play starts.
	/// </summary>
	private int _index = 1;
	/// <summary>
	/// Seconds since the last mouse press or save check; more than 5 of them force a save in
	/// Update.
	/// </summary>
	private float _touchTime = 0.0f;
	/// <summary>
	/// Last row sent through UserManager.ReadLine; a forced save is skipped when _saveIndex still
	/// equals it.
	/// </summary>
	private int _lastSendIndex = 0;
	/// <summary>
	/// Calls to SaveLineCheck since the last send; unforced checks send on the 15th.
	/// </summary>
	private int _touchCnt = 0;
	/// <summary>
	/// Set when EndEpisodeEffect starts. It blocks saves and a second episode end, and makes
	/// BackTouch fade out instead of saving.
	/// </summary>
	private bool _endEpisode = false;
	[SerializeField] private GameObject _popupNode;
	[SerializeField] private GameObject _episodeEndPopupPrefab;

	[SerializeField] private NovelLoadingPanel _novelLoadingPanel;

	/// <summary>
	/// _preloadTasksCount is the number of unique assets found while scanning rows, and
	/// _preloadReadyTasksCount counts finished loads. This flag turns on only after the scan, so
	/// progress is never shown against a partial total.
	/// </summary>
	private bool _readyLoading = false;
	private int _preloadTasksCount = 0;
	private int _preloadReadyTasksCount = 0;
	/// <summary>
	/// Used as a set of character indexes (key and value are the same) to load during preload; it
	/// is not cleared in this class.
	/// </summary>
	private Dictionary<int, int> _characterList = new Dictionary<int, int>();
    /// <summary>
    /// Event and popup asset names mapped to their row type and used as sets; UnloadGameEvent
    /// unloads each of them and then clears both.
    /// </summary>
    private Dictionary<string, int> _eventList = new Dictionary<string, int>();
    private Dictionary<string, int> _popupEventList = new Dictionary<string, int>();

    //NOTE-- 예외 조건때문에 추가 됨 (캐릭터 호감도 체크용)
    private Dictionary<int, int> _characterLoveSnapshot = new Dictionary<int, int>();  

	[Header("- Branch -")]
	[SerializeField] private GameObject _branchRoot;
	/// <summary>
	/// Indexed by branch type in NextContent: 0 for 101, 1 for 110, 2 for 105, 3 for 107, 4 for
	/// 103, 5 for 108, 6 for 102, 7 for 109, 8 for 111, so it needs at least nine entries.
	/// </summary>
	[SerializeField] private GameObject[] _branchPrefabList;

	[Header("- Event -")]
	[SerializeField] private GameObject _eventRoot;
	/// <summary>
	/// Indexed by event command: 0 EVENT, 1 SMS, 2 MONOLOGUE, 3 POPUPIMAGE, 4 PHONE.
	/// </summary>
	[SerializeField] private GameObject[] _eventPrefabList;
	/// <summary>
	/// Name-entry prefab for type 908 rows; it is placed under _branchRoot, so it counts as an open
	/// branch while shown.
	/// </summary>
	[SerializeField] private GameObject _eventNameInput;

	[Header("- Debug -")]
	[SerializeField] private GameObject _debugPanel;
	[SerializeField] private GameObject _touchGuide;
	[SerializeField] private UILabel _debugLabel;
	[SerializeField] private UILabel _debugEpisodeLabel;
	/// <summary>
	/// Episode the debug panel would move to; DebugBtn sets it, the left and right buttons step it,
	/// and DebugNextEpisode uses it.
	/// </summary>
	private int _debugEpisodeNum = 0;
	[SerializeField] private UILabel _jumpNumLabel;
	[SerializeField] private GameObject _jumpBtn;
	[SerializeField] private UILabel _serverLabel;

	// Use this for initialization
	void Start ()
	{
		// The loading panel starts at 0% before any async work. ResourcesLoad is not awaited, so
		// Start returns at its first pending await and the loading continues over later frames.
		_novelLoadingPanel.gameObject.SetActive(true);
		_novelLoadingPanel.ViewerSceneWait();
		_novelLoadingPanel.SetProgress(0);

		ResourcesLoad();

		TouchEffect.SetParent(_effectNode);

		PopupManager.Instance.SetDefaultNetworkHandler(_effectNode);
    }

	/// <summary>
	/// Chooses where to start. A nonzero LastReadSecretEpisode wins; otherwise ReadEpisode is used,
	/// with 0 treated as episode 1. Examples: ReadEpisode 0 records episode 1 and starts at its
	/// first row; ReadEpisode 1 with ReadLine 0 starts at the first row and forces a save;
	/// ReadEpisode 3 with ReadLine 250 lets LoadEnvironment rebuild state up to row 250. If the
	/// tables fail to load, it exits through BackTouch.
	/// </summary>
	async UniTask ResourcesLoad()
	{
        //viewerscene 용 bundle pathtable 로드 
        await ResourceLoader.InitAssetBundleAsync();

		bool isSuccess = await NovelLoader.Instance.LoadTables();
		if (isSuccess)
		{
            //viewerscene에서 바로 소설 로딩을 함
            await NovelLoader.Instance.PreloadForViewerScene();

            _userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex(), true);
			Debug.Log("userNovel = " + JsonConvert.SerializeObject(_userNovel));



			// The same episode choice as below is made here to title the menu and to give the
			// loading panel its episode.
			EpisodeData targetEpisode;
            if (_userNovel.LastReadSecretEpisode > 0)
            {
                targetEpisode = EpisodeTable.Instance.Get(_userNovel.LastReadSecretEpisode);
            }
            else
            {
                if (_userNovel.ReadEpisode == 0)
                {
                    targetEpisode = EpisodeTable.Instance.Get(1);
                }
                else
                {
                    targetEpisode = EpisodeTable.Instance.Get(_userNovel.ReadEpisode);
                }
            }
			if(targetEpisode != null)
			{
				GameObject menu = GameObject.Find("Panel_Menu");
				if(menu != null)
				{
					GameMenu gamemenu = menu.GetComponent<GameMenu>();
					gamemenu.SetEpisodeText(targetEpisode.Name);	
				}			
			}
			//NOTE-캐릭터 로딩
			CharacterData[] novelcharacter = CharacterTable.Instance.Data;
			// Only characters with a LoadingImage can appear on the loading panel, and one of them
			// is picked at random; with none, the panel is hidden and the plain loading nodes are
			// shown instead.
			List<CharacterData> loadList = new List<CharacterData>();
			for(int i = 0; i < novelcharacter.Length; i++)
			{
				if(String.IsNullOrEmpty(novelcharacter[i].LoadingImage) == false)
					loadList.Add(novelcharacter[i]);
			}
			
			if(loadList.Count > 0)
			{
				System.Random rnd = new System.Random();
				_novelLoadingPanel.SetCharacterData(loadList[rnd.Next(0, loadList.Count)], targetEpisode);
				_novelLoadingPanel.SetProgress(0);
			}
			else
			{
				_novelLoadingPanel.gameObject.SetActive(false);
				if(_loadingNode.activeSelf == false)
					_loadingNode.SetActive(true);
				if(_loadingBgNode.activeSelf == false)
					_loadingBgNode.SetActive(true);
			}
            // A secret episode always starts at its first row, with no LoadEnvironment rebuild and
            // no progress save.
            if (_userNovel.LastReadSecretEpisode > 0)
            {
				await PreloadResource(_userNovel.LastReadSecretEpisode);
                _index = GetEpisodeStartIndex(_userNovel.LastReadSecretEpisode);
                Debug.Log("LastReadSecretEpisode = " + _userNovel.LastReadSecretEpisode.ToString());
                _start = true;
                _play = true;
                _autoInput = true;
                
                GameObject menu = GameObject.Find("Panel_Menu");
                if (menu != null)
                {
                    GameMenu gamemenu = menu.GetComponent<GameMenu>();
                    gamemenu.Show();
                }
            }
            else
            {

                if (_userNovel.ReadEpisode == 0)
                {
                    // First visit: episode 1 is recorded as read and saved before preloading, and
                    // play starts at its first row.
                    _userNovel.SetReadEpisode(1);
                    UserManager.Instance.SaveNovel(_userNovel);
                    _index = GetEpisodeStartIndex(_userNovel.ReadEpisode);
					await PreloadResource(_userNovel.ReadEpisode);
					
                    _start = true;
                    _play = true;
                    _autoInput = true;

                    GameObject menu = GameObject.Find("Panel_Menu");
                    if (menu != null)
                    {
                        GameMenu gamemenu = menu.GetComponent<GameMenu>();
                        gamemenu.Show();
                    }
                }
                else
                {
                    // ReadLine 0 means no saved line, so the first row is used. _saveIndex must be
                    // set before the forced SaveLineCheck because it is the value that gets sent.
                    if (_userNovel.ReadEpisode == 1 && _userNovel.ReadLine == 0)
                    {
                        _index = GetEpisodeStartIndex(_userNovel.ReadEpisode);
                        _saveIndex = _index;
                        SaveLineCheck(must: true);
                    }
                    else
                    {
                        _index = _userNovel.ReadLine;
                    }
					await PreloadResource(_userNovel.ReadEpisode);

                    // LoadEnvironment sets _start only at its end, so the wait below holds the
                    // loading display until the saved state has been rebuilt.
                    StartCoroutine(LoadEnvironment(_userNovel.ReadEpisode, _index));

                    await UniTask.WaitWhile(() => _start == false);
                }

                Debug.Log("LastReadEpisode = " + _userNovel.ReadEpisode.ToString());
            }

            // Reports the line count summed over the episodes EpisodeTable returns, under this
            // novel's index.
            List<int> episodes = EpisodeTable.Instance.GetEpisodes();
			UserManager.Instance.SetNovelTotalLine(_userNovel.Index, NovelTable.Instance.GetTotalLines(episodes));

			// Hides whichever loading display was used: the character panel or the plain nodes.
			_novelLoadingPanel.gameObject.SetActive(false);
			if(_loadingNode.activeSelf)
				_loadingNode.SetActive(false);
			if(_loadingBgNode.activeSelf)
				_loadingBgNode.SetActive(false);
			
        }
        else
        {
			// _play is set first because BackTouch does nothing while _play is false.
			Debug.LogError("테이블 로드 실패");
			_play = true;
            BackTouch();
        }

	}

	/// <summary>
	/// Scans the episode's rows once and counts each unique asset into _preloadTasksCount. It then
	/// loads them in order: characters, then type 901/903/904/907 assets, then event illustrations,
	/// then popup images, raising the ready count and the progress bar after each load. Dictionary
	/// keys drop duplicates, so an asset used on many rows is counted and loaded once.
	/// </summary>
	async UniTask PreloadResource(int episode)
	{
		
		var noveldata = NovelTable.Instance.Data;
		var episodeData = Array.FindAll(noveldata, element => element.EpisodeIndex == episode);
		Dictionary<string, int> resourceList = new Dictionary<string, int>();
		for(int i = 0; i < episodeData.Length; i++)
		{
			switch(episodeData[i].Type)
			{
				case 1:	// 캐릭터 등장
				case 2:	// 대화 설정
					// Type 1 and 2 rows with CharacterIndex 0 or below have no character to load.
					if(episodeData[i].CharacterIndex > 0)
					{
						if(_characterList.ContainsKey(episodeData[i].CharacterIndex) == false)
						{
							_characterList.Add(episodeData[i].CharacterIndex, episodeData[i].CharacterIndex);
							_preloadTasksCount++;
						}
					}
					break;
				case 902:	//EPISODE TYPE
					// 902 rows without an Asset have nothing to load; Cmd is compared upper-cased,
					// so "event" and "Event" both match.
					if(String.IsNullOrEmpty(episodeData[i].Asset) == true)
						break;

					if(episodeData[i].Cmd.ToUpper() == "EVENT")
					{
						if(_eventList.ContainsKey(episodeData[i].Asset) == false)
						{
							_eventList.Add(episodeData[i].Asset, episodeData[i].Type);
							_preloadTasksCount++;
						}
					}
					if(episodeData[i].Cmd.ToUpper() == "POPUPIMAGE")
					{
						if(_popupEventList.ContainsKey(episodeData[i].Asset) == false)
						{
							_popupEventList.Add(episodeData[i].Asset, episodeData[i].Type);
							_preloadTasksCount++;
						}
					}
					break;
				case 901:	// 배경 이펙트
				case 903:	// 음악
				case 904:	// 효과음
				case 907:	// 배경 처리
					// The row type is stored as the value so the loading loop below can pick the
					// matching loader.
					if(String.IsNullOrEmpty(episodeData[i].Asset) == false)
					{
						if(resourceList.ContainsKey(episodeData[i].Asset) == false)
						{
							resourceList.Add(episodeData[i].Asset, episodeData[i].Type);
							_preloadTasksCount++;
						}
					}
					break;
			}
		}
		// The total is final here, so progress shown from now on has a fixed denominator.
		_readyLoading = true;

		//캐릭터 로드부분
		foreach (var kvp in _characterList)
		{
			var charData = CharacterTable.Instance.Get(kvp.Value);
			if(charData != null)
			{
				// Only characters of Type 3 or lower have an animation prefab loaded here.
				if(charData.Type <= 3) //inspector에서도 영상 캐릭터 type는 4임
				{
					var prefab = await NovelLoader.Instance.LoadCharacterAnimAsync(kvp.Value);
					if(prefab != null)
					{
						// Each loaded prefab is instantiated once under _loadSeatNode at z 100.
						// The loop after this one destroys these copies, so nothing built here is
						// kept.
						GameObject warmCopy = UnityEngine.Object.Instantiate(prefab);
						warmCopy.transform.SetParent(_characterManager._loadSeatNode.transform);
						warmCopy.transform.localPosition = new Vector3(0, 0, 100.0f);
					}
					_preloadReadyTasksCount++;
				}
			}
			LoadingProgress();
		}

        //로딩완료되면 의미없는 오브젝트 삭제
        foreach (Transform childTransform in _characterManager._loadSeatNode.transform)
        {
            UnityEngine.Object.Destroy(childTransform.gameObject);
        }

        foreach (var kvp in resourceList)
		{
			// The stored row type decides between the background and sound preloaders.
			switch(kvp.Value)
			{
				case 901:	//배경 이펙트
					await _backgroundManager.PreloadBackground(kvp.Key);
					_preloadReadyTasksCount++;
					break;
				case 903:	//음악
					await SoundManager.Instance.PreloadGameBgm(kvp.Key);
					_preloadReadyTasksCount++;
					break;
				case 904:	//효과음
					await SoundManager.Instance.PreloadGameSfx(kvp.Key);
					_preloadReadyTasksCount++;
					break;
				case 907:	//배경 처리
					await _backgroundManager.PreloadGameEffect(kvp.Key);
					_preloadReadyTasksCount++;
					break;
			}
			LoadingProgress();
		}

        // 스틸표시 로딩
		foreach (var kvp in _eventList)
		{

			// Loaded by asset name; UnloadGameEvent later rebuilds the resource path from that
			// same name to unload it.
			await NovelLoader.Instance.LoadEventObject(kvp.Key);
			_preloadReadyTasksCount++;
			LoadingProgress();
		}

        // 스틸팝업 로딩
        foreach (var kvp in _popupEventList)
		{
			await NovelLoader.Instance.LoadPopupEventAsync(kvp.Key);
			
			_preloadReadyTasksCount++;
			LoadingProgress();
		}
	}

	/// <summary>
	/// Progress is ready over total as a whole percent, truncated: 3 of 8 done gives 0.375, shown
	/// as 37.
	/// </summary>
	void LoadingProgress()
	{
		if(_readyLoading == true)
		{
			var percentage = ((float)_preloadReadyTasksCount / (float)_preloadTasksCount);
			_novelLoadingPanel.SetProgress((int)(percentage * 100.0f));
		}

	}

	/// <summary>
	/// Unloads each preloaded event and popup prefab by building its path from the novel index and
	/// asset name. For example, novel 12 and asset "a01" give novel/12/event/illust/prefab/a01.
	/// Both lists are then cleared, so a later preload counts those assets again.
	/// </summary>
	void UnloadGameEvent()
	{
		int novelIndex = NovelLoader.Instance.GetNovelIndex();
	    foreach (var kvp in _eventList)
        {
            string path = string.Format("novel/{0}/event/illust/prefab/{1}", novelIndex, kvp.Key);
            ResourceLoader.UnloadResource(path);
        }

	    foreach (var kvp in _popupEventList)
	    {
	        string path = string.Format("novel/{0}/event/popup/event/prefab/{1}", novelIndex, kvp.Key);
	        ResourceLoader.UnloadResource(path);
	    }
		_eventList.Clear();
		_popupEventList.Clear();
	}

	/// <summary>
	/// Returns the smallest Index among the episode's rows by filtering and sorting them; rows 340,
	/// 338 and 339 give 338. An episode with no rows gives 0.
	/// </summary>
	int GetEpisodeStartIndex(int episode)
	{
		var data = NovelTable.Instance.Data;
		var episodeData = Array.FindAll(data, element => element.EpisodeIndex == episode );
		if(episodeData.Length > 0)
		{
            Array.Sort(episodeData, delegate (NovelData data1, NovelData data2) { return data1.Index.CompareTo(data2.Index); });
			return episodeData[0].Index;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Rebuilds the scene for starting at jumpIndex without playing the lines in between. A first
	/// pass walks the row chain, following GotoIndex and saved branch choices, and records the last
	/// background row and the last music, camera effect, camera move and background effect state. A
	/// second pass restarts at that background row, replays character moves and backgrounds, and
	/// reopens the grouped event that jumpIndex belongs to. Finally it applies the recorded
	/// effects, waits for them and resumes play.
	/// </summary>
	IEnumerator LoadEnvironment(int episode, int jumpIndex)
	{

		int loopIndex = GetEpisodeStartIndex(episode);
		// A saved episode start line later than the episode's first row takes precedence.
		if(loopIndex < _userNovel.ReadEpisodeStartLine) // 세이브 된 라인이 있는 경우
			loopIndex = _userNovel.ReadEpisodeStartLine;
		int lastBgIndex = -1;
		bool bgmPlay = false;
		NovelData lastBGMdata = null;
		NovelData lastCameraEffectData = null;
		NovelData lastEffectData = null;
		NovelData lastCameraMoveData = null;

		// If jumpIndex has no row, both passes are skipped and play resumes at the start row
		// chosen above.
		NovelData lastData = NovelTable.Instance.Get(jumpIndex);
		int lastLoopIndex = -1;
		if(lastData!=null)
		{
			// The walk stops on reaching jumpIndex, on a step that leaves loopIndex unchanged (the
			// lastLoopIndex check), on a missing row, or on entering jumpIndex's group.
			while((lastLoopIndex != loopIndex) && (loopIndex < jumpIndex))
			{
				lastLoopIndex = loopIndex;
				NovelData novelData = NovelTable.Instance.Get(loopIndex);
				if(novelData == null)
				{
					break;
				}
				// Rows in the same nonzero group as jumpIndex are not scanned; the second pass
				// reopens that group as an event.
				if((lastData.Group > 0) && (novelData.Group == lastData.Group))
				{
					break;
				}

				// Types 101 to 899 are branches: Param1 is parsed as a number for
				// GetSelectedBranch, and BranchTable gives the next row. A non-numeric Param1
				// leaves loopIndex unchanged, so the loop check stops the pass; a choice with no
				// table entry stops it at once.
				if ((novelData.Type > 100) && (novelData.Type < 900))
				{
					int numValue;
					bool parsed = int.TryParse(novelData.Param1, out numValue);
					if (parsed)
					{
                        BranchTableData branchData = BranchTable.Instance.Get(_userNovel.GetSelectedBranch(numValue));
                        if (branchData != null)
                        {
                            loopIndex = branchData.GotoIndex;
                        }
                        else
                        {
                            break;
                        }
                    }
				}
				else
				{
					
					switch (novelData.Type)
					{

						// Only INMOVE and INFADE rows count as a new background. The second pass
						// starts there because replaying that background calls OutAll, which
						// clears any earlier character moves.
						case 901: //backgruond
							switch (novelData.Cmd.ToUpper())
							{
								case "INMOVE":
									lastBgIndex = novelData.Index;
									break;
								case "INFADE":
									lastBgIndex = novelData.Index;
									break;
							}
							break;
                        // Keeps the last PLAY row, and whether a later STOP or RESUME leaves music
                        // on, at jumpIndex.
                        case 903: //BGM
                            if(novelData.Cmd.ToUpper() == "PLAY")
                            {
                                lastBGMdata = novelData;
                                bgmPlay = true;
                            }
                            else if(novelData.Cmd.ToUpper() == "STOP")
                            {
                                bgmPlay = false;
                            }
                            else if(novelData.Cmd.ToUpper() == "RESUME")
                            {
                                bgmPlay = true;
                            }
                            else
                            {
                                Debug.Log("잘못된 BGM 명령어. novelData.Cmd = " + novelData.Cmd);
                            }
                            break;
                        // Either Cmd FADEON/FADEOFF or Param1 ON/OFF sets or clears the effect;
                        // Param1 is checked second, so it decides when both are present.
                        case 905: //Camera Effect
                            if(novelData.Cmd.ToUpper() == "FADEON")
                            {
                                lastCameraEffectData = novelData;
                            }
                            else if(novelData.Cmd.ToUpper() == "FADEOFF")
                            {
                                lastCameraEffectData = null;
                            }
                            if(novelData.Param1.ToUpper() == "ON")
                            {
                                lastCameraEffectData = novelData;
                            }
                            else if(novelData.Param1.ToUpper() == "OFF")
                            {
                                lastCameraEffectData = null;
                            }
                            break;
						// Only the last ZOOMSTAY, ZOOMMOVE or ZOOMOUT row is kept; other commands
						// leave the previous one in place.
						case 906: //Camera Move
							switch (novelData.Cmd.ToUpper())
							{
								case "ZOOMSTAY":
									lastCameraMoveData = novelData;
									break;
								case "ZOOMMOVE":
									lastCameraMoveData = novelData;
									break;
								case "ZOOMOUT":
									lastCameraMoveData = novelData;
									break;
							}
							break;
                        case 907: //BackEffect
                            if(novelData.Param1.ToUpper() == "ON")
                            {
                                lastEffectData = novelData;
                            }
                            else if(novelData.Param1.ToUpper() == "OFF")
                            {
                                lastEffectData = null;
                            }
                            break;
					}
					
                    // Non-branch rows follow a positive GotoIndex, and otherwise go to the next
                    // row.
                    if (novelData.GotoIndex > 0)
                    {
                        loopIndex = novelData.GotoIndex;
                    }   
                    else
                    {
                        loopIndex++;
                    }
                }
			}

			//BackGround, BGM and Camera Effect Check
			if(lastBgIndex < 0)
			{
				// With no background row found, the second pass starts where the first did: the
				// episode's first row, or the later saved start line.
				loopIndex = GetEpisodeStartIndex(episode);
                if (loopIndex < _userNovel.ReadEpisodeStartLine) loopIndex = _userNovel.ReadEpisodeStartLine;
			}
			else
			{
				loopIndex = lastBgIndex;
			}

			// The second pass walks the same chain again, this time acting on rows; the loop check
			// is reset for it.
			lastLoopIndex = -1;
			while((lastLoopIndex != loopIndex) && (loopIndex < jumpIndex))
			{
				lastLoopIndex = loopIndex;
				NovelData novelData = NovelTable.Instance.Get(loopIndex);
				if(novelData == null)
				{
					break;
				}
				// On entering jumpIndex's group, the prefab matching Cmd is opened with the
				// group's current row and jumpIndex, and the pass ends there.
				if((lastData.Group > 0) && (novelData.Group == lastData.Group))
				{
					if(novelData.Cmd.ToUpper() == "EVENT")
					{
						GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[0]);
						GameEvent eventScript = obj.GetComponent<GameEvent>();
						eventScript.Show(_dialogManager, _branchRoot, loopIndex, jumpIndex, EventReadLine, TurnEnd, EndEpisode);
					}
					else if(novelData.Cmd.ToUpper() == "PHONE")
                    {
						GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[4]);
                        GamePhoneEvent eventScript = obj.GetComponent<GamePhoneEvent>();
						eventScript.Show(_dialogManager, loopIndex, jumpIndex, EventReadLine, TurnEnd, EndEpisode);
					}
					else if(novelData.Cmd.ToUpper() == "SMS")
					{
                        GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[1]);
                        GameMsgEvent eventScript = obj.GetComponent<GameMsgEvent>();
                        eventScript.Show(loopIndex, jumpIndex, EventReadLine, TurnEnd, EndEpisode, novelData.Text);
						// An SMS event is waited on until it reports it is playing, or has closed
						// on an error, before the rebuild goes on.
						while(eventScript != null && eventScript.GetEventPlay()==false)
						{
							yield return new WaitForEndOfFrame();
						}
					}
					else if(novelData.Cmd.ToUpper() == "MONOLOGUE")
                    {
						GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[2]);
						GameMonologueEvent eventScript = obj.GetComponent<GameMonologueEvent>();
						eventScript.Show(_dialogManager, loopIndex, jumpIndex, TurnEnd, EndEpisode);
					}
					break;
				}
                
                if ((novelData.Type > 100) && (novelData.Type < 900))
                {
                    int numValue;
                    bool parsed = int.TryParse(novelData.Param1, out numValue);
                    if (parsed)
                    {
                        BranchTableData branchData = BranchTable.Instance.Get(_userNovel.GetSelectedBranch(numValue));
                        if (branchData != null)
                        {
                            loopIndex = branchData.GotoIndex;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
					
					
                    switch (novelData.Type)
                    {
                        // Character rows are run in simulation mode. Only when CharacterMove
                        // returns true does the walk advance and wait for the move to finish;
                        // otherwise loopIndex stays put and the loop check ends the pass.
                        case 1:
                            if (_characterManager.CharacterMove(novelData, true))
                            {
                                if (novelData.GotoIndex > 0)
                                {
                                    loopIndex = novelData.GotoIndex;
                                }
                                else
                                {
                                    loopIndex++;
                                }
                                while(_characterManager.GetCharacterRun() == true)
                                {
                                    yield return new WaitForEndOfFrame();
                                }
                            }
                            
                            yield return new WaitForEndOfFrame();
                            break;
                        // Clears characters before loading the new background.
                        case 901: //backgruond
                            _characterManager.OutAll();
                            switch (novelData.Cmd.ToUpper())
                            {
                                case "INMOVE":
                                    _backgroundManager.LoadRun(novelData);
                                    break;
                                case "INFADE":
                                    _backgroundManager.LoadRun(novelData);
                                    break;
                            }
                            if (novelData.GotoIndex > 0)
                            {
                                loopIndex = novelData.GotoIndex;
                            }
                            else
                            {
                                loopIndex++;
                            }
                            break;
                        // All other rows are skipped over, using the same GotoIndex rule as the
                        // first pass.
                        default:
                            if (novelData.GotoIndex > 0)
                            {
                                loopIndex = novelData.GotoIndex;
                            }
                            else
                            {
                                loopIndex++;
                            }
                            break;
                    }
                }
			}
		}

		// Lets a frame pass before the recorded effects are applied.
		yield return null;

		// Each applied effect adds waiting time: a camera effect plus a background effect give 1.5
		// s, and all three give 2.0 s.
		float delayTime = 0;
        if (lastCameraEffectData != null)
        {
            _cameraManager.CameraCmd(lastCameraEffectData, simulation: true);
            delayTime += 0.5f;
        }

        if (lastEffectData != null)
        {
            _backgroundManager.LoadRun(lastEffectData);
            delayTime += 1.0f;
        }

		if(lastCameraMoveData != null)
		{
			_cameraManager.CameraMoveCmd(lastCameraMoveData);
            delayTime += 0.5f;
		}

		// Music restarts from the last PLAY asset: GamePlayMusicAsync when music was on at
		// jumpIndex, GameMusicAsync when a later STOP left it off.
		if(lastBGMdata!=null)
		{
			if(bgmPlay)
			{
                SoundManager.Instance.GamePlayMusicAsync(lastBGMdata.Asset, true);
			}
			else
			{
                SoundManager.Instance.GameMusicAsync(lastBGMdata.Asset);
			}
		}
        yield return new WaitForSeconds(delayTime);


        // loopIndex ends at jumpIndex, at the first row of jumpIndex's group, or wherever the pass
        // stopped. All three indexes are set equal, so a forced save sends nothing until the line
        // moves.
        _index = loopIndex;
        _saveIndex = _index;
		_lastSendIndex = _index;
        _start = true;
		_play = true;
		_autoInput = true;


		GameObject menu = GameObject.Find("Panel_Menu");
		if(menu != null)
		{
			GameMenu gamemenu = menu.GetComponent<GameMenu>();
			gamemenu.Show();	
		}
		_debugLabel.text = string.Format("Index = {0}", _index);
		yield return null;
    }
    /// <summary>
    /// Toggles the debug panel. When opening, it offers the next episode if there is one, and
    /// otherwise the fixed no-move text; secret episodes always show no move.
    /// </summary>
    public void DebugBtn()
	{
		if(_debugPanel.activeSelf)
		{
			_debugPanel.SetActive(false);
		}
		else
		{
			_debugPanel.SetActive(true);
			_serverLabel.text = "현재 서버 : " + TestVars.server.Value.ToUpper();

			if(_userNovel.LastReadSecretEpisode > 0)
			{
                _debugEpisodeLabel.text = "이동X";
			}
			else
			{
                int episodeCount = EpisodeTable.Instance.GetEpisodeCount();
                if (_userNovel.ReadEpisode + 1 <= episodeCount)
                {
                    _debugEpisodeNum = _userNovel.ReadEpisode + 1;
                    _debugEpisodeLabel.text = _debugEpisodeNum.ToString();
                }
                else
                {
                    _debugEpisodeNum = _userNovel.ReadEpisode;
                    _debugEpisodeLabel.text = "이동X";
                }
			}
		}
	}

	/// <summary>
	/// Steps down but never to the read episode or below: with ReadEpisode 3, a value of 5 becomes
	/// 4, and 4 stays 4.
	/// </summary>
	public void DebugLeftBtn()
	{
		if(_userNovel.LastReadSecretEpisode > 0)
			return;
		
        if (_debugEpisodeNum - 1 > _userNovel.ReadEpisode)
        {
            _debugEpisodeNum--;
            _debugEpisodeLabel.text = _debugEpisodeNum.ToString();
        }
	}

    /// <summary>
    /// Steps up to at most the episode count.
    /// </summary>
    public void DebugRightBtn()
    {
        if (_userNovel.LastReadSecretEpisode > 0)
            return;

        int episodeCount = EpisodeTable.Instance.GetEpisodeCount();
        if (_debugEpisodeNum + 1 <= episodeCount)
        {
            _debugEpisodeNum++;
            _debugEpisodeLabel.text = _debugEpisodeNum.ToString();
        }
    }

	/// <summary>
	/// The jump button is shown only while the label text parses as an integer.
	/// </summary>
	public void JumpCheck()
	{
		int number;
		bool parsed = int.TryParse(_jumpNumLabel.text, out number);
		if (parsed)
		{
			if(_jumpBtn.activeSelf == false)
				_jumpBtn.SetActive(true);	
		}
		else
		{
			if(_jumpBtn.activeSelf == true)
				_jumpBtn.SetActive(false);	
		}
	}

	/// <summary>
	/// Jumps to a typed row number while playing. A secret episode allows only rows in the current
	/// row's episode; otherwise the row may be in the read episode or another one. Each path first
	/// closes popups, dialog, camera effects and characters in simulation mode, then rebuilds
	/// through JumpResourcesLoad.
	/// </summary>
	public void JumpBtn()
	{
		if(_play == false)
			return;

		int number;
		bool parsed = int.TryParse(_jumpNumLabel.text, out number);
		if (parsed)
		{
            NovelData novelData = NovelTable.Instance.Get(number);
            if (novelData != null)
            {
                if (_userNovel.LastReadSecretEpisode > 0)
                {
                    NovelData curData = NovelTable.Instance.Get(_index);
                    if (curData != null)
                    {
                        if (novelData.EpisodeIndex == curData.EpisodeIndex)
                        {
                            if (_loadingNode.activeSelf == false)
                                _loadingNode.SetActive(true);
                            if (_loadingBgNode.activeSelf == false)
                                _loadingBgNode.SetActive(true);
                            CloseEventPopup();
                            CloseBranchPopup();
                            _cameraManager.CameraEffectOff(simulation: true);
                            _cameraManager.CameraZoomOut(0.2f);
                            _dialogManager.CloseDialog();
                            _characterManager.SetSimulationMode();
                            _characterManager.OutAll();
                            JumpResourcesLoad(_userNovel.LastReadSecretEpisode, number);
                        }
                        else
                        {
                            Debug.LogError("시크릿 에피소드는 해당 에피소드 안에서만 jump 가능합니다.");
                        }
                    }
                }
                else
                {
                    if (_userNovel.ReadEpisode == novelData.EpisodeIndex)
                    {
                        _index = GetEpisodeStartIndex(_userNovel.ReadEpisode);
                        if (_loadingNode.activeSelf == false)
                            _loadingNode.SetActive(true);
                        if (_loadingBgNode.activeSelf == false)
                            _loadingBgNode.SetActive(true);
                        CloseEventPopup();
                        CloseBranchPopup();
                        _cameraManager.CameraEffectOff(simulation: true);
                        _cameraManager.CameraZoomOut(0.2f);
                        _dialogManager.CloseDialog();
                        _characterManager.SetSimulationMode();
                        _characterManager.OutAll();
                        JumpResourcesLoad(_userNovel.ReadEpisode, number);
                    }
                    else
                    {
                        // Jumping into another episode records it as read and saves before the
                        // rebuild, so LoadEnvironment uses that episode's start and saved start
                        // line.
                        _userNovel.SetReadEpisode(novelData.EpisodeIndex);
                        _index = GetEpisodeStartIndex(_userNovel.ReadEpisode);
                        UserManager.Instance.SaveNovel(_userNovel);
                        if (_loadingNode.activeSelf == false)
                            _loadingNode.SetActive(true);
                        if (_loadingBgNode.activeSelf == false)
                            _loadingBgNode.SetActive(true);
                        CloseEventPopup();
                        CloseBranchPopup();
                        _cameraManager.CameraEffectOff(simulation: true);
                        _cameraManager.CameraZoomOut(0.2f);
                        _dialogManager.CloseDialog();
                        _characterManager.SetSimulationMode();
                        _characterManager.OutAll();
                        JumpResourcesLoad(_userNovel.ReadEpisode, number);
                    }
                }
            }
		}
	}

	/// <summary>
	/// Destroys every open event prefab; _eventRoot's child count is what NextContent checks for an
	/// open event.
	/// </summary>
	void CloseEventPopup()
	{
		if(_eventRoot.transform.childCount > 0)
            NGUITools.DestroyChildren(_eventRoot.transform);
	}

	/// <summary>
	/// Destroys every open branch or name-entry prefab under _branchRoot.
	/// </summary>
	void CloseBranchPopup()
	{
		if(_branchRoot.transform.childCount > 0)
            NGUITools.DestroyChildren(_branchRoot.transform);
	}

	/// <summary>
	/// Clears _play so Update and input stop, starts LoadEnvironment, which sets _play again at its
	/// end, and only then hides the loading nodes.
	/// </summary>
	async UniTask JumpResourcesLoad(int episode, int jumpIndex)
	{
        _play = false;

        StartCoroutine(LoadEnvironment(episode, jumpIndex));

        await UniTask.WaitWhile(() => _play == false);

		if(_loadingNode.activeSelf)
			_loadingNode.SetActive(false);
		if(_loadingBgNode.activeSelf)
			_loadingBgNode.SetActive(false);
	}
    /// <summary>
    /// Ends the current episode toward _debugEpisodeNum at its first row. If the read episode is
    /// already the last one, EndEpisode(0, 0) ends with no next episode.
    /// </summary>
    public void DebugNextEpisode()
    {
        if(_play)
        {
			if(_userNovel.LastReadSecretEpisode > 0)
				return;
			
			int episodeCount = EpisodeTable.Instance.GetEpisodeCount();
            if (_userNovel.ReadEpisode < episodeCount && _debugEpisodeNum <= episodeCount)
            {
                Debug.LogError("Debug 모드를 이용하여 다음 에피소드로 이동합니다.");
                int line = GetEpisodeStartIndex(_debugEpisodeNum);
                EndEpisode(_debugEpisodeNum, line);
            }
			else if(_userNovel.ReadEpisode == episodeCount)
            {
                Debug.LogError("Debug 모드를 이용하여 소설을 종료합니다. (마지막 에피소드)");
                EndEpisode(0, 0);
            }
			else
            {
                Debug.LogError("Debug 모드에서 현재 에피소드 이동이 불가능 합니다.");
            }
        }
    }

    public void DebugPrevEpisode()
    {
    }

    /// <summary>
    /// While playing, auto input calls NextContent once accumulated time passes 0.1 s, so rows
    /// advance at most about ten times a second. Any click resets the idle timer; after 5 idle
    /// seconds a forced save runs, and because SaveLineCheck resets the timer it repeats every 5 s.
    /// </summary>
    void Update ()
	{
        
		if (_play)
		{
			if (_autoInput)
            {
				_autoInputTime += Time.deltaTime;
				if (_autoInputTime > 0.1f)
				{
					NextContent();
                    _autoInputTime = 0.0f;
				}
			}

            _touchTime += Time.deltaTime;

            if(Input.GetMouseButtonDown(0))
                _touchTime = 0.0f;
            if (_touchTime > 5f)
                SaveLineCheck(must: true);
        }
	}

	/// <summary>
	/// Clearing _coverNext stops a pending CoverDialogDone from advancing a second time after this
	/// tap.
	/// </summary>
	public void NextTouch()
	{
        _coverNext = false;
		if (_play)
		{
			NextContent();
		}
	}

	public void MenuTouch()
	{
        Debug.Log("MenuTouch()");
	}

	/// <summary>
	/// Leaves the viewer. After an episode end it fades out; otherwise it forces a save of the line
	/// and loads back. Both paths unload sounds, backgrounds and events and clear _play, so a
	/// second call does nothing.
	/// </summary>
	public void BackTouch()
	{
        Debug.Log("BackTouch()");
        if (_play)
        {
            if (_endEpisode)
            {
				StartCoroutine(_backgroundManager.GameEndFade());
            }
            else
            {
                SaveLineCheck(must: true);
                _backgroundManager.GameBackLoad();
            }
            SoundManager.Instance.UnloadGameSound();
            _backgroundManager.UnloadGameBackground();

            UnloadGameEvent();
            _play = false;
        }
	}

	/// <summary>
	/// Handles one step. If dialog text is still being typed, it only completes it; otherwise the
	/// row at _index is dispatched by Type. Rows that finish at once call NextIndex and keep
	/// _autoInput on, so the next tick runs the following row. Rows that show dialog or a popup
	/// turn auto input off or leave the advance to callbacks. A missing row ends reading through
	/// BackTouch.
	/// </summary>
	void NextContent()
	{
		NovelData cData;
		if (_dialogManager.GetDialogFinish() == false)
		{
			_dialogManager.SetTextFinish();
		}
		else
		{
			cData = NovelTable.Instance.Get(_index);
            if (cData != null)
            {
                // A grouped row below type 900 should be reached only with an event open. Without
                // one, auto input stops and the row stays; with one, the event drives the lines.
                if (cData.Group > 0 && cData.Type < 900)
                {
                    //event체크
                    if (_eventRoot.transform.childCount == 0)
                    {
                        Debug.LogError(string.Format("index = {0} / Group = {1}", _index, cData.Group));
                        Debug.LogError("현재 이벤트 화면이 아닌데 Group이 지정되어 있음.");
                        _autoInput = false;
                    }
                }
                else
                {
                    // Ungrouped rows also wait while an event is on screen.
                    if (_eventRoot.transform.childCount > 0)
                    {
                        return;
                    }

					// Love values are captured when a branch row is first reached, before its
					// prefab exists, so SelectBranch can measure the change the choice makes.
					if((cData.Type > 100) && (cData.Type < 900))
                    {
						//브런치 선택시 스냅 효과를 위해
						if(_branchRoot.transform.childCount == 0)
							SaveCharacterLove();
                    }

					_debugLabel.text = string.Format("Index: {0}", _index);

					// Read tracking is recorded only outside secret episodes.
					if(_userNovel.LastReadSecretEpisode == 0)
						_userNovel.Read(_index);


					switch (cData.Type)
					{
						// CloseDialog's result picks the path. True keeps auto input on without
						// advancing, so this row runs again next tick. False stops auto input and
						// starts the character move. Neither path advances _index here.
						case 1:
							if (_dialogManager.CloseDialog())
							{
								_autoInput = true;
							}
							else
							{
								_autoInput = false;
								_dialogManager.CloseDialog();
								_characterManager.CharacterMove(cData, false);
							}
							break;
						// After a dialog is added, the index moves on at once so the next tap
						// reaches the following row. A COVER box also starts CoverDialogDone,
						// which taps by itself once typing ends. If AddDialog returns false,
						// nothing changes and the row is retried.
						case 2:
							if (_dialogManager.AddDialog(cData))
							{
								_autoInput = false;
								NextIndex(cData.GotoIndex);
                                if(cData.MsgBox.ToUpper() == "COVER")
                                {
                                    _coverNext = true;
                                    StartCoroutine(CoverDialogDone());
                                }
							}
							break;
						// Feedback advances without changing _autoInput.
						case 3:
							_dialogManager.AddFeedback(cData);
							NextIndex(cData.GotoIndex);
							break;
						
                            
						// Closes any dialog and continues automatically.
						case 4:
							_dialogManager.CloseDialog();
							NextIndex(cData.GotoIndex);
							_autoInput = true;
							break;
						// Each branch type creates one prefab and shows it with Param1 as the
						// branch id and SelectBranch as the callback; the child-count check stops
						// repeated ticks from stacking prefabs. A non-numeric Param1 is logged,
						// the prefab is not shown, and the index does not move.
						case 101:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[0]);
								Branch101 script = obj.GetComponent<Branch101>();
								int value;
								bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
                                    script.Show(value, SelectBranch);
                                }
                                else
                                {
                                    Debug.Log("Wrong 101 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 102:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[6]);
                                Branch102 script = obj.GetComponent<Branch102>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
                                    _characterManager.BranchEffect(true, 102);
                                    script.Show(value, cData.Text, SelectBranch, _characterManager);
                                }
                                else
                                {
                                    Debug.Log("Wrong 102 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 103:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[4]);
                                Branch103 script = obj.GetComponent<Branch103>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
									_dialogManager.CloseDialog();
									_characterManager.BranchEffect(true, 103);
                                    script.Show(value, SelectBranch, cData.CharacterIndex, cData.Text, _characterManager);
                                }
                                else
                                {
                                    Debug.Log("Wrong 103 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 105:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[2]);
                                Branch105 script = obj.GetComponent<Branch105>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
                                    script.Show(value, SelectBranch, cData.Asset, cData.Text);
                                }
                                else
                                {
                                    Debug.Log("Wrong 105 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 107:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[3]);
                                Branch107 script = obj.GetComponent<Branch107>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
									_dialogManager.CloseDialog();
									_characterManager.BranchEffect(true, 103);
                                    script.Show(value, SelectBranch, cData.Text);
                                }
                                else
                                {
                                    Debug.Log("Wrong 107 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 108:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[5]);
                                Branch108 script = obj.GetComponent<Branch108>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
                                    script.Show(value, SelectBranch, cData.Text);
                                }
                                else
                                {
                                    Debug.Log("Wrong 108 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 109:
                            if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[7]);
                                Branch109 script = obj.GetComponent<Branch109>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
									_dialogManager.CloseDialog();
                                    script.Show(value, SelectBranch);
                                }
                                else
                                {
                                    Debug.Log("Wrong 109 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 110:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[1]);
                                Branch110 script = obj.GetComponent<Branch110>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
									_dialogManager.CloseDialog();
									_characterManager.BranchEffect(true, 110);
                                    script.Show(value, SelectBranch, cData.Asset, _characterManager);
                                }
                                else
                                {
                                    Debug.Log("Wrong 110 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						case 111:
							if (_branchRoot.transform.childCount == 0)
                            {
                                GameObject obj = NGUITools.AddChild(_branchRoot, _branchPrefabList[8]);
                                Branch111 script = obj.GetComponent<Branch111>();
                                int value;
                                bool parsed = int.TryParse(cData.Param1, out value);
                                if (parsed)
                                {
                                    script.Show(value, SelectBranch, _characterManager);
                                }
                                else
                                {
                                    Debug.Log("Wrong 111 type. novelData.Param1 = " + cData.Param1);
                                }
                            }
							break;
						// Zooms out, closes dialog and clears characters before the background
						// command; the index is not moved here.
						case 901:
							_cameraManager.CameraZoomOut(0.2f);
						    _dialogManager.CloseDialog();
						    _characterManager.OutAll();
						    _backgroundManager.BackgroundCmd(cData);
							break;
						// Opens one event chosen by Cmd, passing _index and 0 as the target. An
						// unknown Cmd is logged, nothing opens, and the row stays.
						case 902:
							if (_eventRoot.transform.childCount == 0)
							{
								_dialogManager.CloseDialog();
								if (cData.Cmd.ToUpper() == "EVENT")
								{
									GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[0]);
									GameEvent eventScript = obj.GetComponent<GameEvent>();
									eventScript.Show(_dialogManager, _branchRoot, _index, 0, EventReadLine, TurnEnd, EndEpisode);
								}
                                else if(cData.Cmd.ToUpper() == "PHONE")
                                {
                                    GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[4]);
                                    GamePhoneEvent eventScript = obj.GetComponent<GamePhoneEvent>();
                                    eventScript.Show(_dialogManager, _index, 0, EventReadLine, TurnEnd, EndEpisode);
                                }
								else if (cData.Cmd.ToUpper() == "SMS")
								{
									GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[1]);
									GameMsgEvent eventScript = obj.GetComponent<GameMsgEvent>();
									eventScript.Show(_index, 0, EventReadLine, TurnEnd, EndEpisode, cData.Text);
								}
								else if (cData.Cmd.ToUpper() == "MONOLOGUE")
								{
									GameObject obj = NGUITools.AddChild(_eventRoot, _eventPrefabList[2]);
									GameMonologueEvent eventScript = obj.GetComponent<GameMonologueEvent>();
									eventScript.Show(_dialogManager, _index, 0, TurnEnd, EndEpisode);
								}
								else if (cData.Cmd.ToUpper() == "POPUPIMAGE")
								{
									GameObject popup = NGUITools.AddChild(_eventRoot, _eventPrefabList[3]);
									GamePopupEvent popupScript = popup.GetComponent<GamePopupEvent>();
									popupScript.Show(cData, TurnEnd);
								}
								else
								{
									Debug.LogError("902에 지원하지 않는 명령어. novelData.Cmd = " + cData.Cmd);
								}
							}
							break;
						// Param1 FADE picks the fading variant of each music command; every
						// command, known or not, advances.
						case 903:
							if (cData.Cmd.ToUpper() == "PLAY")
							{
								if(cData.Param1.ToUpper() == "FADE")
								{
                                    SoundManager.Instance.GamePlayMusicAsync(cData.Asset, true);
								}
								else
								{
                                    SoundManager.Instance.GamePlayMusicAsync(cData.Asset, false);
								}
							}
							else if (cData.Cmd.ToUpper() == "STOP")
							{
								if(cData.Param1.ToUpper() == "FADE")
								{
									SoundManager.Instance.GamePauseMusic(true);
								}
								else
								{
									SoundManager.Instance.GamePauseMusic(false);
								}
							}
							else if (cData.Cmd.ToUpper() == "RESUME")
							{
								if(cData.Param1.ToUpper() == "FADE")
								{
									SoundManager.Instance.GameResumeMusic(true);
								}
								else
								{
									SoundManager.Instance.GameResumeMusic(false);
								}
							}
							else
							{
                                Debug.Log("잘못된 BGM 명령어. novelData.Cmd = " + cData.Cmd);
                            }
							NextIndex(cData.GotoIndex);
							_autoInput = true;
							break;
						// STOP stops sound effects; any other Cmd plays the row's Asset.
						case 904:
							if (cData.Cmd.ToUpper() == "STOP")
							{
								SoundManager.Instance.GameStopSound();
							}
							else
							{
								SoundManager.Instance.GamePlaySoundAsync(cData.Asset);
							}

							NextIndex(cData.GotoIndex);
							_autoInput = true;
							break;
						// Camera effect and type 907 background rows do not move the index here.
						case 905:
							_cameraManager.CameraCmd(cData, false);
							break;
						case 906:
							_dialogManager.CloseDialog();
							_cameraManager.CameraMoveCmd(cData);
							NextIndex(cData.GotoIndex);
							_autoInput = true;
							break;
                        case 907:
                            _backgroundManager.BackgroundCmd(cData);
                            break;
                        // Name entry edits the last name when Cmd is LAST and the first name
                        // otherwise, prefilled with the current value; TurnEnd continues when it
                        // closes.
                        case 908:
                            if(_branchRoot.transform.childCount == 0)
                            {
                                _dialogManager.CloseDialog();
                                GameObject obj = NGUITools.AddChild(_branchRoot, _eventNameInput);
                                GameNameInput script = obj.GetComponent<GameNameInput>();
                                if(cData.Cmd.ToUpper() == "LAST")
                                {
                                    script.Show(cData.CharacterIndex, cData.Text, _userNovel.GetCharacterLastName(cData.CharacterIndex), true, TurnEnd);
                                }
                                else
                                {
                                    script.Show(cData.CharacterIndex, cData.Text, _userNovel.GetCharacterFirstName(cData.CharacterIndex), false, TurnEnd);
                                }
                            }
                            break;
						// Episode end: a secret episode just exits. Otherwise Param1 is the next
						// episode and Param2 its line, and both must parse before EndEpisode runs.
						case 1000:
                            if(_userNovel.LastReadSecretEpisode > 0)
                            {
                                BackTouch();
                            }
                            else
                            {
                                int moveEpisode;
                                bool episodeChk = int.TryParse(cData.Param1, out moveEpisode);
                                int gotoLine;
                                bool lineChk = int.TryParse(cData.Param2, out gotoLine);
                                if (episodeChk && lineChk)
                                {
                                    EndEpisode(moveEpisode, gotoLine);
                                }
                                else
                                {
                                    Debug.LogError("에피소드 종료 실패");
                                    Debug.Log("이동할 에피소드가 입력되지 않아 게임을 중단합니다.");
                                    Debug.Log("Index = " + cData.Index.ToString());
                                    Debug.Log("Param1(Move Episode) = " + cData.Param1);
                                    Debug.Log("Param2(Move Line) = " + cData.Param2);
                                    BackTouch();
                                }
                            }
						    break;
					}
				}
			}
			else
			{
				// No row at _index: auto input stops. For a normal episode an error event with the
				// saved line is sent first; both cases then exit.
				_autoInput = false;
				if(_userNovel.LastReadSecretEpisode > 0)
                {
                    Debug.LogError("시크릿 에피소드 내용이 중단되어 로비로 이동합니다.");
                    BackTouch();
                }
                else
                {
                    BranchManager.Instance.NovelIndexErrorEvent(NovelLoader.Instance.GetNovelIndex().ToString(), _saveIndex.ToString());

                    Debug.LogError("에피소드 내용이 중단되어 로비로 이동합니다.");
                    BackTouch();
                }
			}
		}
	}

	/// <summary>
	/// _saveIndex keeps the row just handled, and _index moves to gotoIndex if positive or to the
	/// next row. From row 57, GotoIndex 0 gives _saveIndex 57 and _index 58, while GotoIndex 120
	/// gives 120. An unforced save check follows.
	/// </summary>
	void NextIndex(int gotoIndex)
	{
        _saveIndex = _index;
		if (gotoIndex > 0)
		{
			_index = gotoIndex;
		}
		else
		{
			_index++;
		}
        SaveLineCheck(must: false);
	}

    /// <summary>
    /// Waits for typing to finish, then taps only if the player has not tapped in the meantime.
    /// </summary>
    IEnumerator CoverDialogDone()
    {
        while(_dialogManager.GetDialogFinish() == false)
            yield return new WaitForEndOfFrame();

        if(_coverNext)
  	        NextTouch();
    }

    /// <summary>
    /// Sends _saveIndex through ReadLine, never after an episode end or in a secret episode. A
    /// forced call sends only when the line changed since the last send; an unforced call sends
    /// every 15th time, so 14 NextIndex calls send nothing and the 15th does. Every call resets the
    /// idle timer and raises the call count.
    /// </summary>
    private void SaveLineCheck(bool must = false)
    {
		if(_endEpisode == true)
			return;
		
		if(_userNovel.LastReadSecretEpisode > 0)
			return;
		
        _touchTime = 0.0f;
        _touchCnt++;

        if (must)
        {
            if (_lastSendIndex != _saveIndex)
            {
                _lastSendIndex = _saveIndex;
                UserManager.Instance.ReadLine(NovelLoader.Instance.GetNovelIndex(), _saveIndex);
                _touchCnt = 0;
            }
        }
        else
        {
            if (_touchCnt >= 15)
            {
                _lastSendIndex = _saveIndex;
                UserManager.Instance.ReadLine(NovelLoader.Instance.GetNovelIndex(), _saveIndex);
                _touchCnt = 0;
            }
        }
    }

	/// <summary>
	/// Event and popup callback: advances by the current row's GotoIndex, so the row at _index must
	/// exist.
	/// </summary>
	public void TurnEnd()
	{
		NextIndex(NovelTable.Instance.Get(_index).GotoIndex);
		_autoInput = true;
	}

	/// <summary>
	/// Clears the branch effect when a branch or name entry is still under _branchRoot, then goes
	/// to gotoIndex.
	/// </summary>
	public void TurnEnd(int gotoIndex)
	{
        if(_branchRoot.transform.childCount > 0)
            _characterManager.BranchEffect(false, 0);
        NextIndex(gotoIndex);
		_autoInput = true;
	}

	/// <summary>
	/// An event reports the line it reached: _index follows it, _saveIndex is not touched, and the
	/// call counts toward the 15-call save.
	/// </summary>
	public void EventReadLine(int line)
    {
        _index = line;
		SaveLineCheck(must: false);
    }

	/// <summary>
	/// For type 103 it shows a love effect for the character whose love rose most since the
	/// snapshot. Snapshot {5:10, 7:20} and current {5:13, 7:21} pick character 5 with +3; since
	/// targetLove starts at 0, only increases qualify. Other types show LoveTargetValue for
	/// LoveTargetIndex when that love changed. The effect is red for character Type 1, and play
	/// then continues at GotoIndex.
	/// </summary>
	public void SelectBranch(BranchTableData data)
	{
        if(_branchRoot.transform.childCount > 0)
            _characterManager.BranchEffect(false, 0);

        if(data.Type == 103)
        {
            int targetIndex = 0;
            int targetLove = 0;
            foreach(var kvp in _characterLoveSnapshot)
            {
                if(_userNovel.GetLove(kvp.Key) != kvp.Value)
                {
                    if(targetLove < _userNovel.GetLove(kvp.Key) - kvp.Value)
                    {
                        targetIndex = kvp.Key;
                        targetLove = _userNovel.GetLove(kvp.Key) - kvp.Value;
                    }
                }
            }
            if(targetIndex > 0)
            {
                GameObject obj = NGUITools.AddChild(_effectNode, _loveEffectPrefab);
                LoveEffect loveScript = obj.GetComponent<LoveEffect>();
                var cData = CharacterTable.Instance.Get(targetIndex);
                if(cData != null)
                {
                    bool red = false;
                    if(cData.Type == 1)
                        red = true;
                    loveScript.Show(_userNovel.GetCharacterFirstName(targetIndex), targetLove, red);
                }
            }
        }
        else
        {
            if(data.LoveTargetIndex > 0)
            {
                if(_characterLoveSnapshot.ContainsKey(data.LoveTargetIndex))
                {  
                    if(_userNovel.GetLove(data.LoveTargetIndex) != _characterLoveSnapshot[data.LoveTargetIndex])
                    {
                        GameObject obj = NGUITools.AddChild(_effectNode, _loveEffectPrefab);
                        LoveEffect loveScript = obj.GetComponent<LoveEffect>();
                        var cData = CharacterTable.Instance.Get(data.LoveTargetIndex);
                        if(cData != null)
                        {
                            bool red = false;
                            if(cData.Type == 1)
                                red = true;
                            loveScript.Show(_userNovel.GetCharacterFirstName(data.LoveTargetIndex), data.LoveTargetValue, red);
                        }
                    }
                }
            }
        }
		Debug.Log("선택한 분기문 = " + data.Text);
		Debug.Log(string.Format("브런치 선택에 따른 이동 Index {0}", data.GotoIndex));
		NextIndex(data.GotoIndex);
		_autoInput = true;
	}

    //호감도 연출용 스냅샷
    private void SaveCharacterLove()
    {
        // Overwrites or adds each character's current Love; entries for characters not in
        // Characters keep their old value.
        foreach(var kvp in _userNovel.Characters)
        {
            if(_characterLoveSnapshot.ContainsKey(kvp.Key))
            {
                _characterLoveSnapshot[kvp.Key] = kvp.Value.Love;
            }
            else
            {
                _characterLoveSnapshot.Add(kvp.Key, kvp.Value.Love);
            }
        }
    }

	/// <summary>
	/// Checks a positive moveEpisode first: it must differ from ReadEpisode and exist with Type 1.
	/// Failures are logged, report an error event (except the same-episode case) and exit through
	/// BackTouch. 0 and -1 skip the checks. Only the first call, while _endEpisode is false, starts
	/// EndEpisodeEffect.
	/// </summary>
	public void EndEpisode(int moveEpisode, int moveLine)
	{
		if(moveEpisode > 0)
		{
			if(_userNovel.ReadEpisode == moveEpisode)
			{
				Debug.LogError("에피소드 종료 실패");
				Debug.LogError("이동할 에피소드가 현재 읽고 있는 에피소드와 동일 합니다.");
				Debug.LogError("혹시 앞 에피소드로의 이동을 하셨나요? 게임을 중단 합니다.");
				BackTouch();
				return;
			}
			
			//다음 에피소드가 프롤로그(0단계 에피소드)가 아닌지 체크
			var episode = EpisodeTable.Instance.Get(moveEpisode);
			if(episode != null)
			{
				if(episode.Type != 1)
				{
                    BranchManager.Instance.NovelIndexErrorEvent(NovelLoader.Instance.GetNovelIndex().ToString(), _index.ToString());

                    Debug.LogError("에피소드 종료 실패");
					Debug.LogError("Type이 1이 아닌 에피소드로 이동을 요청했습니다.");
					Debug.LogError("이동 요청한 에피소드 : " + moveEpisode.ToString());
					BackTouch();
					return;
				}
			}
			else
			{
                BranchManager.Instance.NovelIndexErrorEvent(NovelLoader.Instance.GetNovelIndex().ToString(), _index.ToString());

                Debug.LogError("에피소드 종료 실패");
				Debug.LogError("존재하지 않는 에피소드 번호로 이동을 요청햇습니다.");
				Debug.LogError("이동 요청한 에피소드 : " + moveEpisode.ToString());
				BackTouch();
				return;
			}
		}
		if(_endEpisode == false)
			EndEpisodeEffect(moveEpisode, moveLine);
	}

	/// <summary>
	/// Clears _play and sets _endEpisode first, so Update, input and saves stop while the server
	/// request runs.
	/// </summary>
	public async UniTask EndEpisodeEffect(int moveEpisode, int moveLine)
	{
		_play = false;
		_endEpisode = true;


		bool endOk = false;
		int reTry = 0;
		int nowEpisode = _userNovel.ReadEpisode;
		int nMoveEpisode = moveEpisode;
		int nMoveLine = moveLine;
		// -1 means the next episode at its first row: ReadEpisode 4 of 10 gives episode 5. After
		// the last episode it gives 0 and 0.
		if (moveEpisode == -1)
		{
			int episodeCount = EpisodeTable.Instance.GetEpisodeCount();
			if (_userNovel.ReadEpisode + 1 <= episodeCount)
			{
				int line = GetEpisodeStartIndex(_userNovel.ReadEpisode + 1);
				nMoveEpisode = _userNovel.ReadEpisode + 1;
				nMoveLine = line;
			}
			else
			{
				nMoveEpisode = 0;
				nMoveLine = 0;
			}
		}

		// The diamond count before the request is compared afterwards to tell the popup whether it
		// changed.
		int userDia = UserManager.Instance.User.Diamond;
		bool endFailure = false;
		while(endOk == false)
		{
			// The request is tried up to 3 times; after the third failure the loop ends and the
			// failure path runs.
			endOk = ErrorCodeHelper.IsSuccess(await UserManager.Instance.EndEpisode(_userNovel.Index, _userNovel.ReadEpisode, nMoveEpisode, nMoveLine));
			if(endOk == false)
			{
				if((++reTry) >= 3)
				{
					endOk = true;
					endFailure = true;
					Debug.LogError("에피소드 종료 요청을 3회이상 실패했습니다.");
				}
			}
		}

		if(endFailure == false)
		{
			GameObject obj = NGUITools.AddChild(_popupNode, _episodeEndPopupPrefab);
			EpisodeEndPopup episodeEndScript = obj.GetComponent<EpisodeEndPopup>();
			if(userDia != UserManager.Instance.User.Diamond)
			{
				episodeEndScript.Show(NovelListTable.Instance.Get(NovelLoader.Instance.GetNovelIndex()), true, new Action(OnEpisodeEndPopupOk));
			}
			else
			{
				episodeEndScript.Show(NovelListTable.Instance.Get(NovelLoader.Instance.GetNovelIndex()), false, new Action(OnEpisodeEndPopupOk));
			}
			//팝업이 나오는데 한 프레임 딜레이 필요
			await UniTask.DelayFrame(1);
			obj.SetActive(false);
			//팝업 안에 프리팹들이 init되는 딜레이
			await UniTask.DelayFrame(1);
			obj.SetActive(true);

			BranchManager.Instance.SendEpisodeEndEvent(NovelLoader.Instance.GetNovelIndex().ToString(), nowEpisode.ToString());
		}
		else
		{
			// _play is restored so BackTouch runs; with _endEpisode set, it fades out instead of
			// saving.
			_play = true;
			BackTouch();
		}
	}

	/// <summary>
	/// The end popup's OK restores _play so BackTouch runs its end-of-episode fade and unloads.
	/// </summary>
	public void OnEpisodeEndPopupOk()
	{
		_play = true;
		BackTouch();
	}
}
