/*
 * Battle data for a dungeon: the constructor picks the dungeon map whose map number equals the
 * given place, and the area name and background come from that map. GetMonster records the monster
 * it converts, and MonElement and MonName read that recorded monster, so they need GetMonster
 * called first.
 */
using UnityEngine;
using fmCommon;
using fmCommon.Battle;
using System.Collections.Generic;
using ExtensionMethods;
using System.Security.Cryptography;

public sealed class BattleDataDungeon : BattleDataBase, IBattleData
{
    private fmDataMap _map;

    private fmDataMonster _mon;

    public BattleDataDungeon(int place)
        : base(place)
    {
        Dictionary<int, fmDataMap> data = Singleton<DataTable>.instance.Table.Find<fmDataMap>( eFmDataType.DATA_MAP_DUNGEON);
        List<KeyValuePair<int, fmDataMap>> _mapDun = new List<KeyValuePair<int, fmDataMap>>(data);

        // If no entry matches, Find returns a default pair and _map becomes null.
        _map = _mapDun.Find(r => r.Value.m_nMap == place).Value;
    }

    public string AreaName
    {
        // Puts the localized token396 text after the map's localized name, separated by a space.
        get { return string.Format("{0} {1}", Singleton<LanguageManager>.instance.Get(_map.m_strNameCode), Singleton<LanguageManager>.instance.Get("token396")); }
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

        // Codes above 20000 become goblins scaled by the lord level; MonName uses the same
        // threshold to choose the level-aware name.
        if (mon.Code > 20000)
            return mon.ToGoblin(Singleton<Global>.instance.LordLevel);

        return mon.ToBattleMon();
    }

    public string MonName
    {
        get { return _mon.Code > 20000 ? _mon.GetFullName(Singleton<Global>.instance.LordLevel) : _mon.GetFullName(); }
    }
}
