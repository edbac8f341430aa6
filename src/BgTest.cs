/*
 * Steps through two arrays of background objects, showing one entry and writing its object name
 * and an aspect label into two labels. Every change follows the same order: ImgOff hides the
 * current entry, the index or list flag changes, and then ImgOn shows the new entry and refreshes
 * both labels.
 */
using UnityEngine;

/// <summary>
/// Shows one background at a time from either the 1024 list (labelled 4:3) or the 2048 list
/// (labelled 16:9). _show1024 true selects the 1024 list. Each list keeps its own index, so switching
/// lists returns to the image last viewed there.
/// </summary>
public class BgTest : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _bg_1024_list;
    [SerializeField]
    private GameObject[] _bg_2048_list;

    [SerializeField]
    private UILabel _nameLabel;
    [SerializeField]
    private UILabel _sizeLabel;

    private int _1024_index = 0;
    private int _2048_index = 0;
    private bool _show1024 = false;

	// Use this for initialization
	void Start ()
    {
        // Because _show1024 starts false, the first image shown is entry 0 of the 2048 list; ImgOn
        // indexes that list directly, so it needs at least one entry.
        ImgOn();
	}
	
	/// <summary>
	/// Moves back one entry in the list now showing and wraps from the first entry to the last; for
	/// example, with 3 entries, index 0 becomes 2.
	/// </summary>
	public void LeftBtn()
    {
        if(_show1024)
        {
            if(_1024_index>0)
            {
                ImgOff();
                _1024_index -= 1;
                ImgOn();
            }
            else
            {
                ImgOff();
                _1024_index = _bg_1024_list.Length - 1;
                ImgOn();
            }
        }
        else
        {
            if (_2048_index > 0)
            {
                ImgOff();
                _2048_index -= 1;
                ImgOn();
            }
            else
            {
                ImgOff();
                _2048_index = _bg_2048_list.Length - 1;
                ImgOn();
            }
        }
    }

    /// <summary>
    /// Moves forward one entry and wraps from the last entry to the first; for example, with 3
    /// entries, index 2 becomes 0.
    /// </summary>
    public void RightBtn()
    {
        if(_show1024)
        {
            if(_1024_index < _bg_1024_list.Length-1)
            {
                ImgOff();
                _1024_index += 1;
                ImgOn();
            }
            else
            {
                ImgOff();
                _1024_index = 0;
                ImgOn();
            }
        }
        else
        {
            if (_2048_index < _bg_2048_list.Length-1)
            {
                ImgOff();
                _2048_index += 1;
                ImgOn();
            }
            else
            {
                ImgOff();
                _2048_index = 0;
                ImgOn();
            }
        }
    }

    /// <summary>
    /// Acts only when the other list is showing, so pressing it again does not hide and re-show the
    /// same image; the 1024 index resumes where it was left.
    /// </summary>
    public void B1024Btn()
    {
        if(!_show1024)
        {
            ImgOff();
            _show1024 = true;
            ImgOn();
        }
    }

    public void B2048Btn()
    {
        if(_show1024)
        {
            ImgOff();
            _show1024 = false;
            ImgOn();
        }
    }

    /// <summary>
    /// Hides the entry that the current flag and index point at, so it must run before either of
    /// them changes, or the old image would stay visible.
    /// </summary>
    private void ImgOff()
    {
        if(_show1024)
        {
            _bg_1024_list[_1024_index].SetActive(false);
        }
        else
        {
            _bg_2048_list[_2048_index].SetActive(false);
        }
    }

    /// <summary>
    /// Shows the entry picked by the flag and index, then copies that object's name and the list's
    /// aspect label into the two labels.
    /// </summary>
    private void ImgOn()
    {
        if(_show1024)
        {
            _bg_1024_list[_1024_index].SetActive(true);
            _nameLabel.text = _bg_1024_list[_1024_index].name;
            _sizeLabel.text = "4:3";
        }
        else
        {
            _bg_2048_list[_2048_index].SetActive(true);
            _nameLabel.text = _bg_2048_list[_2048_index].name;
            _sizeLabel.text = "16:9";
        }
    }

}
