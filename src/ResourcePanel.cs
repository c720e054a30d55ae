/*
 * Top panel showing gold, stone, ruby, nickname, lord level and experience progress. It subscribes
 * to the resource-update event in Awake, draws once right away, and unsubscribes in OnDestroy. The
 * plus buttons open the shop menu at a given shop index, passing every shop entry from the data
 * table.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmCommon;

public class ResourcePanel : GameBehaviour {
	/// <summary>
	/// Set in the inspector. It needs at least three entries, in the order gold, stone, ruby.
	/// </summary>
	public Text[] resources;

	Text nickname;
	Text level;
	Image imgExp;
	Text expFillRate;

	public ResourcePanel() {
	}

	protected override void Awake() {
		base.Awake();
		nickname = FindComponentInChild<Text>("TextNickname");
		level = FindComponentInChild<Text>("TextLV");
		imgExp = FindComponentInChild<Image>("ImageExpBar");
		expFillRate = FindComponentInChild<Text>("TextExpRate");
	
		Global.instance.onUpdateResourceEvent += onUpdateResource;
		onUpdateResource();
	}

	void OnDestroy() {
		Global.instance.onUpdateResourceEvent -= onUpdateResource;
	}

	void onUpdateResource() {
		// Gold is formatted through UnlimitedNumber from its string form, while stone and ruby are
		// shown as they are.
		resources[0].text = new UnlimitedNumber(Global.instance.Gold.ToString()).ToString();
		resources[1].text = Global.instance.Stone.ToString();
		resources[2].text = Global.instance.Ruby.ToString();

		nickname.text = Global.instance.Nickname;
		var lv = Global.instance.LordLevel;
		level.text = string.Format("Lv.{0}", lv);

		var lordLvExp = Singleton<DataTable>.instance.Table.Find<fmDataExp>(lv);
		// Experience as a fraction of the current level's need: 450 of 1000 is 0.45, which fills
		// the bar to 0.45 and displays as "45%".
		var rate = (Global.instance.LordExp / (double)lordLvExp.m_biNeedExp);
		imgExp.fillAmount = (float)rate;
		expFillRate.text = string.Format("{0:#0.##%}", rate);
	}

	public void OnClickPlusBtn(int shopIdx) {
		var shopTable = Singleton<DataTable>.instance.Table.Find<fmDataShop>(eFmDataType.shop);
		var shop = new List<fmDataShop>();
		foreach(var pair in shopTable) {
			shop.Add(pair.Value);
		}

		var menuDepthController = GameObject.Find("MenuDepthController").GetComponent<MenuDepthController>();
		menuDepthController.ChangeMenu("ShopMenu", new ShopMenu.InitData(){ initShopIdx=shopIdx, shop=shop});
	}
}
