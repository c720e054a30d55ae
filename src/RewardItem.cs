/*
 * Shows a reward item as a slot background picked by its grade plus its thumbnail. InitUIData
 * stores the item and marks it dirty so DirtyUpdate redraws both.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;


public class RewardItem : GameBehaviour
{
	Image bg;
	Image thumb;
	fmCommon.rdItem item;

	protected override void Awake()
	{	
		base.Awake();

		bg = FindComponentInChild<Image>("Background");
		thumb = FindComponentInChild<Image>("ItemThumb");
	}

	public override void InitUIData(object obj)
	{
		item = obj as fmCommon.rdItem;
		SetDirty();
	}
	
	protected override void DirtyUpdate()
	{
		// The grade is formatted to two digits, so grade 3 picks sprite ui_slot_item_03.
		bg.sprite = SpriteManager.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade));
		thumb.sprite = SpriteManager.instance.GetUISprite(item.GetImageName());
	}
}
