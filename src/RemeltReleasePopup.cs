/*
 * Confirmation popup for removing a remelt. It shows the magic-stone cost as a minus amount by
 * passing the smith menu name to the reward label. Confirming invokes the caller's confirm
 * callback with null, if one is set, and then closes.
 */
using UnityEngine;
using fmCommon;

public class RemeltReleasePopup : PopupWindow {
	rdItem item;

	ObtainRewardTextItem cost;

	public RemeltReleasePopup() {

	}

	protected override void Awake() {
		base.Awake();
		cost = FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItem");
	}

	public override void InitUIData(object obj) {
		item = obj as rdItem;
		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		cost.InitUIData(new ObtainRewardTextItem.InitData() { type=eReward.magicStone, value=Formula.theFormula.NeedStoneToRemoveRemelt
			, curMenu="InventoryMenuSmith" });
	}

	public void OnClickConfirm() {
		if(parameters.onConfirmEvent != null) {
			parameters.onConfirmEvent.Invoke(null);		
		}
		Close();
	}
}
