/*
 * Builds the novel list screen. It loads a cover atlas, fills a recent list and three category
 * lists cloned from a prefab, sets up the banner, and then sizes the table to its content. CleanUp
 * undoes this build and destroys the cloned lists. CheckScrollUpdate follows a target's vertical
 * position to move a two-color background and switch the top panel between its Default and Simple
 * looks.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using System;


public class NovelListPanel : MonoBehaviour
{
    [SerializeField]
    private NovelListBanner banner;
    [SerializeField]
    private UITable table;
    [SerializeField]
    private GameObject categoryRoot;
    [SerializeField]
    private CategoryList recentCategoryList;
    [SerializeField]
    private GameObject categoryListPrefab;

    [SerializeField]
    private GameObject biColorBG;
    [SerializeField]
    private GameObject biColorBGTarget;

    [HideInInspector]
    public TopPanel topPanel;

    private List<CategoryList2> categoryLists;

    public async UniTask InitASync(Action<int> onNovelSelect)
    {
        // atlas is null when the prefab fails to load, and it is passed to the lists as it is.
        var atlas = await LoadCoverResources();

        //top
        recentCategoryList.Init(0, atlas, onNovelSelect);
        recentCategoryList.gameObject.name = "category_0";
        categoryLists = new List<CategoryList2>();
        // Creates categories 2, 3 and 4; the recent list uses 0.
        for (int i = 2; i <= 4; i++)
        {
            var obj = NGUITools.AddChild(categoryRoot, categoryListPrefab);
            obj.name = "category_" + i.ToString();
            obj.SetActive(true);
            var categoryList = obj.GetComponent<CategoryList2>();
            if (categoryList != null)
            {
                categoryList.Init(i, atlas, onNovelSelect);
                categoryLists.Add(categoryList);
            }
        }
        // The template is hidden after cloning. Each clone was activated explicitly above, so the
        // clones stay visible.
        categoryListPrefab.gameObject.SetActive(false);

        // Repositioning first makes the bounds below reflect the new layout.
        table.Reposition();

        //Banner
        banner.Init(onNovelSelect);

        var bounds = NGUIMath.CalculateRelativeWidgetBounds(table.transform);
        table.GetComponent<UIWidget>().height = (int)bounds.size.y;
        Singleton<BranchManager>.Instance.SendEvent("View_NovelList");

    }


    private async UniTask<UIAtlas> LoadCoverResources()
    {
        var prefab = await ResourceLoader.LoadResourceAync<GameObject>("lobby/atlas", "UI_NovelBookImg_prefab");
        if(prefab == null)
        {
            return null;
        }
        return prefab.GetComponent<UIAtlas>();
    }

    public void CleanUp()
    {
        if (categoryLists != null)
        {
            categoryLists.ForEach(obj =>
            {
                Destroy(obj.gameObject);
            });
            categoryLists.Clear();
        }

        recentCategoryList.CleanUp();
        banner.CleanUp();
    }

    float scrollY = 0f;
    public void CheckScrollUpdate(bool force = false, bool tween = true)
    {
        if(topPanel == null) {
            return;
        }
        var y = biColorBGTarget.transform.localPosition.y;
        // Skips the work when the position has not changed since the last call, unless force is
        // set.
        if (!force && y == scrollY)
        {
            return;
        }
        scrollY = y;
        // Above zero, the background tracks the target and the top panel uses Default. At or below
        // zero, the background sits at the origin and the panel uses Simple.
        if (scrollY > 0f)
        {
            biColorBG.transform.localPosition = biColorBGTarget.transform.localPosition;
            topPanel?.SetType(TopPanel.Type.Default, tween, false, force);
        }
        else
        {
            biColorBG.transform.localPosition = new Vector3(0f, 0f, 0f);
            topPanel?.SetType(TopPanel.Type.Simple, tween, false, force);
        }
    }
}
