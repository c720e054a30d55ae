using System.Collections.Generic;

namespace fmCommon
{
	public class rdLordInfo
	{
		public string Name;
		public int Lv;
		public long Exp;
		public long Gold;
		public int Ruby;
		public int Stone;
		public int DTombCnt;
		public int SCKey;
		public int Floor;
		public bool Payment;
	}

	public class rdStat
	{
		public int Atk;
		public int Def;
		public int Hp;
		public int Point;
	}

	public class rdOption
	{
		public eOption Kind;
		public float Value;
		public bool Remelt;
		public int Index;

		/// <summary>
		/// The grade is the high byte of the kind.
		/// </summary>
		public eOptGrade Grade { get { return (eOptGrade)((int)Kind >> 8); } }
	}

	public class rdItem
	{
		public int Code;
		public int Slot;
		public int Lv;
		public eGrade Grade;
		public eParts Parts;
		public eBeyond Beyond;
		public bool Equip;
		public List<rdOption> BaseOpt = new List<rdOption>();
		public List<rdOption> AddOpts = new List<rdOption>();
	}

	public class rdMission
	{
		public int Code;
		public eMission Type;
		public int Condition;
		public bool Complete;
	}

	public class rdMissionBase
	{
		/// <summary>Seconds until the mission list is refreshed.</summary>
		public int RemainSec;
		public int RefreshCnt;
	}

	public class rdMap
	{
		public int Code;
		public bool Open;
	}

	public class rdInDun
	{
		public int Code;
		public int CurPlace;
		public int Forge;
		public int Shortcut;
		public int Killed;
	}

	public class rdMail
	{
		public string Name;
		public eBattleResult Result;
		public int Point;
	}

	public class fmRanker
	{
		public int Rank;
		public string Name;
		public int Floor;
	}

	public class fmWorld
	{
		public string m_strIP;
	}

	public class fmOpInfo
	{
		public eFinance Finance;
		public int Amount;
	}

	public class fmDiscovery
	{
		public bool Pvp;
		public int MonCode;
	}

	public class fmDiscoveryRs
	{
		public int Exp;
		public int Gold;
		public int Ruby;
		public int Stone;
		public int SCKey;
		public bool IsLevelUp;
	}

	public class fmGameConst
	{
		public int MazeEnterLv;
		public int DTombEnterLv;
		public int MaxHaveItemCnt;
		public string ChatSvrIp;
		public int ChatSvrPort;

		public fmGameConst Clone()
		{
			return (fmGameConst)MemberwiseClone();
		}
	}

	/// <summary>
	/// One bonus tier of a set: with SetCnt or more pieces of SetKind worn, AddOpt gains Value.
	/// </summary>
	public class fmSetEffect : fmData
	{
		public eOption SetKind;
		public int SetCnt;
		public eOption AddOpt;
		public float Value;
	}

	/// <summary>
	/// The set bonus tiers of each set kind, filled from the data table when it is loaded.
	/// </summary>
	public static class fmStatEx
	{
		static Dictionary<eOption, List<fmSetEffect>> sets = new Dictionary<eOption, List<fmSetEffect>>();

		public static void SetData(IEnumerable<fmSetEffect> effects)
		{
			sets.Clear();
			foreach (fmSetEffect e in effects)
			{
				if (!sets.ContainsKey(e.SetKind))
					sets[e.SetKind] = new List<fmSetEffect>();
				sets[e.SetKind].Add(e);
			}
		}

		public static bool TryGetRefList(eOption setKind, out List<fmSetEffect> list)
		{
			return sets.TryGetValue(setKind, out list);
		}
	}
}
