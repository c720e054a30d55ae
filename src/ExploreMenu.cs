/*
 * World-map explore screen. A paged map scroller drives curMapNum (page + 1) and keeps the region
 * name and arrows in step for maps 1 to 5. On enable it loads saved battle rounds for every
 * explore region and lights instance-dungeon icons for opened maps 1001 + i. Entering a dungeon
 * checks that map curMapNum + 1000 is open. A transition then hides the world map, shows the child
 * of InstanceDungeons named like the clicked object, and sends it Init. Leaving runs the reverse.
 */
using EM.MISC;
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using System.Linq;
using ExtensionMethods;

public class ExploreMenu : AnimationMenuBase
{
    CommonScrollList scrollList;

    GameObject worldMap;
    Transform instanceDungeons;

    Text textExploreLevel;  // 지역
    eLevel curExploreLevel;

    Text textSelName;       // 구역
    Text textBattleCount;   // 도전가능 횟수
    ScrollSnapRect scrollsnap;

    GameObject LeftArrow;
    GameObject RightArrow;
    /// <summary>
    /// Element i stands for map code 1001 + i.
    /// </summary>
    public Image[] indunImg;

    int curMapNum {
        get; set;
    }

    int indunNum
    {
        // Page 3 gives dungeon code 1003.
        get { return curMapNum + 1000; }
    }

    string indunName;

    protected override void Awake() {
        base.Awake();
        textExploreLevel = this.FindComponentInChild<Text>("TextLevel");
        textSelName = this.FindComponentInChild<Text>("TextSelMapName");
        textBattleCount = this.FindComponentInChild<Text>("TextBattleCount");

        scrollsnap = this.FindComponentInChild<ScrollSnapRect>("MapScrollable");
        // Subscribed in Awake, so there is one handler for the component's lifetime.
        scrollsnap.onPageChanging += onExploreLevelChanging;

        LeftArrow = FindComponentInChild("ButtonToLeft");
        RightArrow = FindComponentInChild("ButtonToRight");

        worldMap = FindComponentInChild("MapScrollable");
        instanceDungeons = this.FindComponentInChild<Transform>("InstanceDungeons");
        
        Singleton<DungeonClearData>.instance.Load();

        // Starts on the first page.
        curMapNum = 1;
    }

    protected override void OnEnable() {
        base.OnEnable();        

        // Every explore record is passed in, so the saved rounds are reloaded on each enable.
        var maps = Singleton<DataTable>.instance.Table.Find(eFmDataType.DATA_EXPLORE).Values.Cast<fmDataExplore>().ToList();
         Singleton<Global>.instance.LoadRegionBattleRound(maps);

        textExploreLevel.text = Singleton<LanguageManager>.instance.Get(Singleton<DataTable>.instance.Table.Find<fmDataMap>(curMapNum).m_strNameCode);

        // The left arrow is hidden on map 1 and the right arrow on map 5; on map 3 both show.
        LeftArrow.SetActive(curMapNum > 1);
        RightArrow.SetActive(curMapNum < 5);

        for(int i = 0; i < indunImg.Length; i++)
        {
            if (Singleton<Global>.instance.isMapOpened(1001 + i))
                indunImg[i].color = Color.white;
            else
                indunImg[i].color = Color.clear;
        }
    }

    void onChangeLevel(int level)
    {
        curMapNum = level;
    }

    void onExploreLevelChanging(int page) {
        // Pages count from 0 and maps from 1, so page 0 is map 1.
        curMapNum = page + 1;
        textExploreLevel.text = Singleton<LanguageManager>.instance.Get(Singleton<DataTable>.instance.Table.Find<fmDataMap>(curMapNum).m_strNameCode);
        
        LeftArrow.SetActive(curMapNum > 1);
        RightArrow.SetActive(curMapNum < 5);
    }

    void OnSelectArea(int flagidx) {
        // flagidx is the MapIdx sent by ExploreAreaItem; the last argument is always 0 here.
        Immortal<SearchRequest>.instance.Request(eBattleKind.Explore, flagidx, 0);
    }

    // 인스턴스 던전 진입
    public void OnEnterInstanceDungeon(GameObject go)
    {
        // The name is kept in a field for the transition callback. The open check uses curMapNum,
        // not this name, so on page 2 it checks 1002 whichever button was clicked.
        indunName = go.name;

        if (!Singleton<Global>.instance.isMapOpened(indunNum))
        {
            return;
        }

        Immortal<TransitionManager>.instance.StartRectTransition(() =>
        {
            worldMap.SetActive(false);

            // Needs a child of InstanceDungeons whose name matches the clicked object's name
            // exactly.
            var targetIndun = instanceDungeons.FindChild(indunName).gameObject;
            targetIndun.SetActive(true);

            Immortal<TransitionManager>.instance.FlipRectTransition(() =>
            {
                // Init is sent only after the dungeon is active and the flip has finished.
                targetIndun.SendMessage("Init");
                Immortal<TransitionManager>.instance.InActiveTransition();
            });
        });
    }

    public void OnLeaveInstanceDungeon(GameObject indunGo)
    {
        Immortal<TransitionManager>.instance.StartRectTransition(() =>
        {
            worldMap.SetActive(true);
            indunGo.SetActive(false);

            Immortal<TransitionManager>.instance.FlipRectTransition(() =>
            {
                Immortal<TransitionManager>.instance.InActiveTransition();
            });
        });
    }
}
