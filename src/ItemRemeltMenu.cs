/*
 * Runs the weapon re-roll menu. On enable it lists every item that has added options, and
 * selecting one shows that item's options in a panel. In remelt mode each added option is a toggle
 * row, and the button sends a re-roll request for the picked row; in reroll mode, base and added
 * options appear as plain text. The selection and tab callbacks set selItem, remeltIndex,
 * isLimitedRemelt and bRerollMode, which UpdateSelItemDesc and OnClickRemelt then read.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

// 무기 개조 Menu
public class ItemRemeltMenu : AnimationMenuBase {
	CommonScrollList scrollList;
	fmCommon.rdItem selItem;
	
	Text szItemInfo;
	Image selItemThumb, selItemFrame;
	
	Text textButton;
	ToggleGroup toggleGroup;
	ToggleGroup optionToggleGroup;

	Transform textContainer;
	
	GameObject tab;

	int remeltIndex { get; set; }

	bool isLimitedRemelt { get; set; }
	bool bRerollMode { get; set; }


	void Awake()
	{
		scrollList = FindComponentInChild<CommonScrollList> ("CommonScrollList");
		toggleGroup = GetComponent<ToggleGroup> ();
		szItemInfo = FindComponentInChild<Text> ("TextDesc");
		selItemThumb = FindComponentInChild<Image> ("ItemThumb");
		selItemFrame = FindComponentInChild<Image> ("ImageBG");
		textContainer = FindComponentInChild<Transform> ("TextContainer");
		// TextContainer both holds the option rows and owns the toggle group that lets only one
		// row be picked at a time.
		optionToggleGroup = FindComponentInChild<ToggleGroup> ("TextContainer");
		textButton = FindComponentInChild<Text> ("TextButton");
		
		tab = FindComponentInChild ("Tab");
		
		tab.GetActiveToggle (out defaultActiveToggle);
	}
	
	protected override void OnEnable ()
	{
		base.OnEnable ();
		
		// 리스트를 갱신해주고
		scrollList.Clear ();
		
		// Only items with at least one added option are listed.
		var list = Singleton<Global>.instance.ItemList.FindAll (
			r=>r.AddOpts.Count>0
		);
		
		list.Sort(
			delegate(fmCommon.rdItem f, fmCommon.rdItem n)
			{
				return n.Grade.CompareTo(f.Grade);
			}
		);
		
		// This comparison covers both equip state and grade, so it decides the final order:
		// equipped items first, then higher grade.
		list.Sort(
			delegate(fmCommon.rdItem f, fmCommon.rdItem n)
			{
				int iComp = n.Equip.CompareTo(f.Equip);
				if (iComp != 0)
					return iComp;

				return n.Grade.CompareTo(f.Grade);
			}
		);

		foreach (var item in list)
		{
			var obj = scrollList.AddItem("Prefabs/ItemListItem");
			obj.SendMessage("InitUIData", item);
			obj.GetComponent<Toggle>().group = toggleGroup;
		}

		// Starts with an empty detail panel and no selection.
		UpdateSelItemDesc (null);
		selItem = null;
	}
	
	Toggle defaultActiveToggle;
	
	public override void Close ()
	{
		// Closes first, then puts the tab back on the toggle recorded in Awake.
		base.Close();
		
		tab.SetToggleActive(defaultActiveToggle);
	}
	
	void UpdateSelItemDesc(fmCommon.rdItem item)
	{
		// Destroys the previous option rows before the panel is rebuilt.
		foreach (Transform child in textContainer)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		if (item != null)
		{
			szItemInfo.text = item.GetNameString();
			
			if (bRerollMode)
			{
				foreach (var opt in item.BaseOpt)
				{
					var obj = Instantiate(Resources.Load ("Prefabs/OptionStringItem")) as GameObject;
					obj.transform.SetParent (textContainer);
					obj.transform.localScale = Vector3.one;
					
					obj.GetComponent<Text> ().text = opt.ToUIString();
				}

				foreach (var opt in item.AddOpts)
				{
					var obj = Instantiate(Resources.Load ("Prefabs/OptionStringItem")) as GameObject;
					obj.transform.SetParent (textContainer);
					obj.transform.localScale = Vector3.one;

					obj.GetComponent<Text> ().text = opt.ToUIString();
				}
				
			}
			else
			{
				// In remelt mode, every added option of any grade becomes a toggle row, locked
				// when isLimitedRemelt is set.
				foreach (var opt in item.AddOpts)
				{
					var obj = Instantiate(Resources.Load ("Prefabs/RemeltItem")) as GameObject;
					obj.transform.SetParent (textContainer);
					obj.transform.localScale = Vector3.one;
					
					obj.SendMessage ("InitUIData", new RemeltItem.InitData() { idx = opt.Index, bRemelt = opt.Remelt, bLock = isLimitedRemelt, opt = opt.ToUIStringData() });
					obj.GetComponent<Toggle> ().group = optionToggleGroup;
				}
			}
			
			selItemThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName ());
			selItemThumb.color = Color.white;
			// The frame index counts grades from COMMON as 1: COMMON gives ui_slot_item_01, a
			// grade one step higher gives ui_slot_item_02.
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}",(int)item.Grade - (int)fmCommon.eItemGrade.COMMON + 1));
			
			// Writes the whole item as JSON to the log on each redraw.
			Logger.Log(item.ToJsonString());
		}
		else
		{
			szItemInfo.text = string.Empty;
			selItemThumb.sprite = null;
			selItemThumb.color = Color.clear;
			selItemFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite ("ui_slot_item_01");
		}
		
	}

	void onSelectItem(fmCommon.rdItem item)
	{
		selItem = item;
		// Selecting an item clears the picked row, and the lock follows whether any added option
		// is already marked re-rolled.
		remeltIndex = 0;
		if (item.AddOpts.Exists(r=>r.Remelt == true) )
		{
			isLimitedRemelt = true;
			UpdateSelItemDesc(item);
			return;
		}
		
		isLimitedRemelt = false;
		UpdateSelItemDesc(item);
	}
	
	void onSelectRemeltIndex(int index)
	{
		remeltIndex = index;
	}
	
	public void OnClickRemelt()
	{
		if (selItem == null)
			return;
		
		if (bRerollMode)
		{
			
		}
		else
		{
			// With no row picked, nothing is sent.
			if (remeltIndex <= 0)
				return;

			using (var pt = new fmCommon.PT_CG_Item_Remelt_RQ())
			{
				pt.m_nSlot = selItem.Slot;
				// Only the slot and the option index are set on this request.
				pt.m_nOptIndex = remeltIndex;
				
				Immortal<NetworkBehaviour>.instance.Send(pt,
					delegate(fmCommon.Packet packet)
					{
						using (var pt2 = packet.Parse<fmCommon.PT_CG_Item_Remelt_RS>())
						{
							if (pt2 != null)
							{
								Singleton<Global>.instance.UpdateItem(pt2.m_rdItem);
								Singleton<Global>.instance.SetData(pt2.m_rdLordInfo);
								// A successful re-roll locks the item and redraws from the
								// server's copy.
								isLimitedRemelt = true;
								UpdateSelItemDesc(pt2.m_rdItem);
							}
						}
					}
				);
			} 
		}
	}

	/// <summary>
	/// Switching mode relabels the button and blanks the detail panel; selItem is kept.
	/// </summary>
	public void OnToggleRemelt(bool check)
	{
		if (check)
		{
			bRerollMode = false;
			textButton.text = Singleton<LanguageManager>.instance.Get("token95");
			UpdateSelItemDesc (null);
		}
	}
	
	public void OnToggleReroll(bool check)
	{
		if (check)
		{
			bRerollMode = true;
			textButton.text = Singleton<LanguageManager>.instance.Get("token21");
			UpdateSelItemDesc (null);
		}
	}
	
}
