using System;
using System.Collections.Generic;
using fmCommon.Battle.Base;

namespace fmCommon.Battle
{
	/// <summary>
	/// One action. Healing restores the side whose list holds it; everything else damages the
	/// other side.
	/// </summary>
	public class fmActNode
	{
		public eActType ActType;
		public int Value;
		public bool IsCri;
	}

	/// <summary>
	/// One turn. Each list belongs to the side that causes its actions, and they happen in the
	/// order my pre, other pre, my in, other in, my post, other post.
	/// </summary>
	public class fmReplayNode
	{
		public List<fmActNode> MyPreNodes = new List<fmActNode>();
		public List<fmActNode> OtherPreNodes = new List<fmActNode>();
		public List<fmActNode> MyInNodes = new List<fmActNode>();
		public List<fmActNode> OtherInNodes = new List<fmActNode>();
		public List<fmActNode> MyPostNodes = new List<fmActNode>();
		public List<fmActNode> OtherPostNodes = new List<fmActNode>();
	}

	/// <summary>
	/// A whole fight. Each side starts at full HP; replaying the actions from the start HPs brings
	/// the loser to zero or below, and WIN means the other side fell.
	/// </summary>
	public class fmReplay
	{
		public int MyStartHp;
		public int OtherStartHp;
		public List<fmReplayNode> Nodes = new List<fmReplayNode>();
		public eBattleResult Result;
	}

	public interface IBattleProcess
	{
		void Process(fmBattleUnit my, fmBattleUnit other, out fmReplay replay);
	}

	/// <summary>
	/// Fights turn by turn until one side falls. If the other side still stands after MaxTurn
	/// turns, the fight is lost.
	/// </summary>
	public class fmBattleProcess : IBattleProcess
	{
		public const int MaxTurn = 30;

		class Side
		{
			public fmBattleUnit Unit;
			public int Hp;
			/// <summary>Damage taken in the current turn.</summary>
			public int Taken;
			/// <summary>Stunned or frozen: the next attack is lost.</summary>
			public bool Skip;

			public Side(fmBattleUnit unit)
			{
				Unit = unit;
				Hp = unit.MaxHp;
			}
		}

		Random rnd = new Random();
		Side me;
		Side you;

		public void Process(fmBattleUnit my, fmBattleUnit other, out fmReplay replay)
		{
			me = new Side(my);
			you = new Side(other);
			replay = new fmReplay();
			replay.MyStartHp = me.Hp;
			replay.OtherStartHp = you.Hp;

			for (int turn = 0; turn < MaxTurn && !Over(); ++turn)
			{
				fmReplayNode node = new fmReplayNode();
				replay.Nodes.Add(node);
				me.Taken = you.Taken = 0;

				Pre(me, you, node.MyPreNodes);
				Pre(you, me, node.OtherPreNodes);
				In(me, you, node.MyInNodes);
				In(you, me, node.OtherInNodes);
				Post(me, you, node.MyPostNodes);
				Post(you, me, node.OtherPostNodes);
			}

			replay.Result = you.Hp <= 0 ? eBattleResult.WIN : eBattleResult.LOSE;
		}

		bool Over()
		{
			return me.Hp <= 0 || you.Hp <= 0;
		}

		bool Roll(int rate)
		{
			return rnd.Next(100) < rate;
		}

		/// <summary>
		/// Attack rolled in the attacker's range, cut by defence: 100 defence halves it.
		/// </summary>
		int Hit(Side a, Side d)
		{
			int atk = rnd.Next(a.Unit.MinAtk, a.Unit.MaxAtk + 1);
			return Math.Max(1, atk * 100 / (100 + d.Unit.Def));
		}

		int Part(int value, int percent)
		{
			return Math.Max(1, value * percent / 100);
		}

		/// <summary>
		/// Adds the action and applies it, unless the fight is already over.
		/// </summary>
		bool Act(List<fmActNode> list, eActType type, Side a, Side d, int value, bool cri)
		{
			if (Over())
				return false;
			list.Add(new fmActNode() { ActType = type, Value = value, IsCri = cri });
			if (type == eActType.HEALING)
			{
				a.Hp += value;
			}
			else
			{
				d.Hp -= value;
				d.Taken += value;
			}
			return true;
		}

		void Pre(Side a, Side d, List<fmActNode> list)
		{
			if (a.Unit.Poison > 0)
				Act(list, eActType.POISON, a, d, Part(d.Unit.MaxHp, a.Unit.Poison), false);
		}

		void In(Side a, Side d, List<fmActNode> list)
		{
			if (a.Skip)
			{
				a.Skip = false;
				return;
			}

			int dmg = Hit(a, d);
			bool cri = Roll(a.Unit.CriRate);
			if (cri)
				dmg *= 2;
			if (Roll(a.Unit.CrushRate))
				Act(list, eActType.POTENTIALLY, a, d, dmg * 2, cri);
			else
				Act(list, eActType.ATTACK, a, d, dmg, cri);

			if (Roll(a.Unit.ExtraRate))
				Act(list, eActType.EXTRA_ATTACK, a, d, Hit(a, d), false);
			if (a.Unit.Burn > 0)
				Act(list, eActType.BURN, a, d, Part(d.Unit.MaxHp, a.Unit.Burn), false);
			if (Roll(a.Unit.Freeze) && Act(list, eActType.FREEZE, a, d, Hit(a, d), false))
				d.Skip = true;
			if (Roll(a.Unit.StunRate) && Act(list, eActType.EXTERMINATION, a, d, Hit(a, d), false))
				d.Skip = true;
		}

		void Post(Side a, Side d, List<fmActNode> list)
		{
			if (a.Unit.Thorn > 0 && a.Taken > 0)
				Act(list, eActType.THORN, a, d, Part(a.Taken, a.Unit.Thorn), false);
			int heal = Math.Min(a.Unit.Regen, a.Unit.MaxHp - a.Hp);
			if (heal > 0)
				Act(list, eActType.HEALING, a, d, heal, false);
		}
	}
}
