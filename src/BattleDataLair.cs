/*
 * Battle data for the lair: the constructor draws one random element per instance. Every monster
 * passed to GetMonster becomes a dragon of that element, scaled to the lord level, and the area
 * name and background are fixed.
 */
using UnityEngine;
using fmCommon;
using fmCommon.Battle;
using ExtensionMethods;

public sealed class BattleDataLair : BattleDataBase, IBattleData
{
    private fmDataMonster _mon;

    private eElement _element;

    public BattleDataLair(int level)
        : base(level)
    {
        // MonElement reports this stored element no matter which monster is passed to GetMonster.
        _element = (eElement)XRandom.Get(4);
    }

    public string AreaName
    {
        get { return Singleton<LanguageManager>.instance.Get("token106"); }
    }

    public Sprite AreaBG
    {
        get { return Resources.Load<Sprite>("Sprites/map_tower"); }
    }

    public fmCommon.eElement MonElement
    {
        get { return _element; }
    }

    public fmBattleMonster GetMonster(fmDataMonster mon)
    {
        _mon = mon;
        return mon.ToDragon(Singleton<Global>.instance.LordLevel, _element);
    }

    public string MonName
    {
        get { return _mon.GetFullName(Singleton<Global>.instance.LordLevel); }
    }
}
