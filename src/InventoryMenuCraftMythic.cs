/*
 * Lets the player pick an unequipped ancient-tier item and turn it into a mythic one, choosing an
 * option or an element along the way. The base class fills the list from GetFilteredItemList and
 * calls UpdateSelItemDesc for the chosen item, which shows its options and the mythic gold and
 * stone costs. OnExecute opens an EnchantPopup for the first selected item. The popup's result
 * selects one of the two DoCraft overloads. Each overload builds an InventoryMenuCraft.CraftTarget
 * from that choice and the dungeon code set by SetDungeonCode, and sends it upward as onUsedCraft.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmCommon;
using fmClient;
using ExtensionMethods;

public class InventoryMenuCraftMythic : InventoryMenuBase 
{
	private ObtainRewardTextItem costGold = null;
	private ObtainRewardTextItem costStone = null;
	private Text textInfo;
	private Text textButton;

	//-------------------------------------------------------------------------

	private int dungeoncode { get; set; }

	private eOption chooseBaseOpt { get; set; }

	//-------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();

		costGold = FindComponentInChild<ObtainRewardTextItem>("CostGold");
		costStone = FindComponentInChild<ObtainRewardTextItem>("CostStone");

		textInfo = FindComponentInChild<Text>("TextInfo");
		textButton = FindComponentInChild<Text>("TextButton");
	}
	protected override void OnEnable()
	{
		base.OnEnable ();

		textInfo.text = Singleton<LanguageManager>.instance.Get("token436");
		textButton.text= Singleton<LanguageManager>.instance.Get("token434");
	}

	protected override List<rdItem> GetFilteredItemList()
	{
		var list = Singleton<Global>.instance.ItemList.FindAll(r => !r.Equip && r.Beyond == eBeyond.ANCIENT);
		// Comparing n against f sorts by level, highest first.
		list.Sort((f,n) => n.Lv.CompareTo(f.Lv));

		return list;
	}

	protected override void UpdateSelItemDesc(rdItem item)
	{
		foreach(Transform opt in baseOptContainer)
			Destroy(opt.gameObject);
		foreach(Transform child in addOptContainer)
			Destroy(child.gameObject);

		imgElement.enabled = false;

		// Both costs stay 0 unless an item is selected, so the empty-selection branch shows zero
		// costs.
		int needGold = 0;
		int needStone = 0;

		if(item != null)
		{
			szItemName.text = string.Format("{0} Lv.{1}", item.GetFullName(), item.Lv);

			var baseOptList = item.ToBaseOptUIString();
			foreach(var opt in baseOptList)
				AddOptionString(baseOptContainer, opt);

			foreach(var opt in item.AddOpts)
			{
				var initData = opt.ToUIStringData();
				// Remelt options get a RemeltItem row with its Toggle disabled so it only
				// displays; every other option becomes a plain text row.
				if(initData.isRemelt)
				{
					var remeltItemData = new RemeltItem.InitData() { bRemelt = true, opt = initData };
					var prefab = this.LoadPrefab("Prefabs/RemeltItem");
					prefab.transform.SetParent(addOptContainer);
					prefab.transform.localScale = Vector3.one;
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

			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade+1));

			needGold = Formula.theFormula.NeedGoldToCreateMythic;
			needStone = Formula.theFormula.NeedStoneToCreateMythic;

			costGold.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.GOLD, value = needGold, curMenu = "InventoryMenuCraft" });
			costStone.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.magicStone, value = needStone, curMenu = "InventoryMenuCraft" });
			
			// The tier frame comes from the item itself: an ANCIENT item gets slot_ancient, and
			// any other tier gets slot_mythic.
			ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.Beyond == eBeyond.ANCIENT ? "slot_ancient" : "slot_mythic");
		}
		else
		{
			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;

			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");

			costGold.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.GOLD, value = needGold, curMenu = "InventoryMenuCraft" });
			costStone.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.magicStone, value = needStone, curMenu = "InventoryMenuCraft" });
		}
	}

	public void OnExecute()
	{
		// This guard protects the selItems[0] read in OpenAbilities; with nothing selected, no
		// popup opens.
		if(selItems.Count == 0)
			return;

		OpenAbilities();
	}

	void DoCraft(eOption opt)
	{
		// selItems[0] is read when the popup result arrives, not when OnExecute ran.
		var target = new InventoryMenuCraft.CraftTarget()
		{
			upto	  = eBeyond.MYTHIC,
			slot	  = selItems[0].Slot,
			indunCode = dungeoncode,
			selOpt    = opt
		};

		SendMessageUpwards("onUsedCraft", target);
	}

	void DoCraft(eElement em)
	{
		var target = new InventoryMenuCraft.CraftTarget()
		{
			upto	  = eBeyond.MYTHIC,
			slot	  = selItems[0].Slot,
			indunCode = dungeoncode,
			element   = em
		};

		SendMessageUpwards("onUsedCraft", target);
	}

	void OpenAbilities()
	{
		var initData = new EnchantPopup.InitData() { item = selItems[0], purpose = EnchantPurpose.MythicCraft};
		Immortal<PopupManager>.instance.Open("Prefabs/EnchantPopup", initData, delegate(object result) {
			// The runtime type of the result picks the overload: an eOption goes to the option
			// DoCraft, and anything else is cast to eElement.
			if(result.GetType() == typeof(eOption))
				DoCraft((eOption)result);
			else
				DoCraft((eElement)result);
		});
	}

	/// <summary>
	/// Stores the code that every CraftTarget built by this menu carries as indunCode.
	/// </summary>
	void SetDungeonCode(int code)
	{
		dungeoncode = code;
	}
}
