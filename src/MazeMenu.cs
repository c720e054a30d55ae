/*
 * Maze menu listing reachable floors, highest code first, with at most ten rows, rebuilt on each
 * enable. It subscribes to the PVP-points event while enabled and unsubscribes on disable, so the
 * handler is attached once per enable. The rank button fetches the rank list and switches to the
 * rank menu with the player's rank and the list. Entering a floor asks the search request service
 * for a maze battle on it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmCommon;
using ExtensionMethods;

public class MazeMenu : AnimationMenuBase {
	CommonScrollList scrollList;
	Text textTicketAmount;
	Text textPvpPoints;

	public MazeMenu() {
	}

	protected override void Awake() {
		base.Awake();
		scrollList = FindComponentInChild<CommonScrollList>("CommonScrollList");
		textTicketAmount = FindComponentInChild<Text>("TextTicketAmount");
		textPvpPoints = FindComponentInChild<Text>("TextPVPPoints");
	}

	protected override void OnEnable() {
		base.OnEnable();
		Singleton<Global>.instance.onUpdatePVPPointsEvent += onNotifyPVPResult;

		var maze = Singleton<DataTable>.instance.Table.Find<fmDataMaze>(eFmDataType.MAZE);
		var mazeSort = new List<KeyValuePair<int, fmDataMaze>>(maze);
		// Keeps only floors up to LastMazeFloor: the floors cleared and the next one to clear.
		mazeSort = mazeSort.FindAll(r => r.Key <= Singleton<Global>.instance.LastMazeFloor);
		// Comparing n to f sorts by Code in descending order, so codes 3, 1, 2 become 3, 2, 1.
		mazeSort.Sort((KeyValuePair<int, fmDataMaze> f, KeyValuePair<int, fmDataMaze>  n) => {
			return n.Value.Code.CompareTo(f.Value.Code);
		});

		List<fmDataMaze> result = new List<fmDataMaze>();
		foreach(var pair in mazeSort) {
			result.Add(pair.Value);
		}

		scrollList.Clear();
		// Only the first ten after sorting are added, so these are the ten highest codes.
		for (int i = 0; i < 10 && i < result.Count; i++) {
			scrollList.AddItem("Prefabs/MazeListItem", result[i]);
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		Singleton<Global>.instance.onUpdatePVPPointsEvent -= onNotifyPVPResult;
	}

	public void OnClickRank() {
		using(var req = new PT_CG_Rank_GetList_RQ()) {
			Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
	      using(var res = packet.Parse<PT_CG_Rank_GetList_RS>()) {
	        if(res != null) {
						var initData = new MazeRankMenu.InitData();
						initData.myRank = (int)res.m_nMyRank;
						initData.rankList = new List<fmRanker>(res.m_list);
						Singleton<Global>.instance.ChangeMenu("MazeRankMenu", initData);
	        }
	      }
	    });
		}
	}

	/// <summary>
	/// Reached by SendMessageUpwards from a row's OnClickEnter.
	/// </summary>
	void onMazeEnter(int floor) {
    Immortal<SearchRequest>.instance.Request(eBattleKind.Maze, floor);
	}

	void onNotifyPVPResult() {
	}
}
