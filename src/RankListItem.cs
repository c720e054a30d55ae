/*
 * Row in the ranking list showing one ranker's rank, name and floor. Clicking it sends
 * onRequestUserInfo upward with the name, which MazeRankMenu handles to load that player's
 * equipment.
 */
using UnityEngine;
using fmCommon;
using UnityEngine.UI;

public class RankListItem : GameBehaviour {
	Text textRank;
	Text textUserName;
	Text textFloor;

	fmRanker ranker;

	public RankListItem() {
	}

	protected override void Awake() {
		base.Awake();
		textRank = FindComponentInChild<Text>("TextRank");
		textUserName = FindComponentInChild<Text>("TextUserName");
		textFloor = FindComponentInChild<Text>("TextFloor");
	}

	public override void InitUIData(object obj) {
		ranker = obj as fmRanker;
		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		// Rank 3 displays as "3.".
		textRank.text = string.Format("{0}.", ranker.Rank);
		textUserName.text = ranker.Name;
		textFloor.text = string.Format("{0} F", ranker.Floor);
	}

	public void OnClickUser() {
		SendMessageUpwards("onRequestUserInfo", ranker.Name);
	}
}
