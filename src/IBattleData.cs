using UnityEngine;
using fmCommon;
using fmCommon.Battle;

/// <summary>
/// What BattleMenu reads from the data of each battle kind.
/// </summary>
public interface IBattleData
{
    string AreaName { get; }
    Sprite AreaBG { get; }
    eElement MonElement { get; }
    string MonName { get; }
    fmBattleMonster GetMonster(fmDataMonster mon);
}
