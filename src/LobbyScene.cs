using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.Timeline;
using UniRx.Async;
using LunarConsolePlugin;

[RequireComponent(typeof(SceneChanger))]
public class LobbyScene : MonoBehaviour
{
	public static bool useNovelLoading = false;
	// 캐릭터 줌 비율
	[SerializeField]
	private float charZoomScale = 2.3f;
	// 배경 줌 비율
	[SerializeField]
	private float bgZoomScale = 1.4f;
	// 줌 인/아웃 시간
	[SerializeField]
	private float zoomDuration = 0.4f;
	// 이동 시간
	[SerializeField]
	private float moveDuration =  0.4f;
	// 배경 이동 단위
	[SerializeField]
	private float bgMoveWidth = 60.0f;

	// 로드 화면 root
	[SerializeField]
	private GameObject uiRoot;
	// 배경 root
	[SerializeField]
	private GameObject bgRoot;
	// 배경 이펙트 프리팹
	[SerializeField]
	private GameObject bgEffPrefab;
	// 캐릭터 root
	[SerializeField]
	private GameObject charRoot;
	// 캐릭터 이펙트 프리팹
	[SerializeField]
	private GameObject charEffPrefab;

	// 상단 UI 프리팹
	[SerializeField]
	private GameObject topPanelPrefab;
	// 로비 UI 프리팹
	[SerializeField]
	private GameObject lobbyPanelPrefab;
	// CG 프리팹
	[SerializeField]
	private GameObject galleryPanelPrefab;
	// 음성 UI 프리팹
	[SerializeField]
	private GameObject voicePanelPrefab;
	// 시크릿 UI 프리팹
	[SerializeField]
	private GameObject secretPanelPrefab;
	// 에피소드 리스트 UI 프리팹
	[SerializeField]
	private GameObject episodeListPanelPrefab;
	// 꾸미기 UI 프리팹
	[SerializeField]
	private GameObject decoPanelPrefab;
	// 상점 UI 프리팹
	[SerializeField]
	private GameObject shopPanelPrefab;
	// 환경설정 UI 프리팹
	[SerializeField]
	private GameObject configPopupPrefab;
	// 페이드 UI 프리팹
	[SerializeField]
	private GameObject fadePanelPrefab;
	// 하트 사용 UI 프리팹
	[SerializeField]
	private GameObject heartUsePrefab;
	// 진행중 로딩 UI 프리팹
	[SerializeField]
	private GameObject novelLoadingPrefab;
	// 정주행 리셋 UI 프리팹
	[SerializeField]
	private GameObject novelResetPrefab;
	// 러브 이펙트 프리팹
	[SerializeField]
	private GameObject _loveEffectPrefab;

	// 줌 애니메이터
	[SerializeField]
	private Animator zoomAnimator;
	
	// 캐릭터 스케일값
	[SerializeField]
	private Vector3 charScale;
	private float charInitY = 0.0f;
	private float decoMoveX = -100.0f;
	private float decoMoveY = 0.0f;

	// 상단 UI
	private TopPanel topPanel;
	// 로비 UI
	private LobbyPanel lobbyPanel;
	// CG UI
	private GalleryPanel galleryPanel;
	// 음성 UI
	private VoicePanel voicePanel;
	// 시크릿 UI
	private SecretPanel secretPanel;
	// 에피소드 리스트 UI
	private EpisodeListPanel episodeListPanel;
	// 꾸미기 UI
	private DecoPanel decoPanel;
	// 상점 UI
	private ShopPanel shopPanel;
	// 환경설정 UI
	private ConfigPopup configPopup;
	// 로딩 UI
	private CommonLoadingPanel commonLoadingPanel;
	// 페이드 UI
	private FadePanel fadePanel;
	// scnee 변경
	private SceneChanger sceneChanger;
	// 노벨 로딩 UI
	private NovelLoadingPanel novelLoadingPanel;
	// 정주행 리셋 UI
	private NovelResetPopup novelResetPopop;

	// 하트 이펙트 인스턴스
	private GameObject heartUseEffect;

	// 캐릭터 오브젝트 딕셔너리
	private Dictionary<int, GameObject> charDic;
	// 캐릭터 컨테이너 오브젝트 딕셔너리
	private Dictionary<int, GameObject> charContDic;
	// 로딩이 완료되어 표시할 캐릭터 인덱스 컬렉션
	private List<int> charIndexList;

	// 현재 스테이지 정보
	private IPanel currentPanel;
	// 스테이지 스택
	private Stack<IPanel> panelStack;
	// 타이틀 스택
	private Stack<string> titleStack;

	// 노벨 인덱스
	private int novelIndex;
	// 현재 에피소드 인덱스
	private int curEpisodeIndex;
	// 현재 캐릭터 인덱스
	private int curCharIndex = 0;
	// 현재 캐릭터 순서
	private int curCharIdx = 0;
	
	// 로드 완료 플래그
	private bool _load = false;
	
	// 애니메이션 캐릭터 컨트롤러
	private SkeletonAnimation curSkeletonAnimation;
	// 액세서리 애니메이션 컨트롤러
	private SkeletonAnimation accSkeletonAnim;

	// 꾸미기 이펙트 프리팹 - 액세서리
	private GameObject decoEffectAcc;
	// 꾸미기 이펙트 프리팹 - 의상
	private GameObject decoEffectWear;
	// 꾸미기 이펙트 프리팹 - 헤어
	private GameObject decoEffectHair;

	// 줌인 상태
	private bool isZoomIn = false;
	// 진행 비율
	private int progress = 0;
	// 씬변경 진행중 플래그
	private bool isSceneChangeStarted = false;

	// 현제 호감도(토스트 호감도 증감 표시 용)
	private int curLove = 0;
	// 유저 노벨
	private UserNovel userNovel;
	// 노벨 데이터
	private NovelListData novelListData;

	/// <summary>
	/// 캐릭터 이동중인지
	/// </summary>
	private bool isCharMoving = false;
	// 캐릭터 위치를 맞추는 방식에 필요한 현재 해상도에서 볼 수 있는 가로 길이
	private float cameraWidth;
	// 캐릭터간 x 위치 차이, 줌 인/아웃시 캐릭터 y포지션은 스파인 FocusPoint 값
	private float charGridWidth;
	// 줌인 상태의 캐릭터 간 x 위치 차이
	private float zoomedCharGridWidth;

	// 정주행 리셋 가능한지
	private bool resetAvail = false;
	// 캐릭터 액션
	private Coroutine changeAnimCoroutine;

	// 스와이프 제스쳐 리시버
	private TKSwipeRecognizer swipeRecognizer;
	// 핀치 제스쳐 리시버
	private TKPinchRecognizer pinchRecognizer;

	CharacterAction _debugAction = CharacterAction.None;

	// Use this for initialization
	private void Start()
	{
		// A nonzero value means part of the screen height lies above the safe area, and such
		// devices get the slightly smaller character scale.
		var topInset = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
		if (topInset > 0) {
			charScale = new Vector3(52f, 52f, 52f);
		}
		else {
			charScale = new Vector3(54f, 54f, 54f);
		}
		
		// 0.85f 배율 게임스페이스 기준 좌우 여백 해결하려면 캐릭터간 간격을 계산해야한다.
		cameraWidth = Camera.main.orthographicSize * 2.0f * Screen.width / Screen.height;
		// 캐릭터 그룹 간 적당한 간격, 마지막 캐릭터 뒤에 추가적인 공간 필요하여 400추가
		charGridWidth = (cameraWidth / 2f) + 400f;
		// 줌인 상태에서는 800
		zoomedCharGridWidth = (cameraWidth / 2f) + 800f;

		// 패널 스택 초기화
		panelStack = new Stack<IPanel>();
		// 타이틀 스택 초기화
		titleStack = new Stack<string>();

		var obj = NGUITools.AddChild(uiRoot, topPanelPrefab);
		topPanel = obj.GetComponent<TopPanel>();
		obj.SetActive(true);

		obj = NGUITools.AddChild(uiRoot, lobbyPanelPrefab);
		lobbyPanel = obj.GetComponent<LobbyPanel>();

		obj = NGUITools.AddChild(uiRoot, galleryPanelPrefab);
		galleryPanel = obj.GetComponent<GalleryPanel>();
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, voicePanelPrefab);
		voicePanel = obj.GetComponent<VoicePanel>();
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, secretPanelPrefab);
		secretPanel = obj.GetComponent<SecretPanel>();
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, episodeListPanelPrefab);
		episodeListPanel = obj.GetComponent<EpisodeListPanel>();
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, decoPanelPrefab);
		decoPanel = obj.GetComponent<DecoPanel>();
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, shopPanelPrefab);
		shopPanel = obj.GetComponent<ShopPanel>();
		shopPanel.topPanel = topPanel;
		obj.SetActive(false);

		obj = NGUITools.AddChild(uiRoot, configPopupPrefab);
		configPopup = obj.GetComponent<ConfigPopup>();
		obj.SetActive(false);

		if (useNovelLoading) {
			obj = NGUITools.AddChild(uiRoot, novelLoadingPrefab);
			novelLoadingPanel = obj.GetComponent<NovelLoadingPanel>();
			novelLoadingPanel.gameObject.SetActive(false);
			novelLoadingPanel.SetProgress(0);
			obj.SetActive(true);
		}

		obj = NGUITools.AddChild(uiRoot, fadePanelPrefab);
		fadePanel = obj.GetComponent<FadePanel>();
		fadePanel.Ready();

		// 씬 체져
		sceneChanger = GetComponent<SceneChanger>();
		sceneChanger.Init(uiRoot);
		
		// 캐릭터 루트 초기 y 포지션
		charInitY = charRoot.transform.localPosition.y;

		decoPanel.onCharSkinUpdate = UpdateSkin; // 꾸미기 이벤트 등록(의상 )

		bool isChangeStarted = false;
		// 로비 시작 클릭
		lobbyPanel.onStart = async () => {
			if (userNovel == null) {
				return;
			}

			// While a reset is possible, Start opens the reset popup instead of the viewer.
			if (resetAvail) {
				// 정주행 리셋 팝업 표시
				ShowResetPopup();
			}
			else {
				// isChangeStarted blocks repeated taps during the awaited effect, and is cleared
				// again when the episode could not be opened.
				if (isChangeStarted) {
					return;
				}

				isChangeStarted = true;
				
				bool isOpen = await GoViewerSceneEff();
				if (!isOpen) {
					isChangeStarted = false;
				}
			}
		};
		// CG 버튼 클릭
		lobbyPanel.onGallery = () => {
			ShowPanel(galleryPanel, LocaleTable.GetString("lobby_gallery_button"));
			BranchManager.Instance.SendSelectEvent("Select_Lobby_Gallery", novelIndex.ToString());
		};
		// 음성 버튼 클릭
		lobbyPanel.onVoice = () => {
			ShowPanel(voicePanel, "음성");
		};
		// 시크릿 버튼 클릭
		lobbyPanel.onSecret = () => {
			ShowPanel(secretPanel, LocaleTable.GetString("lobby_secretstory_button"));
			BranchManager.Instance.SendSelectEvent("Select_Lobby_Secret", novelIndex.ToString());
		};
		// 줌 인/아웃
		lobbyPanel.onZoom = () => {
			Zoom(!isZoomIn);
		};
		// 좌측 버튼 클릭
		lobbyPanel.onLeft = () => {
			PrevChar();
		};
		// 우측 버튼 클릭
		lobbyPanel.onRight = () => {
			NextChar();
		};
		// 꾸미기에서 좌측 버튼 클릭
		decoPanel.onLeft = () => {
			PrevChar();
		};
		// 꾸미기에서 우측 버튼 클릭
		decoPanel.onRight = () => {
			NextChar();
		};
		// 우측 상단 디버그 버튼 1 클릭
		lobbyPanel.onDebug1 = () => {
			MotionDebug1();
		};
		// 우측 상단 디버그 버튼 2 클릭
		lobbyPanel.onDebug2 = () => {
			MotionDebug2();
		};
		// 우측 상단 디버그 버튼 3 클릭
		lobbyPanel.onDebug3 = () => {
			MotionDebug3();
		};
		// 우측 상단 디버그 버튼 4 클릭
		lobbyPanel.onDebug4 = () => {
			MotionDebug4();
		};
		// 우측 상단 디버그 버튼 5 클릭
		lobbyPanel.onDebug5 = () => {
			MotionDebug5();
		};

		decoPanel.onBuyItem = BuyItem; // 물품 구입
		decoPanel.onEquipItem = EquipItem; // 물품 장착
		decoPanel.onUnequipItem = UnequipItem; // 물품 장착해제

		// 닫기 버튼 클릭
		lobbyPanel.onClose = () => {
		};
		
		// 에피소드 버튼 클릭
		lobbyPanel.onEpisode = () => {
		};
		
		// 꾸미기 버튼 클릭
		lobbyPanel.onDeco = () => {
			ShowPanel(decoPanel, LocaleTable.GetString("lobby_deco_button"));
			Zoom(false);
			// 꾸미기 화면에서는 캐릭터 위치 약간 이동
			charRoot.transform.DOLocalMove(new Vector3(-curCharIdx * (isZoomIn ? zoomedCharGridWidth : charGridWidth) + decoMoveX, charInitY + decoMoveY, 0f), zoomDuration);
			BranchManager.Instance.SendSelectEvent("Select_Lobby_Deco", novelIndex.ToString());
		};
		// 헤더 캐릭터 클릭
		lobbyPanel.onCharSelect = (int index) => {
			if (curCharIndex == index) {
				return;
			}
			
			// Returns -1 if the index is not in the list; ChangeCharacter still runs, and the root
			// then moves to x = +grid width.
			curCharIdx = charIndexList.IndexOf(index);
			ChangeCharacter(index, 0);
			UpdateLeftRightButtons();
		};
		// 캐릭터 클릭
		lobbyPanel.onCharClick = () => {
			Debug.Log("onCharClick");
		};
		// 캐릭터 정주행 리셋 버튼 클릭
		lobbyPanel.onReset = () => {
			ShowResetPopup();
		};
		
		// 에피소드 목록에서 캐릭터 정주행 리셋 버튼 클릭
		episodeListPanel.onReset = () => {
		};
		// 에피소드 목록에서 에피소드 시작 버튼 클릭
		episodeListPanel.onStart = async (int episodeIndex) => {
			bool isOpen = await CheckEpisode(episodeIndex);
			if (!isOpen) {
				return;
			}
			
			if (!TestVars.useApiServer) {
				userNovel.SetReadEpisode(episodeIndex);
			}
			GoViewerScene();
		};
		
		// 시크릿 리스트에서 에피소드 시작 버튼 클릭
		secretPanel.onStart = async (int episodeIndex) => {
			bool isOpen = await CheckEpisode(episodeIndex);
			if (!isOpen) {
				return;
			}
			
			userNovel.SetReadSecretEpisode(episodeIndex);
			GoViewerScene();
		};
		// 시크릿 리스트에서 에피소드 구입 버튼 클릭
		secretPanel.onBuy = async (int episodeIndex) => {
			// The diamond balance is captured before CheckEpisode so that a purchase made inside
			// it shows up as a difference.
			int poketDiamond = UserManager.Instance.User.Diamond;
			bool isOpen = await CheckEpisode(episodeIndex);
			if (isOpen) {
				// 에피소드 오픈이 성공한 경우 구입 처리
				if (poketDiamond != UserManager.Instance.User.Diamond) {
					int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
					BranchManager.Instance.SendSpendMoneyEvent(NovelLoader.Instance.GetNovelIndex().ToString(), "openSecretEpisode", 0, 0, useDiamond);
				}

				secretPanel.Refresh();
			}
		};

		// 상단 메뉴 버튼 클릭
		topPanel.onMenuClick = () => {
			configPopup.Show();
		};
		// 상단 닫기 버튼 클릭
		topPanel.onClose = () => {
			HideLastPanel();
		};
		// 상단 하트 버튼 클릭
		topPanel.onHeartClick = () => {
			topPanel.ClearType();
			ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
		};
		// 상단 다이아 버튼 클릭
		topPanel.onDiaClick = () => {
			topPanel.ClearType();
			ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
		};
		
		// 음성 닫기 버튼 클릭
		voicePanel.onClose = () => {
			HideLastPanel();
		};
		
		// CG 닫기 버튼 클릭
		galleryPanel.onClose = () => {
			HideLastPanel();
		};

		// 환경설정 > 이용약관 클릭
		configPopup.onTermsClick = () => {
			
		};

		PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);

		// 로비 정보 가져오기
		InitAsync();
		// 줌, 스와이프 이펙트 가져오기
		LoadEffs();

		if (LunarConsole.instance != null) {
			LunarConsole.RegisterAction("게임 리셋", ResetGame);
			LunarConsole.RegisterAction("캐시(번들, 테이블) 삭제 후 종료", CleanupCache);
			LunarConsole.RegisterAction("테이블 갱신", RefreshTable);

			if (!TestVars.useApiServer) {
				LunarConsole.RegisterAction("하트 증가", AddHeart);
				LunarConsole.RegisterAction("하트 감소", UseHeart);
				LunarConsole.RegisterAction("다이아 증가", AddDiamond);
			}
		}
		
		TouchEffect.SetParent(uiRoot);

		// novelIndex is still 0 here because InitAsync sets it only after its first await, so the
		// listener is registered and later removed under the same value.
		UserManager.Instance.AddNovelListener(NovelUpdated, novelIndex);

		// 테이블이 리로드되면 동작하는 핸들러 추가
		MetaLoader.Instance.SetTableUpdateHandler(OnTableUpdated);
	}

	private void OnDestroy()
	{
		Debug.Log("LobbyScene.OnDestroy");

		if (LunarConsole.instance != null) {
			LunarConsole.UnregisterAction(ResetGame);
			LunarConsole.UnregisterAction(CleanupCache);
			LunarConsole.UnregisterAction(RefreshTable);
			LunarConsole.UnregisterAction(AddHeart);
			LunarConsole.UnregisterAction(UseHeart);
			LunarConsole.UnregisterAction(AddDiamond);
		}

		if (UserManager.Instance != null) {
			UserManager.Instance.RemoveNovelListener(NovelUpdated, novelIndex);
		}
	}

	// 유저 노벨이 변경되면 수행하는 핸들러
	private void NovelUpdated() {
		// Love UI is updated only when the current character index is positive.
		if (curCharIndex > 0) {
			lobbyPanel.UpdateLoveUI(curCharIndex);
		}
	}

	// 테이블 갱신
	private void RefreshTable()
	{
		NovelLoader.Instance.CleanUpTable();
	}

	private void ResetGame()
	{
		UserManager.Instance.CleanUp();
		PlayerPrefs.DeleteAll();
		Application.Quit();
	}

	private void CleanupCache()
	{
		var result = Caching.ClearCache();
		if (result) {
			Debug.Log("Clear assets");
		}
		else {
			Debug.Log("Fail to clear assets");
		}

		try {
			Directory.Delete(Application.persistentDataPath + "/tables",  true);
			Debug.Log("Clear " + Application.persistentDataPath);
		}
		catch (Exception e) {
			Debug.LogError(e);
		}

		PlayerPrefs.DeleteAll();
		Debug.Log("Clear PlayerPerfs");

		Application.Quit();
	}

	/// <summary>
	/// 하트 증가(무료)
	/// </summary>
	private void AddHeart() {
		UserManager.Instance.AddHeartLocal(5);
	}

	/// <summary>
	/// 하트 감소(무료)
	/// </summary>
	private void UseHeart() {
		UserManager.Instance.AddHeartLocal(-1);
	}

	/// <summary>
	/// 다이아 증가(무료)
	/// </summary>
	private void AddDiamond() {
		UserManager.Instance.AddDiamondLocal(100);
	}

	// Update is called once per frame
	private void Update()
	{
		// Input is ignored until InitAsync finishes, because the panels and characters are not
		// ready before then.
		if (!_load) {
			return;
		}

		// Android는 유니티 에디터 외에 뒤로가기를 확인함
		if (Application.isEditor || Application.platform == RuntimePlatform.Android) {
			// 뒤로가기
			if (Input.GetKeyDown(KeyCode.Escape)) {
				if (isSceneChangeStarted) {
					return;
				}
				
				// 발견한 팝업이 있는 경우
				if (PopupManager.Instance.HideLastPopup()) {
					return;
				}
				
				// 쿠폰 등록 팝업이 있는 경우
				var couponPopup = GameObject.Find("Popup_Coupon");
				if (couponPopup != null) {
					var couponScript = couponPopup.GetComponent<CouponPopup>();
					couponScript.Close();
					return;
				}

				// 계정 선택 팝업이 있는 경우
				var accountPopup = GameObject.Find("Popup_DataSelect");
				if (accountPopup != null) {
					var selectPopup = accountPopup.GetComponent<AccountSelectPopup>();
					selectPopup.Hide(false);
					return;
				}
				
				// 정주행 리셋 팝업이 있는 경우
				if (novelResetPopop != null && novelResetPopop.IsShow) {
					novelResetPopop.Hide(true);
					return;
				}
				
				if (configPopup != null && configPopup.IsShow) {
					configPopup.Hide();
					return;
				}

				// CG 팝업 처리
				if (currentPanel == galleryPanel && galleryPanel.HideForce()) {
					return;
				}

				HideLastPanel();
			}
		}
		
		if (shopPanel != null && shopPanel.IsShow) {
			shopPanel.CheckScrollUpdate(false);
		}
	}

	private async void OnTableUpdated()
	{
		if (isSceneChangeStarted) {
			return;
		}

		TableResult result = await NovelListTable.Instance.RefreshTable();
		if (result == TableResult.SuccessRemote) {
			// 목록 관련 
		}
	}

	// 서버에서 정보 가져오기
	private async UniTask InitAsync()
	{
		Debug.Log("LobbyScene.Init");

		topPanel.SetTitle("");
		topPanel.SetType(TopPanel.Type.Simple, false, false, false);
		topPanel.ChangeSize(false);

		charDic = new Dictionary<int, GameObject>();
		charContDic = new Dictionary<int, GameObject>();
		charIndexList = new List<int>();
		
		novelIndex = NovelLoader.Instance.GetNovelIndex();
		
		float startTime = Time.realtimeSinceStartup;
		bool isSuccess = await LoadResourcesAsync();
		if (!isSuccess) {
			Debug.LogError("LobbyScene.InitAsync Fail");
			PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("novelupdatecomingsoon_text"), () => {
				GoNovelListScene();
			});
			return;
		}
		Debug.Log("LoadResourcesAsync " + (Time.realtimeSinceStartup - startTime));

		lobbyPanel.InitUI();

		if (commonLoadingPanel != null) {
			commonLoadingPanel.Hide(true);
		}

		fadePanel.FadeOut(null);

		SoundManager.Instance.PlayMusicAsync(novelListData.MainBgm);
		
		UpdateLeftRightButtons();

		AddGesture();

		_load = true;
	}
	
	// 꾸미기 관련
	private async UniTask LoadDecoEffects() {
		List<UniTask<GameObject>> tasks = new List<UniTask<GameObject>>();
		tasks.Add(ResourceLoader.LoadResourceAync<GameObject>("novel/common/effects/effect_deco_acc", "effect_deco_acc"));
		tasks.Add(ResourceLoader.LoadResourceAync<GameObject>("novel/common/effects/effect_deco_closet", "effect_deco_closet"));
		tasks.Add(ResourceLoader.LoadResourceAync<GameObject>("novel/common/effects/effect_deco_hair", "effect_deco_hair"));

		var result = await UniTask.WhenAll(tasks);
		// The effects are assigned only when all three loaded results are returned, in the order
		// they were requested.
		if (result.Length == 3) {
			decoEffectAcc = result[0];
			decoEffectWear = result[1];
			decoEffectHair = result[2];
		}
	}

	private IEnumerator ProgressUpdate()
	{
		// The fake progress stops at 99, leaving the final step to the real completion. The
		// coroutine is stopped once loading finishes.
		while (progress < 99) {
			yield return new WaitForSeconds(0.3f);
			AddProgress(1);
		}
	}

	private void AddProgress(int added)
	{
		// Progress is tracked only while the novel loading panel is in use. Otherwise
		// novelLoadingPanel may be null.
		if (useNovelLoading) {
			progress += added;
			novelLoadingPanel.SetProgress(progress);
		}
	}
	
	private void ShowTableNetworkError(System.Action onClick)
	{
		PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_disconnect"), onClick);
	}

	// 리소스 로드
	private async UniTask<bool> LoadResourcesAsync()
	{
		// 리스트 테이블 로딩시 오류 핸들러
		NovelListTable.Instance.SetErrorHandler(ShowTableNetworkError);
		
		// 전체 노벨 마스터 데이터 로드 
		TableResult tableResult = await NovelListTable.Instance.LoadTable();
		if (!TableResultHelper.IsSuccess(tableResult)) {
			return false;
		}
		
		Coroutine updateCoroutine = null;
		
		if (useNovelLoading) {
			updateCoroutine = StartCoroutine(ProgressUpdate());

			// 노벨 로딩 패널 해당 노벨 데이터 적용
			await novelLoadingPanel.SetNovelData(NovelListTable.Instance.Get(novelIndex));
		}
		else {
			// 테이블 로드 중간에 팝업 표시(로딩 팝업은 첫 테이블이 로드되고 표시 가능)
			commonLoadingPanel = PopupManager.Instance.ShowCommonLoading(uiRoot);
		}
		
		AddProgress(10);

		// 로비 화면에서 필요한 마스터 데이터 로딩(에피소드, 모션, 캐릭터, 꾸미기, 노벨 클리어 보상, 캐릭터 갤러리, 음성)
		bool isSuccess = await NovelLoader.Instance.LoadTablesForLobby(ShowTableNetworkError);
		if (!isSuccess) {
			return false;
		}
		AddProgress(10);

		// 유저 노벨 정보
		userNovel = UserManager.Instance.GetNovel(novelIndex, true);
		
		// A nonzero NextEpisode takes priority over ReadEpisode. A ReadEpisode of 0 maps to
		// episode 1, so curEpisodeIndex is never 0 on this path.
		if (userNovel.NextEpisode > 0) {
			// 에피소드 요청중 중도 포기한 경우 대응
			curEpisodeIndex = userNovel.NextEpisode;
		}
		else {
			curEpisodeIndex = userNovel.ReadEpisode == 0 ? 1 : userNovel.ReadEpisode;
		}

		novelListData = NovelListTable.Instance.Get(novelIndex);
		EpisodeData episodeData = EpisodeTable.Instance.Get(curEpisodeIndex);

		// 정주행 리셋 가능한 상태(완독 이며 무료 에피소드 이상 이어 한경우
		resetAvail = userNovel.State == NovelState.Completed && userNovel.ReadEpisode > 0;

		// 로비 패널 초기화
		lobbyPanel.Init(novelListData, episodeData, resetAvail);
		// 꾸미기 패널 초기화
		decoPanel.Init(novelIndex);

		// 배경 로드
		List<UniTask> tasks = new List<UniTask>();
		tasks.Add(LoadBG());
		// 로비 패널 리소스 로드 - 폰트
		tasks.Add(lobbyPanel.LoadResourcesAsync());
		
		// 캐릭터 로드(캐릭터 탭 추가에 의해 수정) - CharacterTable의 Index.csv를 수정하여 탭 형태 적용
		CharacterData[] list = CharacterTable.Instance.Data;
		if (TestVars.openChar) // index.csv가 type별로 정렬되어 있지 않아 첫 접근시 type별로 정렬된 결과를 사용함
			list = list.OrderBy(data => data.Index + (data.Type * 1000) ).ToArray();
		else
			list=list.Where(x => x.Type==1 || x.Type==2).ToArray(); // 스크립트 미사용 캐릭터(3) 제외

		// 공통으로 사용되는 left 액세서리 - 스파인 - 스킨교체 방식
		tasks.Add(LoadAcc());		
		
		await UniTask.WhenAll(tasks);
		
		// 캐릭터 리소스 로드
		for (int cnt = list.Length, order = 0, i = 0; i < cnt; i++) {
			// 해금 안된 캐릭터(4)는 리소스 로드 생략
			if (list[i].Type != 4) {
				await LoadCharacter(list[i], order++);
			}

			charIndexList.Add(list[i].Index);
		}
		
		AddProgress(100);
		
		// 줌 이펙트 사용 여부 설정
		lobbyPanel.SetZoomIn(isZoomIn);

		curCharIdx = 0;
		// Throws if the character list is empty, because charIndexList[0] does not exist.
		ChangeCharacter(charIndexList[curCharIdx], 0);

		decoPanel.UpdateLeftRight(false, false);
		lobbyPanel.UpdateLeftRight(false, false);

		if (useNovelLoading) {
			novelLoadingPanel.gameObject.SetActive(false);

			if (null != updateCoroutine) {
				StopCoroutine(updateCoroutine);
			}
		}
		
		// 다음 씬이 꾸미기 화면을 사용중인 노벨이면 미리 로딩하는 리소스 시작
		ResourceLoader.PreloadResourceAync($"novel/{novelIndex}/deco");
		// 다음 씬이 시크릿 스토리 화면을 사용중인 노벨이면 미리 로딩하는 리소스 시작
		ResourceLoader.PreloadResourceAync($"novel/{novelIndex}/secretstory");

		return isSuccess;
	}

	private void UnloadResources()
	{
		if (null != novelListData) {
			SoundManager.Instance.UnloadMusic(novelListData.MainBgm);
		}
	}

	/// <summary>
	/// 다른 에피소드를 선택하는 경우 대응
	/// </summary>
	private async void UpdateEpisode(int episodeIndex) {
		curEpisodeIndex = episodeIndex;
		EpisodeData episodeData = EpisodeTable.Instance.Get(curEpisodeIndex);
		if (null != episodeData) {
			lobbyPanel.Init(novelListData, episodeData, false);
			await lobbyPanel.LoadResourcesAsync();

			lobbyPanel.InitUI();
		}
	}

	// 로비 장식 배경 및 효과 생성
	private void LoadEffs()
	{
		var obj = Instantiate(bgEffPrefab);
		obj.transform.SetParent(bgRoot.transform.parent.transform);
		obj.transform.localPosition = new Vector3(0, 0, -1f);
		obj.transform.localScale = Vector3.one;

		obj = Instantiate(charEffPrefab);
		obj.transform.SetParent(charRoot.transform.parent.transform);
		obj.transform.localPosition = new Vector3(0f, 0, -100f);
		obj.transform.localScale = Vector3.one;
		obj.transform.localRotation = Quaternion.Euler(0, 180, 0);
	}

	// 배경 로드
	private async UniTask<bool> LoadBG()
	{
		var bgPrefab = await NovelLoader.Instance.LoadGameObjectAsync("background/prefab/lobbybg", "LobbyBG");
		if (bgPrefab == null) {
			return false;
		}
		
		var bgObj = Instantiate(bgPrefab);
		bgObj.transform.SetParent(bgRoot.transform);
		bgObj.transform.localPosition = new Vector3(0, 0,0);
		bgObj.transform.localScale = Vector3.one;
		
		AddProgress(10);

		return true;
	}

	// 캐릭터 액세서리 로드
	private async UniTask<GameObject> LoadAcc() {
		var prefab = await NovelLoader.Instance.LoadCharacterAccAsync();
		if (prefab == null) {
			return null;
		}

		var obj = Instantiate(prefab);
		obj.transform.SetParent(charRoot.transform);

		accSkeletonAnim = obj.GetComponent<SkeletonAnimation>();
		
		return obj;
	}

	// 개별 캐릭터 로드
	private async UniTask<GameObject> LoadCharacter(CharacterData charData, int order)
	{
		int charIndex = charData.Index;
		var prefab = await NovelLoader.Instance.LoadCharacterAnimAsync(charIndex);

		AddProgress(5);

		if (prefab == null) {
			return null;
		}
		
		try {
			float startTime = Time.realtimeSinceStartup;
			
			await UniTask.DelayFrame(1);

			GameObject obj = Instantiate(prefab);

			await UniTask.DelayFrame(1);

			// 캐릭터 간격을 표시하기 위한 캐릭터 그룹 컨테이너
			GameObject charCont = new GameObject();
			obj.name = "skeleton";
			obj.transform.SetParent(charCont.transform);

			charCont.name = $"char_{charData.FirstName}_{charData.Index}";
			charCont.transform.SetParent(charRoot.transform);

			// 캐릭터별 x축 간격에 배치하기 위해 x 오프셋이 필요하며 줌시 추가 계산 필요
			float offsetX = order * charGridWidth;
			
			// 스파인 캐릭터의 중심을 해결하기 위해서 스파인 툴에서 작성된 루트 기준 포인트에 기준하여 컨테이너를 배치 처리
			Transform anchorTr = obj.transform.Find("FocusPoint");
			if (anchorTr != null) {
				// The skeleton is shifted by the negated, scaled FocusPoint and the container by
				// the positive amount, so the FocusPoint sits at the container's origin. Without a
				// FocusPoint the container is never added to charContDic, so zoom and
				// repositioning skip it.
				obj.transform.localPosition = new Vector3(-anchorTr.localPosition.x * charScale.x, -anchorTr.localPosition.y * charScale.y, 0);
				charCont.transform.localPosition = new Vector3((anchorTr.localPosition.x * charScale.x) + offsetX, anchorTr.localPosition.y * charScale.y, -1);
				// order는 charIndex가 아니라 로드 순서입니다. 동일한 번호 로드 안되는 처리 포함
				charContDic.Add(order, charCont);						
			}
			else {
				Debug.LogError("No FocusPoint");
			}

			obj.transform.localScale = charScale;
			
			SkeletonAnimation skeletonAnimation = obj.GetComponent<SkeletonAnimation>();
			if (skeletonAnimation != null) {
				// 스크립트 미사용 캐릭터인 경우 기본 의상 재생
				if (charData.Type == 3) {
					DramaSpine.SetSubCharacterDress(skeletonAnimation);
				}
				
				DramaSpine.ChangeShader(skeletonAnimation, false);
			}
			
			// Dictionary.Add throws on a repeated charIndex. The catch below then returns null,
			// and the object already instantiated stays in the scene.
			charDic.Add(charIndex, obj); // charIndex 번호 중복 로드되는 경우 오류 생깁니다.
			obj.SetActive(false);

			AddProgress(5);
			
			Debug.Log($"Load2 {charIndex} " + (Time.realtimeSinceStartup - startTime));
			
			return obj;
		}
		catch (Exception e) {
			Debug.LogError(e);
			return null;
		}
	}
	
	private void UpdateCharPos()
	{
		foreach (var kvPair in charContDic) {
			var charCont = kvPair.Value;
			var anchorTr = charCont.transform.Find("skeleton/FocusPoint");
			// Keys of charContDic are load orders, not character indexes, so slot spacing depends
			// only on load order. Zoomed-in spacing uses zoomedCharGridWidth, which is 400 wider than
			// charGridWidth.
			float offSetX = kvPair.Key * (isZoomIn ? zoomedCharGridWidth : charGridWidth);
			
			if (anchorTr != null) {
				charCont.transform.localPosition = new Vector3(anchorTr.localPosition.x * charScale.x + offSetX, anchorTr.localPosition.y * charScale.y, 0);
			}
		}

		// Root x is the negated grid offset of the current slot, so the selected character lands
		// at the root origin. Example: slot 2 with charGridWidth 940 gives x = -1880, or -1980
		// while the deco panel is visible (decoMoveX is -100).
		charRoot.transform.localPosition = new Vector3(-curCharIdx * (isZoomIn ? zoomedCharGridWidth : charGridWidth) + (decoPanel.IsVisible() ? decoMoveX : 0f), charInitY + (decoPanel.IsVisible() ? decoMoveY : 0f));
	}

	// 캐릭터에 적용된 아이템 인덱스로 스킨 변경
	private void UpdateSkin(List<int> itemIndexList) {
		var charData = CharacterTable.Instance.Get(curCharIndex);

		// 캐릭터 타입이 스파인인 경우 스킨 변경
		if (charData != null && (charData.Type == 1 || charData.Type == 2)) {
			if (curSkeletonAnimation != null) {
				DramaSpine.UpdateDress(itemIndexList, curSkeletonAnimation, accSkeletonAnim);
			}
		}
	}

	// 꾸미기 이펙트 표시
	private void ShowDecoEffect(ItemData itemData) {
		if (itemData.SlotType == SlotType.Hair) {
			decoEffectHair.SetActive(true);
		}
	}
	
	// 패널 표시
	private void ShowPanel(IPanel panel, string title)
	{
		// Showing the panel that is already current, or already on top of the stack, does nothing,
		// so it is never pushed twice in a row.
		if (currentPanel == panel) {
			return;
		}
		
		// 현제 표시되는 패널이 있으면
		if (panelStack.Count > 0) {
			var lastPanel = panelStack.Peek();
			if (lastPanel == panel) {
				return;
			}

			// 스택의 모든 패널 감추기
			foreach (var oldPanel in panelStack) {
				oldPanel.Hide();
			}
		}

		// 표시
		panel.Show();

		// The deco panel keeps the lobby panel on screen (moved aside) and the small top bar.
		// Every other panel deactivates the lobby panel and expands the top bar.
		if (panel == decoPanel) {
			lobbyPanel.Move(false);
			topPanel.MoveIn(true);
			topPanel.ChangeSize(false);
		}
		else {
			lobbyPanel.gameObject.SetActive(false);
			topPanel.MoveIn(false);
			topPanel.ChangeSize(true);
		}

		// 스택에 추가
		panelStack.Push(panel);
		// 타아틀 스택에도 추가
		titleStack.Push(title);
		// 타이틀 설정
		topPanel.SetTitle(title);
		
		// 현제 패널로 설정
		currentPanel = panel;
		
		UpdateLeftRightButtons();
	}

	// 패널 숨김
	private void HideLastPanel()
	{
		if (panelStack.Count > 0) {
			// 마지막 패널 가져오기
			var lastPanel = panelStack.Pop();
			lastPanel.Hide();

			// Leaving the shop restores the top bar type that InitAsync set, apart from the last
			// flag.
			if (lastPanel == shopPanel) {
				topPanel.SetType(TopPanel.Type.Simple, false, false, true);
			}
			
			if (panelStack.Count > 0) {
				currentPanel = panelStack.Peek();
				currentPanel.Show();

				if (currentPanel == decoPanel) {
					topPanel.MoveIn(true);
					topPanel.ChangeSize(false);
				}
				else {
					topPanel.ChangeSize(true);
				}
			}
			else {
				lobbyPanel.gameObject.SetActive(true);
				if (lastPanel == decoPanel) {
					lobbyPanel.Move(true);
					topPanel.MoveIn(false);
				}

				topPanel.ChangeSize(false);
				
				currentPanel = null;
			}

			// titleStack is pushed and popped together with panelStack, so both always have the
			// same depth.
			titleStack.Pop();
			if (titleStack.Count > 0) {
				topPanel.SetTitle(titleStack.Peek());
			}
			else {
				topPanel.SetTitle("");
			}
			
			// 캐릭터 이동
			charRoot.transform.DOLocalMove(new Vector3(-curCharIdx * (isZoomIn ? zoomedCharGridWidth : charGridWidth) + (decoPanel.IsVisible() ? decoMoveX : 0f), charInitY + (decoPanel.IsVisible() ? decoMoveY : 0f), 0f), moveDuration).SetEase(Ease.OutCubic);
		}
		else {
			// Back with no panel open leaves the lobby for the novel list.
			GoNovelListScene();
		}
	}
	
	// 다음 캐릭터 표시
	private void NextChar()
	{
		if (isCharMoving) {
			return;
		}

		if (charIndexList == null || charIndexList.Count == 0) {
			return;
		}

		// Navigation stops at either end and shows a popup instead of wrapping, so the modulo
		// below never actually wraps.
		if (curCharIdx >= charIndexList.Count - 1) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("lobby_last_char"));
			return;
		}

		curCharIdx = (curCharIdx + 1) % charIndexList.Count;
		ChangeCharacter(charIndexList[curCharIdx], 1);

		UpdateLeftRightButtons();
	}

	// 이전 캐릭터 표시
	private void PrevChar()
	{
		if (isCharMoving) {
			return;
		}

		if (charIndexList == null || charIndexList.Count == 0) {
			return;
		}

		if (curCharIdx <= 0) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("lobby_first_char"));
			return;
		}

		// Adding Count before subtracting keeps the operand non-negative. The guard above already
		// ensures curCharIdx is at least 1.
		curCharIdx = (charIndexList.Count + curCharIdx - 1) % charIndexList.Count;
		ChangeCharacter(charIndexList[curCharIdx], -1);

		UpdateLeftRightButtons();
	}

	// 좌우 이동 버튼 상태 갱신 처리
	void UpdateLeftRightButtons() {
		// Both panels share the same rule: the left button is enabled from slot 1 on, and the
		// right button until the last slot (Count - 1).
		decoPanel.UpdateLeftRight(curCharIdx >= 1, curCharIdx < (charIndexList.Count - 1));
		lobbyPanel.UpdateLeftRight(curCharIdx >= 1, curCharIdx < (charIndexList.Count - 1));
	}

	// 캐릭터 변경
	private void ChangeCharacter(int index, int dir)
	{
		curCharIndex = index;
		
		// 캐릭터 정보 가져오기
		var characterData = CharacterTable.Instance.Get(index);

		if (characterData.Type == 4) {
			charRoot.SetActive(false);
			lobbyPanel.ChangeCharacterProfile(characterData);
			curSkeletonAnimation = null;
		}
		else {
			charRoot.SetActive(true);
			lobbyPanel.ChangeCharacterProfile(null);
			ChangeCharacterAnim(index, dir);
		}
	}

	/// <summary>
	/// 캐릭터 변경 및 애니메이
	/// </summary>
	/// <param name="index">캐릭터 인덱스</param>
	/// <param name="dir">진행하고자 하는 방향 -1 left, 1 right, 0 left에서 오던 right에서 오던 공통 </param>
	private void ChangeCharacterAnim(int index, int dir)
	{
		GameObject prevObj = null;
		
		if (curSkeletonAnimation != null) {
			prevObj = curSkeletonAnimation.transform.parent.gameObject;
			// The outgoing container is pushed to z = -1 and the incoming one set to z = 0 below,
			// so the two overlap in a fixed order during the slide.
			prevObj.transform.DOLocalMoveZ(-1, 0);
		}

		// 캐릭터 변경
		if (charDic.TryGetValue(index, out var charObj)) {
			charObj.SetActive(true);
			charObj.transform.parent.gameObject.transform.DOLocalMoveZ(0, 0);
			var skeletonAnim = charObj.GetComponent<SkeletonAnimation>();
			if (skeletonAnim != null) {
				curSkeletonAnimation = skeletonAnim;
				// 로비에서 새로운 캐릭터로 진입시 base로 재생 방지
				if (curSkeletonAnimation.AnimationState != null) {
					curSkeletonAnimation.AnimationState.ClearTrack(0);
				}
				if (curSkeletonAnimation.skeleton != null) {
					// 셋업 포즈로 초기화
					curSkeletonAnimation.skeleton.SetToSetupPose();
					string motion2IdleAnimName = "motion2_idle_nor";
					// motion2 대기 애니메이션이 있으면 재생
					var idleAnimation = curSkeletonAnimation.skeleton.Data.FindAnimation(motion2IdleAnimName);
					if (idleAnimation != null) {
						_debugAction = CharacterAction.Motion2;
						if (curSkeletonAnimation.AnimationState != null) {
							curSkeletonAnimation.AnimationState.SetAnimation(0, motion2IdleAnimName, true);
						}
					}
				}

				// Only one intro-action coroutine runs at a time, so fast switching cannot stack
				// actions.
				if (null != changeAnimCoroutine) {
					StopCoroutine(changeAnimCoroutine);
				}

				changeAnimCoroutine = StartCoroutine(PlayIntroAction());

				curSkeletonAnimation.transform.parent.gameObject.SetActive(true);
				// 스파인 캐릭터 보이기
				curSkeletonAnimation.transform.parent.DOScale(isZoomIn ? charZoomScale : 1f, 0);
			}
		}
		else {
			curSkeletonAnimation = null;
		}
		
		isCharMoving = true;
		// isCharMoving stays true until this tween completes, so NextChar and PrevChar ignore
		// input for moveDuration seconds; the previous character is hidden only then, so it stays
		// visible while sliding out.
		charRoot.transform.DOLocalMove(new Vector3(-curCharIdx * (isZoomIn ? zoomedCharGridWidth : charGridWidth) + (decoPanel.IsVisible() ? decoMoveX : 0f), charInitY + (decoPanel.IsVisible() ? decoMoveY : 0f), 0f), moveDuration).SetEase(Ease.OutCubic)
			.OnComplete(() => {
				if (prevObj != null) {
					prevObj.SetActive(false);
				}

				isCharMoving = false;
			});
		
		// 배경도 이동
		bgRoot.transform.DOLocalMoveX(-curCharIdx * bgMoveWidth, moveDuration);

		decoPanel.SetCharacter(index);
		lobbyPanel.SetCharacter(index);
	}

	private IEnumerator PlayIntroAction()
	{
		if (curSkeletonAnimation != null) {
			// Waiting zero seconds defers the action by one frame, after the idle animation set
			// above.
			yield return new WaitForSeconds(0f);

			DramaSpine.RunCharacterAction(curSkeletonAnimation, CharacterAction.Motion2, CharacterAction.Base, CharacterEmotion.Nor);
		}
	}

	// 확대 / 축소
	private void Zoom(bool zoomIn)
	{
		// A zoom request that matches the current state is ignored, so repeated pinch events do
		// nothing extra.
		if (isZoomIn == zoomIn) {
			return;
		}

		isZoomIn = zoomIn;

		// With no Spine character (a type 4 profile), the background and character scale are left
		// as they are, but isZoomIn and the positions still change.
		if (curSkeletonAnimation != null) {
			if (zoomIn) {
				bgRoot.transform.DOScale(bgZoomScale, zoomDuration);
				bgRoot.transform.DOLocalMoveY(-200f, zoomDuration);
			}
			else {
				bgRoot.transform.DOScale(1f, zoomDuration);
				bgRoot.transform.DOLocalMoveY(0f, zoomDuration);
			}

			foreach (var kvPair in charContDic) {
				var charCont = kvPair.Value;
				// Only the current character animates its scale. The others snap instantly, so
				// hidden characters are already at the right scale when shown.
				if (charCont.transform == curSkeletonAnimation.transform.parent) {
					charCont.transform.DOScale(zoomIn ? charZoomScale : 1f, zoomDuration);
				}
				else {
					charCont.transform.DOScale(zoomIn ? charZoomScale : 1f, 0);
				}
			}
		}
		
		UpdateCharPos();

		lobbyPanel.SetZoomIn(zoomIn);
	}
	
	// 에피소드 아이템 선택
	private async UniTask<bool> CheckEpisode(int episodeIndex)
	{
		// 해당 에피소드가 이미 열려 있으면 진행
		if (userNovel.IsEpisodeOpen(episodeIndex)) {
			return true;
		}
		
		int reason = 0;
		
		// 에피소드 오픈 가능한지 확인
		if (UserManager.Instance.CanOpenEpisode(novelIndex, episodeIndex, ref reason)) {
			// The balances are taken before the open request, so the amount spent is the
			// difference after it succeeds. Example: 50 diamonds before and 40 after sends
			// useDiamond = 10.
			int poketDiamond = UserManager.Instance.User.Diamond;
			int poketHeart = UserManager.Instance.User.Heart;

			ErrorCode result = await UserManager.Instance.OpenEpisode(novelIndex, episodeIndex);
			if (ErrorCodeHelper.IsSuccess(result)) {
				int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
				int useHeart = poketHeart - UserManager.Instance.User.Heart;
				// The spend event is sent only when something was actually deducted.
				if(useDiamond > 0 || useHeart > 0)  BranchManager.Instance.SendSpendMoneyEvent(NovelLoader.Instance.GetNovelIndex().ToString(), "openEpisode", 0, useHeart, useDiamond);

				// 콘텐츠 시작 레벨
				BranchManager.Instance.SendContenLevelEvent("Initiate_Level", novelIndex.ToString(), episodeIndex.ToString());
			}
			
			return ErrorCodeHelper.IsSuccess(result);
		}
		
		// 다이아 부족 경우
		if (reason == 1) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_dia"), () => {
				ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
			});
		}
		// 하트 부족 경우
		else if (reason == 2) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_heart"), () => {
				ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
			});
		}
		// 시크릿 비공개 영역 이전 에피소드
		else if (reason == 3) {
			EpisodeData episodeData = EpisodeTable.Instance.Get(episodeIndex);
			if (episodeData != null) {
				string msg1 = episodeData.ReleaseDateTime.ToString("yyyy.MM.dd");
				PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("secretstory_update_text", msg1));
			}
		}
		// 시크릿 에피소드 해금 못함
		else if (reason == 4) {
			EpisodeData episodeData = EpisodeTable.Instance.Get(episodeIndex);
			if (episodeData != null) {
				// @message = 시크릿 스토리 {0}화 까지 구매 후 오픈할 수 있습니다.
				PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("secretstory_lock_text", episodeData.OpenEpisode));
			}
		}
		return false;
	}

	// 뷰어로 진행
	private async UniTask<bool> GoViewerSceneEff()
	{
		// Whether the episode was already open is read before CheckEpisode, which may open it.
		// This decides whether the heart or gem effect plays.
		bool isOpen = UserManager.Instance.IsEpisodeOpen(novelIndex, curEpisodeIndex);
		
		// 1화 항상 오픈, 이후 에피소드중 오픈 못한 에피소드에 대한 처리
		bool canOpen = await CheckEpisode(curEpisodeIndex);
		if (!canOpen) {
			return false;
		}
		
		// 콘텐츠가 구글 시트를 사용하는 상태인 경우
		if (TestVars.readFromGoogleSheet.BoolValue) {
			Debug.LogError("[잘못된 접근] 구글 시트 모드로는 게임 진행이 불가능 합니다.");
			return false;
		}

		var episodeData = EpisodeTable.Instance.Get(curEpisodeIndex);

		bool isHeart = false;
		bool showEffect = false;

		if (isOpen) {
			// 이미 열렸으니 이펙트 없음
		}
		else if (episodeData.OpenHeart > 0) {
			showEffect = true; // 하트 사용
			isHeart = true;
		}
		else if (episodeData.OpenDiamond > 0) {
			showEffect = true;
		}
		
		// 하트 사용 이펙트
		if (showEffect) {
			if (heartUseEffect == null) {
				heartUseEffect = NGUITools.AddChild(uiRoot, heartUsePrefab);
			}
			
			heartUseEffect.SetActive(true);
			Animator animator = heartUseEffect.GetComponent<Animator>();
			animator.Play(isHeart ? "Effect_HeartUse" : "Effect_GemUse");

			// 돋보기 이펙트 0.5초 후 줌인
			await UniTask.Delay(TimeSpan.FromSeconds(0.5));
			
			lobbyPanel.StartHeartEffect();
			// The length is read from the state that is playing after the 0.5 s wait. The scene
			// change starts 0.2 s before the clip ends, and a clip of 0.2 s or less adds no wait.
			float duration = animator.GetCurrentAnimatorStateInfo(0).length;
			// 종료 0.2초 전에 씬을 바꾸면 자연스러움
			float delay = duration - 0.2f;
			if (delay > 0) {
				await UniTask.Delay(TimeSpan.FromSeconds(delay));
			}
			
			heartUseEffect.SetActive(false);
		}
		
		userNovel.SetReadEpisode(curEpisodeIndex);
		GoViewerScene();
		
		return true;
	}
	
	// 뷰어로 진행
	private async void GoViewerScene()
	{
		// Shared guard for both scene changes. It is cleared only on failure, so a successful
		// change blocks every later request, including Escape and table updates.
		if (isSceneChangeStarted) {
			return;
		}
		isSceneChangeStarted = true;
		
		bool result = await sceneChanger.ChangeSceneAsync("ViewerScene", PrepareViewerScene, false, true);
		if (result) {
			// 씬이 바뀌는 경우 노벨 로딩 패널 사용하지 않도록
			useNovelLoading = false;
		}
		else {
			PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);

			isSceneChangeStarted = false;
		}
	}

	private async UniTask<bool> PrepareViewerScene()
	{
		// 테이블 로드 완료시 처리할 핸들러 해제
		MetaLoader.Instance.SetTableUpdateHandler(null);
		PopupManager.Instance.ClearDefaultNetworkHandler();

		RemoveGesture();

		UnloadResources();
		
		return true;
	}

	// 노벨 리스트로 진행
	private async void GoNovelListScene()
	{
		if (isSceneChangeStarted) {
			return;
		}
		isSceneChangeStarted = true;
		
		bool result = await sceneChanger.ChangeSceneAsync("NovelListScene", PrepareNovelListScnene, true, true);
		if (result) {
			// 게임 앱 화면으로 돌아가는데 진행중 로딩은 불필요 하여 씬변경 성공시 제거 처리
		}
		else {
			PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);
			isSceneChangeStarted = false;
		}
	}

	private async UniTask<bool> PrepareNovelListScnene()
	{
		// 테이블 로드 완료시 처리할 핸들러 해제
		MetaLoader.Instance.SetTableUpdateHandler(null);
		PopupManager.Instance.ClearDefaultNetworkHandler();

		RemoveGesture();

		// 이펙트 삭제 중 로딩 파일과 충돌 처리
		await UniTask.Delay(0);
		
		UnloadResources();

		NovelLoader.Instance.UnloadNovelBundles(novelIndex);
		
		return true;
	}

	// 물품 구입
	private async UniTask<bool> BuyItem(int charIndex, ItemData itemData)
	{
		// Love is recorded before the purchase, so ShowLoveEffect can show the gain afterwards.
		curLove = userNovel.GetLove(curCharIndex);

		if (UserManager.Instance.CanBuyItem(novelIndex, itemData)) {
			// 서버 통신 추가
			ErrorCode result = await UserManager.Instance.EquipItem(novelIndex, charIndex, itemData.Index);
			if (ErrorCodeHelper.IsSuccess(result)) {
				ShowLoveEffect(itemData.AbilityType);
			}
			
			return ErrorCodeHelper.IsSuccess(result);
		}

		PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_dia"), () => {
			ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
		});
		return false;
	}

	// 물품 장착
	private async UniTask<bool> EquipItem(int charIndex, ItemData itemData)
	{
		return ErrorCodeHelper.IsSuccess(await UserManager.Instance.EquipItem(novelIndex, charIndex, itemData.Index));
	}

	// 물품 장착 해제
	private async UniTask<bool> UnequipItem(int charIndex, ItemData itemData)
	{
		return ErrorCodeHelper.IsSuccess(await UserManager.Instance.UnEquipItem(novelIndex, charIndex, itemData.Index));
	}

	// 제스쳐 가능 여부 - 현재 제스쳐는 로비 화면 좌우 캐릭터 변경 효과입니다.
	private bool IsGestureEnable()
	{
		// 상단 팝업 등이 표시되어 있으면 불가능
		if ((lobbyPanel.gameObject.activeSelf || currentPanel == decoPanel) 
		    && !configPopup.gameObject.activeSelf) {
			return true;
		}

		return false;
	}

	// 제스쳐 추가
	private void AddGesture()
	{
		if (swipeRecognizer == null) {
			swipeRecognizer = new TKSwipeRecognizer(1, 10);
			swipeRecognizer.gestureRecognizedEvent += (TKSwipeRecognizer r) => {
				if (IsGestureEnable()) {
					if (r.completedSwipeDirection == TKSwipeDirection.Left) {
						NextChar();
					}
					else if (r.completedSwipeDirection == TKSwipeDirection.Right) {
						PrevChar();
					}
				}
			};
			TouchKit.addGestureRecognizer(swipeRecognizer);
		}

		if (pinchRecognizer == null) {
			pinchRecognizer = new TKPinchRecognizer();
			pinchRecognizer.gestureRecognizedEvent += (TKPinchRecognizer r) => {
				if (IsGestureEnable()) {
					// Pinches between 0.7 and 1.3 accumulated scale are ignored as a dead zone.
					if (r.accumulatedScale > 1.3) {
						Zoom(true);
					}
					else if (r.accumulatedScale < 0.7) {
						Zoom(false);
					}
				}
			};
			TouchKit.addGestureRecognizer(pinchRecognizer);
		}
	}

	// 제스쳐 삭제
	private void RemoveGesture()
	{
		if (swipeRecognizer != null) {
			TouchKit.removeGestureRecognizer(swipeRecognizer);
			swipeRecognizer = null;
		}

		if (pinchRecognizer != null) {
			TouchKit.removeGestureRecognizer(pinchRecognizer);
			pinchRecognizer = null;
		}
	}

	// 러브 이펙트
	private void ShowLoveEffect(int charIndex)
	{
		CharacterData characterData = CharacterTable.Instance.Get(charIndex);
		if (characterData != null) {
			// 호감도 증가
			int curValue = userNovel.GetLove(charIndex);
			// The toast appears only when love went up. curLove must be set before the change is
			// made.
			int addedValue = curValue - curLove;
			if (addedValue > 0) {
				var loveObj = NGUITools.AddChild(uiRoot, _loveEffectPrefab);
				var loveEffect = loveObj.GetComponent<LoveEffect>();
				loveEffect.Show(userNovel.GetCharacterFirstName(charIndex), addedValue, characterData.Type == 1);
			}
		}
	}

	// 정주행 리셋 확인 팝업 표시 - 완독 하고, 프리에피소드 중간에서 나가면 가능 - 액션 구현
	private void ShowResetPopup()
	{
		BranchManager.Instance.SendContenEvent("View_Reset_Popup", novelIndex.ToString(), null);
		
		var obj = NGUITools.AddChild(uiRoot, novelResetPrefab);
		novelResetPopop = obj.GetComponent<NovelResetPopup>();
		novelResetPopop.Show(novelIndex, userNovel.ReadEpisode);
		
		// 정주행 리셋 클릭
		novelResetPopop.onResetNovel = async (int novelIndex) => {
			if (UserManager.Instance.CanResetNovel(false)) {
				novelResetPopop.Hide(true);

				ErrorCode result = await UserManager.Instance.ResetNovel(novelIndex);
				if (ErrorCodeHelper.IsSuccess(result)) {
					// 리셋 처리
					UserManager.Instance.SetNovelReadLine(novelIndex, 0);
					UpdateEpisode(1);
					
					// 리셋 버튼 감추기
					lobbyPanel.HideReset();

					resetAvail = false;

					// 정주행 리셋 완료 메시지
					PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("reset_novel_msg_text"));

					BranchManager.Instance.SendContenEvent("Reset_Novel", novelIndex.ToString(), null);
				}
			}
			else {
                PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_heart"));
			}
		};

		// 에피소드 리셋 클릭
		novelResetPopop.onResetEpisode = async (int novelIndex, int episodeIndex) => {
			if (UserManager.Instance.CanResetNovel(true)) {
				novelResetPopop.Hide(true);

				ErrorCode result = await UserManager.Instance.ResetEpisode(novelIndex, episodeIndex);
				if (ErrorCodeHelper.IsSuccess(result)) {
					// 서버 기준으로 현재 에피소드의 대사 줄수 가져옴
					NovelTable.Instance.SetErrorHandler(null);
					TableResult tableResult = await NovelTable.Instance.LoadTableInstance(novelIndex);
					if (TableResultHelper.IsSuccess(tableResult)) {
						// The read line for an episode reset comes from the freshly loaded novel
						// table. If that load fails, the reset still happened but the lobby is not
						// refreshed.
						UserManager.Instance.SetNovelReadLine(novelIndex, NovelTable.Instance.GetReadLinesOfEpisode(episodeIndex));
						int readEpisodeIndex = userNovel.ReadEpisode == 0 ? 1 : userNovel.ReadEpisode;
						UpdateEpisode(readEpisodeIndex);

						resetAvail = false;

						// 에피소드 리셋 완료 메시지
						PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("reset_episode_msg_text"));
						BranchManager.Instance.SendContenEvent("Reset_Episode", novelIndex.ToString(), episodeIndex.ToString());
					}
				}
			}
			else {
				PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_heart"));
            }
		};
	}

	// Motion1 debug
	private void MotionDebug1() {
		if (curSkeletonAnimation != null) {
			// Each debug button plays the action stored by the previous press, then stores its own
			// action for the next press.
			DramaSpine.RunCharacterAction(curSkeletonAnimation, _debugAction, 10);
			_debugAction = CharacterAction.Base;
		}
	}
	
	// Armrest debug
	private void MotionDebug2() {
		if (curSkeletonAnimation != null) {
			DramaSpine.RunCharacterAction(curSkeletonAnimation, _debugAction, 20);
			_debugAction = CharacterAction.Armrest;
		}
	}
	// Think debug
	private void MotionDebug3() {
		if (curSkeletonAnimation != null) {
			DramaSpine.RunCharacterAction(curSkeletonAnimation, _debugAction, 30);
			_debugAction = CharacterAction.Think;
		}
	}
	// Shy debug
	private void MotionDebug4() {
		if (curSkeletonAnimation != null) {
			DramaSpine.RunCharacterAction(curSkeletonAnimation, _debugAction, 40);
			_debugAction = CharacterAction.Shy;
		}
	}
	// Motion2(Idle) debug
	private void MotionDebug5() {
		if (curSkeletonAnimation != null) {
			DramaSpine.RunCharacterAction(curSkeletonAnimation, _debugAction, 50);
			_debugAction = CharacterAction.Motion2;
		}
	}
}
