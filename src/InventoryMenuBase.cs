/*
 * Base for inventory menus. Awake finds the shared UI parts, and OnEnable clears the selection and
 * marks the menu dirty. The next DirtyUpdate then rebuilds the list through BuildInven from
 * GetFilteredItemList, which subclasses override along with onSelectItem and UpdateSelItemDesc.
 * The base list method returns null, so BuildInven needs an override to run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using fmCommon;
using ExtensionMethods;

public class InventoryMenuBase : AnimationMenuBase
{
	protected CommonScrollList	scrollList;
	protected CommonScrollList	AddOptScrollList;

	protected Text szItemName;
	protected Image selItemThumb;
	protected Image selItemFrame;
	protected Image imgElement;
	protected Image ancientFrame;

	protected Transform baseOptContainer;
	protected Transform addOptContainer;

	/// <summary>
	/// The selected items; the base onSelectItem keeps at most one.
	/// </summary>
	protected List<rdItem> selItems = new List<rdItem>();
	protected ToggleGroup toggleGroup;

	protected int baseOptDataCount { get; set; }

	protected override void Awake ()
	{
		base.Awake();

		scrollList = this.FindComponentInChild<CommonScrollList>("CommonScrollList");

		toggleGroup = GetComponent<ToggleGroup>();

		szItemName = this.FindComponentInChild<Text>("TextItemName");
		selItemThumb = this.FindComponentInChild<Image>("ItemThumb");
        selItemFrame = this.FindComponentInChild<Image>("ImageBG");
		imgElement = this.FindComponentInChild<Image> ("ImageElement");
		ancientFrame = this.FindComponentInChild<Image> ("ImageAncient");

		baseOptContainer = this.FindComponentInChild<Transform>("BaseOptContainer");
		addOptContainer = this.FindComponentInChild<Transform>("AddOptContainer");
		// AddOptScrollList exists only when this container is found, and the one-argument
		// AddOptionString needs it.
		if( addOptContainer != null) {
			AddOptScrollList = addOptContainer.GetComponent<CommonScrollList>();
		}

		if( baseOptContainer != null ) {
			var containerRt = baseOptContainer as RectTransform;
			var cellSize = baseOptContainer.GetComponent<GridLayoutGroup>().cellSize;
			// The grid cell width is set to the container width, so each option row spans the
			// whole container.
			cellSize.x = containerRt.rect.width;
			baseOptContainer.GetComponent<GridLayoutGroup>().cellSize = cellSize;
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		UpdateSelItemDesc(null);
		selItems.Clear();

		// Makes the next DirtyUpdate rebuild the list for the current item data.
		SetDirty( true );
	}

	protected virtual void BuildInven ()
	{
		scrollList.Clear();

		var items = GetFilteredItemList ();

		foreach(var item in items) {
			var obj = scrollList.AddItem("Prefabs/ItemListItem", item);
			obj.GetComponent<Toggle>().group = toggleGroup;
		}
	}

	/// <summary>
	/// Single selection: each pick replaces the previous one.
	/// </summary>
	protected virtual void onSelectItem(rdItem item)
	{
		selItems.Clear();
		selItems.Add (item);
		UpdateSelItemDesc (item);
	}

	protected void AddOptionString(Transform container, ItemOptionItem.InitData data)
	{
		var obj = Instantiate(Resources.Load("Prefabs/ItemOptionItem")) as GameObject;
		obj.transform.SetParent(container);
		obj.transform.localScale = Vector3.one;
		obj.SendMessage("InitUIData", data);
	}

	/// <summary>
	/// Adds the option row through the scroll list instead of parenting it directly, as the
	/// container overload does.
	/// </summary>
	protected void AddOptionString(ItemOptionItem.InitData data)
	{
		AddOptScrollList.AddItem ("Prefabs/ItemOptionItem", data);
	}

	protected rdItem GetCurEquipItem( eParts part )
	{
		rdItem item = Singleton<Global>.instance.ItemList.Find (r => r.Parts == part && r.Equip == true);

		// With nothing equipped in that part, callers get a blank item that has only Parts set,
		// never null.
		if (item == null) {
			item = new rdItem () { Parts = part };   // 아이템을 장착하지 않았을시 표시되는 쓰레기(?) 데이터
		}

		return item;
	}

	protected virtual List<rdItem> GetFilteredItemList()
	{
		return null;
	}

	protected virtual void UpdateSelItemDesc(rdItem item)
	{
	}

	protected override void DirtyUpdate ()
	{
		BuildInven();
	}
}
