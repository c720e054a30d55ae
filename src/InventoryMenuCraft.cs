/*
 * Lets the player pick an unequipped item of Epic grade or better that has no beyond tier, and
 * request its upgrade to the ancient tier. The base class fills the list through
 * GetFilteredItemList and shows the chosen item through UpdateSelItemDesc. That method fills the
 * option panels and shows the fixed gold and magic-stone costs. OnClickCraft combines the first
 * selected item with the dungeon code stored by SetDungeonCode into a CraftTarget, and sends it up
 * the hierarchy as an onUsedCraft message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmCommon;
using fmClient;
using ExtensionMethods;

public class InventoryMenuCraft : InventoryMenuBase 
{
	/// <summary>
	/// This payload is shared with the mythic menu. Here only upto, slot and indunCode are set, so
	/// selOpt and element keep their default values.
	/// </summary>
	public class CraftTarget
	{
		public eBeyond upto;
		public int	   slot;
		public int	   indunCode;
		public eOption selOpt;
		public eElement element;
	}

	private ObtainRewardTextItem costGold = null;
	private ObtainRewardTextItem costStone = null;
	
	//-------------------------------------------------------------------------

	private int dungeoncode { get; set; }

	//-------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();

		costGold = FindComponentInChild<ObtainRewardTextItem>("CostGold");
		costStone = FindComponentInChild<ObtainRewardTextItem>("CostStone");
	}

	protected override List<rdItem> GetFilteredItemList()
	{
		// The grade test relies on eGrade's declared order, so Epic and every grade declared after
		// it pass.
		var list = Singleton<Global>.instance.ItemList.FindAll(r => !r.Equip && r.Beyond == eBeyond.NONE && r.Grade >= eGrade.Epic);
		// Comparing n against f sorts in descending order: highest grade first, then highest level
		// within a grade.
		list.Sort((f,n) => {
			var result = n.Grade.CompareTo(f.Grade);
			return result != 0 ? result : n.Lv.CompareTo(f.Lv);});

		return list;
	}

	protected override void UpdateSelItemDesc(rdItem item)
	{
		// Children left from the previous selection are destroyed first, so option rows do not
		// pile up from one selection to the next.
		foreach(Transform opt in baseOptContainer)
			Destroy(opt.gameObject);
		foreach(Transform opt in addOptContainer)
			Destroy(opt.gameObject);

		imgElement.enabled = false;

		if(item != null)
		{
			szItemName.text = string.Format("{0} Lv.{1}", item.GetFullName(), item.Lv);

			var baseOptList = item.ToBaseOptUIString();
			foreach(var opt in baseOptList)
				AddOptionString(baseOptContainer, opt);

			foreach(var opt in item.AddOpts)
			{
				var initData = opt.ToUIStringData();
				if(initData.isRemelt)
				{
					var remeltItemData = new RemeltItem.InitData() { bRemelt = true, opt = initData };
					var prefab = this.LoadPrefab("Prefabs/RemeltItem");
					prefab.transform.SetParent(addOptContainer);
					prefab.transform.localScale = Vector3.one;
					// Disabling the Toggle stops the remelt row from reacting to clicks, so it
					// only displays the option.
					prefab.GetComponent<Toggle>().enabled = false;
					prefab.SendMessage("InitUIData", remeltItemData);
				}
				else
				{
					AddOptionString(addOptContainer, initData);
				}
			}
			selItemThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName());
			selItemThumb.color = Color.white;

			// Frame sprites are numbered from 01, so the grade's enum value is shifted by one; for
			// example, a value of 2 gives "ui_slot_item_03".
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade+1));

			costGold.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.GOLD, value = Formula.theFormula.NeedGoldUpToAncient, curMenu = "InventoryMenuCraft" });
			costStone.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.magicStone, value = Formula.theFormula.NeedStoneUpToAncient, curMenu = "InventoryMenuCraft" });
		}
		else
		{
			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;

			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");

			// With nothing selected, the cost labels are reset without a value.
			costGold.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.GOLD, curMenu = "InventoryMenuCraft" });
			costStone.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.magicStone, curMenu = "InventoryMenuCraft" });
		}
	}

	public void OnClickCraft()
	{
		// Only the first selected item is sent for crafting.
		if(selItems.Count > 0)
		{
			var target = new CraftTarget()
			{
				upto	  = eBeyond.ANCIENT,
				slot	  = selItems[0].Slot,
				indunCode = dungeoncode,
			};

			SendMessageUpwards("onUsedCraft", target);
		}
	}

	void SetDungeonCode(int code)
	{
		dungeoncode = code;
	}
}
