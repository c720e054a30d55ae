/*
 * Reward or cost label with an icon. With no menu name it shows the localized reward name and a
 * plus amount. For menus in a fixed list it shows a minus amount, and for any other menu a plus
 * amount. The icon is then placed to the left of the text, offset by the text's preferred width.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using System.Collections.Generic;
using ExtensionMethods;

public class ObtainRewardTextItem : GameBehaviour {
	public class InitData {
		public eReward type;
		public int value;
		public string curMenu;
	}

	Image icon;
	Text text;

	InitData data;

	List<string> minusValMenu = new List<string>();

	public ObtainRewardTextItem() {

	}

	protected override void Awake() {
		base.Awake();
		icon = FindComponentInChild<Image>("Image");
		text = FindComponentInChild<Text>("Text");

		minusValMenu.Add("InventoryMenuSmith");
		minusValMenu.Add("InventoryMenuCompose");
		minusValMenu.Add("InventoryMenuCraft");
		minusValMenu.Add("ShopMenu");
		minusValMenu.Add("Dungeon");
  }

	public override void InitUIData(object obj) {
		data = obj as InitData;
    SetDirty(true);
	}

	protected override void DirtyUpdate() {
		if(string.IsNullOrEmpty(data.curMenu)) {
	  	text.text = string.Format("{0} +{1}", Singleton<LanguageManager>.instance.Get(data.type.ToString()), data.value);
	  }
		else if(minusValMenu.Contains(data.curMenu)) {
	  	text.text = string.Format("-{0}", data.value);
		}
		else {
	  	text.text = string.Format(" +{0}", data.value);
		}

	  icon.sprite = data.type.GetIcon();
	  // With a text width of 60, the icon sits at x -100 when there is no menu and at -80 when
	  // there is one.
	  icon.rectTransform.anchoredPosition = new Vector2((string.IsNullOrEmpty(data.curMenu) ? -40 : -20) - text.preferredWidth, 0f);
	}
}
