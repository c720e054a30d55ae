/*
 * The main inventory screen. It lists every owned item and shows the selected one compared against
 * the item equipped in the same part. From here the player can equip, lock or sell items, or
 * batch-sell everything up to a grade. Equip and sell requests go to the server as packets; local
 * item state, the global item list and the scroll list change only once the matching response
 * parses. The batch-sell grade is static, so the last choice carries over to every instance and
 * every re-enable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmClient;
using ExtensionMethods;
using fmCommon;

public class InventoryMenuInven : InventoryMenuBase
{
	/// <summary>
	/// The upper grade limit for batch selling. It starts at Normal and is cycled by
	/// OnClickSelectGrade.
	/// </summary>
	private static eGrade eBatchSelGrade = eGrade.Normal;

	private Text textBatchSelGrade;
	private Text textItemOwnCount;
	private Toggle lockToggle;
	
	//-------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake ();

		textBatchSelGrade = FindComponentInChild<Text>("TextBatchSelGrade");
		textItemOwnCount = FindComponentInChild<Text>("TextItemOwnCount");
		lockToggle = FindComponentInChild<Toggle>("ToggleLock");

	}

	protected override void OnEnable()
	{
		base.OnEnable ();

		textBatchSelGrade.text = string.Format("~<color={0}>{1}</color>", fmCommonExtensions.szDicGradeColor[eBatchSelGrade], eBatchSelGrade);

		int maxCount = Singleton<Global>.instance.GameConst.MaxHaveItemCnt;
		int ownCount = Singleton<Global>.instance.ItemList.Count;
		// The owned count turns red when it is above the limit; for example, 205 items with a
		// limit of 200 shows (205/200) with 205 in red.
		textItemOwnCount.text = string.Format("({0}/{1})", ownCount > maxCount ? "<color=red>" + ownCount + "</color>" : ownCount.ToString(), maxCount); 
	}

	protected override List<rdItem> GetFilteredItemList()
	{
		// Sorting works on a copy, so the global item list keeps its own order.
		var list = new List<rdItem>(Singleton<Global>.instance.ItemList);
		list.Sort((f,n) => {
			// For bool, true compares above false, and comparing n against f puts equipped items
			// first, then higher grades, then higher levels.
			var result = n.Equip.CompareTo(f.Equip);
			if(result != 0)
				return result;
			
			result = n.Grade.CompareTo(f.Grade);
			if(result != 0)
				return result;

			return n.Lv.CompareTo(f.Lv);});

		return list;
	}

	protected override void UpdateSelItemDesc(rdItem item)
	{
		foreach(Transform opt in baseOptContainer)
			Destroy(opt.gameObject);

		AddOptScrollList.Clear();

		imgElement.enabled = false;

		if(item != null)
		{
			lockToggle.gameObject.SetActive(true);
			lockToggle.isOn = item.isLocked();

			// The tier frame is shown only for items with a beyond tier; the switch below picks
			// its sprite.
			ancientFrame.gameObject.SetActive(item.Beyond != eBeyond.NONE);
			switch(item.Beyond)
			{
			case eBeyond.ANCIENT:
				ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_ancient");
				break;
			case eBeyond.MYTHIC:
				ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_mythic");
				break;
			}

			szItemName.text = item.GetNameString();
			// Only weapons get an element icon and an element line under the name.
			if(item.Parts == eParts.WEAPON)
			{
				imgElement.enabled = true;
				imgElement.sprite = item.GetElement().GetIcon();
				szItemName.text += string.Format("\n{0}", item.GetElement().ToUIString());
			}

			var curEquipItem = GetCurEquipItem(item.Parts);

			// Stats are shown relative to the item currently equipped in the same part.
			var baseOptList = curEquipItem.ToBaseOptComparedUIString(item);
			foreach(var opt in baseOptList)
				AddOptionString(baseOptContainer, opt);

			baseOptList = curEquipItem.ToAddedOptComparedUIString(item);
			foreach(var opt in baseOptList)
			{
				if(opt.isRemelt)
				{
					var remeltItemData = new RemeltItem.InitData() { bRemelt = true, opt = opt };
					var obj = AddOptScrollList.AddItem("Prefabs/RemeltItem", remeltItemData);
					obj.GetComponent<Toggle>().enabled = false;
					obj.SendMessage("InitUIData", remeltItemData);
				}
				else
				{
					AddOptionString(opt);
				}
			}

			selItemThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName());
			selItemThumb.color = Color.white;

			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade+1));
		}
		else
		{
			lockToggle.gameObject.SetActive(false);
			szItemName.text = string.Empty;

			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;

			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");

			ancientFrame.gameObject.SetActive(false);
		}
	}
	
	public void OnClickEquip()
	{
		if(selItems.Count > 0 && !selItems[0].Equip)
		{
			RequestEquip(selItems[0]);
		}
	}

	void RequestEquip(rdItem item)
	{
		using(var rq = new PT_CG_Item_Equip_RQ())
		{
			rq.m_nSlot = item.Slot;
			Immortal<NetworkBehaviour>.instance.Send(rq, delegate(Packet packet) {
				using(var rs = packet.Parse<PT_CG_Item_Equip_RS>())
				{
					if(rs != null)
					{
						// The part of the item sent, even if the selection changed meanwhile.
						var oldItem = GetCurEquipItem(item.Parts);

						// Equip flags change only after the server accepts. The inventory is then
						// rebuilt and the sent slot reselected, so the list reflects the new order
						// with equipped items first.
						oldItem.SetEquip(false);
						item.SetEquip(true);

						UpdateSelItemDesc(item);

						BuildInven();

						scrollList.SelectItem(item.Slot);
					}
				}
			});
		}
	}

	public void OnClickSell()
	{
		if(selItems.Count > 0)
		{
			// Only a single locked selection asks for confirmation, and confirming calls
			// onSellProcess. Selections of two or more skip the lock check here.
			if(selItems.Count == 1)
			{
				var item = selItems[0];
				if(item.isLocked())
				{
					var initData = new PopupManager.PopupWindowParams();
					initData.confirmBtnText = Singleton<LanguageManager>.instance.Get("token22");
					initData.contents = Singleton<LanguageManager>.instance.Get("token346");
					initData.onConfirmEvent = onSellProcess;
					Immortal<PopupManager>.instance.Open("Prefabs/ConfirmMessagePopup", initData);
					return;
				}
			}

			onSellProcess(null);
		}
	}

	void onSellProcess(object result)
	{
		using(var rq = new PT_CG_Item_Sell_RQ())
		{
			// All selected slots go out in one request.
			foreach(var item in selItems)
				rq.m_slots.Add(item.Slot);

			Immortal<NetworkBehaviour>.instance.Send(rq, OnSellComplete);
		}
	}

	public void OnClickSelectGrade()
	{
		// This relies on eGrade's declared order: stepping past Heroic wraps back to Normal, so
		// the label cycles from Normal through Heroic.
		eBatchSelGrade = eBatchSelGrade + 1;
		if(eBatchSelGrade > eGrade.Heroic)
			eBatchSelGrade = eGrade.Normal;

		textBatchSelGrade.text = string.Format("~<color={0}>{1}</color>", fmCommonExtensions.szDicGradeColor[eBatchSelGrade], eBatchSelGrade);
	}

	public void OnClickBatchSell()
	{
		// Replaces the current selection with every unequipped, unlocked item at or below the
		// chosen grade, so locked and equipped items are never batch-sold.
		selItems = Singleton<Global>.instance.ItemList.FindAll(r => r.Grade <= eBatchSelGrade && !r.Equip && !r.isLocked());
		if(selItems.Count > 0)
		{
			var initData = new PopupManager.PopupWindowParams();
			initData.contents = string.Format(Singleton<LanguageManager>.instance.Get("token35"), fmCommonExtensions.szDicGradeColor[eBatchSelGrade], eBatchSelGrade, selItems.Count);
			initData.onConfirmEvent = onConfirmBatchSell;
			initData.confirmBtnText = Singleton<LanguageManager>.instance.Get("token22");
			Immortal<PopupManager>.instance.Open("Prefabs/ConfirmMessagePopup", initData);
		}
	}

	void onConfirmBatchSell(object result)
	{
		// Batch selling reuses the normal sell path. The batch selection holds no locked items, so
		// it reaches onSellProcess without a second popup whatever the count.
		OnClickSell();
	}

	public void OnToggleLock(bool check)
	{
		// The lock changes only when exactly one item is selected.
		if(selItems.Count == 1)
		{
			selItems[0].SetLock(check);
			lockToggle.image.sprite = Singleton<SpriteManager>.instance.GetUISprite(check ? "Lock_Lock_Icon_48" : "Lock_Unlock_Icon_48");
		}
	}
	
	private void OnSellComplete(Packet packet)
	{
		using(var rs = packet.Parse<PT_CG_Item_Sell_RS>())
		{
			if(rs != null)
			{
				Singleton<Global>.instance.SetData(rs.m_rdLordInfo);

				// Each sold item is unlocked and removed from both the scroll list and the global
				// item list.
				foreach(var item in selItems)
				{
					item.SetLock(false);

					scrollList.RemoveItem(item.Slot);
					Singleton<Global>.instance.RemoveItem(item);
				}

				// The mission count is read before selItems is cleared below; reading it
				// afterwards would report zero.
				Immortal<MissionChecker>.instance.Hash(eMission.ITEM_SELL, selItems.Count);

				UpdateSelItemDesc(null);
				selItems.Clear();

				int maxCount = Singleton<Global>.instance.GameConst.MaxHaveItemCnt;
				int ownCount = Singleton<Global>.instance.ItemList.Count;
				textItemOwnCount.text = string.Format("({0}/{1})", ownCount > maxCount ? "<color=red>" + ownCount + "</color>" : ownCount.ToString(), maxCount); 
			}
		}
	}
}
