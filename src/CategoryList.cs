/*
 * Fills an NGUI table with cover slots cloned from a template object. Init collects novel entries,
 * clones one slot per entry, hides the template, repositions the table and clamps the scroll view.
 * CleanUp destroys only the slots recorded in slotList, so it does nothing before Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

/// <summary>
/// カテゴリ別一覧.
/// 
/// [使い方]
/// (1) 必要な箇所に設置する.
/// (2) 所定処理を実施後、"Init"を呼び出す.
/// </summary>
public class CategoryList : MonoBehaviour
{
    [SerializeField] UIScrollView scrollView;
    [SerializeField] GameObject slotPrefab;
    [SerializeField] UITable slotRoot;
    [SerializeField] UILabel categoryLabel;
    [SerializeField] int category;

    List<NovelCoverSlot> slotList;

    /// <summary>
    /// 初期化.
    /// 
    /// Parameters:
    ///   category : カテゴリ番号.
    ///   
    /// </summary>
    /// 
    public void Init( int category, UIAtlas atlas, Action< int > onSelect )
    {
        slotList = new List< NovelCoverSlot >();

        // 必要なものだけを取得する.
        NovelListData[] tmpNovelListData = new NovelListData[0];

        // Only category 0 fills the array; any other value leaves it empty, so no slots are
        // created but the template is still hidden.
        if(category == 0)
        {
            // 最近読んだ.
            var novels = Singleton< UserManager >.Instance.UserNovels.Values.ToList();
            var orderedNovels = novels.OrderByDescending( ( a ) => { return a.LastOpenDate; } );
            // Entries with no NovelListTable row are dropped before Select, so the array holds no
            // nulls; e.g. three user novels with one missing row give two slots, newest
            // LastOpenDate first.
            var orderedNovelsWithListTable = orderedNovels.Where( x => Singleton< NovelListTable >.Instance.Get( x.Index ) != null );
            tmpNovelListData = orderedNovelsWithListTable.Select( x => Singleton< NovelListTable >.Instance.Get( x.Index ) ).ToArray();

            if( tmpNovelListData.Length == 0 )
            {
                // With nothing recently read, the whole list is hidden and layout is skipped.
                gameObject.SetActive( false );
                return;
            }
        }

        // 必要分のスロット作成.
        for (int i = 0; i < tmpNovelListData.Length; i++)
        {
            var targetObject = NGUITools.AddChild (slotRoot.gameObject, slotPrefab);
            targetObject.SetActive (true);

            var tmpSlot = targetObject.GetComponent< NovelCoverSlot >();
            // Clones without NovelCoverSlot stay in the table but are not tracked, so CleanUp
            // leaves them.
            if ( tmpSlot != null )
            {
                tmpSlot.SetData( tmpNovelListData[ i ], atlas, true, onSelect );

                slotList.Add( tmpSlot );
            }
        }

        // 元のスロットは非表示に.
        slotPrefab.SetActive( false );

        // 並び替え.
        slotRoot.Reposition();

        scrollView.RestrictWithinBounds( true );
    }

    /// <summary>
    /// 作成したスロットをDestroyする.
    /// </summary>
    /// 
    public void CleanUp()
    {
        if( slotList != null )
        {
            slotList.ForEach( ( NovelCoverSlot slot ) =>
            {
                Destroy( slot.gameObject );
            } );
        }
    }
}
