/*
 * Game-wide state held in a singleton. Lord info and stats, items, missions, maps, dungeons and
 * game constants are loaded through the SetData overloads and read back through properties. Lord
 * info and stats are stored only as XORed, Base64-encoded strings. Each decoded read re-encodes
 * them under a new key, and a plain copy of the last lord info serves the resource getters. Item
 * locks and region battle rounds are kept in PlayerPrefs, and menu changes go through MenuCtrl.
 */
using fmCommon;
using fmCommon.Battle;
using ExtensionMethods;
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Security.Cryptography;

public class Global : Singleton<Global>
{
	private const int OSType							= 0;
	private const String APP_VERSION					= "15";
	private const String TABLE_VERSION					= "1";
	private const String DP_APP_VERSION					= "ver 1.71";

	public readonly String STORE_URL					= "market://details?id=com.seldero.indiepia";		// 구글스토어.

	public Action onUpdateResourceEvent;
	public Action onUpdatePVPPointsEvent;

	private rdLordInfo _lordInfo;

	private byte xorval1,xorval2;

	/// <summary>
	/// Each read decodes the string, refreshes the plain copy in _lordInfo and encodes again under
	/// a new key. SetData(rdLordInfo) must run first, because a null string makes the Base64 decode
	/// throw.
	/// </summary>
	private rdLordInfo LORD_INFO {
		get {
			_lordInfo = DecryptTarget<rdLordInfo>(encodedLordInfo);
			encodedLordInfo = EncryptTarget<rdLordInfo>(_lordInfo);
			return _lordInfo;
		}

		set {
			_lordInfo = value;
			encodedLordInfo = EncryptTarget<rdLordInfo>(_lordInfo);
		}
	}

	private rdStat _lordstat;
	private rdStat LORD_STAT {
		get {
			_lordstat = DecryptTarget<rdStat>(encodedLordStat);
			encodedLordStat = EncryptTarget<rdStat>(_lordstat);
			return _lordstat;
		}

		set {
			_lordstat = value;
			encodedLordStat = EncryptTarget<rdStat>(_lordstat);
		}
	}

	private String	encodedLordInfo;
	private String	encodedLordStat;
	private List<encItem>				ITEM_LIST;
	private List<rdMission>				MISSION_LIST;
	private rdMissionBase				MISSION_BASE;
	private DateTime					MISSION_BASE_TIME;
	private List<rdMap>					MAP_LIST;
	private List<rdInDun>				INDUN_LIST;
	private fmGameConst					GAME_CONST;

	public string GoogleID				{ get; set; }
	public string Token					{ get; set; }
	public bool isEnableAdMob			{ get { return !LORD_INFO.Payment; } }

	public Dictionary<int,bool> InventorySlotState = new Dictionary<int,bool>();		// 아이템 슬롯의 사용가능여부

	public bool isIntheMaze				{ get; set; }
	public MenuDepthController MenuCtrl;

//==================================================================
// Constant
//==================================================================
	public int CurOS			{ get {return (Application.platform == RuntimePlatform.IPhonePlayer) ? (int)eAppOs.IOS : (int)eAppOs.ANDROID;} }
	public string AppVersion	{ get {return APP_VERSION;} }
	public string DpAppVersion	{ get {return DP_APP_VERSION;} }
	public string TableVersion	{ get {return TABLE_VERSION;} }

//==================================================================
// lord info
//==================================================================
	public long Gold			{ get { return _lordInfo.Gold; } }
	/// <summary>
	/// Like Gold and the other getters here that use _lordInfo, this reads the plain copy without
	/// decoding. It is null until SetData(rdLordInfo) runs.
	/// </summary>
	public int Ruby				{ get { return _lordInfo.Ruby; } }
	public int Stone			{ get { return _lordInfo.Stone; } }

	public string Nickname		{ get { return _lordInfo.Name; } }
	/// <summary>
	/// Unlike its neighbours, this goes through LORD_INFO and so decodes and re-encodes on every
	/// read.
	/// </summary>
	public int LordLevel		{ get { return LORD_INFO.Lv; } }
	public long LordExp			{ get { return _lordInfo.Exp; } }
	public rdStat LordStat		{ get { return LORD_STAT; } }

	public int DragonLairAvailCount	{ get { return _lordInfo.DTombCnt; } }

	public int SecretKeys		{ get { return _lordInfo.SCKey; } }


	public eElement LordElement	{
		get {
			// The first equipped weapon decides the element, and with none equipped the lord
			// counts as FIRE.
			rdItem lordWeapon = ItemList.Find(r=>(r.Parts==eParts.WEAPON&&r.Equip==true));
			return (lordWeapon!=null)?lordWeapon.GetElement():eElement.FIRE;
		}
	}

	public fmAbility LordAbility {
		get {
			// Builds a new ability on each read, decoding the stats and rebuilding the item list
			// every time.
			return new fmAbility(LordLevel, LordStat, ItemList);
		}
	}

//==================================================================
// item
//==================================================================
	public List<rdItem>	ItemList			{
		get {
			// Returns a new list on each call, so adding to or removing from it leaves ITEM_LIST
			// unchanged.
			List<rdItem> items = new List<rdItem>();
			foreach (encItem item in ITEM_LIST) {
				items.Add(item);
			}
			return items;
		}
	}

	private List<int> itemLockedList = new List<int>();		// 잠긴 아이템.

	public void SetEquip(int slot, bool bEquip = true) {
		// Changes the stored encItem in place, and an unknown slot is ignored.
		encItem item = ITEM_LIST.Find (r => r.Slot == slot);
		if (item != null)
			item.Equip = bEquip;
	}

//==================================================================
// mission
//==================================================================
	public List<rdMission> MissionList	{ get { return MISSION_LIST; } }
	public rdMissionBase MissionBase	{
		get {
			return MISSION_BASE;
		}
		set {
			MISSION_BASE = value;
			// Records when the mission base arrived, so MissionRefreshRemainTime can count down
			// from it.
			MISSION_BASE_TIME = DateTime.Now;
		}
	}
	public TimeSpan		MissionRefreshRemainTime {
		get {
			// If set with RemainSec 300 and read 120 seconds later, this returns 3 minutes. Past
			// the deadline it goes negative.
			DateTime refreshTime = MISSION_BASE_TIME.AddSeconds(MissionBase.RemainSec);
			return refreshTime - DateTime.Now;
		}
	}

//==================================================================
	public Dictionary<int,int> RegionBattleRound = new Dictionary<int,int>();		// 지역별 최종배틀에서 종료된 라운드.
//==================================================================

//==================================================================
// game const
//==================================================================
	public fmGameConst GameConst { get { return GAME_CONST; } }

//==================================================================

	public int LastMazeFloor { get { return LORD_INFO.Floor; } }

	public int EnterMazeFloor {
		get;
		set;
	}

	/// <summary>
	/// Rich-text format strings with one placeholder each, for indices 0 to 3.
	/// </summary>
	public readonly String[] szLevelColor = new String[]{
		"<color=white>{0}</color>",
		"<color=yellow>{0}</color>",
		"<color=red>{0}</color>",
		"<color=#de0fff>{0}</color>",
	};

//==================================================================
	private String EncryptTarget<T>(T t) where T : class {
		byte xorval = 0;
		if (t.GetType()==typeof(rdLordInfo)) {
			// The key is the time since startup cast to a byte, kept per type in xorval1 or
			// xorval2 so DecryptTarget can use the same field. Encoding again replaces the key, so
			// only the latest string decodes with it.
			xorval = xorval1 = (Byte)Time.realtimeSinceStartup;
		}
		else {
			xorval = xorval2 = (Byte)Time.realtimeSinceStartup;
		}

		byte[] bytes = Encoding.UTF8.GetBytes(t.ToJsonString());
		// Each byte of the UTF-8 text is XORed with the one-byte key before Base64 encoding, and
		// DecryptTarget undoes the steps in reverse order.
		for (int i=0; i<bytes.Length; ++i) {
			bytes[i] ^= xorval;
		}

		return Convert.ToBase64String(bytes);
	}

	private T DecryptTarget<T>(String enc) where T : class {
		byte xorval = 0;
		// Picks the key by the requested type T, which matches EncryptTarget's choice by the
		// runtime type of its argument.
		if (typeof(T)==typeof(rdLordInfo)) {
			xorval = xorval1;
		}
		else {
			xorval = xorval2;
		}

		byte[] bytes = Convert.FromBase64String(enc);
		for (int i=0; i<bytes.Length; ++i) {
			bytes[i] ^= xorval;
		}

		return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
	}

	public void SetData(rdLordInfo data) {
		LORD_INFO = data;

		// Both listeners are told only after the encoded info has been replaced.
		if (onUpdateResourceEvent != null)
			onUpdateResourceEvent();
		if (onUpdatePVPPointsEvent != null)
			onUpdatePVPPointsEvent();
	}

	public void SetData(List<rdItem> data) {
		ITEM_LIST = new List<encItem>();
		foreach (rdItem item in data) {
			ITEM_LIST.Add(item);
		}

//------------------------------------------
		CreateItemLockInfo();
//------------------------------------------

		InventorySlotState.Clear();
		// After a full reload every slot is marked false. AddItem marks new slots true, and
		// RemoveItem sets them back to false.
		foreach(encItem item in ITEM_LIST)
		{
			InventorySlotState[item.Slot] = false;
		}
	}

	public void SetData(List<rdMission> data) {
		MISSION_LIST = new List<rdMission>(data);
		// Runs after the list has been replaced.
		Immortal<MissionChecker>.instance.InitCheckable();
	}

	public void SetData(fmGameConst data) {
		GAME_CONST = data.Clone();
	}

	public void SetData(List<rdMap> data) {
		// Stores the caller's list itself, so SetMapOpened changes objects the caller also holds.
		MAP_LIST = data;
	}

	public void SetData(List<rdInDun> data) {
		INDUN_LIST = data;
	}

	public void SetData(rdStat stat) {
		LORD_STAT = stat;
	}

	public void AddItem(rdItem item) {
		ITEM_LIST.Add(item);
		InventorySlotState[item.Slot] = true;
	}

	public void UpdateItem(rdItem item) {
		// Items are matched by slot only, and an item whose slot is not stored is ignored.
		int index = ITEM_LIST.FindIndex (r => r.Slot == item.Slot);
		if (index >= 0)
			ITEM_LIST[index] = item;
	}

	public void RemoveItem(rdItem item) {
		int index = ITEM_LIST.FindIndex (r => r.Slot == item.Slot);
		if (index >= 0) {
			InventorySlotState[item.Slot] = false;
			ITEM_LIST.RemoveAt (index);
		}
	}

	public void RemoveItem(int slot) {
		// A throwaway item carrying just the slot is enough, because RemoveItem matches by slot
		// alone.
		RemoveItem (new rdItem () {Slot=slot});
	}

//==================================================================
	public void LoadRegionBattleRound(List<fmDataExplore> regions) {
		string battleRound = PlayerPrefs.GetString("RegionBattleRound", String.Empty);

		foreach (fmDataExplore region in regions) {
			// Every given region starts at round 1, and saved values then override it. "3:2,5:4,"
			// sets region 3 to 2 and region 5 to 4, and the empty piece after the trailing comma
			// fails the length check. Saved codes missing from regions are added too, and a
			// non-numeric part makes int.Parse throw.
			RegionBattleRound[region.Code] = 1;
		}

		if  (!String.IsNullOrEmpty(battleRound)) {
			String[] targetsStr = battleRound.Split(new char[]{','});
			foreach (String targetStr in targetsStr) {
				String[] targetPair = targetStr.Split(new char[]{':'});
				if (targetPair.Length == 2) {
					RegionBattleRound[int.Parse(targetPair[0])] = int.Parse(targetPair[1]);
				}
			}
		}
	}

	public void SaveRegionBattleRound() {
		string saveData = string.Empty;
		foreach (KeyValuePair<int, int> kvp in  RegionBattleRound) {
			// Writes "code:round," for each entry, trailing comma included, in the form
			// LoadRegionBattleRound reads.
			saveData += string.Format("{0}:{1},", kvp.Key, kvp.Value);
		}

		PlayerPrefs.SetString("RegionBattleRound", saveData);
		PlayerPrefs.Save();
	}

//==================================================================
	public bool isMapOpened(int code) {
		// A map counts as closed until the map list is loaded and has an entry for the code.
		if (MAP_LIST != null) {
			rdMap mapInfo = MAP_LIST.Find (r => r.Code == code);
			if (mapInfo != null)
				return mapInfo.Open;
		}
		return false;
	}

	public void SetMapOpened(int code) {
		if (MAP_LIST != null) {
			rdMap mapInfo = MAP_LIST.Find (r => r.Code == code);
			if (mapInfo != null)
				mapInfo.Open = true;
		}
	}

	public rdInDun GetInDunState(int dungeoncode) {
		// Returns null for an unknown code. SetData(List<rdInDun>) must run first, since the list
		// is null until then.
		return INDUN_LIST.Find (r => r.Code == dungeoncode);
	}

	public void UpdateInDunState(rdInDun indun) {
		rdInDun target = INDUN_LIST.Find (r => r.Code == indun.Code);
		if (target != null) {
			// Only these four fields are copied into the stored entry, and an unknown code is
			// ignored.
			target.CurPlace = indun.CurPlace;
			target.Forge = indun.Forge;
			target.Shortcut = indun.Shortcut;
			target.Killed = indun.Killed;
		}
	}

	private void CreateItemLockInfo() {
		String lockedInfo = PlayerPrefs.GetString ("ItemLockInfo", String.Empty);
		// Locks are stored in PlayerPrefs as a JSON list of slot numbers. With nothing saved, the
		// in-memory list is emptied.
		if (String.IsNullOrEmpty(lockedInfo)) {
			this.itemLockedList.Clear();
		}
		else {
			this.itemLockedList = JsonConvert.DeserializeObject<List<int>> (lockedInfo);
		}
	}

	public bool isItemLocked(rdItem item) {
		return this.itemLockedList.Contains (item.Slot);
	}

	public void SetItemLock(rdItem item, bool bLock) {
		if(bLock) {
			// Asking for the state the slot already has returns before anything is saved.
			// Otherwise the whole list is written back to PlayerPrefs.
			if (isItemLocked(item))
				return;
			this.itemLockedList.Add(item.Slot);
		}
		else {
			if (!isItemLocked(item))
				return;
			this.itemLockedList.Remove(item.Slot);
		}

		String lockedInfo = JsonConvert.SerializeObject (this.itemLockedList);
		PlayerPrefs.SetString("ItemLockInfo", lockedInfo);
		PlayerPrefs.Save ();
	}

//==================================================================
	public int RandomRange(int min, int max) {
		// The integer overload excludes max, so RandomRange(0, 3) returns 0, 1 or 2.
		return UnityEngine.Random.Range(min, max);
	}

	public void ChangeMenu(String name, object parameter = null, bool clearHistory = false) {
		MenuCtrl.ChangeMenu(name, parameter, clearHistory);
	}

	public void BackToMenu(String name, object parameter = null)	{
		MenuCtrl.BackTo (name, parameter);
	}
}
