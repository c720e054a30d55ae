/*
 * Popup that receives a dungeon code, passes it to its own components through a SetDungeonCode
 * message, and closes with either the chosen craft target or null sent through onConfirmEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using fmCommon;

public class AncientCraftPopup : PopupWindow
{
	int dungeoncode { get; set; }

	public override void InitUIData(object obj) {
		// Unboxes the argument, so anything other than a boxed int throws here.
		dungeoncode = (Int32)obj;
		SetDirty(true);
	}

	protected override void DirtyUpdate () {
		BroadcastMessage ("SetDungeonCode", dungeoncode);
	}

	void onUsedCraft (InventoryMenuCraft.CraftTarget target) {
		Close ();
		if (parameters.onConfirmEvent != null)
			parameters.onConfirmEvent (target);
	}

	// close button
	public void OnClickClose() {
		Close ();
		if (parameters.onConfirmEvent != null)
			parameters.onConfirmEvent(null);
	}
}
