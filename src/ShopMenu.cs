/*
 * Shop screen that lists the entries matching the selected tab's shop kind and handles two
 * purchase paths. Entries that are not _A are bought with one buy-good request, and its reply
 * updates items, stats and lord info. _A entries go through IAPWrapper: a prepare request fetches
 * a token, the product is consumed, and the receipt is sent only once that token exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using fmCommon;

public class ShopMenu : AnimationMenuBase 
{
	GameObject tab;
	Toggle defaultActiveToggle;
	CommonScrollList scrollList;
	GameObject sealExchange;
	Text textOwnSeal;

	/// <summary>
	/// BuildList and onPurchaseIAP read data.shop, so InitUIData must run before any tab or
	/// purchase callback.
	/// </summary>
	ShopMenu.InitData data = null;

	eShop curShopKind = eShop._2;

	public class InitData
	{
		public int initShopIdx;
		public List<fmCommon.fmDataShop> shop = null;
	}
	
	/// <summary>
	/// An empty value means no prepare reply yet, which keeps purchaseToServer waiting.
	/// </summary>
	string token{get;set;}


	protected override void Awake()
	{
		base.Awake();

		tab = FindComponentInChild("Tab");
		// The tab that is on at load time is remembered so Close can restore it.
		tab.GetActiveToggle(out defaultActiveToggle);
		scrollList = FindComponentInChild<CommonScrollList>("CommonScrollList");
		sealExchange = FindComponentInChild("SealShop");
		textOwnSeal = FindComponentInChild<Text>("TextSealCount");
		
		IAPWrapper.instance.OnErrorEvent = onErrorIAP;
		IAPWrapper.instance.OnPurchasedEvent = onPurchaseIAP;
		IAPWrapper.instance.OnReceiptEvent = VerifyingReceipt;
	}

	public override void Close ()
	{
		tab.SetToggleActive(defaultActiveToggle);

		base.Close ();
	}

	public override void InitUIData(object obj)
	{
		data = obj as ShopMenu.InitData;
		curShopKind = eShop._2;

		BuildList();

		SetDirty();
	}

	void BuildList()
	{
		scrollList.Clear();
		
		// _E entries use the point-shop prefab; all others use the goods prefab.
		var list = data.shop.FindAll(r=>r.m_eShop == curShopKind);

		foreach(var shop in list)
		{
			if(shop.m_eFinance == eFinance._E)
				scrollList.AddItem("Prefabs/PointShopListItem", shop);
			else{
				scrollList.AddItem("Prefabs/GoodsShopListItem", shop);
			}
		}
	}


	protected override void DirtyUpdate()
	{
		// initShopIdx is 1-based and 1 keeps the default tab; e.g. 3 switches on Tab's child at
		// index 2.
		if(data != null && data.initShopIdx != 1){
			var transform = tab.transform.GetChild(data.initShopIdx-1);
			transform.GetComponent<Toggle>().isOn = true;
		}
	}
	
	void onPurchaseItem(fmCommon.fmDataShop shop)
	{
		// _A entries go to the in-app store instead of the server buy request.
		if(shop.m_eFinance == eFinance._A)
		{
			PurchaseCashItem(shop.m_strCashCode);
			return;
		}

		using(var packet = new PT_CG_Shop_BuyGood_RQ())
		{
			packet.m_nCode = shop.Code;
			NetworkBehaviour.instance.Send(packet, (packet1) => {

				using(var response = packet1.Parse<PT_CG_Shop_BuyGood_RS>()){
					if(response != null)
					{
						// Slot 0 counts as no item, so only a real item is added and previewed.
						if(response.m_item != null && response.m_item.Slot != 0)
						{
							Global.instance.AddItem(response.m_item);
							var itempup = PopupManager.instance.Open("Prefabs/ItemPreviewPopup", PopupManager.EmptyParam);
							itempup.SendMessage("InitUIData", response.m_item);
						}

						if(shop.m_eReward == fmCommon.eReward._99)
							SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token240"));
						else
							SlidingMsgController.instance.AddMsg(string.Format("{0} {1}", LanguageManager.instance.Get(shop.m_strName), LanguageManager.instance.Get("token403")));

						Global.instance.SetData(response.m_stats);
						Global.instance.SetData(response.m_rdLordInfo);
					}
				}
				
			}, null);
		}
	}
	
	
	void PurchaseCashItem(string itemcode)
	{
		token = string.Empty;
		IAPWrapper.instance.PurchaseProduct(itemcode);
	}
	



	public void OnTogglePointShop(bool check)
	{
		if(check){
			curShopKind = eShop._2;

			sealExchange.SetActive(false);
			scrollList.gameObject.SetActive(true);

			BuildList();
		}
	}
	

	public void OnToggleSealExchange(bool check)
	{
		if(check){
			sealExchange.SetActive(true);
			scrollList.gameObject.SetActive(false);
		}
	}
	
	
	public void OnToggleRubyShop(bool check)
	{
		if(check){
			// iPhone builds list kind _1; other platforms list Product.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
				curShopKind = eShop._1;
			else
				curShopKind = eShop.Product;

			sealExchange.SetActive(false);
			scrollList.gameObject.SetActive(true);

			BuildList();
		}
	}







	void onErrorIAP(string error)
	{
		var popParam = new PopupManager.PopupWindowParams();
		popParam.contents = error;
		PopupManager.instance.Open("Prefabs/MessagePopup", popParam);
		// After the store error is shown, the server is sent a cancel request with no reply
		// handler.
		cancelToServer();
	}
	
	void cancelToServer()
	{
		using(var packet = new PT_CG_IAB_Cancel_RQ())
		{
			NetworkBehaviour.instance.Send(packet, null, null);
		}
	}

	void onPurchaseIAP(string productid)
	{
		using(var packet = new PT_CG_IAB_Prepare_RQ())
		{
			packet.AppOs = (eAppOs)Global.instance.CurOS;
			// The store product id is mapped back to the shop entry's code.
			packet.Code = data.shop.Find(r=>r.m_strCashCode == productid).m_nCode;
			
			NetworkBehaviour.instance.Send(packet, (packet1) => {
				using(var response = packet1.Parse<PT_CG_IAB_Prepare_RS>())
				{
					if(response != null)
					{
						token = response.Token;
						// Consumption is requested only after the token is stored, letting
						// purchaseToServer proceed.
						IAPWrapper.instance.ConsumePurchased(productid);
					}
				}
				
			}, null);
		}
	}
	

	void VerifyingReceipt(string receipt, string signature)
	{
		StartCoroutine(purchaseToServer(receipt,signature));
	}

	IEnumerator purchaseToServer(string receipt, string signature)
	{
		// Polls once per frame until onPurchaseIAP stores a token.
		while (string.IsNullOrEmpty (token))
			yield return null;

		using (var rq = new PT_CG_IAB_Purchase_RQ ())
		{
			rq.ReceiptData = receipt;
			rq.SignatureData = signature;
			rq.Token = token;

			NetworkBehaviour.instance.Send (rq, (packet) => {
				using (var response = packet.Parse<PT_CG_IAB_Purchase_RS>()) {
					if (response != null) {
						Global.instance.SetData (response.LordInfo);
						
						// Slot 0 means the purchase carried no item to add.
						if (response.Item.Slot != 0) {
							Global.instance.AddItem (response.Item);
						}

						var popParam = new PopupManager.PopupWindowParams ();
						popParam.contents = string.Format ("{0} 루비 구매 완료!", response.Ruby);
						PopupManager.instance.Open ("Prefabs/MessagePopup", popParam);
					}
				}
			});
		}
	}
}
