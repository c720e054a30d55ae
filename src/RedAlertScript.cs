/*
 * Shows a count badge each time the object is enabled. With RemainStat set, it counts unspent lord
 * stat points. With CompletedMission set, it counts missions not yet marked complete whose
 * progress has reached their table condition.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using ExtensionMethods;

public class RedAlertScript : GameBehaviour {

	private Image icon;
	private Text text;

	public bool RemainStat = false;
	public bool CompletedMission = false;

	protected override void Awake()
	{
		base.Awake ();

		text = this.FindComponentInChild<Text> ("Text");
		icon = GetComponent<Image> ();
	}

	protected override void OnEnable()
	{
		base.OnEnable ();

		if (RemainStat) {
			if (Global.instance.LordStat.Point > 0) {
				icon.enabled = true;
				text.enabled = true;
				text.text = Global.instance.LordStat.Point.ToString ();
			} else {
				icon.enabled = false;
				text.enabled = false;
			}
		}

		// When both flags are set, the mission check runs second and its result overrides the
		// point badge.
		UpdateMissionState ();
	}

	private void UpdateMissionState()
	{
		if (!CompletedMission)
			return;

		int count = Global.instance.MissionList.FindAll (r=>!r.Complete && r.Condition >= r.GetTable().m_nCondition).Count;
		if (count > 0) {
			icon.enabled = true;
			text.enabled = true;
			text.text = count.ToString ();
		} else {
			icon.enabled = false;
			text.enabled = false;
		}
	}
}
