/*
 * Shows a popup offering a recommended diamond pack when the player has too few diamonds, and
 * removes itself once their balance covers the amount needed. Show picks a Recommend shop entry
 * that covers the shortfall, binds it to the shop item, plays the intro animation and sends an
 * event with the platform's product id. If no entry matches, the object is destroyed at once.
 * While the popup is active, Update checks the balance every frame; once it is enough, Update
 * shows a success popup and starts the fade-out, which ends in Close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class RecommendPurchase : MonoBehaviour
{
    [SerializeField]
    private ShopItem _buyItem;

    [SerializeField]
    private UILabel _textLabel;

    [SerializeField]
    private Animator _animator;

    private bool _active = false;

    private int _needDiamond = 0;

    private void Update()
    {
        if (!_active)
            return;

        // A need of zero or less never triggers the success path, so the popup then stays until
        // closed some other way.
        if (_needDiamond <= 0)
            return;

        // A completed purchase is detected only through this balance check.
        if (_needDiamond <= UserManager.Instance.User.Diamond)
        {
            var item = StoreUtil.Instance.GetProductMeta(_buyItem.shopData);
            if (item != null)
            {
                var popup = GameObject.Find("Panel_Popup_50");
                PopupManager.Instance.ShowSimplePopup(popup, string.Format(LocaleTable.GetString("shop_success_text"), item.localizedTitle));
            }
            Hide();
        }
    }

    public void Show(int needDiamond, int lackDiamond)
    {
        ShopData shopData = null;
        bool success = false;
        _needDiamond = needDiamond;
        var datas = ShopTable.Instance.Data;

        for (int i = 0; i < datas.Length; i++)
        {
            if (datas[i].ItemType != ItemType.Recommend)
                continue;

            // For example, a shortfall of 30 skips a 20-diamond pack and takes the first pack of
            // 30 or more.
            if (datas[i].Diamond < lackDiamond)
                continue;

            success = true;
            _buyItem.SetData(datas[i]);
            _buyItem.onShopClick = ShopClick;
            shopData = datas[i];

            // Not awaited, so the collider swap runs after Show has returned.
            ItemBoxAsync();

            // Forces the loop to end, so only the first matching entry in table order is used.
            i = datas.Length;
        }

        if (!success)
        {
            Close();
            return;
        }

        _textLabel.text = string.Format(LocaleTable.GetString("game_shop_lack_dia"), lackDiamond);
        
        _animator.Play("Popup_default_in");

        if (Application.platform == RuntimePlatform.Android)
        {
            BranchManager.Instance.SendRecommendProductEvent(NovelLoader.Instance.GetNovelIndex().ToString(), shopData.GoogleProductId);
        }
        else if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            BranchManager.Instance.SendRecommendProductEvent(NovelLoader.Instance.GetNovelIndex().ToString(), shopData.AppleProductId);
        }

        _active = true;
    }

    public async UniTask ItemBoxAsync()
    {
        var boxs = _buyItem.gameObject.GetComponentsInChildren<BoxCollider>();
        if (boxs.Length != 0)
        {
            List<Vector3> boxsizes = new List<Vector3>();
            List<GameObject> boxObjs = new List<GameObject>();
            for (int i = 0; i < boxs.Length; i++)
            {
                boxsizes.Add(boxs[i].size);
                boxObjs.Add(boxs[i].gameObject);
                GameObject.Destroy(boxs[i]);
            }
            
            // Destroy takes effect only at the end of the frame, so waiting lets the 3D colliders
            // go before a 2D one of the same size is added to the same object.
            await UniTask.DelayFrame(2);
            
            for (int i = 0; i < boxsizes.Count; i++)
            {
                BoxCollider2D addbox = boxObjs[i].AddComponent<BoxCollider2D>();
                addbox.size = boxsizes[i];
            }

            boxsizes.Clear();
            boxObjs.Clear();
        }
    }

    private bool ShopClick(ShopData shopData)
    {
        Debug.Log("ShopClick " + shopData.Index);
        StoreUtil.Instance.BuyProduct(shopData);
        if (Application.platform == RuntimePlatform.Android)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.GoogleProductId, "yes");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            BranchManager.Instance.SendSelectProductEvent(shopData.AppleProductId, "yes");
        }
        return true;
    }

    public void Hide()
    {
        StartCoroutine(HideEffect());
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }

    private IEnumerator HideEffect()
    {
        // Clearing the flag first keeps Update from calling Hide again during the fade.
        _active = false;
        _animator.Play("Popup_default_out");
        // Waiting a frame lets the animator report the length of the out state rather than the
        // previous one.
        yield return new WaitForEndOfFrame();

        float duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        Close();
    }
}
