/*
 * Builds a grid of reward slots from either the user's pending coupon reward or an event reward
 * table row. The content widget is sized for rows of three, and heart and diamond slots then get
 * effects that fly to the lobby top bar. Close first awaits an optional check, which for event
 * rewards claims the reward on the server and may chain into the next reward. It then plays the
 * out animation and destroys the popup, restoring any novel item table that was swapped and
 * refreshing the top bar counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx.Async;

public class RewardPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject _slotPrefab = null;
    [SerializeField]
    private GameObject _rewardPrefab = null;
    [SerializeField]
    private Animator _animator = null;
    [SerializeField]
    private UIGrid _uIGrid = null;
    [SerializeField]
    private UIWidget _contentsWidget = null;
    [SerializeField]
    private UILabel _titleLabel = null;

    /// <summary>
    /// Close awaits this before closing, and a false result keeps the popup open. Only
    /// ShowEventReward sets it, so coupon popups close without a check.
    /// </summary>
    private DoBeforeClose doBeforeClose;

    /// <summary>
    /// Holds heart and diamond slots only. Item slots are created in the grid but not listed here,
    /// so RewardEffect never animates them.
    /// </summary>
    private List<RewardSlot> _slot = new List<RewardSlot>();
    /// <summary>
    /// Holds the novel index that was loaded before CouponRewardShow first swapped the item table.
    /// A value of -1 means no swap happened.
    /// </summary>
    private int prevNovelIndex = -1;
    private bool isClosing = false;

    /// <summary>
    /// Reads the user's CouponReward node in this order: heart, diamond, then each novel's item
    /// list. It adds one slot per positive amount or known item. As async void it returns to its
    /// caller at the first await, and it ends by clearing the coupon reward on the user.
    /// </summary>
    public async void CouponRewardShow()
    {
        _slot.Clear();

        _titleLabel.text = LocaleTable.GetString("reward_popup_title");
        int slotCnt = 0;

        var rewardNode = Singleton<UserManager>.Instance.User.CouponReward;

        if (rewardNode["heart"] != null)
        {
            var heart = rewardNode["heart"].AsInt;
            Debug.Log("reward heart = " + heart);

            if (heart > 0)
            {
                var slot = AddSlot();
                if (slot != null)
                {
                    slot.SetHeart(heart);
                    _slot.Add(slot);
                }
                slotCnt++;
            }
        }

        if (rewardNode["diamond"] != null)
        {
            var diamond = rewardNode["diamond"].AsInt;
            Debug.Log("diamond heart = " + diamond);
            if (diamond > 0)
            {
                var slot = AddSlot();
                if (slot != null)
                {
                    slot.SetDiamond(diamond);
                    _slot.Add(slot);
                }
                slotCnt++;
            }
        }
        var novelsNode = rewardNode["novels"];
        if (novelsNode != null)
        {
            // Keys are novel indices as strings. A key that is not an integer is skipped along
            // with all its items.
            foreach (string novelIndexStr in novelsNode.Keys)
            {
                var novelNode = novelsNode[novelIndexStr];

                Debug.Log("novelIndexStr = " + novelIndexStr);
                int novelIndex;
                var parsed = int.TryParse(novelIndexStr, out novelIndex);
                if (parsed)
                {

                    // Item indices are looked up in whichever novel's table is loaded, so the
                    // table is swapped first. The index loaded before the first swap is kept so
                    // _Destroy can restore it.
                    if (Singleton<NovelLoader>.Instance.GetNovelIndex() != novelIndex)
                    {
                        // 서버에서 넘어온 소설의 아이템 인덱스가 현재 로드 되어있는 novel table의 소설 인덱스와 다르다면, 해당 novel table을 로드.

                        Singleton<ItemTable>.Instance.CleanUp(true);

                        if (prevNovelIndex == -1)
                            prevNovelIndex = Singleton<NovelLoader>.Instance.GetNovelIndex();
                        Singleton<NovelLoader>.Instance.SetNovel(novelIndex);
                        await Singleton<ItemTable>.Instance.LoadTableInstance(novelIndex);
                    }

                    var itemsNode = novelNode["items"];

                    if (itemsNode != null)
                    {
                        var arr = itemsNode.AsArray;

                        for (int i = 0; i < arr.Count; i++)
                        {
                            // Item indices are resolved in the table just loaded. An index the
                            // table doesn't know adds no slot and is not counted.
                            var data = Singleton<ItemTable>.Instance.Get(itemsNode[i].AsInt);

                            if (data != null)
                            {
                                Debug.Log("item = " + itemsNode[i].AsInt);
                                var slot = AddSlot();
                                if (slot != null)
                                    slot.SetItem(data.Name, data.ItemImage);
                                slotCnt++;
                            }
                        }

                    }
                }
            }
        }

        // Integer division makes this a ceiling over rows of three. For example, 4 slots give 1 +
        // 3/3 = 2 rows and a height of 2 * 460 + 100 = 1020. Zero slots give 1 row, because C#
        // truncates -1/3 to 0.
        int rowCount = (1 + (slotCnt - 1) / 3);
        _contentsWidget.height = rowCount * 460 + 100;

        // RewardEffect uses slot positions as effect start points, so it runs only after the grid
        // has been flagged to reposition and four frames have passed in total.
        await UniTask.DelayFrame(2, PlayerLoopTiming.Update);

        _uIGrid.repositionNow = true;

        await UniTask.DelayFrame(2, PlayerLoopTiming.Update);

        // No callback is passed, so the top bar counts are not bumped when these effects land.
        RewardEffect(false);

        Singleton<UserManager>.Instance.User.ClearCouponReward();
    }

    /// <summary>
    /// Clears the grid and fills it from an event table row: free heart, free diamond, then the
    /// comma-separated item indices of one novel. It then arms doBeforeClose so that closing claims
    /// this reward. Unlike the coupon path, its effects add to the top bar counts as they arrive.
    /// </summary>
    public async void ShowEventReward(RewardEventTableData rewardData)
    {
        while (_uIGrid.transform.childCount > 0)
        {
            NGUITools.Destroy(_uIGrid.transform.GetChild(0).gameObject);
        }

        _slot.Clear();

        _titleLabel.text = rewardData.rewardName;

        int slotCnt = 0;

        if (rewardData.freeHeart > 0)
        {
            var slot = AddSlot();
            if (slot != null)
            {
                slot.SetHeart(rewardData.freeHeart);
                _slot.Add(slot);
            }
            slotCnt++;

        }
        if (rewardData.freeDiamond > 0)
        {
            var slot = AddSlot();
            if (slot != null)
            {
                slot.SetDiamond(rewardData.freeDiamond);
                _slot.Add(slot);
            }
            slotCnt++;
        }
        var novelIndex = rewardData.novelIndex;
        if (novelIndex > 0)
        {
            Singleton<NovelLoader>.Instance.SetNovel(novelIndex);
            await Singleton<ItemTable>.Instance.LoadTableInstance(novelIndex);
            // Entries that fail int.TryParse, such as the empty one in "3,,5", are skipped.
            string[] itemIndexArray = rewardData.itemIndexArray.Split(',');
            for (int i = 0; i < itemIndexArray.Length; i++)
            {
                int itemIndex;
                if (int.TryParse(itemIndexArray[i], out itemIndex))
                {
                    var data = Singleton<ItemTable>.Instance.Get(itemIndex);

                    if (data != null)
                    {
                        var slot = AddSlot();
                        if (slot != null)
                            slot.SetItem(data.Name, data.ItemImage);
                        slotCnt++;
                    }
                }
            }
        }


        int rowCount = (1 + (slotCnt - 1) / 3);
        _contentsWidget.height = rowCount * 460 + 100;


        // Each call replaces the pending check, so when a claim chains into the next reward,
        // closing claims that one instead.
        doBeforeClose = () => { return RequestEventReward(rewardData); };


        _uIGrid.Reposition();


        await UniTask.DelayFrame(2, PlayerLoopTiming.Update);

        RewardEffect(true);
    }

    /// <summary>
    /// Instantiates the slot prefab under the grid. It returns null if the prefab has no
    /// RewardSlot; callers still count such a slot but don't fill it.
    /// </summary>
    private RewardSlot AddSlot()
    {
        var slotObj = NGUITools.AddChild(_uIGrid.gameObject, _slotPrefab);
        return slotObj.GetComponent<RewardSlot>();
    }



    /// <summary>
    /// Spawns one flying effect per listed slot, from the slot to the top bar's diamond or heart
    /// anchor. A slot with both values takes the diamond branch. When effect is true, the TopPanel
    /// add method is passed as the arrival callback. Nothing happens if no UI_NovelLobby_Top object
    /// exists.
    /// </summary>
    private void RewardEffect(bool effect)
    {
        var node = GameObject.Find("UI_NovelLobby_Top");

        if (node != null)
        {
            var topMenu = node.GetComponent<TopPanel>();

            for (var i = 0; i < _slot.Count; i++)
            {
                if (_slot[i].daimondValue > 0)
                {
                    var eObj = NGUITools.AddChild(gameObject, _rewardPrefab);

                    var rewardEffect = eObj.GetComponent<GetRewardEffect>();

                    var moveTo = topMenu.rewardDiaObj.transform.position;
                    var from = _slot[i].gameObject.transform.position;

                    if (effect)
                    {
                        rewardEffect.ShowDiamond(from, moveTo, _slot[i].daimondValue, topMenu.DiamondRewardAdd);
                    }
                    else
                    {

                        rewardEffect.ShowDiamond(from, moveTo, _slot[i].daimondValue, null);
                    }

                }

                else if (_slot[i].heartValue > 0)
                {
                    var eObj = NGUITools.AddChild(gameObject, _rewardPrefab);

                    var rewardEffect = eObj.GetComponent<GetRewardEffect>();

                    var moveTo = topMenu.rewardHeartObj.transform.position;
                    var from = _slot[i].gameObject.transform.position;
                    if (effect)
                    {

                        rewardEffect.ShowHeart(from, moveTo, _slot[i].heartValue, topMenu.HeartRewardAdd);
                    }
                    else
                    {
                        rewardEffect.ShowHeart(from, moveTo, _slot[i].heartValue, null);
                    }
                }
            }
        }

    }



    /// <summary>
    /// Claims the event reward on the server. On success with another reward pending, it plays out
    /// then in around ShowEventReward and returns false, so the popup stays. On success with
    /// nothing pending it returns true. On failure it also returns true, except for
    /// ErrorCode.Disconnect, which keeps the popup open.
    /// </summary>
    private async UniTask<bool> RequestEventReward(RewardEventTableData rewardData)
    {
        var result = await Singleton<UserManager>.Instance.RequestEventReward(rewardData.Index);
        if (ErrorCodeHelper.IsSuccess(result))
        {

            var nextRewardData = Singleton<UserManager>.Instance.GetEventReward();
            if (nextRewardData != null)
            {
                //  애니메이션 있으니까 끝나고 표시
                var clipName = "Popup_default_out";
                _animator.Play(clipName);
                // First throws if the controller has no clip with this name. The delay below waits
                // for the clip's length, converted to milliseconds.
                var clip = _animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
                var duration = clip ? clip.length : 0f;

                await UniTask.Delay((int)(duration * 1000), false, PlayerLoopTiming.Update);

                _animator.Play("Popup_default_in");
                ShowEventReward(nextRewardData);

                return false;
            }

            return true;
        }

        return result != ErrorCode.Disconnect;
    }

    /// <summary>
    /// isClosing stops a second Close while doBeforeClose is still being awaited. It is reset when
    /// the check asks to stay open.
    /// </summary>
    public async void Close()
    {
        if (isClosing)
            return;

        isClosing = true;
        if (doBeforeClose != null)
        {
            var result = await doBeforeClose();
            if (result == false)
            {
                isClosing = false;
                return;
            }

        }

        _animator.Play("Popup_default_out");
        StartCoroutine(_Destroy());
    }

    /// <summary>
    /// Restores the novel table saved by CouponRewardShow and waits until layer 0's current state
    /// has played through once. It then refreshes the top bar counts from the user and destroys the
    /// popup.
    /// </summary>
    IEnumerator _Destroy()
    {
        yield return new WaitForEndOfFrame();

        if (prevNovelIndex > 0)
        {
            // 현재 로드된 novel table을 이전 소설 인덱스로 다시 로드. 

            Singleton<ItemTable>.Instance.CleanUp(true);
            Singleton<NovelLoader>.Instance.SetNovel(prevNovelIndex);
            Singleton<ItemTable>.Instance.LoadTableInstance(prevNovelIndex);
        }


        yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);

        var node = GameObject.Find("UI_NovelLobby_Top");

        if (node != null)
        {
            var topMenu = node.GetComponent<TopPanel>();

            topMenu.UserUpdated();
        }

        Destroy(gameObject);
    }

    delegate UniTask<bool> DoBeforeClose();
}
