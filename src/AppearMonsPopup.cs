/*
 * Popup listing the monsters that can appear in an explore area or on a maze floor. InitUIData
 * decides which source it was given, and DirtyUpdate sets the title and rebuilds the list with one
 * entry per monster code.
 */
using System;
using ExtensionMethods;
using fmCommon;
using UnityEngine;
using UnityEngine.UI;

public class AppearMonsPopup : PopupWindow
{
	private Text textAreaName;
	private CommonScrollList scrollList;

	private fmDataExplore map;
	private fmDataMaze maze;

	protected override void Awake() {
		base.Awake();
		textAreaName = FindComponentInChild<Text>("TextAreaName");
		scrollList = FindComponentInChild<CommonScrollList>("AddOptContainer");
	}

	public override void InitUIData(object obj) {
		// Only an object of exactly fmDataExplore goes to map, and anything else is cast to
		// fmDataMaze. A null obj throws here on GetType.
		if (obj.GetType()==typeof(fmDataExplore))
			map = obj as fmDataExplore;
		else
			maze = obj as fmDataMaze;
		SetDirty (true);
	}

	protected override void DirtyUpdate() {
		// Clearing first keeps repeated refreshes from stacking duplicate entries.
		scrollList.Clear ();
		// Whenever map is set it wins over maze.
		if (map != null) {
			textAreaName.text = map.GetFullName();
			foreach(int monCode in map.m_nArrAppearMon) {
				fmDataMonster monData = Singleton<DataTable>.instance.Table.Find<fmDataMonster>(monCode);
				scrollList.AddItem("Prefabs/AppearMonItemEx", monData);
			}
		}
		else {
			textAreaName.text = String.Format("{0} {1}F", Singleton<LanguageManager>.instance.Get("token105"), maze.m_nFloor);
			foreach(int monCode in maze.m_nArrAppearMon) {
				fmDataMonster monData = Singleton<DataTable>.instance.Table.Find<fmDataMonster>(monCode);
				scrollList.AddItem("Prefabs/AppearMonItemEx", monData);
			}
		}

	}


}
