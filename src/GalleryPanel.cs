/*
 * Shows the current novel's gallery as a grid of picture slots with a completion bar, and opens
 * one picture at a time in a full-screen viewer. Start creates that viewer once as a hidden child.
 * Show rebuilds every slot each time it is called, and Hide destroys the slots again but keeps the
 * template slot. Slot sizes and the table height are set only after the end of the frame, once the
 * layout widths are settled. A flag lets only one picture load at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx.Async;

public class GalleryPanel : MonoBehaviour, IPanel
{
    [SerializeField] private UIScrollView scrollView;
    [SerializeField] private UITable table;
    [SerializeField] private GameObject pictureSlotPrefab;
    [SerializeField] private UILabel progressLabel;
    [SerializeField] private UISlider progressSlider;
    [SerializeField] private GameObject[] stepObjs;
    [SerializeField] private GameObject pictureFullPrefab;
    [SerializeField] private GameObject emptylistObj;

    List<PictureSlot> pictureSlots;
    PictureFullPanel pictureFullPanel;

    public delegate void OnButtonClick();
    public OnButtonClick onClose;

    void Start()
    {
        GameObject obj = NGUITools.AddChild(gameObject, pictureFullPrefab);
        pictureFullPanel = obj.GetComponent<PictureFullPanel>();
        pictureFullPanel.onClose = () =>
        {
            pictureFullPanel.Hide();
        };
        obj.SetActive(false);
    }

    void Update()
    {}

    public void Show()
    {
        gameObject.SetActive(true);
        if (pictureFullPanel != null)
            pictureFullPanel.gameObject.SetActive(false);
        CreateItems();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        CleanUp();
    }


    void CreateItems()
    {
        pictureSlots = new List<PictureSlot>();

        // Only rows with a non-negative Order are listed, sorted ascending, so a negative Order
        // keeps a picture out of the grid.
        GalleryData[] datas = Singleton<GalleryTable>.Instance.Data.Where(item => item.Order >= 0).ToArray();
        datas = datas.OrderBy(x => x.Order).ToArray();

        // Unlock state comes from the user's record for the novel the loader currently reports.
        UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
        for (int i = 0; i < datas.Length; i++)
        {
            GameObject obj = NGUITools.AddChild(table.gameObject, pictureSlotPrefab);
            PictureSlot slot = obj.GetComponent<PictureSlot>();
            if (slot != null)
            {
                // TestVars.openGallery unlocks every slot whatever the user's record says.
                slot.SetData(datas[i], TestVars.openGallery || novel.HaveGallery(datas[i].Index));
                slot.onClick = OnPictureClick;

                pictureSlots.Add(slot);
            }
        }

        if (datas.Length == 0)
        {
            emptylistObj.SetActive(true);
        }
        else
        {
            emptylistObj.SetActive(false);
        }

        // CleanUp skips this template among the table's children, so it sits in the table and is
        // hidden to keep it out of the grid.
        pictureSlotPrefab.SetActive(false);

        // The total counts every gallery row, including those with a negative Order, while cur is
        // the user's unlocked count, so the bar need not match the visible slots.
        int total = Singleton<GalleryTable>.Instance.Data.Length;
        int cur = novel.GalleryList.Count;
        SetProgress(cur, total);

        StartCoroutine(UpdateScale());
        StartCoroutine(UpdateSize());
    }

    /// <summary>
    /// Waits for the end of the frame so the scroll panel's height is settled, then stretches the
    /// table to it and lays the table out again.
    /// </summary>
    IEnumerator UpdateSize()
    {
        yield return new WaitForEndOfFrame();
        table.GetComponent<UIWidget>().height = (int)scrollView.GetComponent<UIPanel>().height;
        table.Reposition();
    }

    /// <summary>
    /// Each slot gets a third of the table width and keeps the table's height-to-width ratio, so a
    /// 900x600 table gives 300x200 slots. The second wait lets the new sizes apply before
    /// Reposition.
    /// </summary>
    IEnumerator UpdateScale()
    {
        yield return new WaitForEndOfFrame();
        int tableWidth = table.gameObject.GetComponent<UIWidget>().width;
        int tableHeight = table.gameObject.GetComponent<UIWidget>().height;
        float ratio = (float)tableHeight / tableWidth;
        pictureSlots.ForEach(slot =>
        {
            var slotWidget = slot.gameObject.GetComponent<UIWidget>();
            slotWidget.width = tableWidth / 3;
            slotWidget.height = (int)(slotWidget.width * ratio);
        });

        yield return new WaitForEndOfFrame();
        table.Reposition();
    }


    /// <summary>
    /// Computes a truncated integer percent after clamping cur to total, with 0 when total is 0.
    /// For example, 7 of 12 gives 700/12 = 58, a slider value of 0.58, and only the first step
    /// marker, since the markers turn on at 20, 60 and 100. stepObjs must hold at least three
    /// entries.
    /// </summary>
    public void SetProgress(int cur, int total)
    {
        int progress = 0;
        if (total == 0)
        {
            progress = 0;
        }
        else
        {
            if (cur > total)
            {
                cur = total;
            }
            progress = (cur * 100) / total;
        }

        progressLabel.text = string.Format("진행률 {0}% ({1}/{2})", progress, cur, total);
        progressSlider.value = progress * 0.01f;
        stepObjs[0].SetActive(progress >= 20);
        stepObjs[1].SetActive(progress >= 60);
        stepObjs[2].SetActive(progress >= 100);
    }

    /// <summary>
    /// Set until the viewer's Show finishes loading, so clicks that arrive while a picture is
    /// loading are ignored.
    /// </summary>
    bool isSlotLoading = false;
    public async void OnPictureClick(PictureSlot slot, GalleryData galleryData)
    {
        if (isSlotLoading)
            return;

        isSlotLoading = true;
        slot.ShowProgress(true);

        pictureFullPanel.SetData(galleryData);
        bool result = await pictureFullPanel.Show();

        if (result)
        {
        }

        slot.ShowProgress(false);
        isSlotLoading = false;
    }

    /// <summary>
    /// Destroys every child of the table except the template. The viewer's picture is cleared as
    /// well.
    /// </summary>
    public void CleanUp()
    {
        foreach (Transform tr in table.transform)
        {
            if(tr != pictureSlotPrefab.transform)
                Destroy(tr.gameObject);
        }

        if (pictureSlots != null)
            pictureSlots.Clear();

        pictureFullPanel.CleanUp();
    }

    public void OnCloseClick()
    {
        onClose?.Invoke();
    }

    /// <summary>
    /// Returns true only when it started closing an open viewer, and false when none was showing.
    /// </summary>
    public bool HideForce()
    {
        if (pictureFullPanel.IsShow)
        {
            pictureFullPanel.Hide();
            return true;
        }

        return false;
    }
}
