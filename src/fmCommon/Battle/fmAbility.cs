using System;
using System.Collections.Generic;

namespace fmCommon.Battle
{
	public class fmOption
	{
		public float Value;
	}

	/// <summary>
	/// The lord's options: every option of the equipped items added up by kind, the bonuses of the
	/// set tiers the equipped pieces reach, and the lord's own attack, defence and HP from level and
	/// stat points. Unequipped items count for nothing.
	/// </summary>
	public class fmAbility
	{
		int level;
		rdStat stat;
		List<rdItem> items;
		Dictionary<eOption, fmOption> dic;

		public fmAbility(int level, rdStat stat, List<rdItem> items)
		{
			this.level = level;
			this.stat = stat;
			this.items = items;
			Calc();
		}

		/// <summary>
		/// Recomputes everything with other stat points, e.g. to preview points not yet saved.
		/// </summary>
		public void ResetBaseStat(rdStat baseStat)
		{
			stat = baseStat;
			Calc();
		}

		/// <summary>
		/// Every option kind has an entry, zero when nothing gives it.
		/// </summary>
		public bool TryGetRefDic(out Dictionary<eOption, fmOption> dic)
		{
			dic = this.dic;
			return dic != null;
		}

		/// <summary>
		/// Average damage of a blow, defence and HP, as the home screen shows them.
		/// </summary>
		public int DP_DPS { get; private set; }
		public int DP_DEF { get; private set; }
		public int DP_HP { get; private set; }

		// The bonus of each set from the tiers its worn pieces reach (xALLSET is a piece of every
		// set); zero while no tier is reached.
		public int SETAttack { get { return Get(eOption.SETAttack); } }
		public int SETExpRate { get { return Get(eOption.SETExpRate); } }
		public int SETExtraStone { get { return Get(eOption.SETExtraStone); } }
		public int SETFindMagicItemRate { get { return Get(eOption.SETFindMagicItemRate); } }
		public int SETLuck { get { return Get(eOption.SETLuck); } }
		public int SETPoison { get { return Get(eOption.SETPoison); } }
		public int SETFire { get { return Get(eOption.SETFire); } }
		public int SETIce { get { return Get(eOption.SETIce); } }
		public int SETNature { get { return Get(eOption.SETNature); } }
		public int SETNone { get { return Get(eOption.SETNone); } }
		public int SETThorn { get { return Get(eOption.SETThorn); } }
		public int SETRecovery { get { return Get(eOption.SETRecovery); } }
		public int SETHP { get { return Get(eOption.SETHP); } }
		public int SETBurn { get { return Get(eOption.SETBurn); } }
		public int SETFreeze { get { return Get(eOption.SETFreeze); } }

		int Get(eOption opt)
		{
			return (int)dic[opt].Value;
		}

		void Add(eOption opt, float value)
		{
			if (!dic.ContainsKey(opt))
				dic[opt] = new fmOption();
			dic[opt].Value += value;
		}

		void Set(eOption opt, float value)
		{
			dic[opt].Value = value;
		}

		static bool IsSet(eOption opt)
		{
			return ((int)opt >> 8) == (int)eOptGrade.Set;
		}

		void Calc()
		{
			dic = new Dictionary<eOption, fmOption>();
			foreach (eOption opt in Enum.GetValues(typeof(eOption)))
				dic[opt] = new fmOption();
			// Raw ids the stat page asks for without a name.
			dic[(eOption)1282] = new fmOption();
			dic[(eOption)1283] = new fmOption();

			List<rdItem> equipped = items.FindAll(r => r.Equip);
			foreach (rdItem item in equipped)
			{
				foreach (rdOption opt in item.BaseOpt)
				{
					if (!IsSet(opt.Kind))
						Add(opt.Kind, opt.Value);
				}
				foreach (rdOption opt in item.AddOpts)
				{
					if (!IsSet(opt.Kind))
						Add(opt.Kind, opt.Value);
				}
			}

			// Each set counts its pieces, a piece with the value of its first option that is the set
			// or xALLSET; every tier the count reaches adds its bonus.
			foreach (eOption set in Enum.GetValues(typeof(eOption)))
			{
				if (!IsSet(set) || set == eOption.xALLSET)
					continue;
				float count = 0;
				foreach (rdItem item in equipped)
				{
					rdOption opt = item.AddOpts.Find(r => r.Kind == set || r.Kind == eOption.xALLSET);
					if (opt != null)
						count += opt.Value;
				}
				List<fmSetEffect> tiers;
				if (count > 0 && fmStatEx.TryGetRefList(set, out tiers))
				{
					foreach (fmSetEffect tier in tiers)
					{
						if (count >= tier.SetCnt)
							Add(tier.AddOpt, tier.Value);
					}
				}
			}

			// The lord's own part: each level gives 2 attack, 1 defence and 20 HP; each stat point
			// 2 attack, 2 defence or 20 HP. The attack and HP sets add their bonus in percent.
			float atkRate = 1 + dic[eOption.SETAttack].Value / 100;
			float minAtk = (5 + 2 * level + 2 * stat.Atk + dic[eOption.MINATK].Value) * atkRate;
			float maxAtk = (10 + 2 * level + 2 * stat.Atk + dic[eOption.MAXATK].Value) * atkRate;
			float bonus = dic[eOption.BonusAttack].Value * (1 + dic[eOption.BonusAttackRate].Value / 100);
			float def = level + 2 * stat.Def + dic[eOption.PHYDEF].Value;
			float hp = (100 + 20 * level + 20 * stat.Hp + dic[eOption.MAXHP].Value) * (1 + dic[eOption.SETHP].Value / 100);
			minAtk = (int)minAtk;
			maxAtk = (int)maxAtk;
			hp = (int)hp;

			Set(eOption.MinAttackStep, minAtk);
			Set(eOption.MaxAttackStep, maxAtk);
			Set(eOption.MINDAMAGE, (int)(minAtk + bonus));
			Set(eOption.Defenese, def);
			Set(eOption.PHYDEF, def);
			Set(eOption.Hp, hp);
			Set(eOption.MAXHP, hp);
			Set(eOption.PrimaryElement, dic[eOption.ELEMENT].Value);
			Add(eOption.CRIPROB, dic[eOption.CriticalRate].Value);
			Add(eOption.CrushBlow, dic[eOption.CRUSHINGBLOW_RATE_ADD].Value);
			// The recovery set heals its bonus in percent of HP after each turn.
			Add(eOption.HPREGEN, (int)(hp * dic[eOption.SETRecovery].Value / 100));

			DP_DPS = (int)((minAtk + maxAtk) / 2 + bonus);
			DP_DEF = (int)def;
			DP_HP = (int)hp;
		}
	}
}
