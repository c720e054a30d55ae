namespace fmCommon
{
	/// <summary>
	/// The game's costs and rates, shared by the client (what it shows) and the server (what it
	/// charges and rolls).
	/// </summary>
	public class Formula
	{
		public enum eMinMax
		{
			MIN,
			MAX,
		}

		public static readonly Formula theFormula = new Formula();
		public static readonly OptRangeDisplayer theOptRangeDisplayer = new OptRangeDisplayer();

		/// <summary>
		/// Percent per point of a crushing-blow option: 2 points give a 10% chance.
		/// </summary>
		public int CrushingBlowRate { get { return 5; } }

		public int RefreshDTombRuby { get { return 20; } }
		public int RefreshMissionRuby { get { return 10; } }

		/// <summary>
		/// Dungeons 1001, 1002, ... cost more to reset the deeper they are.
		/// </summary>
		public int RefreshInDunGold(int dunCode)
		{
			return 5000 * (dunCode - 1000);
		}

		public int RefreshInDunRuby(int dunCode)
		{
			return 10 * (dunCode - 1000);
		}

		public int NeedGoldToCombine { get { return 1000; } }
		public int NeedStoneToCombine { get { return 10; } }

		/// <summary>
		/// Success chance in percent of combining two items of the grade.
		/// </summary>
		public int RateCombineNormal { get { return 60; } }
		public int RateCombineMagic { get { return 40; } }
		public int RateCombineRare { get { return 20; } }
		public int RateCombineEpic { get { return 10; } }

		public int NeedGoldUpToAncient { get { return 100000; } }
		public int NeedStoneUpToAncient { get { return 100; } }
		public int NeedGoldToCreateMythic { get { return 300000; } }
		public int NeedStoneToCreateMythic { get { return 300; } }

		/// <summary>
		/// 10 rubies plus 5 per ten item levels, doubled for ancient and tripled for mythic items.
		/// Example: a level 25 ancient item costs (10 + 10) * 2 = 40.
		/// </summary>
		public int RemeltRuby(int lv, eBeyond beyond)
		{
			return (10 + lv / 10 * 5) * (1 + (int)beyond);
		}

		public int NeedStoneToRemoveRemelt { get { return 50; } }

		/// <summary>
		/// The range an option rolls within on an item of a level. Levels grow the range by one step
		/// every ten levels; percentages (names with "Rate", as the item text shows them) do not grow
		/// with level; ancient and better items (isBeyond) roll twice as high.
		/// </summary>
		public class OptRangeDisplayer
		{
			/// <summary>
			/// Added options: from one step to three steps.
			/// </summary>
			public float GetValue(int lv, eOption opt, eMinMax mm, bool isBeyond)
			{
				int v = Step(lv, opt, isBeyond) * Unit(opt);
				return mm == eMinMax.MIN ? v : v * 3;
			}

			/// <summary>
			/// Base options: from four steps more than an added option, up to twice that. MAXATK is
			/// worth twice MINATK, so a rolled maximum is never below a rolled minimum.
			/// </summary>
			public float GetBaseValue(int lv, eOption opt, eMinMax mm, bool isBeyond)
			{
				int v = (Step(lv, opt, isBeyond) + 4) * Unit(opt);
				return mm == eMinMax.MIN ? v : v * 2;
			}

			static int Step(int lv, eOption opt, bool isBeyond)
			{
				int step = opt.ToString().Contains("Rate") ? 1 : 1 + lv / 10;
				return isBeyond ? step * 2 : step;
			}

			static int Unit(eOption opt)
			{
				switch (opt)
				{
					case eOption.MAXHP:
					case eOption.Hp:
						return 10;
					case eOption.MAXATK:
						return 4;
					case eOption.MINATK:
					case eOption.BonusAttack:
					case eOption.PHYDEF:
					case eOption.Defenese:
						return 2;
				}
				return 1;
			}
		}
	}
}
