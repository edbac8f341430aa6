/*
 * Shows the popup that closes an episode: Show loads the novel's title art and banner colours,
 * switches between the reward and no-reward layout, plays the intro animation, fills in the
 * episode name, and may open a store-rating prompt. ConfirmBtn closes the popup once. When a
 * reward was given, it first flies a diamond effect to the menu's diamond counter, then calls the
 * callback passed to Show. The reward flag and callback stored by Show are read later by
 * PopupClose, so Show must run before ConfirmBtn.
 */
using UniRx.Async;
using NovelEngine;
using System;
using UnityEngine;

public class EpisodeEndPopup : MonoBehaviour
{
    [SerializeField] private UIPanel _popupPanel = null;
    [SerializeField] private UITexture _titleTexture = null;
    [SerializeField] private UITexture _bgTexture = null;
    [SerializeField] private UISprite _bg1Sprite = null;
    [SerializeField] private UISprite _bg2Sprite = null;
    [SerializeField] private UISprite _bg3Sprite = null;
    [SerializeField] private UILabel _textLabel = null;
    [SerializeField] private Animator _animator = null;
    [SerializeField] private GameObject _confirmBtnObj = null;
    [SerializeField] private GameObject _rewardObj = null;
    [SerializeField] private UILabel _rewardNumberLabel = null;
    [SerializeField] private UILabel _confirmBtnLabel = null;
    [SerializeField] private GameObject _rewardContentsObj = null;
    [SerializeField] private UILabel _noRewardsLabel = null;
    [SerializeField] private GameObject _rewardPrefab;

    private NovelListData _novelListData = null;

    /// <summary>
    /// Cleared by the first ConfirmBtn and never set back, so only the first tap on this component
    /// closes the popup.
    /// </summary>
    private bool _active = true;
    private GameMenu _gamemenu = null;
    /// <summary>
    /// Kept from Show so that PopupClose knows whether to play the diamond effect.
    /// </summary>
    private bool _reward = false;

    public async UniTask Show(NovelListData data, bool reward, Action onEpisodeEnd)
    {
        _novelListData = data;
        _reward = reward;
        OnEpisodeEnd = onEpisodeEnd;

        // Art is loaded before the animator is enabled, so the intro never plays over textures
        // left from an earlier novel.
        await LoadNovelResourcesAsync();

        _animator.enabled = true;

        if (reward)
        {
            _rewardNumberLabel.text = ConfigTable.EpisodeEndReward.ToString();
            _confirmBtnLabel.text = LocaleTable.GetString("episodereward_button");

            if(_rewardContentsObj.activeSelf==false)
                _rewardContentsObj.SetActive(true);
            if(_noRewardsLabel.gameObject.activeSelf==true)
                _noRewardsLabel.gameObject.SetActive(false);

            _animator.Play("Popup_EpisodeEnding_in");
        }
        else
        {
            _confirmBtnLabel.text = LocaleTable.GetString("common_popup_ok");

            if (_rewardContentsObj.activeSelf == true)
                _rewardContentsObj.SetActive(false);
            if (_noRewardsLabel.gameObject.activeSelf == false)
                _noRewardsLabel.gameObject.SetActive(true);

            _animator.Play("Popup_EpisodeEnding_in");
        }

        // A secret episode read last (index above 0) takes priority for the name shown. Otherwise
        // the regular ReadEpisode is used. The two locale lines are joined with CRLF, and the
        // episode name fills the {0} placeholder.
        var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());
        if (userNovel.LastReadSecretEpisode > 0)
        {
            var episodeTableData = Singleton<EpisodeTable>.Instance.Get(userNovel.LastReadSecretEpisode);

            string episodeText = LocaleTable.GetString("episodereward_text1") + "\r\n";
            episodeText += LocaleTable.GetString("episodereward_text2");

            _textLabel.text = string.Format(episodeText, episodeTableData.Name);
        }
        else
        {
            var episodeTableData = Singleton<EpisodeTable>.Instance.Get(userNovel.ReadEpisode);

            string episodeText = LocaleTable.GetString("episodereward_text1") + "\r\n";
            episodeText += LocaleTable.GetString("episodereward_text2");

            _textLabel.text = string.Format(episodeText, episodeTableData.Name);
        }


        // アニメーション再生完了まで待つ
        await UniTask.DelayFrame(2, PlayerLoopTiming.Update);
        await UniTask.WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f, PlayerLoopTiming.Update);
        // 残高表示
        if (reward)
        {
            // The menu is looked up by object name on each use. If it is missing, the balance
            // display is skipped without error.
            var menu = GameObject.Find("Panel_Menu");
            if (menu != null)
            {
                _gamemenu = menu.GetComponent<GameMenu>();
                _gamemenu.RewardShow(2);
            }
        }

        // The counter is persisted and incremented on every Show, whether or not a reward was
        // given. It is saved at the end even when no prompt opens. For example, count 3 shows four
        // buttons, count 6 or 9 adds a reject button, and counts 4 and 5 show nothing.
        int reviewCount = PlayerPrefs.GetInt("REVIEW_COUNT", 0);
        reviewCount++;
        Debug.Log("reviewCount = " + reviewCount);
        if (reviewCount % 3 == 0)
        {
            PaperPlaneTools.RateBox.Instance.Init(PaperPlaneTools.RateBox.GetStoreUrl("YOUR_APP_STORE_ID", "com.example.novelapp"));
            Debug.Log("rate url = " + PaperPlaneTools.RateBox.Instance.RateUrl);

            bool rateShow = false;
            if (reviewCount < 6)
            {
                Debug.Log("RateBox.Instance.Show();");
                rateShow = PaperPlaneTools.RateBox.Instance.Show(LocaleTable.GetString("review_popup_title"),
                                                                 LocaleTable.GetString("review_popup_text"),
                                                                 LocaleTable.GetString("review_popup_ok"),
                                                                 LocaleTable.GetString("review_popup_later"));
            }
            else
            {
                Debug.Log("RateBox.Instance.Show();");
                rateShow = PaperPlaneTools.RateBox.Instance.Show(LocaleTable.GetString("review_popup_title"),
                                                                 LocaleTable.GetString("review_popup_text"),
                                                                 LocaleTable.GetString("review_popup_ok"),
                                                                 LocaleTable.GetString("review_popup_later"),
                                                                 LocaleTable.GetString("review_popup_reject"));
            }

            // Show returns whether the rating dialog actually appeared, and only then is the event
            // sent.
            if (rateShow)
                Singleton<BranchManager>.Instance.SendEvent("Open_Rate_Popup");
        }

        PlayerPrefs.SetInt("REVIEW_COUNT", reviewCount);
    }



    /// <summary>
    /// Always returns true, and Show ignores the result.
    /// </summary>
    private async UniTask<bool> LoadNovelResourcesAsync()
    {
        // Cleared first so that a failed load leaves no stale image. A null result leaves the
        // texture empty and does not change whether its object is active.
        _titleTexture.mainTexture = null;
        _bgTexture.mainTexture = null;

        var titleTask = Singleton<NovelLoader>.Instance.LoadTitle(_novelListData);
        var titleBgTask = Singleton<NovelLoader>.Instance.LoadTitleBg(_novelListData);
        // WhenAll returns results in input order: index 0 is the title and index 1 is the
        // background.
        var result = await UniTask.WhenAll(new[] { titleTask, titleBgTask });
        if (result[0] != null)
        {
            _titleTexture.mainTexture = result[0];
            _titleTexture.gameObject.SetActive(true);
        }
        if (result[1] != null)
        {
            _bgTexture.mainTexture = result[1];
            _bgTexture.gameObject.SetActive(true);
        }

        if (_novelListData.BannerColor1 != null)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString(_novelListData.BannerColor1, out color))
            {
                // Only RGB comes from the HTML colour string, and the sprite's own alpha is kept.
                // A null or unparsable string leaves the colour unchanged.
                _bg1Sprite.color = new Color(color.r, color.g, color.b, _bg1Sprite.color.a);
            }
        }
        if (_novelListData.BannerColor2 != null)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString(_novelListData.BannerColor2, out color))
            {
                _bg2Sprite.color = new Color(color.r, color.g, color.b, _bg2Sprite.color.a);
            }
        }
        if (_novelListData.BannerColor3 != null)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString(_novelListData.BannerColor3, out color))
            {
                _bg3Sprite.color = new Color(color.r, color.g, color.b, _bg3Sprite.color.a);
            }
        }

        return true;
    }



    /// <summary>
    /// Button handler. The close runs without being awaited, so ConfirmBtn returns at once.
    /// </summary>
    public void ConfirmBtn()
    {
        if (_active)
        {
            _active = false;
            PopupClose();
        }
    }

    async UniTask PopupClose()
    {
        if (_reward)
        {
            var menu = GameObject.Find("Panel_Menu");
            if (menu != null)
            {
                _gamemenu = menu.GetComponent<GameMenu>();
                // The effect is parented to this popup. It moves a diamond from the reward icon to
                // the menu's diamond icon and calls RewardAdd as its completion callback.
                var obj = NGUITools.AddChild(gameObject, _rewardPrefab);
                var rewardEffect = obj.GetComponent<GetRewardEffect>();
                Vector3 diapos = _gamemenu._rewardDiamondObj.transform.position;
                rewardEffect.ShowDiamond(_rewardObj.transform.position, diapos, ConfigTable.EpisodeEndReward, _gamemenu.RewardAdd);
                // A fixed 2000 ms wait before closing the menu's reward display. It is not tied to
                // when the effect finishes.
                await UniTask.Delay(2000);
                _gamemenu.RewardClose();
            }

        }

        _popupPanel.depth = 30;
        // Hands control back to the caller of Show. This happens whether or not the menu was
        // found.
        OnEpisodeEnd();
    }

    private event Action OnEpisodeEnd;
}
