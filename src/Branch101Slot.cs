/*
 * A single choice button on the branch screens, set up and driven by the panel that owns it.
 * DataSet gives it a click callback, an index and its text. DataShift or LoveDataShift later
 * replace the text and show either a price badge or a love-percentage badge. Each time the in
 * animation starts (in Start, DataShift, LoveDataShift and RestartBtn), clicks are blocked for 0.4
 * seconds. After that the owner plays the select, close or idle animations, and SetSelectBtn keeps
 * clicks blocked until SetIdleBtn or another in animation opens them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class Branch101Slot : MonoBehaviour
{
	[SerializeField] private UILabel _textLabel = null;
	[SerializeField] private UIWidget _textWidget = null;
	[SerializeField] private GameObject _price = null;
	[SerializeField] private UILabel _priceLabel = null;
	[SerializeField] private GameObject _love = null;
	[SerializeField] private UILabel _loveLabel = null;
	[SerializeField] private Animator _animator = null;
	/// <summary>
	/// Public so the owning panel can compare it with the index passed to its selection callback
	/// and tell which slot was clicked.
	/// </summary>
	public int _index = 0;
	private bool _select = false;
	/// <summary>
	/// Click gate read by OnClick; it is false during each in animation and after a selection.
	/// </summary>
	private bool _active = false;
    public event Action<int> OnSelectBtn = null; // 선택 했을 때 콜백
	
    void Start()
    {
	    _animator.Play("BranchSlot_001_in", -1, 0f);
	    StartCoroutine(BtnActive());
    }
	
	/// <summary>
	/// Every restart of the in animation starts a fresh 0.4 second window in which OnClick returns
	/// early.
	/// </summary>
	private IEnumerator BtnActive()
	{
		_active = false;
		yield return new WaitForSeconds(0.4f);
		_active = true;
	}

    public void DataSet(Action<int> onSelectBtn, int index, string text, int price)
    {
        OnSelectBtn = onSelectBtn;
		_index = index;
		UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
		_textLabel.text = DramaUtil.CharacterNameConversion(novel, text);
		if (price > 0)
		{
			// With a badge shown the text area is narrowed to 837; without one it spans 1132.
			_textWidget.width = 837;
			if (!_price.activeSelf)
				_price.SetActive(true);
			_priceLabel.text = price.ToString();
		}
		else
		{
			_textWidget.width = 1132;
			if (_price.activeSelf)
				_price.SetActive(false);
		}
    }
    
    /// <summary>
    /// Keeps the current index and callback and only swaps the text and price badge while replaying
    /// the in animation.
    /// </summary>
    public void DataShift(string text, int price)
    {
	    _animator.Play("BranchSlot_001_in", -1, 0f);
	    StartCoroutine(BtnActive());
	    
	    UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
	    _textLabel.text = DramaUtil.CharacterNameConversion(novel, text);
      
	    if (price > 0)
	    {
		    _textWidget.width = 837;
		    if (!_price.activeSelf)
			    _price.SetActive(true);
		    _priceLabel.text = price.ToString();
	    }
	    else
	    {
			_textWidget.width = 1132;
		    if (_price.activeSelf)
			    _price.SetActive(false);
	    }
    }

    /// <summary>
    /// Works like DataShift but also replaces the index and uses the love badge, leaving the price
    /// badge untouched; a love of 75 shows "75%", and 0 or less hides the badge.
    /// </summary>
    public void LoveDataShift(int index, string text, int love)
	{
        _animator.Play("BranchSlot_001_in", -1, 0f);
	    StartCoroutine(BtnActive());
	    
	    _index = index;
        UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
	    _textLabel.text = DramaUtil.CharacterNameConversion(novel, text);
      
	    if (love > 0)
	    {
		    _textWidget.width = 837;
		    if (!_love.activeSelf)
			    _love.SetActive(true);
		    _loveLabel.text = string.Format("{0}%", love);
	    }
	    else
	    {
			_textWidget.width = 1132;
		    if (_love.activeSelf)
			    _love.SetActive(false);
	    }
    }

	public void OnClick()
	{
		if (!_active)
			return;
		Debug.Log("OnClick() index = " + _index);
        // Invoked without a null check, so DataSet must have run before the first click that
        // passes the gate.
        OnSelectBtn(_index);
	}
	
	public void SetSelectBtn(bool flag)
	{
		_active = false;
		
		if (flag)
		{
			_select = true;
			_animator.Play("BranchSlot_001_select");
		}
		else
		{
			_select = false;
			_animator.Play("BranchSlot_001_deselect");
		}
	}

	/// <summary>
	/// Picks the out animation from the last SetSelectBtn call, so the chosen slot and the others
	/// leave differently.
	/// </summary>
	public void SetCloseBtn()
	{
		if (_select)
		{
			_animator.Play("BranchSlot_001_selectOut");
		}
		else
		{
			_animator.Play("BranchSlot_001_deselectOut");
		}
	}

	public void SetIdleBtn()
	{
		_active = true;
		_select = false;
		_animator.Play("BranchSlot_001_idle");
	}

	public void RestartBtn()
	{
		_animator.Play("BranchSlot_001_in", -1, 0f);
		StartCoroutine(BtnActive());
	}
}
