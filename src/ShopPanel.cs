/*
 * Drives a shop panel that builds event-bundle slots and regular heart and diamond slots from
 * ShopTable rows, starts purchases through StoreUtil and reacts to their results. Show caches
 * layout positions, then InitEventItems picks an event group and fills event slots, moving the
 * regular block into the event block's place when no event items are built. InitNormalItems fills
 * the regular slots once and keeps them across shows. A tap sets OnPurchaseResult, opens a loading
 * panel and sets buyRequested before calling BuyProduct; the result callback, or OnDisable, closes
 * the loading panel and clears the flag.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : MonoBehaviour, IPanel
{
    [SerializeField]
    GameObject eventItemRoot;
    [SerializeField]
    UILabel eventNameLabel;
    [SerializeField]
    UILabel eventTimeLabel;
    [SerializeField]
    GameObject[] eventItemPrefab;

    [SerializeField]
    GameObject normalItemRoot;
    [SerializeField]
    GameObject heartItemPrefab;
    [SerializeField]
    GameObject diaItemPrefab;
    [SerializeField]
    UITable heartTable;

    [SerializeField]
    GameObject scrollView;

    [SerializeField]
    GameObject _rewardPrefab;

    [HideInInspector]
    public TopPanel topPanel;

    /// <summary>
    /// -1 marks the cached root heights as not yet read; Show stores the scene positions on its
    /// first call so later moves of normalItemRoot can be undone.
    /// </summary>
    float eventItemRootY = -1;
    float normalItemRootY = -1;

    /// <summary>
    /// Built once by InitNormalItems and not cleared here, so regular items survive Hide and Show;
    /// eventItemList is rebuilt on each Show and emptied by CleanUpEvent.
    /// </summary>
    List<ShopItem> normalItemList;
    List<EventShopItem> eventItemList;

    EventGroupData eventGroupData = null;
    /// <summary>
    /// Parsed from the group's EndDate; a failed TryParse sets it to DateTime.MinValue, so
    /// UpdateRemainTime then writes an empty label.
    /// </summary>
    DateTime endTime = DateTime.MaxValue;

    /// <summary>
    /// Measured in Time.realtimeSinceStartup seconds; Show resets it to 0 so the next
    /// UpdateRemainTime passes the one-second interval check at once.
    /// </summary>
    float lastRemainTimeUpdate = 0;
    float RemainTimeUpdateInterval = 1f;

    GameObject uiRoot;
    LoadingPanel loadingPanel = null;

    bool isShow = false;
    bool buyRequested = false;

    public bool IsShow
    {
        get { return isShow; }
    }

    /// <summary>
    /// Static so other components can read them; set from the hex strings on each Show and left at
    /// the default Color until the first Show.
    /// </summary>
    public static Color heartColor;
    public static Color diamondColor;

    /// <summary>
    /// Show sets -1000 so the next non-forced CheckScrollUpdate sees a change unless the view sits
    /// exactly at that y, and re-applies the top panel type.
    /// </summary>
    float scrollY = 0;


    public void Show()
    {
        // First Show only: reads both roots' original local y before InitEventItems can move
        // normalItemRoot.
        if (eventItemRootY == -1)
        {
            eventItemRootY = eventItemRoot.transform.localPosition.y;
            normalItemRootY = normalItemRoot.transform.localPosition.y;
        }

        if (ColorUtility.TryParseHtmlString("#FF29AE", out Color heartC))
        {
            heartColor = heartC;
        }
        if (ColorUtility.TryParseHtmlString("#7E4CFF", out Color diamondC))
        {
            diamondColor = diamondC;
        }

        gameObject.SetActive(true);
        // Reset so InitEventItems chooses the group afresh and the countdown refreshes on the next
        // check.
        eventGroupData = null;
        lastRemainTimeUpdate = 0;

        InitEventItems();
        InitNormalItems();

        isShow = true;
        scrollY = -1000;

        // Loading, notice and error popups are opened under this parent object.
        uiRoot = transform.parent.gameObject;

        StoreUtil.Instance.InitIfPending();

        BranchManager.Instance.SendEvent("View_Store");
    }

    public void Hide()
    {
        // Destroys the event item objects so the next Show rebuilds them from the event group
        // chosen then; regular items stay.
        CleanUpEvent();
        gameObject.SetActive(false);
        isShow = false;
    }

    private void InitEventItems()
    {
        // A positive test override picks the event group by table id instead of StoreUtil's
        // choice.
        if (TestVars.forceEventGroup.IntValue > 0)
        {
            eventGroupData = EventGroupTable.Instance.Get(TestVars.forceEventGroup.IntValue);
        }
        else
        {
            eventGroupData = StoreUtil.Instance.GetEventGroup();
        }
        

        bool isAvailable = false;
        if (eventGroupData != null)
        {
            if (DateTime.TryParse(eventGroupData.EndDate, out endTime))
            {
                UpdateRemainTime();
            }
            else
            {
                eventTimeLabel.text = "";
            }

            // Event items are built even when EndDate fails to parse; only the time label is
            // blanked.
            isAvailable = _InitEventItems(eventGroupData);
        }

        // With no event items, normalItemRoot moves to the event root's original y so the regular
        // block takes its place; otherwise it returns to its own cached y. Example: roots at y 200
        // and -300 put the regular block at 200 when no event is shown.
        if (isAvailable)
        {
            eventItemRoot.SetActive(true);
            normalItemRoot.transform.localPosition = new Vector3(normalItemRoot.transform.localPosition.x, normalItemRootY, normalItemRoot.transform.localPosition.z);
        }
        else
        {
            eventItemRoot.SetActive(false);
            normalItemRoot.transform.localPosition = new Vector3(normalItemRoot.transform.localPosition.x, eventItemRootY, normalItemRoot.transform.localPosition.z);
        }
    }

    private void Update()
    {
        UpdateRemainTime();
    }

    void OnDisable()
    {
        // 이미 로딩창이 떴는데 계속 구매시도가 오면 로딩창 사라지지 않는 문제가 있습니다
        if (StoreUtil.Instance != null)
        {
            Debug.Log("ShopPanel OnDisable");
            // Drops the purchase callback so a result arriving after the panel closes does not run
            // this panel's handler or touch a loading panel that is gone. The Korean note above
            // describes the loading indicator not clearing when purchase attempts keep arriving.
            // As that result no longer comes here, the pending purchase's indicator and flag are
            // released too, so a purchase can start again when the panel is shown.
            StoreUtil.Instance.OnPurchaseResult = null;
            buyRequested = false;
            if (loadingPanel != null)
            {
                loadingPanel.Hide(true);
                loadingPanel = null;
            }
        }
        
    }

    private void UpdateRemainTime()
    {
        if (eventGroupData == null)
        {
            return;
        }

        // realtimeSinceStartup keeps counting while Time.timeScale is 0, so the countdown still
        // refreshes during a pause.
        float now = Time.realtimeSinceStartup;
        if (now - lastRemainTimeUpdate < RemainTimeUpdateInterval)
        {
            return;
        }
        lastRemainTimeUpdate = now;

        // Example: 1 day, 2 h, 30 min and 45 s left pass 1, 2 and 30; seconds are dropped, so the
        // text changes about once a minute though it is rewritten up to once a second.
        if (endTime > DateTime.Now)
        {
            TimeSpan span = endTime - DateTime.Now;
            eventTimeLabel.text = LocaleTable.GetString("shop_event_time", new object[] { span.Days, span.Hours, span.Minutes });
        }
        else
        {
            eventTimeLabel.text = "";
        }
    }

    private void InitNormalItems()
    {
        if (normalItemList != null)
        {
            return;
        }

        normalItemList = new List<ShopItem>();

        // With no table data the list stays empty but non-null, so later Shows do not retry.
        ShopData[] shopDatas = Singleton<ShopTable>.Instance.Data;
        if (shopDatas == null)
        {
            return;
        }

        // ItemType 1 rows fill heart slots and ItemType 2 rows fill diamond slots; ItemType 3 rows
        // are left to _InitEventItems.
        shopDatas = shopDatas.Where(x => x.ItemType == 1 || x.ItemType == 2).ToArray();
        shopDatas = shopDatas.OrderBy(x => x.Order).ToArray();

        // Each type counts its own slots: after sorting by Order, rows of type 1, 2, 1 go to
        // Slot_h0, Slot_d0 and Slot_h1.
        int heartIndex = 0, diaIndex = 0;
        for (int i = 0; i < shopDatas.Length; i++)
        {
            string slotName = null;
            if (shopDatas[i].ItemType == 1)
            {
                slotName = "Slot_h" + heartIndex;
                heartIndex++;
            } else
            {
                slotName = "Slot_d" + diaIndex;
                diaIndex++;
            }

            Transform slot = heartTable.transform.Find(slotName);
            if (slot == null)
            {
                // The first row without a matching slot ends the loop, so later rows are skipped
                // even if their type still has free slots.
                break;
            }
            slot.gameObject.SetActive(true);

            GameObject go = NGUITools.AddChild(slot.gameObject, shopDatas[i].ItemType == 1 ? heartItemPrefab : diaItemPrefab);
            ShopItem script = go.GetComponent<ShopItem>();
            if (script != null)
            {
                script.SetData(shopDatas[i]);
                script.onShopClick = ShopClick;
                normalItemList.Add(script);
            }
        }

        // heartIndex counts heart rows tried, including one whose slot was missing; with three or
        // fewer, Slot_h3 to Slot_h5 are hidden.
        if (heartIndex <= 3)
        {
            for (int i = 3; i <=5; i++)
            {
                Transform slot = heartTable.transform.Find("Slot_h" + i);
                if (slot != null)
                {
                    slot.gameObject.SetActive(false);
                }
            }

        }

        // Rearranges the table after slots were shown or hidden above.
        heartTable.Reposition();
    }

    private bool _InitEventItems(EventGroupData eventGroupData)
    {
        eventItemList = new List<EventShopItem>();

        ShopData[] shopDatas = Singleton<ShopTable>.Instance.Data;
        if (shopDatas == null)
        {
            Debug.LogError("ShopTable null");
            return false;
        }

        int[] arr = eventGroupData.shopIndexList;
        if (arr == null || arr.Length == 0)
        {
            Debug.LogError("shopIndexList null");
            return false;
        }

        // Keeps only event rows whose Index appears in the group's shopIndexList; a repeated index
        // in the list still yields one row.
        shopDatas = shopDatas.Where(x => x.ItemType == 3 && Array.IndexOf(arr, x.Index) >= 0).ToArray();
        if (shopDatas.Length == 0)
        {
            Debug.LogError("shop event length 0");
            return false;
        }
        shopDatas = shopDatas.OrderBy(x => x.Order).ToArray();

        // The layout follows the item count: 3 items use List/Slot_3, whose children are named 0,
        // 1 and 2, and prefab eventItemPrefab[2].
        string slotName = "List/Slot_" + shopDatas.Length;
        Transform slotRoot = eventItemRoot.transform.Find(slotName);
        if (slotRoot == null)
        {
            Debug.LogError(string.Format("slotName {0} null", slotName));
            return false;
        }

        // Guards the prefab index below, where n items use eventItemPrefab[n - 1].
        if (shopDatas.Length > eventItemPrefab.Length)
        {
            Debug.LogError(string.Format("event list {0} > prefab {1}", shopDatas.Length, eventItemPrefab.Length));
            return false;
        }

        GameObject prefab = eventItemPrefab[shopDatas.Length - 1];

        for (int i = 0; i < shopDatas.Length; i++)
        {
            Transform eventSlot = slotRoot.transform.Find("" + i);

            GameObject go = NGUITools.AddChild(eventSlot.gameObject, prefab);
            EventShopItem script = go.GetComponent<EventShopItem>();
            if (script != null)
            {
                script.SetData(shopDatas[i], eventGroupData);
                script.onShopClick = EventShopClick;
                eventItemList.Add(script);
            }
        }

        return true;
    }

    private bool ShopClick(ShopData shopData)
    {
        // A pending purchase blocks further taps until OnPurchaseResult or OnDisable clears the
        // flag, so only one BuyProduct is in flight from this panel while it is shown.
        if (buyRequested)
        {
            return false;
        }

        Debug.Log("ShopClick " + shopData.Index);
        // Replaces any earlier callback, so only the latest purchase's result reaches this panel;
        // false marks a regular purchase, which gets no buy effect.
        StoreUtil.Instance.OnPurchaseResult = (shopIndex) =>
        {
            OnShopResult(false, shopIndex);
            buyRequested = false;
        };

        // Hides a leftover loading panel before opening a new one so only one is tracked.
        if (loadingPanel != null)
        {
            loadingPanel.Hide(true);
        }
        loadingPanel = PopupManager.Instance.ShowLoading(uiRoot);
        buyRequested = true;
        StoreUtil.Instance.BuyProduct(shopData, 0);

        // Sends the product id of the running platform's store; other platforms send nothing.
        if (Application.platform == RuntimePlatform.Android)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.GoogleProductId, "no");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.AppleProductId, "no");
        }

        return true;
    }

    private bool EventShopClick(ShopData shopData)
    {
        if (buyRequested)
        {
            return false;
        }

        Debug.Log("EventShopClick " + shopData.Index);

        bool sentEvenSelect = false;
        // A non-repurchasable item already bought in this event group, or a group outside its time
        // window, shows a notice and starts no purchase.
        if (shopData.Repurchase == 0 && Singleton<UserManager>.Instance.User.IsBought(shopData.Index, eventGroupData.Index))
        {
            PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_already_purchased", new object[] { }));
        }
        else if (eventGroupData.IsOnTime == false)
        {
            PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_event_wrong_time", new object[] { }));
        }
        else
        {
            StoreUtil.Instance.OnPurchaseResult = (shopIndex) =>
            {
                OnShopResult(true, shopIndex);
                buyRequested = false;
            };

            if (loadingPanel != null)
            {
                loadingPanel.Hide(true);
            }
            loadingPanel = PopupManager.Instance.ShowLoading(uiRoot);
            buyRequested = true;
            StoreUtil.Instance.BuyProduct(shopData, eventGroupData.Index);
            sentEvenSelect = true;
        }

        // The select event is sent for blocked taps too; the return value reports whether a
        // purchase started.
        if (Application.platform == RuntimePlatform.Android)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.GoogleProductId, "no");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.AppleProductId, "no");
        }

        return sentEvenSelect;
    }

    public void CleanUpEvent()
    {
        if (eventItemList != null)
        {
            foreach (EventShopItem item in eventItemList)
            {
                // Destroys the object added under each event slot so the next build can add fresh
                // ones.
                Destroy(item.gameObject);
            }
            eventItemList.Clear();
        }
    }

    private void OnShopResult(bool isEvent, int shopIndex)
    {
        Debug.Log("OnShopResult " + shopIndex);
        if (loadingPanel != null)
        {
            loadingPanel.Hide(true);
            loadingPanel = null;
        }

        // A positive index counts as success and, for event purchases, plays the effect on the
        // item with that Index; -1 shows a purchase error; 0 or other negatives only close the
        // loading panel.
        if (shopIndex > 0)
        {
            if (isEvent)
            {
                EventShopItem boughtItem = eventItemList.Find((EventShopItem item) =>
                {
                    return item.shopData.Index == shopIndex;
                });

                if (boughtItem != null)
                {
                    boughtItem.ShowBuyEffect();
                }
            }
        }
        else if (shopIndex == -1)
        {
            PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_purchase", new object[] { }));
        }
    }

    public void OnDescClick()
    {
        PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("shop_notice_full", new object[] { }));
    }

    /// <summary>
    /// Sets the top panel from the scroll view's y: above 0 selects Simple, 0 or below Default, so
    /// y 12.5 gives Simple. Without force it acts only when y changed since the last call.
    /// </summary>
    public void CheckScrollUpdate(bool force = false)
    {
        if (topPanel == null || scrollView == null)
        {
            return;
        }

        var newY = scrollView.transform.localPosition.y;

        if (!force && newY == scrollY)
        {
            return;
        }

        scrollY = newY;

        if (scrollY > 0)
        {
            topPanel?.SetType(TopPanel.Type.Simple);
        } else
        {
            topPanel?.SetType(TopPanel.Type.Default);
        }
    }

    private void RewardEffect(ShopData shopData, ShopItem shopItem, bool effect)
    {
        var top = topPanel.GetComponent<TopPanel>();
        if (shopData.Diamond > 0)
        {
            var go = NGUITools.AddChild(gameObject, _rewardPrefab);
            var effectScript = go.GetComponent<GetRewardEffect>();
            var to = top.rewardDiaObj.transform.position;
            var from = shopItem.gameObject.transform.position;
            if (effect)
                effectScript.ShowDiamond(from, to, shopData.Diamond, topPanel.DiamondRewardAdd);
            else
                effectScript.ShowDiamond(from, to, shopData.Diamond, null);
        }
        else if (shopData.Heart > 0)
        {
            var go = NGUITools.AddChild(gameObject, _rewardPrefab);
            var effectScript = go.GetComponent<GetRewardEffect>();
            var to = top.rewardHeartObj.transform.position;
            var from = shopItem.gameObject.transform.position;
            if (effect)
                effectScript.ShowHeart(from, to, shopData.Heart, topPanel.HeartRewardAdd);
            else
                effectScript.ShowHeart(from, to, shopData.Heart, null);
        }
    }

}
