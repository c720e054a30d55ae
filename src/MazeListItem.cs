/*
 * Scroll-list row for one maze floor, showing its floor number. Enter and sweep clicks are sent up
 * the hierarchy by message name with that floor. The monster-info button opens a popup and passes
 * it the whole maze record through InitUIData.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class MazeListItem : GameBehaviour, IScrollListItem {
	fmDataMaze maze;

	Text textFloor;

	public MazeListItem() {
	}

	protected override void Awake() {
		base.Awake();
		textFloor = FindComponentInChild<Text>("TextFloor");
	}

	public override void InitUIData(object obj) {
		maze = obj as fmDataMaze;
		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		// Floor 5 displays as "5 F".
		textFloor.text = string.Format("{0} F", maze.m_nFloor);
	}

	public void OnClickEnter() {
		SendMessageUpwards("onMazeEnter", maze.m_nFloor);
	}

	public void OnClickSweep() {
		SendMessageUpwards("onMazeSweep", maze.m_nFloor);
	}

	public void OnClickAppearMonsInfo() {
		var param = new PopupManager.PopupWindowParams();
		var obj = Immortal<PopupManager>.instance.Open("Prefabs/AppearMonsPopup", param);
		obj.SendMessage("InitUIData", maze);
	}

	public object GetData() {
		return maze;
	}

	public void SetSelect() {
	}
}
