/*
 * Completed-mission popup: InitUIData takes the mission data and passes its reward type and value
 * to the child reward label, tagged with the "Mission" menu.
 */
using UnityEngine;
using fmCommon;

public class MissionCompletePopup : PopupWindow
{
    ObtainRewardTextItem reward;

    protected override void Awake()
    {
        base.Awake();

        reward = this.FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItem");
    }

    public override void InitUIData(object obj)
    {
        fmDataMission data = obj as fmDataMission;

        reward.InitUIData(new ObtainRewardTextItem.InitData(){type = data.m_eReward, value = data.m_nValue, curMenu = "Mission"});
    }
}
