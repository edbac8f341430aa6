/*
 * ShopTable names the "getShopList" fetch API for a Table whose rows are ShopData keyed by int;
 * each row adds computed paid-plus-free totals.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

//Shopテーブル定義
public class ShopTable: Table<ShopTable, ShopData, int> {
	
	// APIリクエスト作成メソッド
	protected override string GetFetchApi() {
		return "getShopList";
	}
}

// Shopテーブルのデータ要素を定義。JSON返却パラメータに合わせて作ればOK。
[Serializable]
public class ShopData: IndexData<int> {
	public int ItemType;
	public string AppleProductId;
	public string GoogleProductId;
	public int Repurchase;
	public int Order;
	public int PaidDiamond;
	public int FreeDiamond;
	public int PaidHeart;
	public int FreeHeart;
	public int NovelIndex;
	public int ItemIndex;
	public int Price;
	public string ItemImage;
	public string BgImage;
	public string ItemName;
	public string ItemText;
	public string ItemDesignImage;
	public string ItembgImage1;
	public string ItembgImage2;
	public string ItembgImageColor1;
	public string ItembgImageColor2;
	public string ItemDialog;
	public int Bonus;

	/// <summary>
	/// True only when ItemType equals IAP_TABLE_TYPE.Cash.
	/// </summary>
	public bool IsEvent => ItemType == IAP_TABLE_TYPE.Cash;
	/// <summary>
	/// Recomputed on each read: PaidDiamond 100 plus FreeDiamond 20 gives 120.
	/// </summary>
	public int Diamond => PaidDiamond + FreeDiamond;
	/// <summary>
	/// Paid and free hearts summed the same way as Diamond.
	/// </summary>
	public int Heart => PaidHeart + FreeHeart;
}
