/*
 * Daily mission menu. On enable, if the refresh timer has run out, it fetches a fresh list from
 * the server first; otherwise it lists the missions already held globally. Completing a mission,
 * which a row sends upward, posts to the server, applies the returned lord info and stats, marks
 * the mission complete, opens a popup and rebuilds the list. A free or ruby refresh replaces the
 * list. Update rewrites the refresh-status text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using System;
using ExtensionMethods;

public class MissionMenu : AnimationMenuBase {
	CommonScrollList scrollList;
	Text textNeedRuby;
	Text notAvailAdsMsg;

	public MissionMenu() {
	}

	protected override void Awake() {
		base.Awake();
		scrollList = FindComponentInChild<CommonScrollList>("CommonScrollList");
		textNeedRuby = FindComponentInChild<Text>("TextNeedRuby");
		notAvailAdsMsg = FindComponentInChild<Text>("TextNotAvailAds");
	}

	protected override void OnEnable() {
		base.OnEnable();

		// The ruby cost is shown as a negative amount.
		textNeedRuby.text = string.Format("-{0}", Formula.theFormula.RefreshMissionRuby);

		if(Global.instance.MissionRefreshRemainTime.TotalSeconds <= 0) {
			getMissionListAutoReset();
		}
		else {
			BuildList();
		}
	}

	void BuildList() {
	  scrollList.Clear();
	  // Sorts the shared global list in place with false before true, so incomplete missions come
	  // first. List.Sort is unstable, so order within each group can change.
	  Global.instance.MissionList.Sort((rdMission f, rdMission n) => {
	  	return f.Complete.CompareTo(n.Complete);
	  });

	  foreach(var mission in Global.instance.MissionList) {
	  	scrollList.AddItem("Prefabs/MissionListItem", mission);
	  }
	}

	void getMissionListAutoReset() {
	  using(var req = new PT_CG_Mission_GetDailyList_RQ()) {
	    Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
	      using(var res = packet.Parse<PT_CG_Mission_GetDailyList_RS>()) {
	        if(res != null) {
	          Global.instance.SetData(res.m_list);
	          Global.instance.MissionBase = res.m_missionBase;
	          BuildList();
	        }
	      }
	    });
	  }
	}

	void onCompleteRequest(rdMission mission) {
	  using(var req = new PT_CG_Mission_DailyComplete_RQ()) {
	    req.m_nCode = mission.Code;

	    Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
	      using(var res = packet.Parse<PT_CG_Mission_DailyComplete_RS>()) {
	        if(res != null) {
	          if(res.IsLevelUp) {
	          	// Must run before SetData overwrites the stored level. Going from level 4 to 6
	          	// queues two level-up messages.
	          	var levelUpCnt = res.m_rdLordInfo.Lv - Global.instance.LordLevel;

	          	for(var i = 0; i < levelUpCnt; i++) {
	          		Immortal<SlidingMsgController>.instance.AddMsg(Singleton<LanguageManager>.instance.Get("token335"));
	          	}
	          }

	          Global.instance.SetData(res.m_rdLordInfo);
	          Global.instance.SetData(res.m_stat);

	          // Set before BuildList rebuilds the rows.
	          mission.Complete = true;
	          Immortal<PopupManager>.instance.Open("Prefabs/MissionCompletePopup", mission.GetTable());

	          BuildList();
	          GameObject.Find("StaticBottomMenu").BroadcastMessage("UpdateMissionState");
	        }
	      }
	    });

	  }	
	}

	public void OnClickRefresh(string type) {
		// Any type other than "Free" is treated as a ruby refresh.
		if(type.Equals("Free")){
			RefreshMissionList(eRefresh.FREE);
		}
		else {
			RefreshMissionList(eRefresh.RUBY);
		}
	}

	void RefreshMissionList(eRefresh type) {
		using(var req = new PT_CG_Mission_Refresh_RQ()) {
			req.m_eType = type;

			Immortal<NetworkBehaviour>.instance.Send(req, (packet) => {
				using(var res = packet.Parse<PT_CG_Mission_Refresh_RS>()) {
					if(res != null) {
						Global.instance.SetData(res.m_list);
						Global.instance.SetData(res.m_rdLordInfo);
						Global.instance.MissionBase = res.m_missionBase;

						// Unlike BuildList, this path adds the rows without sorting.
						scrollList.Clear();
					  foreach(var mission in Global.instance.MissionList) {
					  	scrollList.AddItem("Prefabs/MissionListItem", mission);
					  }
					}
				}
			});
		}
  }

  protected override void Update() {
  	var remainTime = Global.instance.MissionRefreshRemainTime;
  	var strRemainTime = string.Format("{0}h {1}m", remainTime.Hours, remainTime.Minutes);
  	// The localized format receives the refresh count, the constant 3, and the time left as hours
  	// and minutes, such as "2h 15m". Whole days in the span are not shown.
  	notAvailAdsMsg.text = string.Format(Singleton<LanguageManager>.instance.Get("token358"), 
  		Global.instance.MissionBase.RefreshCnt, 3, strRemainTime);
  }
}
