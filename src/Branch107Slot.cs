/*
 * Drives one selectable branch slot: DataSet stores the owning Branch107 and the slot index, loads
 * the slot's picture and shows a price, and OnClick passes the index back to
 * Branch107.OnSelectBtn. Clicks are ignored until the one-second delay started in Start ends.
 * After that, the _active flag set by SetSelectBtn and SetIdleBtn decides whether a click gets
 * through. _select remembers which state was last played, so SetCloseBtn can pick the matching
 * exit animation.
 */
using System.Collections;
using UnityEngine;
using UniRx.Async;

public class Branch107Slot : MonoBehaviour
{
    [SerializeField]
    private UITexture _imageTexture = null;

    [SerializeField]
    private UITexture _characerTexture = null;

    [SerializeField]
    private GameObject _price = null;

    [SerializeField]
    private UILabel _priceLabel = null;

    [SerializeField]
    private Animator _animator = null;

    private Branch107 _branch = null;

    public int _index = 0;
    private bool _select = false;
    private bool _active = false;

    void Start()
    {
        _active = false;
        StartCoroutine(BtnActive());
    }

    /// <summary>
    /// Waits one second of scaled game time before enabling clicks, so taps during the slot's entry
    /// are dropped.
    /// </summary>
    IEnumerator BtnActive() {

        yield return new WaitForSeconds(1);

        _active = true;
    }

    public void DataSet(Branch107 branch, int index, int price, string asset)
    {
        _branch = branch;
        _index = index;

        // A null or empty asset leaves both textures as they were.
        if (!string.IsNullOrEmpty(asset))
            LoadImg(asset);

        // A price of zero or below leaves the price object in whatever active state it already
        // had.
        if (price > 0)
        {
            _price.SetActive(true);
            _priceLabel.text = price.ToString();
        }
    }

    private async UniTask LoadImg(string asset)
    {
        // An asset name containing "event" fills the character texture; any other name fills the
        // image texture.
        if (asset.Contains("event"))
        {
            Texture2D texture = await NovelLoader.Instance.LoadBranchImgAsync(asset);
            _characerTexture.mainTexture = texture;
        }
        else
        {
            Texture2D texture = await NovelLoader.Instance.LoadBranchImgAsync(asset);
            _imageTexture.mainTexture = texture;
        }
    }

    public void OnClick()
    {
        //idle or deselct 상태에서만 클릭 가능합니다.
        if (!_active)
            return;

        Debug.Log("OnClick() index = " + _index);

        _branch.OnSelectBtn(_index);
    }

    public void SetSelectBtn(bool flag)
    {
        // A selected slot stops taking clicks until it is deselected or set back to idle.
        if (flag)
        {
            _select = true;
            _active = false;
            _animator.Play("Branch_Image_Slot_001_select");
        }
        else
        {
            _select = false;
            _active = true;
            _animator.Play("Branch_Image_Slot_001_deselect");
        }
    }

    public void SetCloseBtn()
    {
        if (_select)
        {
            _animator.Play("Branch_Image_Slot_001_selectOut");
        }
        else
        {
            _animator.Play("Branch_Image_Slot_001_deselectOut");
        }
    }

    public void SetIdleBtn()
    {
        _active = true;
        _select = false;
        _animator.Play("Branch_Image_Slot_001_idle");
    }

}
