/*
 * Shows the result-screen buttons for the finished battle's kind and turns clicks into new search
 * requests. InitUIData stores the result data and marks it dirty. DirtyUpdate then runs the
 * ActiveFor method that dicActiveFunc holds for that kind, and a kind without an entry changes
 * nothing. Retry repeats the same kind, place and area, while the forward buttons keep kind and
 * area but go to a next place.
 */
using UnityEngine;
using System.Collections.Generic;

using fmCommon;

public class BattleResultButtons : GameBehaviour
{
    GameObject retryBtn;
    GameObject forwardBtn1;
    GameObject forwardBtn2;
    BattleResultMenu.InitData data { get; set; }
    int place { get; set; }
    int nextplace1 { get; set; }
    int nextplace2 { get; set; }

    Dictionary<eBattleKind, System.Action> dicActiveFunc = new Dictionary<eBattleKind, System.Action>();
    public BattleResultButtons()
    { }
    protected override void Awake()
    {
        base.Awake();

        retryBtn = FindComponentInChild("ButtonRetry");
        forwardBtn1 = FindComponentInChild("ButtonForward1");
        forwardBtn2 = FindComponentInChild("ButtonForward2");

        dicActiveFunc.Clear();
        dicActiveFunc.Add(eBattleKind.Explore, ActiveForExplore);
        dicActiveFunc.Add(eBattleKind.Dungeon, ActiveForDungeon);
        dicActiveFunc.Add(eBattleKind.Lair, ActiveForLair);
        dicActiveFunc.Add(eBattleKind.Maze, ActiveForMaze);
    }

    public override void InitUIData(object obj)
    {
        data = obj as BattleResultMenu.InitData;

        SetDirty(true);
    }

    protected override void DirtyUpdate()
    {        
        System.Action activeFunc;
        // TryGetValue lets a kind with no entry pass without error.
        if (dicActiveFunc.TryGetValue(data.kind, out activeFunc))
            activeFunc.Invoke();
    }
    void ActiveForExplore()
    {
        retryBtn.SetActive(true);
    }
    void ActiveForDungeon()
    {
        retryBtn.SetActive(false);

        // The forward buttons go to the places this one opens (0 where there is none).
        var places = new List<fmDataInDun>(Singleton<DataTable>.instance.Table.Find<fmDataInDun>(eFmDataType.InDungeon).Values);
        // The row must match both the dungeon code and the place; entries 0 and 1 of its
        // next-place array feed the two forward buttons.
        fmDataInDun row = places.Find(r => r.m_nInDunCode == data.areaCode && r.m_nPlace == data.place);
        nextplace1 = row.m_nArrNextPlace[0];
        nextplace2 = row.m_nArrNextPlace[1];
    }
    void ActiveForMaze()
    {
        retryBtn.SetActive(true);
    }
    void ActiveForLair()
    {
        retryBtn.SetActive(false);
    }
    public void OnClickReturn()
    {
        // SendMessageUpwards calls ReturnExplore on this object and on each of its parents.
        SendMessageUpwards("ReturnExplore");
    }
    public void OnClickRetry()
    {
        SearchRequest.instance.Request(data.kind, data.place, data.areaCode);
    }
    /// <summary>
    /// nextplace1 and nextplace2 are set for a dungeon battle only, so they stay 0 for the others.
    /// </summary>
    public void OnClickForward1()
    {
        SearchRequest.instance.Request(data.kind, nextplace1, data.areaCode);
    }
    public void OnClickForward2()
    {
        SearchRequest.instance.Request(data.kind, nextplace2, data.areaCode);
    }
}
