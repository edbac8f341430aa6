/*
 * Builds a horizontal banner strip of novel entries with one indicator dot per banner, and moves
 * on to the next banner when the user has not scrolled recently. Init creates slots and dots from
 * table rows with a BannerOrder of 0 or more, sorted by that value, centers the first slot and
 * starts AnimateBanner. On each frame, UpdateDots works out the selected index from the scroll
 * view's x offset, records when the view last moved, highlights the matching dot and tweens three
 * background sprites toward that banner's colors. AnimateBanner reads the selectedIdx and
 * lastMoveTime that UpdateDots keeps to choose the next slot to center. CleanUp destroys the slots
 * and dots, clears the lists and stops the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class NovelListBanner : MonoBehaviour
{
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private GameObject slotPrefab;
    [SerializeField]
    private UIGrid slotRoot;
    [SerializeField]
    private UISprite dotSprite;
    [SerializeField]
    private UIGrid dotRoot;
    [SerializeField]
    private UICenterOnChild centerOnChild;
    [SerializeField]
    private UISprite bgSprite1;
    [SerializeField]
    private UISprite bgSprite2;
    [SerializeField]
    private UISprite bgSprite3;

    private List<NovelBannerSlot> slotList;
    private List<UISprite> dotList;

    /// <summary>
    /// Stays -1 until the first UpdateDots; CleanUp resets it so the next update highlights a dot
    /// again.
    /// </summary>
    private int selectedIdx = -1;
    private int centerIdx = -1;
    /// <summary>
    /// Only a starting value; Init replaces it with the grid's cellWidth, which the index math in
    /// UpdateDots depends on.
    /// </summary>
    private float bannerWidth = 1350f;
    private float colorTweenDuration = 0.7f;
    private float prevX;
    /// <summary>
    /// Holds the default DateTime until the view first moves, so the idle check in AnimateBanner
    /// passes from the start.
    /// </summary>
    private DateTime lastMoveTime;
    /// <summary>
    /// Makes ChangeBg skip its first call, so the first selection does not tween the background
    /// colors.
    /// </summary>
    private bool isFirst = true;
    private Coroutine animateRoutine;

    /// <summary>
    /// AnimateBanner waits this long between checks and skips a rotation when the view moved within
    /// the last RotateDelaySec - 2 seconds, which is 3 seconds here.
    /// </summary>
    private const float RotateDelaySec = 5f;

    private void Start()
    {
    }

    private void Update()
    {
        UpdateDots();
    }

    public void Init(Action<int> onSelect)
    {
        bannerWidth = slotRoot.GetComponent<UIGrid>().cellWidth;

        this.slotList = new List<NovelBannerSlot>();
        this.dotList = new List<UISprite>();

        // Rows with a negative BannerOrder are left out of the strip.
        var novelData = Singleton<NovelListTable>.Instance.Data.Where(item => item.BannerOrder >= 0).ToArray();
        novelData = novelData.OrderBy(x => x.BannerOrder).ToArray();

        for (int idx = 0; idx < novelData.Length; idx++)
        {
            var newSlot = NGUITools.AddChild(slotRoot.gameObject, this.slotPrefab);
            newSlot.SetActive(true);
                
            var banner = newSlot.GetComponent<NovelBannerSlot>();
            // An instance without a NovelBannerSlot stays in the grid but is not added to
            // slotList, while its dot is still added, so the two lists can differ in length.
            if(banner != null)
            {
                banner.SetData(novelData[idx], onSelect);
                this.slotList.Add(banner);
            }

            var newDot = NGUITools.AddChild(dotRoot.gameObject, this.dotSprite.gameObject);
            newDot.SetActive(true);
            
            var dot = newDot.GetComponent<UISprite>();
            if(dot != null)
            {
                this.dotList.Add(dot);                   
                newDot.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        // The templates are hidden after cloning; each clone was already switched on, so it stays
        // visible.
        this.dotSprite.gameObject.SetActive(false);
        this.slotPrefab.SetActive(false);
                        
        slotRoot.Reposition();
        dotRoot.Reposition();

        this.centerIdx = 0;
        // Centering on slotList[0] needs at least one banner row.
        this.centerOnChild.CenterOn(this.slotList[this.centerIdx].gameObject.transform);

        animateRoutine = StartCoroutine(AnimateBanner());
    }
            
    private void UpdatePosition()
    {
        for (int idx = 0; idx < this.slotList.Count; idx++)
        {
            var child = this.slotList[idx].gameObject.transform;
            
            var x = -this.scrollView.transform.localPosition.x + child.localPosition.x; 
            
            if (x > bannerWidth * (this.slotList.Count - 1))
            {
                x -= this.slotList.Count * bannerWidth;
                break;
            }
            if (x < -bannerWidth * (this.slotList.Count - 1))
            {
                x += this.slotList.Count * bannerWidth;
                break;
            }

            child.localPosition = new Vector3(x, 
                                    -this.slotRoot.transform.localPosition.y, 
                                    child.localPosition.z);
        }
    }

    private void SetPosition()
    {
        for (int idx = 0; idx < this.slotList.Count; idx++)
        {
            var child = this.slotList[idx].gameObject.transform;

            var x = bannerWidth / 2 + bannerWidth * idx;

            child.localPosition = new Vector3(x,
                                    -this.slotRoot.transform.localPosition.y,
                                    child.localPosition.z);
        }
    }
    
    private void UpdateDots()
    {
        if (this.dotList == null)
        {
            return;
        }
            
        if (prevX != this.scrollView.transform.localPosition.x)
        {
            prevX = this.scrollView.transform.localPosition.x;
            lastMoveTime = System.DateTime.Now;   
        }
        
        // Example: with a bannerWidth of 1350 and a scroll x of -2100, 2100 / 1350 = 1.56, which
        // rounds to index 2; the clamp then keeps the index within the dot range.
        var idx = (int)Math.Round(-this.scrollView.transform.localPosition.x / bannerWidth);
        idx = Mathf.Clamp(idx, 0, this.dotList.Count - 1);
        // The early return means dots and colors change only when the index changes, not on every
        // frame.
        if (idx == selectedIdx)
        {
            return;
        }

        this.selectedIdx = idx;
        ChangeBg(idx);

        for (int i = 0; i < this.dotList.Count; ++i)
        {
            // The selected dot is drawn fully opaque, and every other dot at 0.1 alpha.
            this.dotList[i].alpha = i == this.selectedIdx ? 1f : 0.1f;
        }
    }


    private void ChangeBg(int idx)
    {
        if (isFirst)
        {
            isFirst = false;
            return;
        }
        // Guards against an index past the slot list, which can happen when dotList is longer than
        // slotList.
        if (this.slotList == null || idx >= this.slotList.Count)
        {
            return;
        }

        // Each color is optional; a null or unparseable string leaves that sprite unchanged, and a
        // parsed color tweens in over colorTweenDuration seconds.
        if (this.slotList[idx].Data.BannerColor1 != null)
        {
            Color col;
            if (ColorUtility.TryParseHtmlString(this.slotList[idx].Data.BannerColor1, out col))
            {
                DOTween.To(() => { return this.bgSprite1.color; }, 
                    (Color c) => { bgSprite1.color = c; }, 
                    col, colorTweenDuration);
            }
        }
        if (this.slotList[idx].Data.BannerColor2 != null)
        {
            Color col;
            if (ColorUtility.TryParseHtmlString(this.slotList[idx].Data.BannerColor2, out col))
            {              
                DOTween.To(() => { return this.bgSprite2.color; }, 
                    (Color c) => { bgSprite2.color = c; }, 
                    col, colorTweenDuration);
            }
        }
        if (this.slotList[idx].Data.BannerColor3 != null)
        {
            Color col;
            if (ColorUtility.TryParseHtmlString(this.slotList[idx].Data.BannerColor3, out col))
            {
                DOTween.To(() => { return this.bgSprite3.color; }, 
                    (Color c) => { bgSprite3.color = c; }, 
                    col, colorTweenDuration);
            }
        }
    }

    private IEnumerator AnimateBanner()
    {
        while (true)
        {
            yield return new WaitForSeconds(RotateDelaySec);
            if (this.slotList == null || this.slotList.Count == 0)
            {
                continue;
            }

            // Measures the time since UpdateDots last saw the scroll view move.
            TimeSpan span = DateTime.Now - lastMoveTime;

            if (span.TotalSeconds < RotateDelaySec - 2)
            {
                continue;
            }

            // Example: with 4 slots and selectedIdx 3, (3 + 1) % 4 = 0, so the banner wraps to the
            // first slot; centerIdx is used only before any slot has been selected.
            centerIdx = ((selectedIdx >= 0 ? selectedIdx : centerIdx) + 1) % this.slotList.Count;
            MoveBanner(centerIdx);
        }
    }

    private void MoveBanner(int centerIdx)
    {
        this.centerOnChild.CenterOn(this.slotList[centerIdx].gameObject.transform);       
    }

    private void OnDisable()
    {
        StopCoroutine("AnimateBanner");
    }

    /// <summary>
    /// Setting both lists to null makes UpdateDots return early and AnimateBanner skip its work;
    /// resetting selectedIdx makes the next update re-highlight a dot.
    /// </summary>
    public void CleanUp()
    {
        if (this.slotList != null)
        {
            this.slotList.ForEach(slot => Destroy(slot.gameObject));
        }
        
        this.slotList = null;
        if (this.dotList != null)
        {
            this.dotList.ForEach(dot => Destroy(dot.gameObject));
        }

        this.dotList = null;
        this.selectedIdx = -1;
        
        StopCoroutine(animateRoutine);
    }
}
