// fmCommon's rules: the lord's ability, the battle and its replay, Formula where a rule branches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using fmCommon;
using fmCommon.Battle;

public class RulesTests
{
	// fmStatEx is global: give it these set tiers for the body, then load the real table again.
	static void WithSets(Action body, params fmSetEffect[] tiers)
	{
		fmStatEx.SetData(tiers);
		try
		{
			body();
		}
		finally
		{
			new fmDataTableLoader().Load(Path.Combine(AppContext.BaseDirectory, "Resources/Binary/fmData"));
		}
	}

	static rdOption Opt(eOption kind, float value)
	{
		return new rdOption() { Kind = kind, Value = value };
	}

	static rdItem Item(bool equip, rdOption[] baseOpts, params rdOption[] addOpts)
	{
		rdItem item = new rdItem() { Equip = equip };
		item.BaseOpt.AddRange(baseOpts);
		item.AddOpts.AddRange(addOpts);
		return item;
	}

	static fmReplay Fight(fmAbility ability, int monLv)
	{
		fmReplay replay;
		new fmBattleProcess().Process(new fmBattleLord(ability), new fmDataMonster() { m_nLv = monLv, m_eRareLv = 1 }.ToBattleMon(), out replay);
		return replay;
	}

	[Fact]
	public void Ability_FromStatPointsItemsAndSetTiers()
	{
		WithSets(delegate
		{
			List<rdItem> items = new List<rdItem>()
			{
				Item(true, new[] { Opt(eOption.MINATK, 6), Opt(eOption.MAXATK, 12) },
					Opt(eOption.MAXHP, 50), Opt(eOption.BonusAttack, 4), Opt(eOption.CriticalRate, 7), Opt(eOption.SETHP, 1)),
				Item(true, new[] { Opt(eOption.PHYDEF, 7) }, Opt(eOption.xALLSET, 1), Opt(eOption.MINATK, 2)),
				Item(false, new[] { Opt(eOption.MINATK, 100) }, Opt(eOption.MAXHP, 1000), Opt(eOption.SETHP, 1)),
			};
			fmAbility ab = new fmAbility(10, new rdStat() { Atk = 3, Def = 4, Hp = 5 }, items);
			Dictionary<eOption, fmOption> dic;
			Assert.True(ab.TryGetRefDic(out dic));
			// atk 5..10 + 2/level + 2/point + items = 39..48, +4; def 1/level + 2/point + 7;
			// HP (100 + 20/level + 20/point + 50) x 110% (SETHP tier of 2 pieces, xALLSET counts)
			Assert.Equal(47, ab.DP_DPS);
			Assert.Equal(25, ab.DP_DEF);
			Assert.Equal(495, ab.DP_HP);
			Assert.Equal(10, ab.SETHP);
			Assert.Equal(0, ab.SETAttack);
			Assert.Equal(7, dic[eOption.CRIPROB].Value);

			ab.ResetBaseStat(new rdStat());
			Assert.Equal(new[] { 41, 17, 385 }, new[] { ab.DP_DPS, ab.DP_DEF, ab.DP_HP });
		},
		new fmSetEffect() { SetKind = eOption.SETHP, SetCnt = 2, AddOpt = eOption.SETHP, Value = 10 },
		new fmSetEffect() { SetKind = eOption.SETHP, SetCnt = 3, AddOpt = eOption.SETHP, Value = 50 },
		new fmSetEffect() { SetKind = eOption.SETAttack, SetCnt = 2, AddOpt = eOption.SETAttack, Value = 100 });
	}

	// Replays the actions from the start HPs in their order: nothing happens after a side falls,
	// healing stops at full HP, a frozen or stunned side loses its next attack, and the result
	// follows the HPs reached (a fight still open after MaxTurn is lost).
	static void AssertReplayAddsUp(fmReplay replay)
	{
		int[] hp = { replay.MyStartHp, replay.OtherStartHp };
		bool[] skip = new bool[2];
		foreach (fmReplayNode n in replay.Nodes)
		{
			List<fmActNode>[] lists = { n.MyPreNodes, n.OtherPreNodes, n.MyInNodes, n.OtherInNodes, n.MyPostNodes, n.OtherPostNodes };
			for (int i = 0; i < lists.Length; ++i)
			{
				int side = i % 2;
				if (i / 2 == 1 && skip[side])
				{
					Assert.Empty(lists[i]);
					skip[side] = false;
				}
				foreach (fmActNode a in lists[i])
				{
					Assert.True(hp[0] > 0 && hp[1] > 0, "an action after a side fell");
					if (a.ActType == eActType.HEALING)
						hp[side] += a.Value;
					else
						hp[1 - side] -= a.Value;
					Assert.True(hp[0] <= replay.MyStartHp && hp[1] <= replay.OtherStartHp, "healed above full HP");
					if (a.ActType == eActType.FREEZE || a.ActType == eActType.EXTERMINATION)
						skip[1 - side] = true;
				}
			}
		}
		Assert.Equal(hp[1] <= 0, replay.Result == eBattleResult.WIN);
		if (hp[0] > 0 && hp[1] > 0)
			Assert.Equal(fmBattleProcess.MaxTurn, replay.Nodes.Count);
	}

	// Lords with regen, a 10% thorn set and a stun chance: strong or stunning wins, weak falls, slow loses.
	[Theory]
	[InlineData(50, 50, 0, 0, 10, eBattleResult.WIN)]
	[InlineData(10, 0, 0, 100, 10, eBattleResult.WIN)]
	[InlineData(1, 0, 0, 0, 10, eBattleResult.LOSE)]
	[InlineData(1, 0, 10000, 0, 100, eBattleResult.LOSE)]
	public void Battle_ResultFollowsTheReplayedHps(int level, int atk, int hp, int stun, int monLv, eBattleResult expected)
	{
		WithSets(delegate
		{
			fmAbility ab = new fmAbility(level, new rdStat() { Atk = atk, Hp = hp },
				new List<rdItem>() { Item(true, new rdOption[0], Opt(eOption.HPREGEN, 5), Opt(eOption.SETThorn, 1), Opt(eOption.FullPowerS, stun)) });
			fmReplay replay = Fight(ab, monLv);
			Assert.Equal(ab.DP_HP, replay.MyStartHp);
			Assert.Equal(new fmDataMonster() { m_nLv = monLv, m_eRareLv = 1 }.ToBattleMon().MaxHp, replay.OtherStartHp);
			AssertReplayAddsUp(replay);
			Assert.Equal(expected, replay.Result);
		},
		new fmSetEffect() { SetKind = eOption.SETThorn, SetCnt = 1, AddOpt = eOption.SETThorn, Value = 10 });
	}

	// Each act type appears with the option that causes it (at 100%), not without; the replay adds up.
	[Theory]
	[InlineData(eActType.ATTACK, eOption.CriticalRate, 100f)]
	[InlineData(eActType.EXTRA_ATTACK, eOption.ExtraChance, 100f)]
	[InlineData(eActType.POTENTIALLY, eOption.CRUSHINGBLOW_RATE_ADD, 20f)]
	[InlineData(eActType.EXTERMINATION, eOption.FullPowerS, 100f)]
	[InlineData(eActType.HEALING, eOption.HPREGEN, 5f)]
	[InlineData(eActType.POISON, eOption.SETPoison, 1f)]
	[InlineData(eActType.BURN, eOption.SETBurn, 1f)]
	[InlineData(eActType.FREEZE, eOption.SETFreeze, 1f)]
	[InlineData(eActType.THORN, eOption.SETThorn, 1f)]
	public void EachActTypeComesFromItsOption(eActType act, eOption opt, float value)
	{
		bool cri = opt == eOption.CriticalRate;
		WithSets(delegate
		{
			foreach (bool has in new[] { true, false })
			{
				List<rdItem> items = new List<rdItem>() { Item(true, new rdOption[0], has ? new[] { Opt(opt, value) } : new rdOption[0]) };
				fmReplay replay = Fight(new fmAbility(5, new rdStat(), items), 10);
				AssertReplayAddsUp(replay);
				bool found = replay.Nodes.SelectMany(n => n.MyPreNodes.Concat(n.MyInNodes).Concat(n.MyPostNodes))
					.Any(a => a.ActType == act && a.IsCri == cri);
				Assert.Equal(has, found);
			}
		},
		new fmSetEffect() { SetKind = opt, SetCnt = 1, AddOpt = opt, Value = 100 });
	}

	// 10 rubies + 5 per ten levels, x2 ancient, x3 mythic.
	[Theory]
	[InlineData(9, eBeyond.NONE, 10)]
	[InlineData(25, eBeyond.ANCIENT, 40)]
	[InlineData(30, eBeyond.MYTHIC, 75)]
	public void RemeltRuby_ByLevelAndTier(int lv, eBeyond beyond, int ruby)
	{
		Assert.Equal(ruby, Formula.theFormula.RemeltRuby(lv, beyond));
	}

	[Fact]
	public void OptionRanges_MinNotAboveMax_GrowWithLevel()
	{
		Formula.OptRangeDisplayer d = Formula.theOptRangeDisplayer;
		Formula.eMinMax min = Formula.eMinMax.MIN, max = Formula.eMinMax.MAX;
		foreach (eOption opt in new[] { eOption.MINATK, eOption.MAXHP, eOption.PHYDEF, eOption.CriticalRate })
		{
			foreach (bool beyond in new[] { false, true })
			{
				for (int lv = 1; lv <= 91; lv += 10)
				{
					Assert.True(d.GetValue(lv, opt, min, beyond) <= d.GetValue(lv, opt, max, beyond));
					Assert.True(d.GetBaseValue(lv, opt, min, beyond) <= d.GetBaseValue(lv, opt, max, beyond));
					Assert.True(d.GetValue(lv + 10, opt, min, beyond) >= d.GetValue(lv, opt, min, beyond));
					// an item's rolled base attack minimum never exceeds its rolled maximum
					Assert.True(d.GetBaseValue(lv, eOption.MAXATK, min, beyond) >= d.GetBaseValue(lv, eOption.MINATK, max, beyond));
				}
			}
		}
		Assert.True(d.GetValue(60, eOption.MINATK, min, false) > d.GetValue(1, eOption.MINATK, min, false));
	}
}
