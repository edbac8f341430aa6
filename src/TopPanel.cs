/*
 * Drives the lobby top bar, which shows heart and diamond counts, a countdown to the next heart
 * recharge, and a title or title image. It also recolours the bar's parts by look type. Awake
 * copies each widget's scene colour into slot 0 of its colour array, so type 0 restores the
 * authored look, and SetType moves every part to the chosen index. The counts follow UserManager
 * through a listener that is registered while enabled, and reward effects can bump them directly
 * through HeartRewardAdd and DiamondRewardAdd.
 */
using System;
using DG.Tweening;
using UnityEngine;



public class TopPanel : MonoBehaviour
{
    /// <summary>
    /// The bar's looks, indexes of its colour arrays: Default the scene's own, Simple over a
    /// picture or colour band, Heart for the shop.
    /// </summary>
    public static class Type
    {
        public const int Default = 0;
        public const int Simple = 1;
        public const int Heart = 2;
    }

    [SerializeField]
    private UIWidget rightWidget = null;
    [SerializeField]
    private UIWidget leftWidget = null;

    [SerializeField]
    private UISprite bgImage = null;
    [SerializeField]
    private Color[] bgImageColors = null;

    [SerializeField]
    private UIButton backButton = null;
    [SerializeField]
    private Color[] backButtonColors = null;

    [SerializeField]
    private UILabel _titleLabel = null;

    [SerializeField]
    private GameObject titleImage = null;
    [SerializeField]
    private UISprite titleImage2 = null;
    [SerializeField]
    private Color[] titleColors = null;

    [SerializeField]
    private UILabel _heartLabel = null;
    [SerializeField]
    private Color[] heartColors = null;

    [SerializeField]
    private UILabel _diaLabel = null;
    [SerializeField]
    private Color[] diaColors = null;

    [SerializeField]
    private GameObject timerObj = null;
    [SerializeField]
    private UILabel heartTime = null;
    [SerializeField]
    private Color[] heartTimeColors = null;

    [SerializeField]
    private UIButton menuButton = null;
    [SerializeField]
    private Color[] menuButtonColors = null;

    [SerializeField]
    private float colorTweenDuration = 0.15f;
    [SerializeField]
    private Animator animator = null;

    /// <summary>
    /// Holds the look currently applied. A value of -1 means none, so the next SetType always runs.
    /// </summary>
    int type = -1;

    /// <summary>
    /// Holds the last counts drawn on the labels. The -1 start makes the first SetUser draw
    /// whatever the user holds.
    /// </summary>
    private int heartCount = -1;
    private int diaCount = -1;

    public delegate void OnButtonClick();
    public OnButtonClick onMenuClick;
    public OnButtonClick onClose;
    public OnButtonClick onHeartClick;
    public OnButtonClick onDiaClick;

    private bool isIn = false;
    private bool isBig = true;


    // reward 애니메이션시 연동하기 위한 것들..
    public GameObject rewardHeartObj;
    public Animator heartAnimator;

    public GameObject rewardDiaObj;
    public Animator diaAnimator;



    /// <summary>
    /// UpdateTimer reads this every frame, and false hides the timer. Start sets it true and MoveIn
    /// toggles it.
    /// </summary>
    public bool ShowHeartTimer { get; set; }

    /// <summary>
    /// Index 0 of each colour array is overwritten with the widget's scene colour. An empty array
    /// keeps its widget out of recolouring. The title label takes backButtonColors[1], the Simple
    /// entry, once here.
    /// </summary>
    void Awake()
    {
        if (bgImageColors.Length >= 1)
        {
            bgImageColors[0] = bgImage.color;
        }

        if (titleColors.Length >= 1)
        {
            titleColors[0] = titleImage2.color;
        }

        if (diaColors.Length >= 1)
        {
            diaColors[0] = _diaLabel.color;
        }

        if (heartColors.Length >= 1)
        {
            heartColors[0] = _heartLabel.color;
        }

        if (heartTimeColors.Length >= 1)
        {
            heartTimeColors[0] = heartTime.color;
        }

        if (menuButtonColors.Length >= 1)
        {
            menuButtonColors[0] = menuButton.defaultColor;
        }

        if (backButtonColors.Length >= 1)
        {
            backButtonColors[0] = backButton.defaultColor;
        }

        if (backButtonColors.Length >= 2)
        {
            _titleLabel.color = backButtonColors[1];
        }
    }

    private void Start()
    {
        animator.Play("UI_NovelLobby_Top_rightIdle");

        ShowHeartTimer = true;
       

       
    }

    private void Update()
    {
        UpdateTimer();
    }

    /// <summary>
    /// Repeat calls with the current state are ignored. Moving the right side in hides the heart
    /// timer, and moving it out shows it again.
    /// </summary>
    public void MoveIn(bool isIn)
    {
        if (this.isIn == isIn)
            return;

        this.isIn = isIn;

        if (isIn)
        {
            animator.Play("UI_NovelLobby_Top_rightIn");
            ShowHeartTimer = false;
        }
        else
        {
            animator.Play("UI_NovelLobby_Top_rightout");
            ShowHeartTimer = true;
        }
    }

    /// <summary>
    /// Tweens both side widgets' bottom anchor offsets to -232 when big or -160 when small, over
    /// colorTweenDuration. A call with the current size does nothing.
    /// </summary>
    public void ChangeSize(bool isBig)
    {

        if (this.isBig == isBig)
            return;
        
        this.isBig = isBig;
        
        DOTween.To(() => { return rightWidget.bottomAnchor.absolute; }, (int v) =>
        {
            rightWidget.bottomAnchor.absolute = v;
        },
         isBig ? -232 : -160, colorTweenDuration);
        
         DOTween.To(() => { return leftWidget.bottomAnchor.absolute; }, (int v) =>
        {
            leftWidget.bottomAnchor.absolute = v;
        },
        isBig ? -232 : -160, colorTweenDuration);
        
    }

    public void ClearType()
    {
        type = -1;
    }

    /// <summary>
    /// Negative types are ignored, and the current type is skipped unless force is set. With bgOnly
    /// set, only the background is recoloured. Each part changes only if its array has an entry for
    /// the type; with two-entry arrays, for example, type 2 leaves that part as it is.
    /// </summary>
    public void SetType(int type, bool tween = true, bool bgOnly = false, bool force = false)
    {
        if (type < 0)
            return;

        if (!force && this.type == type)
        {
            return;
        }

        this.type = type;

        ChangeColor(bgImage, bgImageColors, type, tween);

        if (!bgOnly)
        {
            ChangeColor(titleImage2, titleColors, type, tween);

            ChangeColor(_diaLabel, diaColors, type, tween);
            ChangeColor(_heartLabel, heartColors, type, tween);
            ChangeColor(heartTime, heartTimeColors, type, tween);

            ChangeButtonColor(menuButton, menuButtonColors, type, tween);
            ChangeButtonColor(backButton, backButtonColors, type, tween);
        }

    }

    /// <summary>
    /// Tweens or sets the widget to colorList[type]. A type past the end of the array leaves the
    /// widget unchanged.
    /// </summary>
    private void ChangeColor(UIWidget widget, Color[] colorList, int type, bool tween)
    {
        if (type >= colorList.Length)
            return;

        if (tween)
        {
            DOTween.To(() => { return widget.color; }, (Color c) =>
            {
                widget.color = c;
            },
             colorList[type], colorTweenDuration);
        }
        else
        {
            widget.color = colorList[type];
        }
    }
    /// <summary>
    /// Fades the widget fully in or out, either tweened over colorTweenDuration or at once.
    /// </summary>
    private void ChangeAlpha(UIWidget widget, bool toShow, bool tween)
    {

        if (tween)
        {
            DOTween.To(() => { return widget.alpha; }, (float c) =>
            {
                widget.alpha = c;
            },
             (toShow ? 1 : 0), colorTweenDuration);
        }
        else
        {
            widget.alpha = (toShow ? 1 : 0);
        }
    }

    /// <summary>
    /// Sets defaultColor at once, then tweens or sets the first UISprite on the button or its
    /// children. A button without a sprite gets only defaultColor.
    /// </summary>
    private void ChangeButtonColor(UIButton button, Color[] colorList, int type, bool tween)
    {
        if (type >= colorList.Length)
            return;

        button.defaultColor = colorList[type];

        UISprite widget = button.gameObject.GetComponentInChildren<UISprite>();

        if (widget != null)
        {
            if (tween)
            {
                DOTween.To(() => { return widget.color; }, (Color c) =>
                {
                    widget.color = c;
                },
                 colorList[type], colorTweenDuration);
            }
            else
            {
                widget.color = colorList[type];
            }
        }

    }

    /// <summary>
    /// Null or empty text shows the title images in place of the label and back button. Any other
    /// text does the reverse.
    /// </summary>
    public void SetTitleInList(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            _titleLabel.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);
            titleImage.SetActive(true);
            titleImage2.gameObject.SetActive(true);
        }
        else
        {
            _titleLabel.gameObject.SetActive(true);
            backButton.gameObject.SetActive(true);
            titleImage.SetActive(false);
            titleImage2.gameObject.SetActive(false);
            _titleLabel.text = text;
        }
    }

    /// <summary>
    /// Always shows the back button and hides the title images. The label is shown only for
    /// non-empty text.
    /// </summary>
    public void SetTitle(string text)
    {
        backButton.gameObject.SetActive(true);
        titleImage.SetActive(false);
        titleImage2.gameObject.SetActive(false);

        if (string.IsNullOrEmpty(text))
        {
            _titleLabel.gameObject.SetActive(false);
        }
        else
        {
            _titleLabel.gameObject.SetActive(true);
            _titleLabel.text = text;
        }
    }

    /// <summary>
    /// Draws the current counts at once, then listens for user changes until disabled.
    /// </summary>
    void OnEnable()
    {
        SetUser(Singleton<UserManager>.Instance.User);
        Singleton<UserManager>.Instance.AddUserListener(UserUpdated);
    }

    void OnDisable()
    {
        // Unregisters only while the UserManager instance exists.
        if (Singleton<UserManager>.Instance != null)
        {
            Singleton<UserManager>.Instance.RemoveUserListener(UserUpdated);
        }
    }

    /// <summary>
    /// A null user is ignored. The labels are rewritten only when heart or diamond differs from the
    /// cached counts.
    /// </summary>
    private void SetUser(User user)
    {
        if (user != null)
        {
            if (heartCount == user.Heart && diaCount == user.Diamond) // 바뀐게 없으면 리턴
            {
                return;
            }

            heartCount = user.Heart;
            diaCount = user.Diamond;

            _heartLabel.text = heartCount.ToString();
            _diaLabel.text = diaCount.ToString();
        }
    }

    public void UserUpdated()
    {
        SetUser(Singleton<UserManager>.Instance.User);
    }

    public void OnHeartClick()
    {
        if (onHeartClick != null)
            onHeartClick();

        Singleton<BranchManager>.Instance.SendSelectStoreEvent("lobby", "heart");
    }

    public void OnDiaClick()
    {
        if (onDiaClick != null)
            onDiaClick();

        Singleton<BranchManager>.Instance.SendSelectStoreEvent("lobby", "diamond");
    }

    public void OnCloseClick()
    {
        if (onClose != null)
            onClose();
    }

    public void OnMenuClick()
    {
        if (onMenuClick != null)
            onMenuClick();
    }

    private void UpdateTimer()
    {
        if (ShowHeartTimer == false)
        {
            timerObj.SetActive(false);
            return;
        }

        // A zero date means no recharge is pending. The date is compared with DateTime.Now.Ticks,
        // so it is held in 100-nanosecond ticks.
        if (Singleton<UserManager>.Instance.User.NextHeartChargeDate != 0)
        {
            if (Singleton<UserManager>.Instance.User.Heart >= ConfigTable.MaxRechargeHeart)
            {
                timerObj.SetActive(false);
                return;
            }

            var deltaTime = Singleton<UserManager>.Instance.User.NextHeartChargeDate - DateTime.Now.Ticks;


            if (deltaTime > 0)
            {

                var time = TimeSpan.FromTicks(deltaTime);

                // hh is only the hours part of the TimeSpan. For example, 90 minutes left shows
                // 01:30:00, but 25 hours shows 01:00:00 because whole days are dropped.
                heartTime.text = time.ToString("hh\\:mm\\:ss");

                timerObj.SetActive(true);
            }
            else
            {
                timerObj.SetActive(false);
            }
        }
        else
        {
            timerObj.SetActive(false);
        }
    }

    /// <summary>
    /// Adds to the cached count and the label, not to the user. If the user's heart then equals the
    /// new cached count, SetUser skips redrawing. For example, cached 5 plus a reward of 3 gives 8,
    /// and a user value of 8 leaves the label alone.
    /// </summary>
    public void HeartRewardAdd(int value)
    {
        heartAnimator.Play("Goods_Interaction");
        heartCount += value;
        _heartLabel.text = heartCount.ToString();
    }

    /// <summary>
    /// Works the same way as HeartRewardAdd, but for the diamond count and label.
    /// </summary>
    public void DiamondRewardAdd(int value)
    {
        diaAnimator.Play("Goods_Interaction");
        diaCount += value;
        _diaLabel.text = diaCount.ToString();
    }

}
