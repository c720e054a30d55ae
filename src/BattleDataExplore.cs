/*
 * Battle data for an explore area: the constructor finds the explore entry whose link code equals
 * place, takes its map code, and loads that map for the area name and background. GetMonster
 * stores the monster before converting it, and MonElement and MonName then read it.
 */
using UnityEngine;
using fmCommon;
using fmCommon.Battle;
using System.Collections.Generic;
using ExtensionMethods;

public class BattleDataExplore : BattleDataBase, IBattleData
{
    public BattleDataExplore(int place)
        : base(place)
    {
        Dictionary<int, fmDataExplore> data = Singleton<DataTable>.instance.Table.Find<fmDataExplore>(eFmDataType.DATA_EXPLORE);
        List<KeyValuePair<int, fmDataExplore>> _mapLink = new List<KeyValuePair<int, fmDataExplore>>(data);
        // If no link code matches, Find gives a default pair with a null Value, and reading
        // m_nMapCode throws.
        int nMapCode = _mapLink.Find(r => r.Value.m_nLinkCode == place).Value.m_nMapCode;

        _map = Singleton<DataTable>.instance.Table.Find<fmDataMap>(nMapCode);
    }

    fmDataMap _map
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
        get { return Singleton<LanguageManager>.instance.Get(_map.m_strNameCode); }
    }

    public Sprite AreaBG
    {
        get { return _map.GetBGSprite(); }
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
