/*
 * Fills one category row with novel cover slots. Init sets the heading from the category number,
 * then filters the released entries of the NovelListTable data and sorts them by Order. It clones
 * slotPrefab once per novel under slotRoot, hands each slot its data, the atlas and the onSelect
 * callback, and finally lays out both tables.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// 도서 목록 카테고리 리스트
/// </summary>
public class CategoryList2 : MonoBehaviour
{
    [SerializeField] private GameObject slotPrefab;
    [SerializeField] private UITable scrollRoot;
    [SerializeField] private UITable slotRoot;
    [SerializeField] private UILabel categoryLabel;
    
    private List<NovelCoverSlot> slotList;

    public void Init(int category, UIAtlas atlas, System.Action<int> onSelect)
    {
        if (category == 1)
        {
            categoryLabel.text = "추천";
        }
        else if (category == 2)
        {
            categoryLabel.text = LocaleTable.GetString("novellist_genre1_text");
        }
        else if (category == 3)
        {
            categoryLabel.text = LocaleTable.GetString("novellist_genre2_text");
        }
        else if (category == 4)
        {
            categoryLabel.text = LocaleTable.GetString("novellist_genre3_text");
        }
        else
        {
            categoryLabel.text = "";
        }

        slotList = new List<NovelCoverSlot>();

        var data = Singleton<NovelListTable>.Instance.Data;
        // Category 0 is not a genre. It lists released novels that the user has opened, whatever
        // their genre, while other values match Genre1. Index > 0 drops entries with index zero or
        // below.
        if (category == 0)
        {
            data = data.Where(x => x.IsReleased && x.Index > 0 && Singleton<UserManager>.Instance.IsNovelOpen(x.Index)).ToArray();
        }
        else
        {
            data = data.Where(x => x.IsReleased && x.Genre1 == category && x.Index > 0).ToArray();
        }

        // 소설이 하나도 없으면 카테고리 비활성화
        if (data.Length == 0)
        {
            // The whole row is hidden and Init returns before the prefab is hidden or the tables
            // are repositioned, so slotList stays empty.
            gameObject.SetActive(false);
            return;
        }

        data = data.OrderBy(x => x.Order).ToArray();
        for (int i = 0; i < data.Length; i++)
        {
            // The template is hidden only after this loop, and each clone is forced active, so
            // clones made on a repeat Init are not left inactive.
            GameObject newSlot = NGUITools.AddChild(slotRoot.gameObject, slotPrefab);
            newSlot.SetActive(true);

            // A clone without a NovelCoverSlot stays in the hierarchy but is neither filled nor
            // tracked in slotList.
            NovelCoverSlot slot = newSlot.GetComponent<NovelCoverSlot>();
            if (slot != null)
            {
                slot.SetData(data[i], atlas, false, onSelect);
                slotList.Add(slot);
            }
        }
        slotPrefab.SetActive(false);

        // The inner table is laid out first so the outer table measures its updated size.
        slotRoot.Reposition();
        scrollRoot.Reposition();
    }
}
