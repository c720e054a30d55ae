/*
 * Shop row that draws one shop entry. DirtyUpdate shows a grade frame or hides it, then fills name
 * and price either from IAPWrapper by cash code or from the shop data with a finance icon. The
 * purchase button sends the entry upward as onPurchaseItem.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ShopListItem : GameBehaviour, IScrollListItem
{
	Image imgFrame;
	Image imgThumb;
	Text textName;
	Text textPrice;

	Image imgGoods;
	Image imgIcon;

	fmCommon.fmDataShop shop;
	fmCommon.rdItem item;

	protected override void Awake()
	{
		base.Awake();
		
		imgFrame = FindComponentInChild<Image>("ImageFrame");
		imgThumb = FindComponentInChild<Image>("ImageThumb");
		textName = FindComponentInChild<Text>("TextName");
		textPrice = FindComponentInChild<Text>("TextPrice");
		imgIcon = FindComponentInChild<Image>("ImageIcon");
		imgGoods = FindComponentInChild<Image>("ImageGoods");
	}
	
	
	public override void InitUIData(object obj)
	{
		shop = obj as fmCommon.fmDataShop;
		SetDirty();
	}
	
	
	protected override void DirtyUpdate()
	{
		// Grade zero hides the frame; any other grade is formatted to two digits, e.g. 5 gives
		// ui_slot_item_05.
		if(shop.m_eAddItemGrade != 0){
			imgFrame.gameObject.SetActive(true);
			imgFrame.sprite = SpriteManager.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)shop.m_eAddItemGrade));
			if(imgGoods != null)
				imgGoods.sprite = shop.m_eReward.GetIcon(true);
		}
		else{
			imgFrame.gameObject.SetActive(false);
			imgGoods.sprite = shop.m_eReward.GetIcon(true);
		}
		
		// For _A entries the currency icon is hidden, name and price come from IAPWrapper by cash
		// code, and the price label is moved 40 units left.
		if(shop.m_eFinance == fmCommon.eFinance._A){
			imgIcon.enabled = false;
			textName.text = IAPWrapper.instance.GetName(shop.m_strCashCode);
			textPrice.text = IAPWrapper.instance.GetPrice(shop.m_strCashCode);
			var v2 = textPrice.rectTransform.anchoredPosition;
			v2.x -= 40;
			textPrice.rectTransform.anchoredPosition = v2;
		}
		else{
			imgIcon.sprite = shop.m_eFinance.GetIcon();
			textPrice.text = string.Format("{0}", shop.m_fNeed);
			
			// These cases show only the localized name; others prefix the amount, e.g. 100 and a
			// name give "100 name".
			if(shop.m_eFinance == fmCommon.eFinance._E || shop.m_eReward == fmCommon.eReward._99)
				textName.text = LanguageManager.instance.Get(shop.m_strName);
			else
				textName.text = string.Format("{0} {1}", shop.m_nAmount, LanguageManager.instance.Get(shop.m_strName));
		}
	}

	public void OnClickThumb()
	{
	}
	
	public void OnClickPurchase()
	{
		SendMessageUpwards("onPurchaseItem", shop);
	}

	#region IScrollListItem implementation

	public object GetData(){return shop;}
	public void SetSelect(){}

	#endregion
}
