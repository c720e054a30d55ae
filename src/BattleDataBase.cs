/*
 * Abstract base for battle data sources; the constructor takes a place value and stores nothing.
 */
using UnityEngine;
using fmCommon;
using fmCommon.Battle;

public abstract class BattleDataBase
{
    public BattleDataBase(int place)
    {

    }
}
