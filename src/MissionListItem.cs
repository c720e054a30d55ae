/*
 * Scroll-list row for one daily mission, showing its localized text, progress against the table
 * target, and its reward. A click on the complete button is sent upward as onCompleteRequest with
 * the mission.
 */
using UnityEngine;
using System;
using fmCommon;
using UnityEngine.UI;
using ExtensionMethods;

public class MissionListItem : GameBehaviour, IScrollListItem {
	rdMission mission;

	Text contents;
	GameObject completeBtn;
	Text textProcess;
	ObtainRewardTextItem itemReward;

	public MissionListItem() {
	}

	protected override void Awake() {
		base.Awake();

		completeBtn = FindComponentInChild("ButtonComplete");
		contents = FindComponentInChild<Text>("TextContents");
		textProcess = FindComponentInChild<Text>("TextProcess");

		itemReward = FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItemReward");
	}

	public override void InitUIData(object obj) {
		mission = obj as rdMission;
		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		var tableData = mission.GetTable();
		// The localized text for the mission type is a format string, filled here with the target
		// count.
		contents.text = string.Format(GetMissionContents(mission.Type), tableData.m_nCondition);
		textProcess.text = string.Format("{0}/{1}", mission.Condition, tableData.m_nCondition);

		var rewardVal = tableData.m_nValue;

		if(tableData.m_eReward == eReward.LEVELPER) {
			var lordLvExp = Singleton<DataTable>.instance.Table.Find<fmDataExp>(Global.instance.LordLevel);
			// A LEVELPER reward is a percentage of the experience needed at the lord's current
			// level: a need of 2000 with value 5 gives 100.
			rewardVal = (int)(lordLvExp.m_biNeedExp*rewardVal/100);
		}

		itemReward.InitUIData(new ObtainRewardTextItem.InitData() { type=tableData.m_eReward, value=rewardVal
			, curMenu="MissionMenu" });
		
		// A completed mission keeps its button active, but the button is not clickable and its
		// image colour is clear.
		if(mission.Complete) {
			completeBtn.SetActive(true);
			completeBtn.GetComponent<Button>().interactable = false;
			completeBtn.GetComponent<Image>().color = Color.clear;
		}
		else {
			// Otherwise the button shows only once progress reaches the target, so 10/10 shows it
			// and 9/10 does not.
			completeBtn.SetActive(mission.Condition >= mission.GetTable().m_nCondition);
		}
	}

	string GetMissionContents(eMission type) {
		return Singleton<LanguageManager>.instance.Get("eMission."+type);
	}

	public void OnClickComplete() {
		SendMessageUpwards("onCompleteRequest", mission);
	}

	public object GetData() {
		return mission;
	}

	public void SetSelect() {
	}

	public void onSelect() {
	}
}
