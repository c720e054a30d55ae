/*
 * Shows one item slot in a scrolling item list: grade frame, picture, equip and new tags, Beyond
 * frame and weapon element. It also reports selection to parent objects. InitUIData stores the
 * item and marks the row dirty so DirtyUpdate redraws it.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ItemListItem : GameBehaviour, IScrollListItem {
	
	fmCommon.rdItem item;
	
	Image imgFrame, imgThumb, imgElement;
	GameObject newTag;	
	GameObject EquipTag;
	Image ancientFrame;
	
	System.Action onSelectEvent;
	System.Action onDeselectEvent;
	void Awake ()
	{
		imgFrame = FindComponentInChild<Image> ("Background");
		imgThumb = FindComponentInChild<Image> ("ItemThumb");
		imgElement = FindComponentInChild<Image> ("ImageElement");
		EquipTag = FindComponentInChild ("EquipTag");
		newTag = FindComponentInChild ("ImageNew");
		ancientFrame = FindComponentInChild<Image> ("ImageAncient");
	}
	
	public object GetData ()
	{
		// The item's slot serves as the row's identity for the scroll list.
		return item.Slot;
	}
	
	public override void InitUIData (object obj)
	{
		item = obj as fmCommon.rdItem;
		SetDirty (true);
	}
	
	protected override void DirtyUpdate ()
	{
		imgFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}",(int)item.Grade - (int)fmCommon.eItemGrade.COMMON + 1));
		imgThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName ());
		imgThumb.color = Color.white;
		EquipTag.SetActive (item.Equip);
		newTag.SetActive(item.isNew());

		ancientFrame.gameObject.SetActive(item.Beyond != fmCommon.eBeyond.NONE);
		switch (item.Beyond)
		{
		case fmCommon.eBeyond.ANCIENT:ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_ancient");break;
		case fmCommon.eBeyond.MYTHIC:ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_mythic");break;
		}

		if (item.Parts == fmCommon.eParts.WEAPON) 
		{
			imgElement.gameObject.SetActive(true);
			imgElement.sprite = item.GetElement().GetIcon();
			
		}
		
		// Runs an action queued by SetSelect once drawing is done.
		if (onSelectEvent != null)
			onSelectEvent ();
	}
	
	public void OnClickItem (bool check)
	{
		if (check) 
		{
			item.SetOld();
			newTag.SetActive(item.isNew());
		
			// SendMessageUpwards calls onSelectItem on this object and on every parent, reaching
			// any parent menu that defines that method.
			SendMessageUpwards ("onSelectItem", item);
		} 
		else if (gameObject.name.Contains("Compose"))
		{
			// Deselection is reported only for rows whose object name contains Compose.
			SendMessageUpwards ("onDeselectItem", item);
		}
	}

	/// <summary>
	/// Queues a one-shot action for the next DirtyUpdate. It turns this row's toggle on, then sets
	/// onSelectEvent to null, which removes every queued action.
	/// </summary>
	public void SetSelect()
	{
		onSelectEvent += () => {
			var btn = GetComponent<Toggle>();
			if (btn != null)
			{
				btn.isOn = true;
			}

			onSelectEvent = null;
		};
	}

}
