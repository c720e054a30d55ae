/*
 * Popup that shows a one-key cost and passes the refresh type chosen on a button back through the
 * opener's confirm callback, then closes.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class SecretDoorPopup : PopupWindow 
{
	GameObject textNotAvailAd;
	ObtainRewardTextItem keyCost;

	int dunCode { get; set; }

	protected override void Awake()
	{	
		base.Awake();
		
		textNotAvailAd = FindComponentInChild("TextNotAvailAd");
		keyCost = FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItem");
	}

	public override void InitUIData(object obj)
	{
		dunCode = (int)obj;
		SetDirty();
	}


	protected override void DirtyUpdate()
	{
		// The not-available notice shows exactly when the video ad manager reports no ad ready.
		textNotAvailAd.SetActive(!VideoAdsManager.instance.isReady());
		// The key cost is always one unit of reward secretStoneKey, shown in the "Dungeon" context.
		keyCost.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.secretStoneKey, value = 1, curMenu="Dungeon"});
	}

	public void OnClickRefresh(string refreshType)
	{
		// Without a confirm callback the popup still closes and the refresh type is dropped.
		if (parameters.onConfirmEvent != null) {
			parameters.onConfirmEvent(refreshType);
		}

		Close();
	}
}
