/*
 * Menu for combining two unequipped items whose Beyond is NONE. Toggles add picks to or remove
 * them from selItems. The two slots and the gold and stone costs are drawn from the first two
 * entries, and the costs are shown only when exactly two are picked. OnClickCompose sends the
 * combine request. On a response it removes both inputs from the list and from Global, and on
 * success it adds the result.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using ExtensionMethods;
using fmCommon;

public class InventoryMenuCompose : InventoryMenuBase
{
	ToggleGroupCustom group;

	protected Image selItemThumb2;
	protected Image selItemFrame2;
	protected Image imgElement2;

	GameObject fomularPanel;
	Text textFomularInfo;

	ObtainRewardTextItem composeGoldCost;
	ObtainRewardTextItem composeStoneCost;

	protected override void Awake ()
	{
		base.Awake();

		group = GetComponent<ToggleGroupCustom> ();
		selItemThumb2 = this.FindComponentInChild<Image> ("ItemThumb2");
		selItemFrame2 = this.FindComponentInChild<Image> ("ImageBG2");
		imgElement2 = this.FindComponentInChild<Image> ("ImageElement2");
		fomularPanel = FindComponentInChild ("ComposeFomularInfo");
		textFomularInfo = this.FindComponentInChild<Text> ("TextComposeInfo");
		composeGoldCost = this.FindComponentInChild<ObtainRewardTextItem> ("ComposeGoldCost"); 
		composeStoneCost = this.FindComponentInChild<ObtainRewardTextItem> ("ComposeStoneCost");
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		selItems.Clear();
		UpdateSelItemDesc(null);
	}

	protected override void BuildInven ()
	{
		scrollList.Clear ();

		// Uses ToggleCustom with the custom group rather than the base Toggle group.
		foreach(var item in GetFilteredItemList ()) {
			var obj = scrollList.AddItem ("Prefabs/ComposeListItem", item);
			obj.GetComponent<ToggleCustom> ().group = group;
		}
	}

	protected override List<rdItem> GetFilteredItemList ()
	{
		var list = Singleton<Global>.instance.ItemList.FindAll (r => r.Equip == false && r.Beyond == eBeyond.NONE);
		// Sorts by grade and then level, both descending, e.g. Grade 3 Lv 5, then Grade 3 Lv 2,
		// then Grade 2 Lv 9.
		list.Sort ((f, n) => {
			int comp = n.Grade.CompareTo(f.Grade);
			if (comp != 0)
				return comp;
			
			return n.Lv.CompareTo(f.Lv);
		});
		return list;
	}

	/// <summary>
	/// Picks accumulate instead of replacing; the slots are redrawn from selItems.
	/// </summary>
	protected override void onSelectItem (rdItem item)
	{
		selItems.Add (item);
		UpdateSelItemDesc (null);
	}

	void onDeselectItem (rdItem item)
	{
		selItems.Remove (item);
		UpdateSelItemDesc (null);
	}

	/// <summary>
	/// The argument is not read; both slots come from selItems[0] and selItems[1].
	/// </summary>
	protected override void UpdateSelItemDesc (rdItem item)
	{
		imgElement.enabled = false;
		imgElement2.enabled = false;

		int gold = 0;
		int stone = 0;

		if(selItems.Count > 0) {
			if( selItems[0].Parts == eParts.WEAPON) {
				imgElement.enabled = true;
				imgElement.sprite = selItems[0].GetElement().GetIcon();
			}

			selItemThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(selItems[0].GetImageName());
			selItemThumb.color = Color.white;
			// The grade picks the frame, e.g. Grade 3 gives "ui_slot_item_03".
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", ((int)selItems[0].Grade - 1) + 1));

            // With one pick, or three or more, the second slot shows empty and both costs stay 0.
            if (selItems.Count == 2) {
				if( selItems[1].Parts == eParts.WEAPON) {
					imgElement2.enabled = true;
					imgElement2.sprite = selItems[1].GetElement().GetIcon();
				}
				selItemThumb2.sprite = Singleton<SpriteManager>.instance.GetUISprite(selItems[1].GetImageName());
				selItemThumb2.color = Color.white;
				selItemFrame2.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", ((int)selItems[1].Grade - 1) + 1));
				gold = Formula.theFormula.NeedGoldToCombine;
				stone = Formula.theFormula.NeedStoneToCombine;
			}
			else {
				selItemThumb2.sprite = null;
				selItemThumb2.color = Color.clear;
				selItemFrame2.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");
			}
		}
		else {
			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");

			selItemThumb2.sprite = null;
			selItemThumb2.color = Color.clear;
			selItemFrame2.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");
		}

		// Both cost labels are updated on every redraw, so they fall back to 0 when the pick count
		// is not two.
		composeGoldCost.InitUIData (new ObtainRewardTextItem.InitData () {
			type = eReward.GOLD,
			value = gold,
			curMenu = "InventoryMenuCompose"
		});

		composeStoneCost.InitUIData (new ObtainRewardTextItem.InitData () {
			type = eReward.magicStone,
			value = stone,
			curMenu = "InventoryMenuCompose"
		});
	}

	public void OnClickCompose ()
	{
		// With any count other than two, the click does nothing.
		if (selItems.Count == 2) {
			using(var rq = new PT_CG_Item_UseCombineCube_RQ())
			{	
				// A Blessing item is always sent as the other slot, so picking Blessing and then a
				// sword makes the sword the base.
				if(selItems[0].Parts == eParts.Blessing)
				{
					rq.m_nBaseItemSlot = selItems[1].Slot;
					rq.m_nOtherItemSlot = selItems[0].Slot;
				}
				else
				{
					rq.m_nBaseItemSlot = selItems[0].Slot;
					rq.m_nOtherItemSlot = selItems[1].Slot;
				}

				Immortal<NetworkBehaviour>.instance.Send(rq, packet => {
					using(var rs = packet.Parse<PT_CG_Item_UseCombineCube_RS>()) {
						if( rs != null) {
							Singleton<Global>.instance.SetData( rs.m_rdLordInfo );

							// Both inputs leave the list and Global whether or not m_isSuccess is
							// set.
							foreach(var item in selItems) {
								scrollList.RemoveItem(item.Slot);
								Singleton<Global>.instance.RemoveItem( item.Slot );
							}
							selItems.Clear();

							if( rs.m_isSuccess ) {
								Singleton<Global>.instance.AddItem( rs.m_rdItem );
								var obj = scrollList.AddItem ("Prefabs/ComposeListItem", rs.m_rdItem);
								obj.GetComponent<ToggleCustom> ().group = group;

								// The popup opens with an empty parameter, and the item is passed
								// afterwards through InitUIData.
								var popup = Immortal<PopupManager>.instance.Open ("Prefabs/ItemPreviewPopup", PopupManager.EmptyParam);
								popup.SendMessage ("InitUIData", rs.m_rdItem);
								Immortal<SlidingMsgController>.instance.AddMsg( Singleton<LanguageManager>.instance.Get("token418") );
							}
							else {
								Immortal<SlidingMsgController>.instance.AddMsg( Singleton<LanguageManager>.instance.Get("token419") );
							}

							UpdateSelItemDesc( null );
							// Turning the toggles off keeps the toggle state in line with the
							// now-empty selItems.
							group.SetAllTogglesOff();
							Immortal<MissionChecker>.instance.Hash (eMission.Combine, 0);
						}
					}
				});
			}
		}
	}

	public void OnClickFomularInfo()
	{
		// Toggles the panel; the text is rebuilt only when it opens, from Formula's rates inserted
		// into the localised format strings.
		fomularPanel.SetActive (!fomularPanel.activeSelf);

		if (fomularPanel.activeSelf) {
			string message = string.Format (Singleton<LanguageManager>.instance.Get ("token413"), Formula.theFormula.RateCombineNormal);
			message += string.Format (Singleton<LanguageManager>.instance.Get ("token414"), Formula.theFormula.RateCombineMagic);
			message += string.Format (Singleton<LanguageManager>.instance.Get ("token415"), Formula.theFormula.RateCombineRare);
			message += string.Format (Singleton<LanguageManager>.instance.Get ("token416"), Formula.theFormula.RateCombineEpic);
			message += Singleton<LanguageManager>.instance.Get ("token417");

			textFomularInfo.text = message;
		}
	}
}
