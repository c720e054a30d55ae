/*
 * Lets the player spend unspent stat points on attack, defence and health, previewing the result
 * before saving it to the server. Points are staged in a per-stat tally. Each change adjusts the
 * remaining count and marks the view dirty. The redraw previews the lord's stats by adding the
 * tally to the stored stats. Saving sends the tally; on a reply it replaces the stored stats,
 * clears the tally and broadcasts the new remaining count to child objects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using fmCommon;
using fmClient;
using ExtensionMethods;

public class LordStatMenu : GameBehaviour {
	Text textRemainPoints;
	GameObject btnSave;

	/// <summary>
	/// Staged points keyed "ATK", "DEF" and "HP". OnEnable must set all three before DirtyUpdate,
	/// OnClickSave or StatPlus read them, because the dictionary indexer throws on a missing key.
	/// </summary>
	Dictionary<string, int> addedPoints = new Dictionary<string, int>();

	public LordStatMenu() {
	}

	int statPoints { get; set; }

	protected override void Awake() {
		base.Awake();
		textRemainPoints = FindComponentInChild<Text>("TextRemainPoints");
		btnSave = FindComponentInChild("ButtonSaveStat");
	}

	protected override void OnEnable() {
		base.OnEnable();
		addedPoints["ATK"] = 0;
		addedPoints["DEF"] = 0;
		addedPoints["HP"] = 0;
		statPoints = Global.instance.LordStat.Point;
		// The save button shows only while unspent points remain.
		btnSave.SetActive(statPoints > 0);
		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		textRemainPoints.text = string.Format("{0} : {1}", Singleton<LanguageManager>.instance.Get("token100"), statPoints);
		var info = Global.instance.LordAbility;
		var baseStat = new rdStat();
		baseStat.Atk = Global.instance.LordStat.Atk + addedPoints["ATK"];
		baseStat.Def = Global.instance.LordStat.Def + addedPoints["DEF"];
		baseStat.Hp = Global.instance.LordStat.Hp + addedPoints["HP"];
		// The preview base is stored plus staged: a stored Atk of 10 with 2 staged gives 12.
		info.ResetBaseStat(baseStat);
		SendMessageUpwards("StatSummary", info);
	}

	public void OnClickSave() {
		// With nothing staged, no request is sent.
		if(addedPoints["ATK"] == 0 && addedPoints["DEF"] == 0 && addedPoints["HP"] == 0) {
			return;
		}
		using(var req = new PT_CG_Lord_SetStat_RQ()) {
			req.m_nAtkPoint = addedPoints["ATK"];
			req.m_nDefPoint = addedPoints["DEF"];
			req.m_nHpPoint = addedPoints["HP"];

			Immortal<NetworkBehaviour>.instance.Send(req, (Packet packet) => {
				using(var res = packet.Parse<PT_CG_Lord_SetStat_RS>()) {
					if(res != null) {
						Global.instance.SetData(res.m_rdStat);
						// The remaining count is taken from the server's reply, not from the local
						// counter.
						statPoints = res.m_rdStat.Point;
						btnSave.SetActive(statPoints > 0);
						addedPoints["ATK"] = 0;
						addedPoints["DEF"] = 0;
						addedPoints["HP"] = 0;
						BroadcastMessage("statSaved", statPoints);
					}
				}
			});
	  }
	}

	/// <summary>
	/// Reached by message name. It moves one point from remaining to the given stat: 3 remaining,
	/// then StatPlus("ATK") leaves 2 with an ATK tally of 1.
	/// </summary>
	void StatPlus(string szKind) {
		statPoints--;
		addedPoints[szKind]++;
		BroadcastMessage("remainPointsUpdate", statPoints);

		SetDirty(true);
	}

	void StatMinus(string szKind) {
		statPoints++;
		addedPoints[szKind]--;
		BroadcastMessage("remainPointsUpdate", statPoints);

		SetDirty(true);
	}
}
