using fmCommon.Battle.Base;

namespace fmCommon.Battle
{
	/// <summary>
	/// The lord as its ability makes it. Critical, extra and crushing chances come from its
	/// options, the stun chance from FullPowerS, and poison, burn, freeze, thorn and recovery from
	/// the bonuses of those sets.
	/// </summary>
	public class fmBattleLord : fmBattleUnit
	{
		public fmBattleLord(fmAbility ability)
		{
			System.Collections.Generic.Dictionary<eOption, fmOption> dic;
			ability.TryGetRefDic(out dic);

			int bonus = (int)(dic[eOption.BonusAttack].Value * (1 + dic[eOption.BonusAttackRate].Value / 100));
			MaxHp = ability.DP_HP;
			MinAtk = (int)dic[eOption.MinAttackStep].Value + bonus;
			MaxAtk = (int)dic[eOption.MaxAttackStep].Value + bonus;
			Def = ability.DP_DEF;

			CriRate = (int)dic[eOption.CRIPROB].Value;
			ExtraRate = (int)dic[eOption.ExtraChance].Value;
			CrushRate = (int)dic[eOption.CrushBlow].Value * Formula.theFormula.CrushingBlowRate;
			StunRate = (int)dic[eOption.FullPowerS].Value;

			Poison = ability.SETPoison;
			Burn = ability.SETBurn;
			Freeze = ability.SETFreeze;
			Thorn = ability.SETThorn;
			Regen = (int)dic[eOption.HPREGEN].Value;
		}
	}

	/// <summary>
	/// A monster of a level: 40 + 20 HP, 3..5 + 2 attack and 1 defence per level, a quarter more
	/// per rare level above the first (1..3).
	/// </summary>
	public class fmBattleMonster : fmBattleUnit
	{
		public fmBattleMonster(int level, int rareLv)
		{
			int rate = 100 + 25 * (rareLv - 1);
			MaxHp = (40 + 20 * level) * rate / 100;
			MinAtk = (3 + 2 * level) * rate / 100;
			MaxAtk = (5 + 2 * level) * rate / 100;
			Def = level * rate / 100;
		}
	}

	/// <summary>
	/// Battle monsters from their table rows: at the row's level, or scaled to a given level.
	/// </summary>
	public static class fmBattleMonsterMaker
	{
		public static fmBattleMonster ToBattleMon(this fmDataMonster mon)
		{
			return new fmBattleMonster(mon.m_nLv, mon.m_eRareLv);
		}

		public static fmBattleMonster ToGoblin(this fmDataMonster mon, int level)
		{
			return new fmBattleMonster(level, mon.m_eRareLv);
		}

		/// <summary>
		/// The element does not change how a battle goes.
		/// </summary>
		public static fmBattleMonster ToDragon(this fmDataMonster mon, int level, eElement element)
		{
			return new fmBattleMonster(level, mon.m_eRareLv);
		}
	}
}
