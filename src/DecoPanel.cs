/*
 * Drives a per-character decoration popup in which the player browses items, previews them on the
 * character, and buys, equips or unequips them through callbacks the host assigns. Init must run
 * first, because slot building, the equipment list and the info text all read the user novel it
 * loads. Show activates the panel, which lets UpdateSelect and UpdateSlots build the item slots on
 * first use. Tapping a slot previews the item by editing itemList, the list of item indices on the
 * character, and pushing it through onCharSkinUpdate. The info button then runs the matching buy,
 * equip or unequip callback and refreshes the panel on success, while Hide, SetCharacter and the
 * category toggles reload itemList from the character's real equipment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using P2LobbyDefine;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// The host must assign onCharSkinUpdate, onLeft and onRight before the matching paths run, because
/// those delegates are invoked without a null check.
/// </summary>
public class DecoPanel : MonoBehaviour, IPanel
{
	private void Start()
	{
	}

	/// <summary>
	/// Caches the novel that CreateItems, InitItemList, UpdateSlots and UpdateInfo read through
	/// userNovel, so it must precede Show and SetCharacter.
	/// </summary>
	public void Init(int novelIndex)
	{
		this.novelIndex = novelIndex;
		this.userNovel = Singleton<UserManager>.Instance.GetNovel(novelIndex, false);
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		this.isVisible = true;
		// The info popup is put in its hidden idle clip, and UpdateSelect(true) then skips any
		// info animation, so opening never plays an info fade-out.
		this.decoAnim.Play("Popup_Deco_in");
		this.infoAnim.Play("Popup_DecoInfo_outIdle");
		this.itemScrollView.disableDragIfFits = true;
		this.isFadeIn = true;
		// The object was made active just above, so this call passes UpdateSelect's active check
		// and builds the slots if none exist yet.
		this.UpdateSelect(true);
		this.UpdateSlots();
		base.StartCoroutine(this.RepositionScrollView());
	}

	public bool IsVisible()
	{
		return this.isVisible;
	}

	/// <summary>
	/// Defers ResetPosition by two frame ends, so the scroll view is reset after the table layout
	/// changed by UpdateSlots in the same frame has been applied.
	/// </summary>
	private IEnumerator RepositionScrollView()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		this.itemScrollView.ResetPosition();
		yield break;
	}

	/// <summary>
	/// Does nothing if already inactive. Otherwise it discards any preview by reloading the
	/// character's real equipment and pushing it to onCharSkinUpdate before the out animation
	/// plays.
	/// </summary>
	public void Hide()
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		this.InitItemList();
		this.onCharSkinUpdate(this.itemList);
		this.selectedItemData = null;
		this.isVisible = false;
		string clipName = "Popup_Deco_out";
		this.decoAnim.Play(clipName);
		// First throws if the controller has no clip with this name, so the deco animator must
		// contain a clip named Popup_Deco_out.
		AnimationClip animationClip = this.decoAnim.runtimeAnimatorController.animationClips.First((AnimationClip x) => x.name == clipName);
		float duration = (animationClip) ? animationClip.length : 0f;
		// The object is deactivated only after the out clip's length has passed, so the animation
		// can finish while the panel is still active.
		base.StartCoroutine(this._Hide(duration));
	}

	private IEnumerator _Hide(float duration)
	{
		yield return new WaitForSeconds(duration);
		base.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Builds one slot for each table item with Type &gt;= 0 that the novel either owns or has Shop
	/// == 0, ordered by Order. itemSlots is set even when userNovel is null, so later calls see an
	/// empty list rather than retrying.
	/// </summary>
	private void CreateItems()
	{
		this.itemSlots = new List<ItemSlot>();
		if (this.userNovel == null)
		{
			return;
		}
		IEnumerable<ItemData> items = from item in Singleton<ItemTable>.Instance.Data
		where item.Type >= 0 && (this.userNovel.HasItem(item.Index) || item.Shop == 0)
		select item;
		// ToArray runs the filter and sort once, so the loop below does not query the item table
		// again.
		items = (from x in items
		orderby x.Order
		select x).ToArray<ItemData>();
		foreach (ItemData itemData in items)
		{
			GameObject slotObj = NGUITools.AddChild(this.itemTable.gameObject, this.itemSlotPrefab);
			ItemSlot slot = slotObj.GetComponent<ItemSlot>();
			if (slot != null)
			{
				slot.SetData(itemData);
				slot.LoadResourcesAsync();
				// A slot tap only previews the item through OnItemSelect. Persisting changes
				// happens in OnItemInfoClick.
				slot.onSelect = new ItemSlot.OnButtonClick(this.OnItemSelect);
				this.itemSlots.Add(slot);
			}
		}
		// Deactivates the template only after every clone has been added, so the clones keep the
		// active state they were created with.
		this.itemSlotPrefab.SetActive(false);
	}

	/// <summary>
	/// Runs the action that matches the button UpdateInfo showed. Unowned items are bought, owned
	/// items worn by nobody or by another character are equipped, and items on this character are
	/// unequipped, except hair, which is never removed. On a true result it reselects the item,
	/// refreshes the slots and updates the preview.
	/// </summary>
	private async UniTask OnItemInfoClick(ItemData itemData)
	{
		if (itemData.IsSet)
		{
			bool isBuy = false;
			bool isEquip = false;
			// The scan stops at the first unowned piece (isBuy). Any owned piece whose equip
			// character differs from charIndex, including 0, sets isEquip, so the set goes to the
			// unequip branch only when every owned piece is on this character.
			for (int i = 0; i < itemData.indexList.Length; i++)
			{
				ItemData _itemData = Singleton<ItemTable>.Instance.Get(itemData.indexList[i]);
				if (this.userNovel.HasItem(_itemData.Index))
				{
					int equipCharIndex = this.userNovel.GetItemEquipCharacter(_itemData);
					if (equipCharIndex != this.charIndex)
					{
						isEquip = true;
					}
				}
				else
				{
					isBuy = true;
					break;
				}
			}
			if (isBuy)
			{
				if (this.onBuyItem != null)
				{
					// The diamond count is snapshotted before buying, and the difference is
					// reported after success. For example, 120 before and 100 after sends a spend
					// of 20. An unchanged count sends nothing.
					int poketDiamond = Singleton<UserManager>.Instance.User.Diamond;
					if (await this.onBuyItem(this.charIndex, itemData))
					{
						if (poketDiamond != Singleton<UserManager>.Instance.User.Diamond)
						{
							int useDiamond = poketDiamond - Singleton<UserManager>.Instance.User.Diamond;
							BranchManager branchManager = Singleton<BranchManager>.Instance;
							string novelIndexText = Singleton<NovelLoader>.Instance.GetNovelIndex().ToString();
							branchManager.SendSpendMoneyEvent(novelIndexText, "buyItem", 0, 0, useDiamond);
						}
						this.selectedItemData = itemData;
						this.UpdateSelect(false);
						this.UpdateSlots();
						this.EquipItemData(itemData);
					}
				}
			}
			else if (isEquip)
			{
				if (this.onEquipItem != null && await this.onEquipItem(this.charIndex, itemData))
				{
					this.selectedItemData = itemData;
					this.UpdateSelect(false);
					this.UpdateSlots();
					this.EquipItemData(itemData);
				}
			}
			else if (this.onUnequipItem != null && await this.onUnequipItem(this.charIndex, itemData))
			{
				this.selectedItemData = itemData;
				this.UpdateSelect(false);
				this.UpdateSlots();
				this.UnEquipItemData(itemData);
			}
		}
		else if (this.userNovel.HasItem(itemData.Index))
		{
			int equipCharIndex2 = this.userNovel.GetItemEquipCharacter(itemData);
			// An equip character of 0 is handled as "worn by nobody", so the item is equipped.
			if (equipCharIndex2 == 0)
			{
				if (this.onEquipItem != null && await this.onEquipItem(this.charIndex, itemData))
				{
					this.selectedItemData = itemData;
					this.UpdateSelect(false);
					this.UpdateSlots();
					this.EquipItemData(itemData);
				}
			}
			else if (equipCharIndex2 == this.charIndex)
			{
				if (itemData.SlotType != SlotType.Hair)
				{
					if (this.onUnequipItem != null && await this.onUnequipItem(this.charIndex, itemData))
					{
						this.selectedItemData = itemData;
						this.UpdateSelect(false);
						this.UpdateSlots();
						this.UnEquipItemData(itemData);
					}
				}
			}
			else if (this.onEquipItem != null && await this.onEquipItem(this.charIndex, itemData))
			{
				this.selectedItemData = itemData;
				this.UpdateSelect(false);
				this.UpdateSlots();
				this.EquipItemData(itemData);
			}
		}
		else if (this.onBuyItem != null)
		{
			int poketDiamond = Singleton<UserManager>.Instance.User.Diamond;
			if (await this.onBuyItem(this.charIndex, itemData))
			{
				if (poketDiamond != Singleton<UserManager>.Instance.User.Diamond)
				{
					int useDiamond = poketDiamond - Singleton<UserManager>.Instance.User.Diamond;
					BranchManager branchManager = Singleton<BranchManager>.Instance;
					string novelIndexText = Singleton<NovelLoader>.Instance.GetNovelIndex().ToString();
					branchManager.SendSpendMoneyEvent(novelIndexText, "buyItem", 0, 0, useDiamond);
				}
				this.selectedItemData = itemData;
				this.UpdateSelect(false);
				this.UpdateSlots();
				this.EquipItemData(itemData);
			}
		}
	}

	/// <summary>
	/// Drops the selection and any preview by restoring the character's real equipment. Through
	/// UpdateSelect(false), it also animates the info popup out.
	/// </summary>
	private void UpdateToHave()
	{
		this.InitItemList();
		this.selectedItemData = null;
		this.UpdateSelect(false);
		this.onCharSkinUpdate(this.itemList);
	}

	/// <summary>
	/// Tapping the already selected slot again cancels the preview. Selecting another item adds it
	/// over the current preview without first restoring the real equipment.
	/// </summary>
	private void OnItemSelect(ItemData itemData)
	{
		if (this.selectedItemData == itemData)
		{
			this.UpdateToHave();
			return;
		}
		this.selectedItemData = itemData;
		this.UpdateSelect(false);
		this.EquipItemData(itemData);
	}

	/// <summary>
	/// Removes the item, or every listed piece of a set, from the preview list, skipping hair so a
	/// hair item stays on the character. onCharSkinUpdate fires only if something was actually
	/// removed.
	/// </summary>
	private void UnEquipItemData(ItemData itemData)
	{
		bool removed = false;
		if (itemData.IsSet)
		{
			for (int i = 0; i < itemData.indexList.Length; i++)
			{
				ItemData piece = Singleton<ItemTable>.Instance.Get(itemData.indexList[i]);
				if (piece != null && this.itemList.IndexOf(piece.Index) >= 0)
				{
					if (piece.SlotType != SlotType.Hair)
					{
						this.itemList.Remove(piece.Index);
						removed = true;
					}
				}
			}
		}
		else if (this.itemList.IndexOf(itemData.Index) >= 0 && itemData.SlotType != SlotType.Hair)
		{
			this.itemList.Remove(itemData.Index);
			removed = true;
		}
		if (removed)
		{
			this.onCharSkinUpdate(this.itemList);
		}
	}

	/// <summary>
	/// Adds the item, or the set pieces not already present, to itemList and replaces conflicting
	/// items. One existing Wear is replaced by a new Wear, and one Hair by a new Hair. Accessories
	/// this character really wears are removed only when a new item uses the same Slot, while
	/// previewed accessories are always dropped. Example: [hair 5, wear 9, acc 20 in slot 1] plus a
	/// set of wear 11 and acc 21 in slot 1 gives [5, 11, 21].
	/// </summary>
	private void EquipItemData(ItemData itemData)
	{
		List<ItemData> newItems = new List<ItemData>();
		if (itemData.IsSet)
		{
			for (int i = 0; i < itemData.indexList.Length; i++)
			{
				ItemData piece = Singleton<ItemTable>.Instance.Get(itemData.indexList[i]);
				if (piece != null && this.itemList.IndexOf(piece.Index) < 0)
				{
					newItems.Add(piece);
				}
			}
		}
		else if (this.itemList.IndexOf(itemData.Index) < 0)
		{
			newItems.Add(itemData);
		}
		// Returns early when everything is already shown, so no callback fires and nothing is
		// removed.
		if (newItems.Count == 0)
		{
			return;
		}
		// Snapshot of the currently previewed items, taken before any removal, so the loops below
		// can remove from itemList while walking previewItems instead of the list being changed.
		List<ItemData> previewItems = new List<ItemData>();
		int j = 0;
		// Indices the item table does not know are skipped here, so they stay in itemList
		// untouched by the replacement rules.
		while (j < this.itemList.Count)
		{
			int index = this.itemList[j];
			ItemData previewItem = Singleton<ItemTable>.Instance.Get(index);
			if (previewItem != null)
			{
				previewItems.Add(previewItem);
			}
			j++;
		}
		int count = newItems.Count((ItemData d) => d.SlotType == SlotType.Wear);
		if (count >= 1)
		{
			using (List<ItemData>.Enumerator enumerator = previewItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ItemData previewItem = enumerator.Current;
					if (previewItem.SlotType == SlotType.Wear)
					{
						// Only the first Wear found is removed, because of the break.
						this.itemList.Remove(previewItem.Index);
						break;
					}
				}
			}
		}
		count = newItems.Count((ItemData d) => d.SlotType == SlotType.Hair);
		if (count >= 1)
		{
			using (List<ItemData>.Enumerator enumerator = previewItems.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ItemData previewItem = enumerator.Current;
					if (previewItem.SlotType == SlotType.Hair)
					{
						this.itemList.Remove(previewItem.Index);
						break;
					}
				}
			}
		}
		using (List<ItemData>.Enumerator enumerator = previewItems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ItemData curItem = enumerator.Current;
				if (curItem.SlotType == SlotType.Acc)
				{
					// An accessory in itemList that this character does not actually wear came
					// from an earlier preview, so it is removed to keep previews from stacking.
					if (this.charIndex == this.userNovel.GetItemEquipCharacter(curItem))
					{
						ItemData sameSlotItem = newItems.Find((ItemData d) => d.Slot == curItem.Slot);
						if (sameSlotItem != null)
						{
							this.itemList.Remove(curItem.Index);
						}
					}
					else
					{
						this.itemList.Remove(curItem.Index);
					}
				}
			}
		}
		foreach (ItemData newItem in newItems)
		{
			this.itemList.Add(newItem.Index);
		}
		this.onCharSkinUpdate(this.itemList);
	}

	/// <summary>
	/// Skips all work when the index is unchanged. Otherwise it reloads that character's equipment,
	/// clears the selection and refreshes the slots, whose visibility depends on charIndex.
	/// </summary>
	public void SetCharacter(int index)
	{
		if (this.charIndex == index)
		{
			return;
		}
		this.charIndex = index;
		this.InitItemList();
		this.selectedItemData = null;
		this.UpdateSelect(false);
		this.UpdateSlots();
		// Unity cannot start a coroutine on an inactive object, so the scroll view reset is only
		// scheduled while the panel is shown.
		if (base.gameObject.activeSelf)
		{
			base.StartCoroutine(this.RepositionScrollView());
		}
		this.onCharSkinUpdate(this.itemList);
	}

	/// <summary>
	/// Replaces itemList with the character's equipment list. If GetCharacter returns null, the
	/// list is left empty.
	/// </summary>
	private void InitItemList()
	{
		if (this.itemList == null)
		{
			this.itemList = new List<int>();
		}
		else
		{
			this.itemList.Clear();
		}
		UserCharacter character = this.userNovel.GetCharacter(this.charIndex);
		if (character != null)
		{
			this.itemList = character.GetEquipItemList();
		}
	}

	/// <summary>
	/// Returns while inactive and lazily builds the slots. It marks the selected slot among the
	/// visible ones, where hidden slots keep their previous mark, then drives the info popup's
	/// animation and text.
	/// </summary>
	private void UpdateSelect(bool skipAnim = false)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		if (this.itemSlots == null)
		{
			this.CreateItems();
		}
		this.itemSlots.ForEach(delegate(ItemSlot item)
		{
			ItemData itemData = item.GetItemData();
			if (!item.gameObject.activeSelf)
			{
				return;
			}
			if (this.selectedItemData != null && this.selectedItemData == itemData)
			{
				item.SetSelected(true);
				return;
			}
			item.SetSelected(false);
		});
		if (this.selectedItemData == null)
		{
			// With nothing selected, a shown popup plays its out clip. A popup the player faded
			// away jumps to the hidden idle clip, and isFadeIn is reset so the next selection
			// slides it in normally.
			if (!skipAnim)
			{
				if (this.isFadeIn)
				{
					this.infoAnim.Play("Popup_DecoInfo_out");
					return;
				}
				this.infoAnim.Play("Popup_DecoInfo_outIdle");
				this.isFadeIn = true;
			}
			return;
		}
		if (this.isFadeIn)
		{
			// The in clip is skipped while the fade-in clip is current, so that clip is not
			// restarted. When the player faded the popup away (isFadeIn false), only its text is
			// updated.
			if (!this.infoAnim.GetCurrentAnimatorStateInfo(0).IsName("Popup_DecoInfo_fadeIn"))
			{
				this.infoAnim.Play("Popup_DecoInfo_in");
			}
		}
		this.UpdateInfo(this.selectedItemData);
	}

	/// <summary>
	/// Shows only slots that belong to no character (0) or to the current one and that fit the
	/// category. Category 4 shows only sets. Any other value shows non-set items whose SlotType
	/// number equals it. Each visible slot then gets its ownership or wear state.
	/// </summary>
	public void UpdateSlots()
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		if (this.itemSlots == null)
		{
			this.CreateItems();
		}
		this.itemSlots.ForEach(delegate(ItemSlot itemSlot)
		{
			ItemData itemData = itemSlot.GetItemData();
			if (itemData.CharacterIndex > 0 && itemData.CharacterIndex != this.charIndex)
			{
				itemSlot.gameObject.SetActive(false);
			}
			else
			{
				if (this.category == 4)
				{
					itemSlot.gameObject.SetActive(itemData.IsSet);
				}
				else if (!itemData.IsSet && (int)itemData.SlotType == this.category)
				{
					itemSlot.gameObject.SetActive(true);
				}
				else
				{
					itemSlot.gameObject.SetActive(false);
				}
			}
			if (!itemSlot.gameObject.activeSelf)
			{
				return;
			}
			if (itemData.IsSet)
			{
				bool isBuy = false;
				for (int i = 0; i < itemData.indexList.Length; i++)
				{
					ItemData piece = Singleton<ItemTable>.Instance.Get(itemData.indexList[i]);
					if (!this.userNovel.HasItem(piece.Index))
					{
						isBuy = true;
						break;
					}
				}
				// Passes whether any piece of the set is still unowned.
				itemSlot.SetAvailState(isBuy);
				return;
			}
			int itemEquipCharacter = this.userNovel.GetItemEquipCharacter(itemData);
			if (itemEquipCharacter == 0)
			{
				itemSlot.SetAvailState(!this.userNovel.HasItem(itemData.Index));
				return;
			}
			if (itemEquipCharacter == this.charIndex)
			{
				itemSlot.SetWearState();
				return;
			}
			itemSlot.SetWearOtherState(itemEquipCharacter);
		});
		// Re-lays out the table, because the slot visibility changed above.
		this.itemTable.Reposition();
	}

	/// <summary>
	/// Fills the info popup and activates exactly one action button. Index 0 buys, 1 equips, 2
	/// unequips and 3 marks an item worn by another character, matching the branches of
	/// OnItemInfoClick. Index 4 marks unowned items with a Type other than 1 and shows the unlock
	/// requirement.
	/// </summary>
	private void UpdateInfo(ItemData itemData)
	{
		this.infoNameLabel.text = itemData.Name;
		this.infoLoveLabel.text = itemData.AbilityValue.ToString();
		this.priceLabel.text = itemData.Price.ToString();
		this.shareObj.SetActive(itemData.CharacterIndex == 0);
		bool isBuy = false;
		bool isEquip = false;
		if (itemData.IsSet)
		{
			for (int i = 0; i < itemData.indexList.Length; i++)
			{
				ItemData piece = Singleton<ItemTable>.Instance.Get(itemData.indexList[i]);
				if (this.userNovel.HasItem(piece.Index))
				{
					int itemEquipCharacter = this.userNovel.GetItemEquipCharacter(piece);
					if (itemEquipCharacter != this.charIndex)
					{
						isEquip = true;
					}
				}
				else
				{
					isBuy = true;
					break;
				}
			}
			if (isBuy)
			{
				for (int j = 0; j < this.buttons.Length; j++)
				{
					this.buttons[j].SetActive(j == 0);
				}
			}
			else if (isEquip)
			{
				for (int k = 0; k < this.buttons.Length; k++)
				{
					this.buttons[k].SetActive(k == 1);
				}
			}
			else
			{
				for (int l = 0; l < this.buttons.Length; l++)
				{
					this.buttons[l].SetActive(l == 2);
				}
			}
			this.infoLoveLabel.gameObject.SetActive(isBuy);
		}
		else if (this.userNovel.HasItem(itemData.Index))
		{
			int itemEquipCharacter = this.userNovel.GetItemEquipCharacter(itemData);
			if (itemEquipCharacter == 0)
			{
				for (int m = 0; m < this.buttons.Length; m++)
				{
					this.buttons[m].SetActive(m == 1);
				}
			}
			else if (itemEquipCharacter == this.charIndex)
			{
				for (int n = 0; n < this.buttons.Length; n++)
				{
					this.buttons[n].SetActive(n == 2);
				}
			}
			else
			{
				for (int i = 0; i < this.buttons.Length; i++)
				{
					this.buttons[i].SetActive(i == 3);
				}
			}
			// Owned single items show no price, sale or share line.
			isBuy = false;
		}
		else
		{
			if (itemData.Type == 1)
			{
				for (int i = 0; i < this.buttons.Length; i++)
				{
					this.buttons[i].SetActive(i == 0);
				}
			}
			else
			{
				for (int i = 0; i < this.buttons.Length; i++)
				{
					this.buttons[i].SetActive(i == 4);
				}
				if (itemData.VoicePercent > 0)
				{
					// The requirement text reports VoicePercent. GalleryPercent is used only when
					// VoicePercent is 0, and the text is blank when both are 0.
					this.lockLabel.text = string.Format("음성 {0}% 이상", itemData.VoicePercent);
				}
				else if (itemData.GalleryPercent > 0)
				{
					this.lockLabel.text = string.Format("갤러리 {0}% 이상", itemData.GalleryPercent);
				}
				else
				{
					this.lockLabel.text = "";
				}
			}
			// Here isBuy means the item is not owned, and only then are the price, sale and share
			// text shown.
			isBuy = true;
		}
		this.infoLoveLabel.gameObject.SetActive(isBuy);
		// The sale badge appears only for items still to be bought with a positive Sale value.
		this.saleObj.SetActive(isBuy && itemData.Sale > 0);
		if (isBuy && itemData.Sale > 0)
		{
			this.saleLabel.text = LocaleTable.GetString("shop_sale_text1", new object[]
			{
				itemData.Sale
			});
		}
		// Shared items (CharacterIndex 0) still to be bought get a line naming the character given
		// by AbilityType, with the last name and first name joined without a separator. The locale
		// key depends on whether that character's Type is 1.
		if (isBuy && itemData.CharacterIndex == 0)
		{
			CharacterData characterData = Singleton<CharacterTable>.Instance.Get(itemData.AbilityType);
			this.infoDescLabel.text = string.Concat(new string[]
			{
				itemData.Text,
				"\n",
				LocaleTable.GetString((characterData != null && characterData.Type == 1) ? "shop_shareitem_popup2" : "shop_shareitem_popup1", new object[]
				{
					this.userNovel.GetCharacterLastName(itemData.AbilityType) + this.userNovel.GetCharacterFirstName(itemData.AbilityType)
				})
			});
			return;
		}
		this.infoDescLabel.text = itemData.Text;
	}

	public void UpdateLeftRight(bool showLeft, bool showRight)
	{
		// Either content object may be unassigned, so each one is checked before use.
		if (this.leftButtonContent != null)
		{
			this.leftButtonContent.SetActive(showLeft);
		}
		if (this.rightButtonContent != null)
		{
			this.rightButtonContent.SetActive(showRight);
		}
	}

	public void OnLeftClick()
	{
		this.onLeft();
	}

	public void OnRightClick()
	{
		this.onRight();
	}

	public void OnCategoryClick()
	{
		// UIToggle.current also reports the toggle that turned off, so only the one turning on
		// changes the category. Unknown toggle names are ignored.
		if (UIToggle.current.value)
		{
			string name = UIToggle.current.name;
			if (name == "btn_001")
			{
				this.category = 2;
				this.catLabel.text = LocaleTable.GetString("lobby_deco_wear", new object[0]);
				// Any preview is cancelled before the list is filtered, so the previewed item
				// cannot be hidden while still shown on the character.
				if (this.selectedItemData != null)
				{
					this.UpdateToHave();
				}
				this.UpdateSlots();
				this.itemScrollView.ResetPosition();
				return;
			}
			if (name == "btn_002")
			{
				this.category = 1;
				this.catLabel.text = LocaleTable.GetString("lobby_deco_hair", new object[0]);
				if (this.selectedItemData != null)
				{
					this.UpdateToHave();
				}
				this.UpdateSlots();
				this.itemScrollView.ResetPosition();
				return;
			}
			if (name == "btn_003")
			{
				this.category = 3;
				this.catLabel.text = LocaleTable.GetString("lobby_deco_acc", new object[0]);
				if (this.selectedItemData != null)
				{
					this.UpdateToHave();
				}
				this.UpdateSlots();
				this.itemScrollView.ResetPosition();
				return;
			}
			if (name == "btn_004")
			{
				this.category = 4;
				this.catLabel.text = LocaleTable.GetString("lobby_deco_set", new object[0]);
				if (this.selectedItemData != null)
				{
					this.UpdateToHave();
				}
				this.UpdateSlots();
				this.itemScrollView.ResetPosition();
			}
		}
	}

	public void OnCloseClick()
	{
		this.onClose?.Invoke();
	}

	public void OnInfoCancel()
	{
		if (this.selectedItemData != null)
		{
			this.UpdateToHave();
		}
	}

	public void OnInfoButtonClick()
	{
		if (this.selectedItemData != null)
		{
			// The returned UniTask is not awaited, so the flow continues after this returns and
			// refreshes the panel when its callback finishes.
			this.OnItemInfoClick(this.selectedItemData);
		}
	}

	/// <summary>
	/// Toggles the info popup between faded out and faded in, and records the state in isFadeIn for
	/// UpdateSelect.
	/// </summary>
	public void OnFadeClick()
	{
		if (this.isFadeIn)
		{
			this.infoAnim.Play("Popup_DecoInfo_fadeOut");
			this.isFadeIn = false;
			return;
		}
		this.infoAnim.Play("Popup_DecoInfo_fadeIn");
		this.isFadeIn = true;
	}

	[SerializeField]
	private UILabel catLabel;

	[SerializeField]
	private UIScrollView itemScrollView;

	[SerializeField]
	private UITable itemTable;

	[SerializeField]
	private GameObject itemSlotPrefab;

	[SerializeField]
	private Animator decoAnim;

	[SerializeField]
	private GameObject infoPanel;

	[SerializeField]
	private UILabel infoNameLabel;

	[SerializeField]
	private UILabel infoDescLabel;

	[SerializeField]
	private UILabel infoLoveLabel;

	[SerializeField]
	private UILabel priceLabel;

	[SerializeField]
	private UILabel lockLabel;

	[SerializeField]
	private GameObject saleObj;

	[SerializeField]
	private UILabel saleLabel;

	[SerializeField]
	private GameObject shareObj;

	/// <summary>
	/// Action buttons indexed as described at UpdateInfo, which activates only the one matching its
	/// index.
	/// </summary>
	[SerializeField]
	private GameObject[] buttons;

	[SerializeField]
	private Animator infoAnim;

	[SerializeField]
	private GameObject leftButton;

	[SerializeField]
	private GameObject rightButton;

	[SerializeField]
	private GameObject leftButtonContent;

	[SerializeField]
	private GameObject rightButtonContent;

	/// <summary>
	/// Null until the first UpdateSelect or UpdateSlots call while the panel is active.
	/// </summary>
	private List<ItemSlot> itemSlots;

	/// <summary>
	/// Item indices currently shown on the character, meaning the real equipment plus any preview.
	/// The same list object is handed to onCharSkinUpdate.
	/// </summary>
	private List<int> itemList;

	public DecoPanel.OnButtonClick onClose;

	public DecoPanel.OnButtonClick onLeft;

	public DecoPanel.OnButtonClick onRight;

	public DecoPanel.OnCharacterUpdate onCharSkinUpdate;

	public DecoPanel.OnItemAction onBuyItem;

	public DecoPanel.OnItemAction onEquipItem;

	public DecoPanel.OnItemAction onUnequipItem;

	/// <summary>
	/// Compared by reference with each slot's data.
	/// </summary>
	private ItemData selectedItemData;

	private int charIndex;

	private int charIndexToShow;

	private bool isVisible;

	private int novelIndex;

	private UserNovel userNovel;

	/// <summary>
	/// Starts at 1, the value the btn_002 toggle sets.
	/// </summary>
	private int category = 1;

	private bool isFadeIn = true;

	public delegate void OnButtonClick();

	public delegate void OnCharacterUpdate(List<int> itemList);

	/// <summary>
	/// Returns true on success. The panel refreshes only then.
	/// </summary>
	public delegate UniTask<bool> OnItemAction(int charIndex, ItemData itemData);
}
