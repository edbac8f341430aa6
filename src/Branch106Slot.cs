/*
 * Shows one choice of a Branch106 choice list. DataSet fills the label and shows either a price or
 * a select button, and clicks are forwarded to the owning Branch106 by index. The _active flag
 * gates clicks: it is raised half a second after DataSet, cleared by SetSelectBtn and raised again
 * by SetIdleBtn or SetCloseBtn.
 */
using System.Collections;
using UnityEngine;


public class Branch106Slot : MonoBehaviour
{
    [SerializeField]
    private UILabel _textLabel = null;

    [SerializeField]
    private GameObject _selectBtn = null;
    [SerializeField]
    private GameObject _price = null;
    [SerializeField]
    private UILabel _priceLabel = null;

    private Branch106 _branch = null;
    public int _index = 0;

    private bool _select = false;
    private bool _active = false;


    public void DataSet(Branch106 branch, int index, string text, int price)
    {
        _branch = branch;
        _index = index;

        UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

        // The text goes through DramaUtil.CharacterNameConversion, with the user's record for the
        // currently loaded novel, before it is shown.
        _textLabel.text = DramaUtil.CharacterNameConversion(novel, text);


        if (price > 0)
        {
            _price.SetActive(true);
            _priceLabel.text = price.ToString();
        }
        else
        {
            _selectBtn.SetActive(true);
        }


        // Clicks are ignored until this coroutine sets _active, so a tap in the first 0.5 s after
        // setup does nothing.
        StartCoroutine(BtnActive());
    }

    IEnumerator BtnActive()
    {
        yield return new WaitForSeconds(0.5f);
        _active = true;
    }

    public void OnClick()
    {
        if (_active == false)
            return;

        Debug.Log("OnClick() index = " + _index);

        _branch.OnSelectBtn(_index);
    }

    public void SetSelectBtn(bool flag)
    {
        _active = false;

        if (flag == true)
        {
            _select = true;
        }
        else
        {
            _select = false;
        }
    }

    public void SetIdleBtn()
    {
        _active = true;
        _select = false;
    }

    public void SetCloseBtn()
    {
        _active = true;
        _select = false;

        if (_selectBtn.activeSelf == true)
            _selectBtn.SetActive(false);
        if (_price.activeSelf == true)
            _price.SetActive(false);
    }
}
