/*
 * Shows the map of the dungeon set in dungeoncode, using that dungeon's rows from the data table.
 * It keeps flag objects for cleared places and for the places the player can reach next, and drops
 * new flags in with a tween. The reset, secret-door and forge handlers open popups and send
 * requests to the server. Each successful response refreshes the shared dunState from Global, then
 * redraws the flags or the forge marker. Awake must run before OnEnable, because OnEnable and Init
 * use the table, bossPlace and UI references found there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using fmCommon;
using fmClient;
using ExtensionMethods;

public class InstanceDungeonMenu : GameBehaviour
{
	/// <summary>
	/// Shows Global's SecretKeys count; it is set on every enable and again after a shortcut is
	/// opened.
	/// </summary>
	Text textKey;

	/// <summary>
	/// Awake filters the table by this value, so it must already be set when the object wakes.
	/// </summary>
	public int dungeoncode;

	/// <summary>
	/// Per-dungeon state read from Global on every enable and after each server response; its
	/// CurPlace, Shortcut, Forge and Killed fields decide which flags and buttons appear.
	/// </summary>
	private rdInDun dunState { get; set; }

	/// <summary>
	/// After Awake this holds only this dungeon's rows, and they are looked up by m_nPlace.
	/// </summary>
	List<fmDataInDun> _table;

	private int bossPlace { get; set; }

	/// <summary>
	/// Shown only while the forge is reachable and dunState.Forge is 0.
	/// </summary>
	GameObject forgeOpen;

	rdItem craftItem { get; set; }

	protected override void Awake ()
	{
		base.Awake ();

		// Copies every InDungeon row and then keeps those whose m_nInDunCode matches dungeoncode.
		var rows = Singleton<DataTable>.instance.Table.Find<fmDataInDun> (eFmDataType.InDungeon);
		_table = new List<fmDataInDun> ();
		foreach (var row in rows) {
			_table.Add (row.Value);
		}
		_table = _table.FindAll (r => r.m_nInDunCode == dungeoncode);
		// The boss place is the highest-numbered boss row below place 20; if no such row exists,
		// bossRows[0] throws.
		var bossRows = _table.FindAll (r => r.m_nBoss > 0 && r.m_nPlace < 20);
		// Sorts descending by place, so bossRows[0] holds the largest boss place, e.g. boss rows at 5
		// and 12 give 12.
		bossRows.Sort ((first, next) => { return next.m_nPlace.CompareTo (first.m_nPlace); });
		bossPlace = bossRows [0].m_nPlace;

		textKey = this.FindComponentInChild<Text> ("TextAmount");
		forgeOpen = FindComponentInChild ("ImageOpen");
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		dunState = Singleton<Global>.instance.GetInDunState (dungeoncode);
		textKey.text = Singleton<Global>.instance.SecretKeys.ToString ();

		// While a transition plays, Init is skipped and the flags already under this object stay
		// as they are.
		if (!Immortal<TransitionManager>.instance.isPlaying) {
			Init ();
		}
		forgeOpen.SetActive (Singleton<DungeonClearData> .instance.isReachableForge (dungeoncode) && dunState.Forge == 0 );
	}

	void Init ()
	{
		var clearData = Singleton<DungeonClearData> .instance.GetClearData (dungeoncode);

		// Children are copied to a list first so that DestroyImmediate does not shift child
		// indices while the loop runs.
		var childs = new List<Transform> ();
		for (int i = 0; i < transform.childCount; i++) {
			childs.Add (transform.GetChild (i));
		}
		foreach (Transform t in childs) {
			if (t.name.Contains ("InDunFlag")) {
				// Uncleared flags are removed; cleared ones stay and are re-initialised by
				// SetFlagObject below.
				if (!t.GetComponent<InDunFlagScript>().isClear) {
					DestroyImmediate (t.gameObject);
				}
			}
		}

		// clearData maps place to cleared; only pairs with true become cleared flags.
		var clear = new List<KeyValuePair<int, bool>>(clearData);

		clear = clear.FindAll (r => r.Value == true);

		foreach ( KeyValuePair<int, bool> info in clear ) {
			SetFlagObject ( info.Key, true );
		}
		if (dunState.CurPlace == 0) { // 던전 입장 전
			SetFlagObject ( 1, false );
		}
		else {
			// The next-place array ends at the first 0, so {3, 4, 0} opens flags for places 3 and
			// 4 only.
			var place = _table.Find (r => r.m_nPlace == dunState.CurPlace);
			foreach (int p in place.m_nArrNextPlace)
			{
				if (p == 0) break;
				SetFlagObject (p, false);
			}
		}

		// Once the shortcut is open, the boss place gets an open flag unless it is already
		// cleared.
		if (dunState.Shortcut == 1 && !clear.Exists (r => r.Key == bossPlace)) {
			SetFlagObject (bossPlace, false);
		}
	}

	/// <summary>
	/// If a child flag already has this Place, it is re-initialised and the method returns.
	/// Otherwise a new prefab is placed at the row's m_xPos, m_yPos. A new cleared flag fades in,
	/// and an uncleared one drops.
	/// </summary>
	void SetFlagObject ( int _place, bool _clear )
	{
		var flags = GetComponentsInChildren<InDunFlagScript> ();

		foreach (InDunFlagScript obj in flags) {

			if (obj.Place == _place) {
				obj.InitUIData (new InDunFlagScript.InitData (){ place = _place, clear = _clear });
				return;
			}
		}

		var data = _table.Find (r => r.m_nPlace == _place);
		var fab = Instantiate (Resources.Load ("Prefabs/InDunFlag")) as GameObject;
		fab.transform.SetParent (transform);
		// SetParent keeps the world transform, so the scale is reset to match the parent's space.
		fab.transform.localScale = Vector3.one;
		fab.GetComponent<RectTransform>().anchoredPosition = new Vector2( data.m_xPos, data.m_yPos );
		fab.SendMessage ("InitUIData", new InDunFlagScript.InitData () {  place = _place, clear = _clear } );
		if (_clear) {
			fab.SendMessage ("FadeIn");
		} else {
			DropFlag ( fab, new Vector2( data.m_xPos, data.m_yPos ) );
		}
	}

	/// <summary>
	/// 던전 리셋버튼
	/// </summary>
	public void OnClickReset ()
	{
		var initData = new DungeonResetPopup.InitData();
		initData.dunCode = dungeoncode;
		// The reset is free while Killed is 0.
		initData.isFree = dunState.Killed == 0;

		Immortal<PopupManager>.instance.Open(
		"Prefabs/DungeonResetPopup",
		initData,
		(result) => {
				var data = result as DungeonResetPopup.ResultData;
				// The popup returns the refresh type as a name string; Enum.Parse throws if it
				// names no eRefresh member.
				eRefresh type = (eRefresh)Enum.Parse(typeof(eRefresh), data.refreshType);
				ResetDungeon(type, data.doubleRound);
			});
	}

	/// <summary>
	/// 던전 리셋 패킷
	/// </summary>
	void ResetDungeon (eRefresh refreshType, bool doubleRound)
	{
		using (var rq = new PT_CG_InDun_Refresh_RQ ()) {
			rq.m_eType = refreshType;
			rq.m_nCode = dungeoncode;
			Immortal<NetworkBehaviour>.instance.Send (rq, packet => {
				using (var rs = packet.Parse<PT_CG_InDun_Refresh_RS> ()) {
					// A null response leaves state and flags unchanged.
					if (rs != null) {
						Singleton<Global>.instance.SetData (rs.m_rdLordInfo);
						Singleton<Global>.instance.UpdateInDunState (rs.m_rdIndun);
						dunState = Singleton<Global>.instance.GetInDunState (dungeoncode);

						var childs = new List<Transform> ();
						for (int i = 0; i < transform.childCount; i++)
							childs.Add (transform.GetChild (i));
						// Every flag is destroyed, cleared or not, and the clear data is reset, so
						// only place 1 remains, as before entry.
						foreach (var t in childs)
							if (t.name.Contains ("InDunFlag")) {
								DestroyImmediate (t.gameObject);
							}

						Singleton<DungeonClearData>.instance.Reset(dungeoncode);

						SetFlagObject(1, false);
						forgeOpen.SetActive (Singleton<DungeonClearData> .instance.isReachableForge (dungeoncode) && dunState.Forge == 0 );
					}
				}
			});
		}
	}

	void OnSelectDungeonPlace ( int place )
	{
		Immortal<SearchRequest>.instance.Request (eBattleKind.Dungeon, place, dungeoncode);
	}

	void DropFlag (GameObject target, Vector2 destPos)
	{
		// The start keeps the destination x and a fixed y of 279, so the flag falls straight down.
		Vector2 start = destPos;
		start.y = 279;

		float yDist = start.y - destPos.y;
		// Fall time grows with distance but is capped at 0.2 s, then shifted by -0.05 to 0.04 s;
		// e.g. destination y 79 gives 200/1000 = 0.2 s, so 0.15 to 0.24 s.
		float rate = Mathf.Min (yDist / 1000.0f, 0.2f);
		float randRange = Singleton<Global>.instance.RandomRange (-5, 5);
		randRange /= 100.0f;
		rate += randRange;

		// iTween reports progress through onUpdatePos and onCompleteDrop on the flag's own
		// components.
		iTween.ValueTo (target, iTween.Hash ("from", start, "to", destPos, "time", rate, "onupdate", "onUpdatePos", "oncomplete", "onCompleteDrop"));
	}

	public void OnClickSecretDoor ()
	{
		// Once the shortcut is open (Shortcut not 0), the click does nothing.
		if (dunState.Shortcut == 0) {

			Immortal<PopupManager>.instance.Open (
			"Prefabs/SecretDoorPopup",
			dungeoncode,
			(result) => {
					eRefresh rf = (eRefresh)Enum.Parse (typeof(eRefresh), (string)result);
					// For AllVideo the request is sent only after the ad finishes; if no ad is
					// ready, nothing is sent.
					if (rf == eRefresh.AllVideo) {
						if (Immortal<VideoAdsManager>.instance.isReady ()) {
							Immortal<VideoAdsManager>.instance.ShowAD (() => {
								openShortCut (rf);
							});
							return;
						}
						else {
							return;
						}
					}

					openShortCut (rf);
				});
		}
	}

	void openShortCut (eRefresh type)
	{
		using (var rq = new PT_CG_InDun_OpenShortcut_RQ ()) {
			rq.m_eType = type;
			rq.m_nInDunCode = dungeoncode;

			Immortal<NetworkBehaviour>.instance.Send (rq, (packet) => {
				using(var rs = packet.Parse<PT_CG_InDun_OpenShortcut_RS>()) {
					if(rs != null) {
						Singleton<Global>.instance.UpdateInDunState(rs.m_rdIndun);
						dunState = Singleton<Global>.instance.GetInDunState(dungeoncode);
						Singleton<Global>.instance.SetData(rs.m_rdLordInfo);

						textKey.text = Singleton<Global>.instance.SecretKeys.ToString();

						// The same rule as in Init: the boss flag is added only if the boss place
						// is not cleared.
						if (!Singleton<DungeonClearData>.instance.isClear(dungeoncode, bossPlace)) {
							SetFlagObject (bossPlace, false);
						}
					}	
				}
			});
		}
	}

	public void OnClickForge ()
	{
		// The click does nothing if the forge is unreachable or, below, if Forge is already
		// non-zero.
		if (!Singleton<DungeonClearData>.instance.isReachableForge (dungeoncode)) {
			return;
		}

		if (dunState.Forge == 0) {
			// Dungeon code 1005 opens the mythic popup and any other code opens the ancient one.
			// The result's upto field picks the request: ANCIENT goes to uptoAncient and anything
			// else to uptoMythic.
			var popupPath = dungeoncode == 1005 ? "Prefabs/MythicCraftPopup" : "Prefabs/AncientCraftPopup";
			Immortal<PopupManager>.instance.Open (popupPath, dungeoncode, result => {
				if (result != null) {
					var target = (InventoryMenuCraft.CraftTarget)result;
					if( target.upto == eBeyond.ANCIENT )
						uptoAncient( target );
					else
						uptoMythic( target );
				}
			});
		}	
	}

	/// <summary>
	/// Opens the preview once for a pending craftItem and then clears it, so the next dirty update
	/// does not reopen it.
	/// </summary>
	protected override void DirtyUpdate ()
	{
		if( craftItem != null ) {
			Immortal<PopupManager>.instance.Open ("Prefabs/ItemPreviewPopup", craftItem);
			craftItem = null;
		}
	}

	IEnumerator delayCraftResult (rdItem item)
	{
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		Immortal<PopupManager>.instance.Open ("Prefabs/ItemPreviewPopup", craftItem);
	}

	void uptoAncient (InventoryMenuCraft.CraftTarget target)
	{
		using(var rq = new PT_CG_Item_UpToAncient_RQ()) {
			rq.m_nSlot = target.slot;
			rq.m_nInDunCode = target.indunCode;
			Immortal<NetworkBehaviour>.instance.Send(rq, (packet) => {
				using(var rs = packet.Parse<PT_CG_Item_UpToAncient_RS>()) {
					if( rs != null) {
						// Forge is set locally and written back to Global, which hides the forge
						// marker and blocks OnClickForge until a refreshed state clears it.
						dunState.Forge = 1;
						Singleton<Global>.instance.UpdateInDunState(dunState);
						forgeOpen.SetActive(false);
						Singleton<Global>.instance.SetData(rs.m_rdLordInfo);
						Singleton<Global>.instance.UpdateItem(rs.m_rdItem);
						new List<rdItem>{ rs.m_rdItem}.SetItemBroadcast();
						Immortal<SlidingMsgController>.instance.AddMsg( Singleton<LanguageManager>.instance.Get("token399") );
						Immortal<PopupManager>.instance.Open ("Prefabs/ItemPreviewPopup", rs.m_rdItem);
						Immortal<MissionChecker>.instance.Hash (eMission.CraftItem, 1);
					}
				}
			});
		}
	}

	void uptoMythic (InventoryMenuCraft.CraftTarget target)
	{
		using(var rq = new PT_CG_Item_CreateMythic_RQ()) {
			rq.m_nItemSlot = target.slot;
			rq.m_nInDunCode = target.indunCode;
			// The mythic request also carries the option and element chosen in the popup.
			rq.m_selectOpt = target.selOpt;
			rq.m_element = target.element;

			Immortal<NetworkBehaviour>.instance.Send(rq, (packet) => {
				using(var rs = packet.Parse<PT_CG_Item_CreateMythic_RS>()) {
					if( rs != null) {
						dunState.Forge = 1;
						Singleton<Global>.instance.UpdateInDunState(dunState);
						forgeOpen.SetActive(false);
						Singleton<Global>.instance.SetData(rs.m_rdLordInfo);
						Singleton<Global>.instance.UpdateItem(rs.m_rdItem);
						new List<rdItem>{ rs.m_rdItem}.SetItemBroadcast();
						Immortal<SlidingMsgController>.instance.AddMsg( Singleton<LanguageManager>.instance.Get("token440") );
						Immortal<PopupManager>.instance.Open ("Prefabs/ItemPreviewPopup", rs.m_rdItem);
						Immortal<MissionChecker>.instance.Hash (eMission.CraftItem, 1);
					}
				}
			});
		}
	}
}
