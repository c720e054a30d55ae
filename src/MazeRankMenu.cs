/*
 * Maze ranking screen. InitUIData fills the scroll list with rankers and keeps the player's rank,
 * and the redraw shows that rank with the player's nickname and floor. Clicking a ranker row
 * reaches onRequestUserInfo, which fetches that player's level and items and shows them in the
 * equipment slots under this object. OnEnable indexes those slots by slotIdx, and a slot click
 * opens a preview of the fetched item for that part.
 */
using UnityEngine;
using System.Collections.Generic;
using fmCommon;
using UnityEngine.UI;
using ExtensionMethods;

public class MazeRankMenu : AnimationMenuBase {
	CommonScrollList scrollList;

	Text textSelUser;
	Text textMyRank;
	Text textMyName;
	Text textMyFloor;

	InitData data;

	List<rdItem> userEquipList;

	/// <summary>
	/// Filled in OnEnable. onRequestUserInfo looks slots up by item part, so every part a fetched
	/// item has needs a slot with a matching slotIdx, or the lookup throws.
	/// </summary>
	Dictionary<int, EquipSlot> dicEquipSlot = new Dictionary<int, EquipSlot>();

	public class InitData {
		public int myRank;
		public List<fmRanker> rankList;
	}

	public MazeRankMenu() {
	}

	protected override void Awake() {
		base.Awake();
		scrollList = FindComponentInChild<CommonScrollList>("CommonScrollList");
		textSelUser = FindComponentInChild<Text>("TextSelUser");
		textMyRank = FindComponentInChild<Text>("TextRank");
		textMyName = FindComponentInChild<Text>("TextUserName");
		textMyFloor = FindComponentInChild<Text>("TextFloor");
	}

	protected override void OnEnable() {
		base.OnEnable();

		dicEquipSlot.Clear();

		var slots = GetComponentsInChildren<EquipSlot>();
		foreach(var slot in slots) {
			dicEquipSlot[slot.slotIdx] = slot;
			// Each slot starts out showing an empty item.
			slot.InitUIData(new rdItem());
		}
	}

	public override void InitUIData(object obj) {
		data = obj as InitData;

		scrollList.Clear();
    foreach(var rank in data.rankList) {
    	scrollList.AddItem("Prefabs/RankListItem", rank);
    }

    SetDirty(true);
	}

	protected override void DirtyUpdate() {
		textSelUser.text = string.Empty;
		textMyRank.text = string.Format("{0}.", data.myRank);
		textMyName.text = Global.instance.Nickname;
		// LastMazeFloor is the next floor to clear, so one less is the highest cleared floor: 8
		// displays as "7 F".
		textMyFloor.text = string.Format("{0} F", Global.instance.LastMazeFloor - 1);
	}

	void onRequestUserInfo(string name) {
		using(var req = new PT_CG_Lord_GetLord_RQ()) {
			req.Name = name;

		  Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
		    using(var res = packet.Parse<PT_CG_Lord_GetLord_RS>()) {
		      if(res != null) {
		      	textSelUser.text = string.Format("{0} Lv.{1}", name, res.Lv);

		        userEquipList = new List<rdItem>(res.Items);
		        // Blanked first, so a part this player has no item in does not keep the last one's.
		        foreach(var slot in dicEquipSlot.Values) {
		        	slot.InitUIData(new rdItem());
		        }
		        foreach(var item in userEquipList) {
		        	dicEquipSlot[(int)item.Parts].InitUIData(item);
		        }
		      }
		    }
		  });

		}
	}

	void OnClickEquipSlot(int slot) {
		// The slot number is an offset from WEAPON in the part enum: slot 0 is WEAPON and slot 1
		// is the next member.
		eParts selPart = eParts.WEAPON + slot;
		
		// There is nothing to preview until a player's items have been fetched.
		if(userEquipList == null) {
			return;
		}

		rdItem item = userEquipList.Find(r => r.Parts == selPart);

		if(item != null) {
			var param = new PopupManager.PopupWindowParams();
			var obj = Immortal<PopupManager>.instance.Open("Prefabs/ItemPreviewPopup", param);
			obj.SendMessage("InitUIData", item);
		}
	}

	public void OnClickBackToMaze() {
		GameObject.Find("MenuDepthController").SendMessage("Back");
	}
}
