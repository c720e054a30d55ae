/*
 * Drives the smithy panel of the inventory menu. It lists items, shows the selected item's name,
 * frame, base options and added options, and lets the player re-roll one added option for rubies
 * or clear the re-roll lock. Selection arrives through onSelectItem and onSelectRemeltIndex, which
 * set selItems, remeltIndex and isLimitedRemelt, and UpdateSelItemDesc rebuilds the detail panel
 * from those values. OnClickRemelt and OnClickReleaseRemeltLock send a server request. On a parsed
 * reply, each writes the returned item and lord data into Global and redraws the panel with the
 * returned item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using ExtensionMethods;

public class InventoryMenuSmith : InventoryMenuBase {

	Text textButton;
	Text textInfo;
	GameObject releaseBtn;
	ObtainRewardTextItem needRuby;
	ObtainRewardTextItem needGold;
	
	/// <summary>
	/// Index of the added option row picked for re-rolling. Zero or less means no row is picked,
	/// and OnClickRemelt does nothing until a positive index arrives.
	/// </summary>
	int remeltIndex { get; set; }
	
	/// <summary>
	/// True when the selected item already has a re-rolled added option. While set, option rows are
	/// built locked and the info text is swapped for the release button.
	/// </summary>
	bool isLimitedRemelt { get; set; }
	
	ToggleGroup optionToggleGroup;
	
	Dictionary<int, onClickAction> dicOnClickAction;
	delegate void onClickAction();

	protected override void Awake()
	{
		base.Awake ();

		optionToggleGroup = FindComponentInChild<ToggleGroup> ("ImageAddOpt");
		textInfo = FindComponentInChild<Text> ("TextInfo");
		releaseBtn = FindComponentInChild ("ButtonActionReset");

		needRuby = FindComponentInChild<ObtainRewardTextItem> ("ObtainRewardTextItem");
		needGold = FindComponentInChild<ObtainRewardTextItem> ("ObtainRewardTextItemGold");
	}

	protected override void OnEnable()
	{
		base.OnEnable ();
		
		textInfo.text = Singleton<LanguageManager>.instance.Get ("token196");
	}

	protected override List<fmCommon.rdItem> GetFilteredItemList()
	{
		// Sorts a copy of the list so the order of Global's ItemList is left untouched.
		var list = new List<fmCommon.rdItem> (Singleton<Global>.instance.ItemList);

		// Equipped items come first, because true compares greater than false and the comparison
		// is reversed; then higher grade, then higher level. For example, two unequipped items of
		// equal grade at levels 10 and 5 sort as 10, then 5.
		list.Sort(
			delegate(fmCommon.rdItem f, fmCommon.rdItem n)
			{
				int iComp = n.Equip.CompareTo(f.Equip);
				if (iComp != 0)
					return iComp;
				
				iComp = n.Grade.CompareTo(f.Grade);
				if (iComp != 0)
					return iComp;
				
				iComp = n.Lv.CompareTo(f.Lv);
				if (iComp != 0)
					return iComp;
				
				return iComp;
			}
		);
		
		return list;
	}

	protected override void UpdateSelItemDesc(fmCommon.rdItem item)
	{
		// Rows from the previous item are destroyed before new ones are added, so the containers
		// only ever show one item's options.
		foreach (Transform child in baseOptContainer)
		{
			GameObject.Destroy(child.gameObject);
		}
		foreach (Transform child in addOptContainer)
		{
			GameObject.Destroy(child.gameObject);
		}
		imgElement.enabled = false;

		// Default state is info text shown and release button hidden; the locked branch below
		// flips both.
		textInfo.gameObject.SetActive (true);
		releaseBtn.SetActive (false);

		if (item != null)
		{
			szItemName.text = item.GetNameString();

			// The frame shows only for items whose Beyond value is not NONE.
			ancientFrame.gameObject.SetActive(item.Beyond != fmCommon.eBeyond.NONE);
			switch (item.Beyond)
			{
			case fmCommon.eBeyond.ANCIENT:ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_ancient");break;
			case fmCommon.eBeyond.MYTHIC:ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_mythic");break;
			}
			if (item.Parts == fmCommon.eParts.WEAPON)
			{
				imgElement.enabled = true;
				imgElement.sprite = item.GetElement().GetIcon();
				szItemName.text += string.Format("\n{0}", (item.GetElement().ToUIString()));
			}

			if (isLimitedRemelt)
			{
				textInfo.gameObject.SetActive (false);
				releaseBtn.SetActive (true);
			}

			var optList = item.ToBaseOptUIString ();
			foreach (var opt in optList)
			{
				AddOptionString(baseOptContainer, opt);
			}

			// The ruby cost is computed from the item's level and Beyond value only.
			needRuby.InitUIData (new ObtainRewardTextItem.InitData {
				type = fmCommon.eReward.RUBY,
                value = fmCommon.Formula.theFormula.RemeltRuby(item.Lv, item.Beyond),
				curMenu = "InventoryMenuSmith"
			});

			foreach (var opt in item.AddOpts)
			{
				// Options graded below FIXED become toggle rows in optionToggleGroup that can be
				// picked for re-rolling; FIXED and higher grades become plain text rows.
				if (opt.Grade < fmCommon.eOptGrade.FIXED)
				{
					var initData = new RemeltItem.InitData();
					initData.idx = opt.Index;
					initData.bRemelt = opt.Remelt;
					initData.bLock = isLimitedRemelt;
					initData.opt = opt.ToUIStringData();
					var obj = this.LoadPrefab("Prefabs/RemeltItem");
					obj.transform.SetParent(addOptContainer);
					// SetParent keeps world scale by default, so local scale is reset to one to
					// keep the row at prefab size under a scaled canvas.
					obj.transform.localScale = Vector3.one;
					obj.GetComponent<Toggle>().group = optionToggleGroup;
					obj.SendMessage("InitUIData", initData);
				}
				else
				{
					AddOptionString(addOptContainer, opt.ToUIStringData());
				}
			}

			selItemThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName());
			selItemThumb.color = Color.white;
			// The frame index counts grades from COMMON as 1 and pads to two digits. COMMON gives
			// ui_slot_item_01; a grade two steps higher gives ui_slot_item_03.
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade - (int)fmCommon.eItemGrade.COMMON + 1));

		}
		else
		{
			szItemName.text = string.Empty;
			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite ("ui_slot_item_01");
			
			// With no item, the ruby cost row is reset with no value set.
			needRuby.InitUIData (new ObtainRewardTextItem.InitData {
				type = fmCommon.eReward.RUBY,
				curMenu = "InventoryMenuSmith"
			});
			
			ancientFrame.gameObject.SetActive(false);
		}

	}
	
	/// <summary>
	/// Opens the enchant popup for the first selected item, and the popup's confirm result is cast
	/// to the option to roll. selItems[0] is read when the popup confirms, not at click time.
	/// </summary>
	public void OnClickRemelt(string type)
	{
		if (selItems.Count == 0)
			return;

		// Zero means no option row has been picked since the last item was selected.
		if (remeltIndex <= 0)
			return;

		PopupManager.PopupWindowParams.ConfirmEvent EnchantHandler = result=>{

            using (var pt = new fmCommon.PT_CG_Item_Remelt_RQ())
            {
                pt.m_nSlot = selItems[0].Slot;
                pt.m_nOptIndex = remeltIndex;
                pt.m_selectOpt = (fmCommon.eOption)result;

                Immortal<NetworkBehaviour>.instance.Send(pt,
                    delegate(fmCommon.Packet packet)
                    {
                        using (var pt2 = packet.Parse<fmCommon.PT_CG_Item_Remelt_RS>())
                        {
                            if (pt2 != null)
                            {
                                SlidingMsgController.instance.AddMsg(Singleton<LanguageManager>.instance.Get("token200"));

								// The server's item and lord data replace the local copies before
								// the panel is redrawn.
								Singleton<Global>.instance.UpdateItem(pt2.m_rdItem);
								Singleton<Global>.instance.SetData(pt2.m_rdLordInfo);
								
								// Marks the item locked, so the redrawn rows are locked and the
								// release button appears.
								isLimitedRemelt = true;
								UpdateSelItemDesc(pt2.m_rdItem);
								Immortal<MissionChecker>.instance.Hash(fmCommon.eMission.RemeltWeapon, 0); // 무기 개조.
                            }
                        }
                    }
                );

            }
		};
		Immortal<PopupManager>.instance.Open ("Prefabs/EnchantPopup", new EnchantPopup.InitData{ item = selItems[0] }, EnchantHandler);
	}

	/// <summary>
	/// Does nothing unless the item is locked. On a parsed reply it stores the returned item,
	/// unlocks it and redraws, which makes the rows selectable again; remeltIndex keeps its old
	/// value.
	/// </summary>
	public void OnClickReleaseRemeltLock()
	{
		if (isLimitedRemelt)
		{
			Immortal<PopupManager>.instance.Open("Prefabs/RemeltReleasePopup", selItems[0], result =>{

                using (var pt = new fmCommon.PT_CG_Item_RemoveRemelt_RQ())
                {
                    pt.m_nSlot = selItems[0].Slot;

                    Immortal<NetworkBehaviour>.instance.Send(pt,
                        delegate(fmCommon.Packet packet)
                        {
                            using (var pt2 = packet.Parse<fmCommon.PT_CG_Item_RemoveRemelt_RS>())
                            {
                                if (pt2 != null)
                                {
                                    Singleton<Global>.instance.UpdateItem(pt2.m_rdItem);
                                    Singleton<Global>.instance.SetData(pt2.m_rdLordInfo);

                                    isLimitedRemelt = false;
                                    UpdateSelItemDesc(pt2.m_rdItem);
                                }
                            }
                        }
                    );

                }
			});
		}
	}

	void onSelectItem(fmCommon.rdItem item)
	{
		// Swaps the passed item for the copy in Global's ItemList with the same slot, so the panel
		// shows the stored data.
		item = Singleton<Global>.instance.ItemList.Find(r => r.Slot == item.Slot);
		selItems.Clear();
		selItems.Add(item);
		// Cleared for every item, so a row picked on the last item is not used for this one.
		remeltIndex = 0;
		
		// One option already marked as re-rolled is enough to lock the whole item.
		if (item.AddOpts.Exists(r=>r.Remelt == true) )
		{
			isLimitedRemelt = true;
			UpdateSelItemDesc(item);
			return;
		}

		isLimitedRemelt = false;
		UpdateSelItemDesc(item);
	}
	
	/// <summary>
	/// Stores the picked option row's index for OnClickRemelt to send.
	/// </summary>
	void onSelectRemeltIndex(int index)
	{
		remeltIndex = index;
	}
}
