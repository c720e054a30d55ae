using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace fmCommon
{
	/// <summary>
	/// Base of every table row. Code is the row's key in its table.
	/// </summary>
	public class fmData
	{
		public int Code;
	}

	public class fmDataItem : fmData
	{
		public string m_strImage;
		public string m_strNameCode;
		public eParts m_eParts;
		public eBeyond m_eBeyond;
		public eGrade m_eGrade;
		public int m_nLv;
		/// <summary>Base option kinds (eOption values); m_fArrValues holds their values.</summary>
		public int[] m_nArrOptions;
		public float[] m_fArrValues;
		/// <summary>Set kind the item carries as an add option, or NONE.</summary>
		public eOption m_eSetKind;
	}

	public class fmDataMonster : fmData
	{
		public string m_strImage;
		public string m_strNameCode;
		public int m_nLv;
		public eTrait m_eTrait;
		/// <summary>0 normal, 1..3 rarer.</summary>
		public int m_eRareLv;
		public eElement m_eElement;
	}

	public class fmDataMap : fmData
	{
		public string m_strNameCode;
		public int m_nMap;
	}

	public class fmDataExplore : fmData
	{
		public int m_nMapCode;
		public int m_nLinkCode;
		public int m_nNextCode;
		public int m_nEnterLv;
		public float m_xPos;
		public float m_yPos;
		public int[] m_nArrAppearMon;
	}

	public class fmDataMaze : fmData
	{
		public int m_nFloor;
		public int[] m_nArrAppearMon;
	}

	public class fmDataInDun : fmData
	{
		public int m_nInDunCode;
		public int m_nPlace;
		/// <summary>Boss monster code; above 0 marks a boss place.</summary>
		public int m_nBoss;
		/// <summary>Places opened after this one, ended by the first 0.</summary>
		public int[] m_nArrNextPlace;
		public float m_xPos;
		public float m_yPos;
		public int[] m_nArrAppearMon;
	}

	public class fmDataMission : fmData
	{
		public eMission m_eType;
		public int m_nCondition;
		public eReward m_eReward;
		public int m_nValue;
	}

	public class fmDataShop : fmData
	{
		public int m_nCode;
		public eShop m_eShop;
		public eFinance m_eFinance;
		public float m_fNeed;
		public eReward m_eReward;
		public int m_nAmount;
		public int m_nItemCode;
		public eItemGrade m_eAddItemGrade;
		public string m_strCashCode;
		public string m_strName;
	}

	/// <summary>
	/// EXP needed at a lord level; Code is the level.
	/// </summary>
	public class fmDataExp : fmData
	{
		public long m_biNeedExp;
	}

	public class fmDataTable
	{
		Dictionary<eFmDataType, Dictionary<int, fmData>> tables = new Dictionary<eFmDataType, Dictionary<int, fmData>>();

		internal void Add<T>(eFmDataType type, List<T> rows) where T : fmData
		{
			Dictionary<int, fmData> table = new Dictionary<int, fmData>();
			if (rows != null)
			{
				foreach (T row in rows)
					table.Add(row.Code, row);
			}
			tables[type] = table;
		}

		/// <summary>
		/// The row of type T with this code, or null.
		/// </summary>
		public T Find<T>(int code) where T : fmData
		{
			foreach (Dictionary<int, fmData> table in tables.Values)
			{
				fmData row;
				if (table.TryGetValue(code, out row) && row is T)
					return (T)row;
			}
			return null;
		}

		public Dictionary<int, T> Find<T>(eFmDataType type) where T : fmData
		{
			Dictionary<int, T> result = new Dictionary<int, T>();
			foreach (KeyValuePair<int, fmData> kv in Find(type))
				result.Add(kv.Key, (T)kv.Value);
			return result;
		}

		public Dictionary<int, fmData> Find(eFmDataType type)
		{
			Dictionary<int, fmData> table;
			if (!tables.TryGetValue(type, out table))
				table = new Dictionary<int, fmData>();
			return table;
		}
	}

	/// <summary>
	/// Reads the data file: one JSON object holding a list of rows per table, named as eFmDataType.
	/// </summary>
	public class fmDataTableLoader
	{
		class Tables
		{
			public List<fmDataItem> Item;
			public List<fmDataMonster> Monster;
			public List<fmDataMap> Map;
			public List<fmDataMap> DATA_MAP_DUNGEON;
			public List<fmDataExplore> DATA_EXPLORE;
			public List<fmDataMaze> MAZE;
			public List<fmDataInDun> InDungeon;
			public List<fmDataMission> Mission;
			public List<fmDataShop> shop;
			public List<fmDataExp> Exp;
			public List<fmSetEffect> SetEffect;
		}

		public fmDataTable Load(string path)
		{
			Tables t = JsonConvert.DeserializeObject<Tables>(File.ReadAllText(path));
			fmDataTable table = new fmDataTable();
			table.Add(eFmDataType.Item, t.Item);
			table.Add(eFmDataType.Monster, t.Monster);
			table.Add(eFmDataType.Map, t.Map);
			table.Add(eFmDataType.DATA_MAP_DUNGEON, t.DATA_MAP_DUNGEON);
			table.Add(eFmDataType.DATA_EXPLORE, t.DATA_EXPLORE);
			table.Add(eFmDataType.MAZE, t.MAZE);
			table.Add(eFmDataType.InDungeon, t.InDungeon);
			table.Add(eFmDataType.Mission, t.Mission);
			table.Add(eFmDataType.shop, t.shop);
			table.Add(eFmDataType.Exp, t.Exp);
			table.Add(eFmDataType.SetEffect, t.SetEffect);
			fmStatEx.SetData(table.Find<fmSetEffect>(eFmDataType.SetEffect).Values);
			return table;
		}
	}
}
