// Stand-in for the game's servers (see Server.cs): the state kept in memory per account and lord,
// and the rules the handlers share (new lords, new items, rewards, level-ups, payments).
using System;
using System.Collections.Generic;
using fmCommon;
using fmCommon.Battle;

namespace GameServer
{
    public class Account
    {
        public string Key;
        public string Token;
        public Lord Lord;
    }

    /// <summary>
    /// A search waiting for its clear request, under its clear code.
    /// </summary>
    public class Search
    {
        public int Code;
        public eBattleKind Kind;
        public int Area;
        public int Place;
        public eLevel Level;
        public List<fmDiscovery> List = new List<fmDiscovery>();
        public Lord Rival;
    }

    public class Lord
    {
        public rdLordInfo Info;
        public rdStat Stat;
        public List<rdItem> Items = new List<rdItem>();
        public List<rdMap> Maps = new List<rdMap>();
        public List<rdMission> Missions = new List<rdMission>();
        public List<rdInDun> InDuns = new List<rdInDun>();
        public List<rdMail> Mails = new List<rdMail>();
        public int RefreshCnt;
        public DateTime MissionReset;
        public int Points;
        public eLevel ExploreLevel;
        public int NextSlot = 1;
        public Search Search;
        public string IabToken;
        public int IabCode;
        internal Server.Conn Conn;
    }

    public partial class Server
    {
        static readonly int[] StartItems = { 1100, 1200, 1101, 1201, 1102, 1202, 1104 };
        static readonly eOption[] AddPool = { eOption.BonusAttack, eOption.BonusAttackRate, eOption.PHYDEF, eOption.MAXHP, eOption.HPREGEN, eOption.CRIPROB, eOption.ExtraChance, eOption.CRUSHINGBLOW_RATE_ADD };
        static readonly eOption[] EpicPool = { eOption.FullPowerS, eOption.BackTriple };
        static readonly eOption[] AncientPool = { eOption.AncientCA, eOption.AncientWA, eOption.AncientCD, eOption.AncientWD };

        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Lord> lords = new List<Lord>();

        /// <summary>
        /// The lord of that name, or null. Tests may read and change its state.
        /// </summary>
        public Lord FindLord(string name)
        {
            lock (sync)
                return lords.Find(r => r.Info.Name == name);
        }

        Lord NewLord(string name)
        {
            Lord l = new Lord();
            l.Info = new rdLordInfo() { Name = name, Lv = 1, Gold = 1000000, Ruby = 500, Stone = 1000, DTombCnt = 3, SCKey = 3 };
            l.Stat = new rdStat() { Point = 5 };
            foreach (int code in StartItems)
            {
                fmDataItem row = Table.Find<fmDataItem>(code);
                AddItem(l, NewItem(row, row.m_eGrade));
            }
            l.Items[0].Equip = true;
            l.Items[1].Equip = true;

            // every explore area and dungeon; open only where a chain starts (no row leads to it)
            List<int> next = new List<int>();
            foreach (fmDataExplore row in Table.Find<fmDataExplore>(eFmDataType.DATA_EXPLORE).Values)
                next.Add(row.m_nNextCode);
            foreach (fmDataExplore row in Table.Find<fmDataExplore>(eFmDataType.DATA_EXPLORE).Values)
                l.Maps.Add(new rdMap() { Code = row.m_nLinkCode, Open = !next.Contains(row.m_nLinkCode) });

            foreach (fmDataInDun row in Table.Find<fmDataInDun>(eFmDataType.InDungeon).Values)
            {
                if (!l.InDuns.Exists(r => r.Code == row.m_nInDunCode))
                    l.InDuns.Add(new rdInDun() { Code = row.m_nInDunCode });
            }

            // Floor is the next floor to clear: the first one
            int first = int.MaxValue;
            foreach (int floor in Table.Find<fmDataMaze>(eFmDataType.MAZE).Keys)
                first = Math.Min(first, floor);
            l.Info.Floor = first;
            return l;
        }

        /// <summary>
        /// The daily missions, renewed (with 3 free refreshes) once the day is over.
        /// </summary>
        rdMissionBase MissionBase(Lord l)
        {
            if (DateTime.Now >= l.MissionReset)
            {
                NewMissions(l);
                l.RefreshCnt = 3;
                l.MissionReset = DateTime.Now.AddDays(1);
            }
            return new rdMissionBase() { RemainSec = (int)Math.Ceiling((l.MissionReset - DateTime.Now).TotalSeconds), RefreshCnt = l.RefreshCnt };
        }

        void NewMissions(Lord l)
        {
            l.Missions = new List<rdMission>();
            foreach (fmDataMission m in Table.Find<fmDataMission>(eFmDataType.Mission).Values)
                l.Missions.Add(new rdMission() { Code = m.Code, Type = m.m_eType });
        }

        T Pick<T>(IList<T> list)
        {
            return list[rnd.Next(list.Count)];
        }

        /// <summary>
        /// An item of the table row: its base options, one added option per grade step (up to 4,
        /// an epic one first from Epic on) rolled in its range, and the row's set option.
        /// </summary>
        rdItem NewItem(fmDataItem row, eGrade grade)
        {
            rdItem it = new rdItem() { Code = row.Code, Lv = row.m_nLv, Grade = grade, Parts = row.m_eParts, Beyond = row.m_eBeyond };
            for (int i = 0; i < row.m_nArrOptions.Length; i++)
                it.BaseOpt.Add(new rdOption() { Kind = (eOption)row.m_nArrOptions[i], Value = row.m_fArrValues[i] });

            List<eOption> kinds = new List<eOption>();
            if (grade >= eGrade.Epic)
                kinds.Add(Pick(EpicPool));
            while (kinds.Count < Math.Min((int)grade, 4))
            {
                eOption k = Pick(AddPool);
                if (!kinds.Contains(k))
                    kinds.Add(k);
            }
            foreach (eOption k in kinds)
                AddOpt(it, k, Roll(it, k));
            if (row.m_eSetKind != eOption.NONE)
                AddOpt(it, row.m_eSetKind, 1);
            return it;
        }

        static void AddOpt(rdItem it, eOption kind, float value)
        {
            it.AddOpts.Add(new rdOption() { Kind = kind, Value = value, Index = it.AddOpts.Count + 1 });
        }

        /// <summary>
        /// An added option's value, in the range the client shows for it.
        /// </summary>
        float Roll(rdItem it, eOption kind)
        {
            bool beyond = it.Beyond >= eBeyond.ANCIENT;
            int min = (int)Formula.theOptRangeDisplayer.GetValue(it.Lv, kind, Formula.eMinMax.MIN, beyond);
            int max = (int)Formula.theOptRangeDisplayer.GetValue(it.Lv, kind, Formula.eMinMax.MAX, beyond);
            return rnd.Next(min, max + 1);
        }

        void AddItem(Lord l, rdItem it)
        {
            it.Slot = l.NextSlot++;
            it.Equip = false;
            l.Items.Add(it);
        }

        /// <summary>
        /// A drop for a fight at that level: an ordinary row of the last two item tiers reached.
        /// </summary>
        fmDataItem DropRow(int lv)
        {
            List<fmDataItem> rows = new List<fmDataItem>();
            foreach (fmDataItem row in Table.Find<fmDataItem>(eFmDataType.Item).Values)
            {
                if (row.m_eBeyond == eBeyond.NONE && row.m_nLv <= Math.Max(lv, 1) && row.m_nLv > lv - 10)
                    rows.Add(row);
            }
            if (rows.Count == 0)
            {
                foreach (fmDataItem row in Table.Find<fmDataItem>(eFmDataType.Item).Values)
                {
                    if (row.m_eBeyond == eBeyond.NONE && (rows.Count == 0 || row.m_nLv < rows[0].m_nLv))
                        rows = new List<fmDataItem>() { row };
                }
            }
            return Pick(rows);
        }

        /// <summary>
        /// Adds EXP and raises the level while the table's need is met (3 stat points a level).
        /// </summary>
        bool AddExp(Lord l, long exp)
        {
            l.Info.Exp += exp;
            bool up = false;
            fmDataExp need = Table.Find<fmDataExp>(l.Info.Lv);
            while (need != null && Table.Find<fmDataExp>(l.Info.Lv + 1) != null && l.Info.Exp >= need.m_biNeedExp)
            {
                l.Info.Exp -= need.m_biNeedExp;
                l.Info.Lv++;
                l.Stat.Point += 3;
                up = true;
                need = Table.Find<fmDataExp>(l.Info.Lv);
            }
            return up;
        }

        /// <summary>
        /// Takes the costs if all are there (SUCCESS); otherwise takes nothing and answers the
        /// first one short.
        /// </summary>
        static eErrorCode Charge(Lord l, long gold, int ruby, int stone)
        {
            if (l.Info.Gold < gold)
                return eErrorCode.GOLD_NOT_ENOUGH;
            if (l.Info.Ruby < ruby)
                return eErrorCode.RUBY_NOT_ENOUGH;
            if (l.Info.Stone < stone)
                return eErrorCode.STONE_NOT_ENOUGH;
            l.Info.Gold -= gold;
            l.Info.Ruby -= ruby;
            l.Info.Stone -= stone;
            return eErrorCode.SUCCESS;
        }

        /// <summary>
        /// Pays a price in a currency (_E is the maze points); SUCCESS, or why it cannot.
        /// </summary>
        static eErrorCode Pay(Lord l, eFinance finance, int amount)
        {
            switch (finance)
            {
                case eFinance.gold: return Charge(l, amount, 0, 0);
                case eFinance.ruby: return Charge(l, 0, amount, 0);
                case eFinance._E:
                    if (l.Points < amount)
                        return eErrorCode.POINT_NOT_ENOUGH;
                    l.Points -= amount;
                    return eErrorCode.SUCCESS;
            }
            return Refused;
        }

        static bool Credit(Lord l, eFinance finance, int amount)
        {
            switch (finance)
            {
                case eFinance.gold: l.Info.Gold += amount; return true;
                case eFinance.ruby: l.Info.Ruby += amount; return true;
                case eFinance.magicStone: l.Info.Stone += amount; return true;
                case eFinance._E: l.Points += amount; return true;
            }
            return false;
        }

        /// <summary>
        /// Grants a mission or shop reward other than an item; true on a level-up.
        /// </summary>
        bool Give(Lord l, eReward reward, int value)
        {
            switch (reward)
            {
                case eReward.GOLD: l.Info.Gold += value; break;
                case eReward.RUBY: l.Info.Ruby += value; break;
                case eReward.magicStone: l.Info.Stone += value; break;
                case eReward.secretStoneKey: l.Info.SCKey += value; break;
                case eReward.Exp: return AddExp(l, value);
                case eReward.LEVELPER: return AddExp(l, Table.Find<fmDataExp>(l.Info.Lv).m_biNeedExp * value / 100);
            }
            return false;
        }

        fmAbility Ability(Lord l)
        {
            return new fmAbility(l.Info.Lv, l.Stat, l.Items);
        }

        /// <summary>
        /// What a won battle pays: each monster's EXP and gold by its level and rarity (goblins and
        /// dragons at the lord's level), stones by level, a 30% drop chance per fight; dragons pay more and find more by
        /// difficulty; a dungeon boss gives a secret key. Worn set bonuses add EXP %, stones and
        /// drop chance. The payment is applied and the new items are added (and broadcast).
        /// </summary>
        fmDiscoveryRs Reward(Lord l, Search b, List<rdItem> items)
        {
            fmAbility ab = Ability(l);
            fmDiscoveryRs rs = new fmDiscoveryRs();
            int mult = b.Kind == eBattleKind.Lair ? 1 + (int)b.Level : 1;
            int find = 30 + ab.SETFindMagicItemRate + (b.Kind == eBattleKind.Lair ? 50 + 200 * (int)b.Level : 0);
            foreach (fmDiscovery d in b.List)
            {
                if (d.Pvp)
                    continue;
                fmDataMonster m = Table.Find<fmDataMonster>(d.MonCode);
                int tableLv = Math.Max(1, m.m_nLv);
                int lv = b.Kind == eBattleKind.Lair || (b.Kind == eBattleKind.Dungeon && m.Code > 20000) ? l.Info.Lv : tableLv;
                rs.Exp += 20 * lv * m.m_eRareLv * mult;
                rs.Gold += 30 * lv * m.m_eRareLv * mult;
                rs.Stone += 1 + lv / 5;
                if (rnd.Next(100) < find)
                {
                    fmDataItem row = DropRow(lv);
                    items.Add(NewItem(row, row.m_eGrade));
                }
            }
            rs.Exp = rs.Exp * (100 + ab.SETExpRate) / 100;
            rs.Stone += ab.SETExtraStone;
            if (b.Kind == eBattleKind.Lair)
                rs.Ruby = 1 + (int)b.Level;
            if (b.Kind == eBattleKind.Dungeon && InDunRow(b.Area, b.Place).m_nBoss > 0)
                rs.SCKey = 1;

            l.Info.Gold += rs.Gold;
            l.Info.Ruby += rs.Ruby;
            l.Info.Stone += rs.Stone;
            l.Info.SCKey += rs.SCKey;
            rs.IsLevelUp = AddExp(l, rs.Exp);
            foreach (rdItem it in items)
            {
                AddItem(l, it);
                Broadcast(l, it);
            }
            return rs;
        }

        fmDataInDun InDunRow(int dungeon, int place)
        {
            foreach (fmDataInDun row in Table.Find<fmDataInDun>(eFmDataType.InDungeon).Values)
            {
                if (row.m_nInDunCode == dungeon && row.m_nPlace == place)
                    return row;
            }
            return null;
        }

        fmDataExplore ExploreRow(int linkCode)
        {
            foreach (fmDataExplore row in Table.Find<fmDataExplore>(eFmDataType.DATA_EXPLORE).Values)
            {
                if (row.m_nLinkCode == linkCode)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// What a clear of that area or dungeon opens: the next map (true if it was closed), or at
        /// the end of the chain the next explore level, told to the lord.
        /// </summary>
        bool OpenNext(Lord l, int linkCode)
        {
            int next = ExploreRow(linkCode).m_nNextCode;
            if (next == 0)
            {
                if (l.ExploreLevel < eLevel.Master)
                {
                    l.ExploreLevel++;
                    Push(l.Conn, new PT_CG_Explore_NextLevel_NT() { Level = l.ExploreLevel });
                }
                return false;
            }
            rdMap map = l.Maps.Find(r => r.Code == next);
            if (map == null || map.Open)
                return false;
            map.Open = true;
            return true;
        }

        bool IsOpen(Lord l, int code)
        {
            return l.Maps.Exists(r => r.Code == code && r.Open);
        }
    }
}
