using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using fmCommon;
using ExtensionMethods;


// 탐험, 미궁 탐색 요청 및 결과 응답 후 배틀 시작
public class SearchRequest : Immortal<SearchRequest>
{
	Dictionary<eBattleKind, Action> dicSearchRequest = new Dictionary<eBattleKind, Action>();

	eBattleKind battleKind { get; set; }
	int nextAdCount { get; set; }
	int playcount { get; set; }
	bool adClosed { get; set; }
	int selPlace { get; set; }
	int InDunCode { get; set; }
	BattleMenu.InitData battleData { get; set; }


	public override void Awake()
	{
		base.Awake();

		playcount = 0;
		nextAdCount = XRandom.Get(10, 15);

		dicSearchRequest.Clear();
		dicSearchRequest.Add(eBattleKind.Explore, SearchExplore);
		dicSearchRequest.Add(eBattleKind.Maze, SearchMaze);
		dicSearchRequest.Add(eBattleKind.Lair, SearchDLair);
		dicSearchRequest.Add(eBattleKind.Dungeon, SearchInDun);
	}
	
	
	void Update()
	{
		if (adClosed)
		{
			Request(battleKind, selPlace, InDunCode);
			adClosed = false;
		}
	}
	
	
	void onFullAdClosed()
	{
#if UNITY_EDITOR
		Debug.Log("ad closed");
#endif

		playcount = 0;
		nextAdCount = XRandom.Get(10, 15);
		adClosed = true;
	}


	public void Request(eBattleKind kind, Int32 place, Int32 areacode = 0)
	{
		selPlace = place;
		InDunCode = areacode;
		battleKind = kind;

		if (kind == eBattleKind.Lair) {
			SearchDLair();
		}
		else {
			if (playcount >= nextAdCount && Global.instance.isEnableAdMob && AdsMobManager.instance.ShowFullAd(onFullAdClosed))
				return;

			battleData = null;
			TransitionManager.instance.StartFullTransition("tobattle", 0.7f, () => {
				StartCoroutine(StartBattle());
			});

			dicSearchRequest[kind]();
		}
	}


	//탐험
	void SearchExplore()
	{
		using (fmCommon.PT_CG_Explore_Search_RQ packet = new PT_CG_Explore_Search_RQ())
		{
			packet.m_nCode = selPlace;
			packet.m_nCount = 5;

			NetworkBehaviour.instance.Send(packet, (reply) => {
				int clearCode = reply.Code();
				using (var response = reply.Parse<PT_CG_Explore_Search_RS>(onErrorSearch)) {
					if (response != null) {
						playcount += 1;
						battleData = new BattleMenu.InitData() { 
							areaCode = selPlace, 
							place = selPlace, 
							clearcode = clearCode, 
							discoveries = response.m_list, 
							stat = response.m_rdStat 
						};
					}
				}
			});
		}
	}
	
	//미궁
	void SearchMaze()
	{
		using (fmCommon.PT_CG_Maze_Search_RQ packet = new PT_CG_Maze_Search_RQ())
		{
			packet.m_nFloor = selPlace;

			NetworkBehaviour.instance.Send(packet, (reply) => {
				int clearCode = reply.Code();
				using (var response = reply.Parse<PT_CG_Maze_Search_RS>(onErrorSearch)) {
					if (response != null) {
						playcount += 1;
						Global.instance.EnterMazeFloor = selPlace;

						battleData = new BattleMenu.InitData() { 
							kind = eBattleKind.Maze, 
							areaCode = -1, 
							place = selPlace, 
							clearcode = clearCode, 
							discoveries = response.m_list, 
							stat = response.m_rdStat 
						};
					}
				}
			});
		}
	}
	
	
	//던전
	void SearchInDun()
	{
		using (fmCommon.PT_CG_InDun_Search_RQ packet = new PT_CG_InDun_Search_RQ())
		{
			packet.m_nInDunCode = InDunCode;
			packet.m_nPlace = selPlace;

			NetworkBehaviour.instance.Send(packet, (reply) => {
				int clearcode = reply.Code();
				using (var response = reply.Parse<PT_CG_InDun_Search_RS>(onErrorSearch)) {
					if(response != null){
						playcount += 1;
						battleData = new BattleMenu.InitData() { 
							kind = eBattleKind.Dungeon, 
							areaCode = InDunCode, 
							clearcode = clearcode, 
							discoveries = response.m_list, 
							stat = response.m_rdStat, 
							place = selPlace
						};
					}
				}
			});
		}
	}
	
	
	void SearchDLair()
	{
		battleData = null;
		TransitionManager.instance.StartFullTransition("tobattle", 0.7f, () => {
			StartCoroutine(StartBattle());
		});

		using (fmCommon.PT_CG_DragonTomb_Search_RQ packet = new PT_CG_DragonTomb_Search_RQ())
		{
			packet.m_eLevel = (eLevel)selPlace;

			NetworkBehaviour.instance.Send(packet, (reply) => {
				using (var response = reply.Parse<PT_CG_DragonTomb_Search_RS>(onErrorSearch)) {
					if (response != null) {
						Global.instance.SetData(response.m_rdLordInfo);
						battleData = new BattleMenu.InitData() { 
							kind = eBattleKind.Lair, 
							areaCode = -2, 
							place = selPlace, 
							clearcode = reply.Code(), 
							discoveries = response.m_list, 
							stat = response.m_rdStat 
						};
					}
				}
			});
		}
	}

	IEnumerator StartBattle()
	{
		while (battleData == null)
		{
			if (onError) {
				onError = false;
				TransitionManager.instance.FlipFullTransition(()=>{
					TransitionManager.instance.InActiveTransition();
				});
				yield break;
			}

			yield return null;
		}
		
		Global.instance.ChangeMenu("BattleMenu", battleData);
		
		TransitionManager.instance.FlipFullTransition(()=>{
			GameObject.Find("BattleMenu").SendMessage("Play");
			TransitionManager.instance.InActiveTransition();
		});
	}



	bool onError { get; set; }
	void onErrorSearch(string msg, eErrorCode err)
	{
		onError = true;
		PacketResponseHandler.instance.OnError(err);
	}
}
