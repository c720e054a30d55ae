/*
 * Battle data for the maze: the background is fixed and monsters are converted as they are.
 * MonElement and MonName read the monster stored by the last GetMonster call.
 */
using UnityEngine;
using fmCommon;
using fmCommon.Battle;
using ExtensionMethods;
using System.Security.Cryptography;

public sealed class BattleDataMaze : BattleDataBase, IBattleData
{
    public BattleDataMaze(int floor)
        : base(floor)
    {
        _floor = floor;
    }

    int _floor
    {
        get;
        set;
    }

    fmDataMonster _mon
    {
        get;
        set;
    }

    public string AreaName
    {
        // Example: floor 3 gives the localized token105 text followed by " 3F".
        get { return string.Format("{0} {1}F", Singleton<LanguageManager>.instance.Get("token105"), _floor); }
    }

    public Sprite AreaBG
    {
        get { return Resources.Load<Sprite>("Sprites/map_tower"); }
    }

    public eElement MonElement
    {
        get { return _mon.m_eElement; }
    }

    public fmBattleMonster GetMonster(fmDataMonster mon)
    {
        _mon = mon;
        return mon.ToBattleMon();
    }

    public string MonName
    {
        get { return _mon.GetFullName(); }
    }
}
