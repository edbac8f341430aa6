/*
 * Animates a gain of hearts or diamonds. The contents are placed at the start position with a
 * "+value" label, then icons spawned around them fly to the end position, and each reports its
 * share of the value through OnAddReward on arrival. The two Show methods differ only in the
 * prefab, and the object destroys itself two seconds after the last spawn.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

public class GetRewardEffect : MonoBehaviour
{
    [SerializeField]
    GameObject _heartEffectPrefab;
    [SerializeField]
    GameObject _diamondEffectPrefab;
    [SerializeField]
    GameObject _contentsObj;
    [SerializeField]
    Animator _animator;
    [SerializeField]
    UILabel _valueLabel;

    Vector3 _endPos;
    public event Action<int> OnAddReward;

    public void ShowHeart(Vector3 pos, Vector3 endPos, int value, Action<int> onAddReward)
    {
        _contentsObj.transform.position = pos;

        _endPos = endPos;

        OnAddReward = onAddReward;

        _valueLabel.text = string.Format("+{0}", value);

        _animator.enabled = true;

        StartCoroutine(AddReward(value, _heartEffectPrefab));
    }

    public void ShowDiamond(Vector3 pos, Vector3 endPos, int value, Action<int> onAddReward)
    {
        _contentsObj.transform.position = pos;

        _endPos = endPos;

        OnAddReward = onAddReward;

        _valueLabel.text = string.Format("+{0}", value);

        _animator.enabled = true;

        StartCoroutine(AddReward(value, _diamondEffectPrefab));
    }

    /// <summary>
    /// value is split into chunks: one per unit up to 10, otherwise value/5, value/10 or value/20.
    /// For example, 47 gives five chunks of 9 and a last chunk of 2 (six icons), 250 gives ten
    /// chunks of 25, and 0 or less spawns none.
    /// </summary>
    IEnumerator AddReward(int value, GameObject rewardPrefab)
    {
        int leftReward = value;
        int onetimeReward;      // 한번에 부여할 재화의 개수
        float sizeReward;       // 재화 크기
        int range;              // 재화 끝점 랜덤범위

        if(value <= 10)
        {
            onetimeReward = 1;
            sizeReward = 1.0f;
            range = 150;
        }
        else if(value < 100)
        {
            onetimeReward = value / 5;
            sizeReward = 1.0f;
            range = 150;
        }
        else if(value < 500)
        {
            onetimeReward = value / 10;
            sizeReward = 1.0f;
            range = 150;
        }
        else
        {
            onetimeReward = value / 20;
            sizeReward = 1.0f;
            range = 150;
        }

        var rnd = new System.Random();

        while (leftReward > 0)
        {
            int reward = 0;

            if (leftReward >= onetimeReward)
            {
                reward = onetimeReward;
                leftReward -= onetimeReward;
            }
            else
            {
                reward = leftReward;
                leftReward = 0;
            }

            var obj = NGUITools.AddChild(gameObject, rewardPrefab);
            // Each icon lands within -150 to 149 of the contents in x and y, since rnd.Next's
            // upper bound is exclusive.
            obj.transform.localPosition = new Vector3(_contentsObj.transform.localPosition.x + rnd.Next(range * -1, range), _contentsObj.transform.localPosition.y + rnd.Next(range * -1, range));
            // A zero duration sets the scale at once.
            obj.transform.DOScale(sizeReward, 0f);

            if (OnAddReward != null)
            {
                // reward is declared inside the loop, so each completion callback adds its own
                // chunk; the move starts 0.5 s after spawn and lasts 0.5 s.
                obj.transform.DOMove(_endPos, 0.5f).SetDelay(0.5f).SetEase(Ease.InOutSine).OnComplete(() => OnAddReward(reward));
            }
            else
            {
                obj.transform.DOMove(_endPos, 0.5f).SetDelay(0.5f).SetEase(Ease.InOutSine);
            }

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        // Each icon arrives about a second after spawning, so this 2 s wait lets the last one land
        // before the object and its icons are destroyed.
        yield return new WaitForSeconds(2.0f);

        Destroy(gameObject);
    }
}
