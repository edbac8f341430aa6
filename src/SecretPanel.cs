/*
 * Shows a panel of slots for episodes of type 2. The slots are built on the first Show and reused
 * afterwards. Each slot's start and buy buttons are routed to onStart and onBuy, unless the slot
 * is marked coming soon; in that case a popup appears instead. After building, slot resources load
 * in parallel behind a loading popup, and at the end of the frame the table is sized to the scroll
 * view. Refresh asks the existing slots to update their state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx.Async;

public class SecretPanel : MonoBehaviour, IPanel
{
    public delegate void OnEpisodeSelect(int episodeIndex);
    public delegate void OnButtonClick();



    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UITable slotRoot;
    [SerializeField]
    private GameObject slotPrefab;
    [SerializeField]
    private GameObject emptylistObj;

    private List<SecretSlot> slotList;

    public OnEpisodeSelect onStart;
    public OnEpisodeSelect onBuy;
    public OnButtonClick onClose;

    public GameObject uiRoot;

    private CommonLoadingPanel commonLoading;


    public void Show()
    {
        this.gameObject.SetActive(true);
        // The parent hosts every popup this panel opens, so it is set before the slots are
        // created.
        uiRoot = transform.parent.gameObject;
        CreateSlots();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void CreateSlots()
    {
        // slotList also serves as the built-once flag; later Show calls keep the existing slots.
        if (slotList != null)
            return;

        slotList = new List<SecretSlot>();

        EpisodeData[] data = Singleton<EpisodeTable>.Instance.Data;
        data = data.Where(x => x.Type == 2).ToArray();

        for (int i = 0; i < data.Length; i++)
        {
            GameObject ins = NGUITools.AddChild(slotRoot.gameObject, slotPrefab);
            SecretSlot slot = ins.GetComponent<SecretSlot>();
            if (slot != null)
            {
                slot.SetData(data[i]);
                // Each lambda captures its own slot, so the coming-soon check reads that slot's
                // state at the moment of the click.
                slot.onStart = new SecretSlot.OnButtonClick((episodeIndex) =>
                {
                    if (slot.isComingSoon)
                    {
                        PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("novelupdatecomingsoon_text"));
                        return;
                    }
                    onStart.Invoke(episodeIndex);
                });
                slot.onBuy = new SecretSlot.OnButtonClick((episodeIndex) =>
                {
                    if (slot.isComingSoon)
                    {
                        PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("novelupdatecomingsoon_text"));
                        return;
                    }
                    onBuy?.Invoke(episodeIndex);
                });
                slotList.Add(slot);
            }
        }

        // The empty-list placeholder shows only when there are no type 2 episodes.
        if (data.Length > 0)
        {
            emptylistObj.SetActive(false);
        }
        else
        {
            emptylistObj.SetActive(true);
        }


        slotPrefab.SetActive(false);

        LoadResourcesAsync();

        StartCoroutine(UpdateSize());
    }

    private async void LoadResourcesAsync()
    {
        var isLoaded = Singleton<NovelLoader>.Instance.IsLoaded("secretstory");
        Debug.Log("secretstory isLoaded " + isLoaded);
        // The loading popup appears only when the secretstory resources are not yet loaded. It is
        // created once and shown again on later calls.
        if (!isLoaded)
        {
            if(commonLoading == null)
            {
               commonLoading = PopupManager.Instance.ShowCommonLoading(uiRoot);
            }
            else
            {
                commonLoading.Show();
            }
        }

        var tasks = new List<UniTask>();
        slotList.ForEach(slot =>
        {
            tasks.Add(slot.LoadResourcesAsync());
        });
        // Waits for every slot's load to finish before hiding the popup.
        await UniTask.WhenAll(tasks);

        //ローダー終了
        if (commonLoading != null)
        {
            commonLoading.Hide(false);
        }
    }


    private IEnumerator UpdateSize()
    {
        // Waiting until the end of the frame lets the scroll view's panel size settle before the
        // table takes its height.
        yield return new WaitForEndOfFrame();
        slotRoot.GetComponent<UIWidget>().height = (int)scrollView.GetComponent<UIPanel>().height;
        slotRoot.Reposition();
    }

    public void Refresh()
    {
        // Before the first Show there are no slots to refresh.
        if (slotList == null)
        {
            return;
        }
        slotList.ForEach(slot =>
        {
            slot.UpdateState();
        });
    }

    public void OnCloseClick()
    {
        Hide();
        onClose?.Invoke();
    }
}
