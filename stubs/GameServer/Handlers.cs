// Stand-in for the game's servers (see Server.cs): one handler per request the game sends. Each answers
// with the response type (request + 1), computed from the request and the lord's stored state;
// Mission_DailyCounting alone gets no answer.
using System;
using System.Collections.Generic;
using fmCommon;
using fmCommon.Battle;

namespace GameServer
{
    public partial class Server
    {
        void Register()
        {
            // auth
            On<PT_CA_Broadcast_GetNotice_RQ>((c, rq) => new PT_CA_Broadcast_GetNotice_RS() { m_strContents = Notice ?? string.Empty });
            On<PT_CA_Auth_Login_RQ>(Login);

            // login chain
            On<PT_CG_Lord_EnterWorld_RQ>(EnterWorld);
            On<PT_CG_Lord_CreateLord_RQ>(CreateLord);
            On<PT_CG_Auth_GetConstant_RQ>((c, rq) => new PT_CG_Auth_GetConstant_RS() { m_gameconst = Const });
            OnLord<PT_CG_Item_GetList_RQ>((l, rq) => new PT_CG_Item_GetList_RS() { m_rdItems = l.Items });

            // items and lord
            OnLord<PT_CG_Item_Equip_RQ>(Equip);
            OnLord<PT_CG_Item_Sell_RQ>(Sell);
            OnLord<PT_CG_Item_UseCombineCube_RQ>(Combine);
            OnLord<PT_CG_Item_Remelt_RQ>(Remelt);
            OnLord<PT_CG_Item_RemoveRemelt_RQ>(RemoveRemelt);
            OnLord<PT_CG_Item_UpToAncient_RQ>(UpToAncient);
            OnLord<PT_CG_Item_CreateMythic_RQ>(CreateMythic);
            OnLord<PT_CG_Lord_SetStat_RQ>(SetStat);
            OnLord<PT_CG_Lord_GetLord_RQ>(GetLord);

            // battles
            OnLord<PT_CG_Explore_Search_RQ>(ExploreSearch);
            OnLord<PT_CG_Explore_Clear_RQ>(ExploreClear);
            OnLord<PT_CG_Maze_Search_RQ>(MazeSearch);
            OnLord<PT_CG_Maze_Pvp_RQ>(MazePvp);
            OnLord<PT_CG_Maze_Clear_RQ>(MazeClear);
            OnLord<PT_CG_InDun_Search_RQ>(InDunSearch);
            OnLord<PT_CG_InDun_Clear_RQ>(InDunClear);
            OnLord<PT_CG_InDun_Refresh_RQ>(InDunRefresh);
            OnLord<PT_CG_InDun_OpenShortcut_RQ>(InDunShortcut);
            OnLord<PT_CG_DragonTomb_Search_RQ>(LairSearch);
            OnLord<PT_CG_DragonTomb_Clear_RQ>(LairClear);
            OnLord<PT_CG_DragonTomb_Refresh_RQ>(LairRefresh);
            // the game never sends it (no dragon-heart battle is started)
            OnLord<PT_CG_DHeart_Clear_RQ>((l, rq) => Fail(rq, Refused));

            // lists, missions, shop
            OnLord<PT_CG_Archive_GetMailList_RQ>(MailList);
            OnLord<PT_CG_Rank_GetList_RQ>(RankList);
            OnLord<PT_CG_Mission_GetDailyList_RQ>((l, rq) => new PT_CG_Mission_GetDailyList_RS() { m_missionBase = MissionBase(l), m_list = l.Missions });
            OnLord<PT_CG_Mission_DailyComplete_RQ>(MissionComplete);
            OnLord<PT_CG_Mission_Refresh_RQ>(MissionRefresh);
            OnLord<PT_CG_Mission_DailyCounting_RQ>(MissionCounting);
            OnLord<PT_CG_Shop_BuyGood_RQ>(BuyGood);
            OnLord<PT_CG_IAB_Prepare_RQ>(IabPrepare);
            OnLord<PT_CG_IAB_Purchase_RQ>(IabPurchase);
            On<PT_CG_IAB_Cancel_RQ>(IabCancel);
        }

        // ---- auth -------------------------------------------------------------------------------

        FmPacket Login(Conn c, PT_CA_Auth_Login_RQ rq)
        {
            if (string.IsNullOrEmpty(rq.m_strUniqueKey))
                return Fail(rq, Refused);
            Account a;
            if (!accounts.TryGetValue(rq.m_strUniqueKey, out a))
            {
                a = new Account() { Key = rq.m_strUniqueKey };
                accounts.Add(a.Key, a);
            }
            a.Token = Guid.NewGuid().ToString("N");
            return new PT_CA_Auth_Login_RS() { m_strToken = a.Token, m_strIP = Host, m_nPort = gamePort };
        }

        // ---- login chain ------------------------------------------------------------------------

        Account ByToken(string token)
        {
            foreach (Account a in accounts.Values)
            {
                if (a.Token != null && a.Token == token)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Ties the connection to the account (so CreateLord needs no second enter), then to its lord.
        /// </summary>
        FmPacket EnterWorld(Conn c, PT_CG_Lord_EnterWorld_RQ rq)
        {
            Account a = ByToken(rq.m_strToken);
            if (a == null)
                return Fail(rq, Refused);
            c.Account = a;
            if (a.Lord == null)
                return Fail(rq, eErrorCode.Lord_NotExist);
            Lord l = a.Lord;
            l.Conn = c;
            return new PT_CG_Lord_EnterWorld_RS() { m_missionBase = MissionBase(l), m_rdLordInfo = l.Info, m_rdStat = l.Stat, m_rdMaps = l.Maps, m_rdMission = l.Missions, m_rdInDuns = l.InDuns };
        }

        FmPacket CreateLord(Conn c, PT_CG_Lord_CreateLord_RQ rq)
        {
            Account a = c.Account != null ? c.Account : ByToken(rq.m_strToken);
            if (a == null || a.Lord != null || string.IsNullOrEmpty(rq.m_strName))
                return Fail(rq, Refused);
            if (FindLord(rq.m_strName) != null)
                return Fail(rq, eErrorCode.Lord_AlreadyExistName);
            Lord l = NewLord(rq.m_strName);
            lords.Add(l);
            a.Lord = l;
            c.Account = a;
            l.Conn = c;
            return new PT_CG_Lord_CreateLord_RS() { m_missionBase = MissionBase(l), m_rdLordInfo = l.Info, m_rdStat = l.Stat, m_rdMaps = l.Maps, m_rdMission = l.Missions, m_rdInDuns = l.InDuns };
        }

        // ---- items and lord ---------------------------------------------------------------------

        static rdItem Item(Lord l, int slot)
        {
            return l.Items.Find(r => r.Slot == slot);
        }

        /// <summary>
        /// Equips the item; the one worn in the same part comes off.
        /// </summary>
        FmPacket Equip(Lord l, PT_CG_Item_Equip_RQ rq)
        {
            rdItem it = Item(l, rq.m_nSlot);
            if (it == null)
                return Fail(rq, Refused);
            foreach (rdItem other in l.Items)
            {
                if (other.Parts == it.Parts)
                    other.Equip = false;
            }
            it.Equip = true;
            return new PT_CG_Item_Equip_RS();
        }

        /// <summary>
        /// Sells the items of the slots for 100 gold per level and grade step; a worn one refuses
        /// the whole request.
        /// </summary>
        FmPacket Sell(Lord l, PT_CG_Item_Sell_RQ rq)
        {
            if (rq.m_slots.Exists(slot => l.Items.Exists(r => r.Slot == slot && r.Equip)))
                return Fail(rq, eErrorCode.ITEM_EQUIPPED);
            foreach (int slot in rq.m_slots)
            {
                rdItem it = Item(l, slot);
                if (it == null)
                    continue;
                l.Items.Remove(it);
                l.Info.Gold += 100 * it.Lv * ((int)it.Grade + 1);
            }
            return new PT_CG_Item_Sell_RS() { m_rdLordInfo = l.Info };
        }

        /// <summary>
        /// Spends both items and the costs; by the base grade's rate, gives an item of the same part
        /// one grade higher.
        /// </summary>
        FmPacket Combine(Lord l, PT_CG_Item_UseCombineCube_RQ rq)
        {
            rdItem a = Item(l, rq.m_nBaseItemSlot);
            rdItem b = Item(l, rq.m_nOtherItemSlot);
            if (a == null || b == null || a == b || a.Equip || b.Equip)
                return Fail(rq, Refused);
            Formula f = Formula.theFormula;
            eErrorCode err = Charge(l, f.NeedGoldToCombine, 0, f.NeedStoneToCombine);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            l.Items.Remove(a);
            l.Items.Remove(b);

            int rate = a.Grade == eGrade.Normal ? f.RateCombineNormal : a.Grade == eGrade.Magic ? f.RateCombineMagic : a.Grade == eGrade.Rare ? f.RateCombineRare : f.RateCombineEpic;
            PT_CG_Item_UseCombineCube_RS rs = new PT_CG_Item_UseCombineCube_RS() { m_rdLordInfo = l.Info, m_isSuccess = rnd.Next(100) < rate };
            if (rs.m_isSuccess)
            {
                fmDataItem row = Table.Find<fmDataItem>(a.Code);
                foreach (fmDataItem r in Table.Find<fmDataItem>(eFmDataType.Item).Values)
                {
                    if (r.m_eParts == a.Parts && r.m_eBeyond == eBeyond.NONE && (int)r.m_eGrade == (int)a.Grade + 1)
                        row = r;
                }
                rs.m_rdItem = NewItem(row, row.m_eGrade);
                AddItem(l, rs.m_rdItem);
                Broadcast(l, rs.m_rdItem);
            }
            return rs;
        }

        /// <summary>
        /// Replaces the option at the index by the chosen one (a random one when none is chosen),
        /// rolled in its range and marked remelted; costs ruby by level and tier.
        /// </summary>
        FmPacket Remelt(Lord l, PT_CG_Item_Remelt_RQ rq)
        {
            rdItem it = Item(l, rq.m_nSlot);
            rdOption opt = it == null ? null : it.AddOpts.Find(r => r.Index == rq.m_nOptIndex);
            if (opt == null || opt.Grade >= eOptGrade.FIXED)
                return Fail(rq, Refused);
            if (it.AddOpts.Exists(r => r.Remelt))
                return Fail(rq, eErrorCode.REMELT_LIMITED);
            eErrorCode err = Charge(l, 0, Formula.theFormula.RemeltRuby(it.Lv, it.Beyond), 0);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            eOption kind = rq.m_selectOpt;
            while (kind == eOption.NONE || (rq.m_selectOpt == eOption.NONE && kind != opt.Kind && it.AddOpts.Exists(r => r.Kind == kind)))
                kind = Pick(AddPool);
            opt.Kind = kind;
            opt.Value = Roll(it, kind);
            opt.Remelt = true;
            return new PT_CG_Item_Remelt_RS() { m_rdItem = it, m_rdLordInfo = l.Info };
        }

        FmPacket RemoveRemelt(Lord l, PT_CG_Item_RemoveRemelt_RQ rq)
        {
            rdItem it = Item(l, rq.m_nSlot);
            if (it == null)
                return Fail(rq, Refused);
            if (!it.AddOpts.Exists(r => r.Remelt))
                return Fail(rq, eErrorCode.REMELT_NOT_LIMITED);
            eErrorCode err = Charge(l, 0, 0, Formula.theFormula.NeedStoneToRemoveRemelt);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            foreach (rdOption opt in it.AddOpts)
                opt.Remelt = false;
            return new PT_CG_Item_RemoveRemelt_RS() { m_rdItem = it, m_rdLordInfo = l.Info };
        }

        /// <summary>
        /// The dungeon's forge (once until the dungeon is reset) makes an item ancient, with an
        /// ancient option.
        /// </summary>
        FmPacket UpToAncient(Lord l, PT_CG_Item_UpToAncient_RQ rq)
        {
            rdItem it = Item(l, rq.m_nSlot);
            rdInDun dun = l.InDuns.Find(r => r.Code == rq.m_nInDunCode);
            if (it == null || dun == null || dun.Forge != 0 || it.Beyond != eBeyond.NONE)
                return Fail(rq, Refused);
            eErrorCode err = Charge(l, Formula.theFormula.NeedGoldUpToAncient, 0, Formula.theFormula.NeedStoneUpToAncient);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            it.Beyond = eBeyond.ANCIENT;
            eOption kind = Pick(AncientPool);
            AddOpt(it, kind, Roll(it, kind));
            dun.Forge = 1;
            Broadcast(l, it);
            return new PT_CG_Item_UpToAncient_RS() { m_rdItem = it, m_rdLordInfo = l.Info };
        }

        /// <summary>
        /// Makes an ancient item mythic: a weapon takes the chosen element, another part the chosen
        /// base option (rolled in its base range, kept if higher).
        /// </summary>
        FmPacket CreateMythic(Lord l, PT_CG_Item_CreateMythic_RQ rq)
        {
            rdItem it = Item(l, rq.m_nItemSlot);
            rdInDun dun = l.InDuns.Find(r => r.Code == rq.m_nInDunCode);
            bool weapon = it != null && it.Parts == eParts.WEAPON;
            if (it == null || dun == null || dun.Forge != 0 || it.Beyond != eBeyond.ANCIENT || (!weapon && rq.m_selectOpt == eOption.NONE))
                return Fail(rq, Refused);
            eErrorCode err = Charge(l, Formula.theFormula.NeedGoldToCreateMythic, 0, Formula.theFormula.NeedStoneToCreateMythic);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            it.Beyond = eBeyond.MYTHIC;
            eOption kind = weapon ? eOption.ELEMENT : rq.m_selectOpt;
            rdOption opt = it.BaseOpt.Find(r => r.Kind == kind);
            if (opt == null)
            {
                opt = new rdOption() { Kind = kind };
                it.BaseOpt.Add(opt);
            }
            if (weapon)
            {
                opt.Value = (float)rq.m_element;
            }
            else
            {
                int min = (int)Formula.theOptRangeDisplayer.GetBaseValue(it.Lv, kind, Formula.eMinMax.MIN, true);
                int max = (int)Formula.theOptRangeDisplayer.GetBaseValue(it.Lv, kind, Formula.eMinMax.MAX, true);
                opt.Value = Math.Max(opt.Value, rnd.Next(min, max + 1));
            }
            dun.Forge = 1;
            Broadcast(l, it);
            return new PT_CG_Item_CreateMythic_RS() { m_rdItem = it, m_rdLordInfo = l.Info };
        }

        /// <summary>
        /// Moves points between the pool and ATK/DEF/HP (deltas may be negative).
        /// </summary>
        FmPacket SetStat(Lord l, PT_CG_Lord_SetStat_RQ rq)
        {
            rdStat s = l.Stat;
            int used = rq.m_nAtkPoint + rq.m_nDefPoint + rq.m_nHpPoint;
            if (s.Atk + rq.m_nAtkPoint < 0 || s.Def + rq.m_nDefPoint < 0 || s.Hp + rq.m_nHpPoint < 0 || s.Point - used < 0)
                return Fail(rq, Refused);
            s.Atk += rq.m_nAtkPoint;
            s.Def += rq.m_nDefPoint;
            s.Hp += rq.m_nHpPoint;
            s.Point -= used;
            return new PT_CG_Lord_SetStat_RS() { m_rdStat = s };
        }

        FmPacket GetLord(Lord l, PT_CG_Lord_GetLord_RQ rq)
        {
            Lord other = FindLord(rq.Name);
            if (other == null)
                return Fail(rq, Refused);
            return new PT_CG_Lord_GetLord_RS() { Lv = other.Info.Lv, Items = other.Items.FindAll(r => r.Equip) };
        }

        // ---- battles ----------------------------------------------------------------------------

        Search NewSearch(Lord l, eBattleKind kind, int area, int place)
        {
            l.Search = new Search() { Code = rnd.Next(1, int.MaxValue), Kind = kind, Area = area, Place = place };
            return l.Search;
        }

        /// <summary>
        /// The pending battle if the clear code and kind match (it is then used up), else null.
        /// </summary>
        static Search Take(Lord l, eBattleKind kind, int code)
        {
            Search b = l.Search;
            if (b == null || b.Kind != kind || b.Code != code)
                return null;
            l.Search = null;
            return b;
        }

        FmPacket ExploreSearch(Lord l, PT_CG_Explore_Search_RQ rq)
        {
            fmDataExplore row = ExploreRow(rq.m_nCode);
            if (row == null || row.m_nArrAppearMon.Length == 0 || !IsOpen(l, rq.m_nCode))
                return Fail(rq, Refused);
            Search b = NewSearch(l, eBattleKind.Explore, rq.m_nCode, rq.m_nCode);
            for (int i = 0; i < Math.Max(1, Math.Min(rq.m_nCount, 10)); i++)
                b.List.Add(new fmDiscovery() { MonCode = Pick(row.m_nArrAppearMon) });
            return new PT_CG_Explore_Search_RS() { Code = b.Code, m_list = b.List, m_rdStat = l.Stat };
        }

        FmPacket ExploreClear(Lord l, PT_CG_Explore_Clear_RQ rq)
        {
            Search b = Take(l, eBattleKind.Explore, rq.Code);
            if (b == null)
                return Fail(rq, Refused);
            PT_CG_Explore_Clear_RS rs = new PT_CG_Explore_Clear_RS() { m_stat = l.Stat, m_rdLordInfo = l.Info };
            rs.m_discoveryRs = Reward(l, b, rs.m_items);
            OpenNext(l, b.Area);
            return rs;
        }

        /// <summary>
        /// The opponent of a maze PVP fight: the other lord nearest in maze floor.
        /// </summary>
        Lord Rival(Lord l)
        {
            Lord best = null;
            foreach (Lord o in lords)
            {
                if (o != l && (best == null || Math.Abs(o.Info.Floor - l.Info.Floor) < Math.Abs(best.Info.Floor - l.Info.Floor)))
                    best = o;
            }
            return best;
        }

        /// <summary>
        /// A reached floor's monsters, then a PVP fight when another lord exists.
        /// </summary>
        FmPacket MazeSearch(Lord l, PT_CG_Maze_Search_RQ rq)
        {
            if (l.Info.Lv < Const.MazeEnterLv)
                return Fail(rq, eErrorCode.MAZE_LEVEL_NOT_ENOUGH);
            fmDataMaze row;
            if (!Table.Find<fmDataMaze>(eFmDataType.MAZE).TryGetValue(rq.m_nFloor, out row) || rq.m_nFloor > l.Info.Floor)
                return Fail(rq, Refused);
            Search b = NewSearch(l, eBattleKind.Maze, -1, rq.m_nFloor);
            foreach (int mon in row.m_nArrAppearMon)
                b.List.Add(new fmDiscovery() { MonCode = mon });
            b.Rival = Rival(l);
            if (b.Rival != null)
                b.List.Add(new fmDiscovery() { Pvp = true, MonCode = row.m_nArrAppearMon[row.m_nArrAppearMon.Length - 1] });
            return new PT_CG_Maze_Search_RS() { Code = b.Code, m_list = b.List, m_rdStat = l.Stat };
        }

        /// <summary>
        /// The PVP fight of the current maze search, replayed by the battle code against the rival's
        /// stored lord: the winner gains 10 points, the loser loses 5; both get a mail (the result
        /// as the attacker saw it) and the rival, if connected, the notice.
        /// </summary>
        FmPacket MazePvp(Lord l, PT_CG_Maze_Pvp_RQ rq)
        {
            Search b = l.Search;
            if (b == null || b.Kind != eBattleKind.Maze || b.Rival == null)
                return Fail(rq, Refused);
            Lord rival = b.Rival;
            fmReplay replay;
            new fmBattleProcess().Process(new fmBattleLord(Ability(l)), new fmBattleLord(Ability(rival)), out replay);
            bool win = replay.Result == eBattleResult.WIN;
            int mine = win ? 10 : -Math.Min(5, l.Points);
            int theirs = win ? -Math.Min(5, rival.Points) : 10;
            l.Points += mine;
            rival.Points += theirs;
            l.Mails.Insert(0, new rdMail() { Name = rival.Info.Name, Result = replay.Result, Point = mine });
            rdMail mail = new rdMail() { Name = l.Info.Name, Result = replay.Result, Point = theirs };
            rival.Mails.Insert(0, mail);
            Push(rival.Conn, new PT_CG_Maze_Pvp_NT() { m_lordInfo = rival.Info, m_mail = mail });
            return new PT_CG_Maze_Pvp_RS() { m_lordInfo = l.Info, m_replay = replay, Name = rival.Info.Name };
        }

        FmPacket MazeClear(Lord l, PT_CG_Maze_Clear_RQ rq)
        {
            Search b = Take(l, eBattleKind.Maze, rq.Code);
            if (b == null)
                return Fail(rq, Refused);
            PT_CG_Maze_Clear_RS rs = new PT_CG_Maze_Clear_RS() { m_stat = l.Stat, m_rdLordInfo = l.Info };
            rs.m_discoveryRs = Reward(l, b, rs.m_items);
            l.Info.Floor = Math.Max(l.Info.Floor, b.Place + 1);
            return rs;
        }

        /// <summary>
        /// A place of an open dungeon: its monsters, then its boss.
        /// </summary>
        FmPacket InDunSearch(Lord l, PT_CG_InDun_Search_RQ rq)
        {
            fmDataInDun row = InDunRow(rq.m_nInDunCode, rq.m_nPlace);
            if (row == null || !IsOpen(l, rq.m_nInDunCode))
                return Fail(rq, Refused);
            Search b = NewSearch(l, eBattleKind.Dungeon, rq.m_nInDunCode, rq.m_nPlace);
            foreach (int mon in row.m_nArrAppearMon)
                b.List.Add(new fmDiscovery() { MonCode = mon });
            if (row.m_nBoss > 0)
                b.List.Add(new fmDiscovery() { MonCode = row.m_nBoss });
            return new PT_CG_InDun_Search_RS() { Code = b.Code, m_list = b.List, m_rdStat = l.Stat };
        }

        /// <summary>
        /// Records the place as the dungeon's progress; a boss opens what follows the dungeon.
        /// </summary>
        FmPacket InDunClear(Lord l, PT_CG_InDun_Clear_RQ rq)
        {
            Search b = Take(l, eBattleKind.Dungeon, rq.Code);
            if (b == null)
                return Fail(rq, Refused);
            rdInDun dun = l.InDuns.Find(r => r.Code == b.Area);
            PT_CG_InDun_Clear_RS rs = new PT_CG_InDun_Clear_RS() { m_stat = l.Stat, m_rdLordInfo = l.Info, m_rdInDun = dun };
            rs.m_discoveryRs = Reward(l, b, rs.m_items);
            dun.CurPlace = b.Place;
            dun.Killed++;
            if (InDunRow(b.Area, b.Place).m_nBoss > 0 && OpenNext(l, b.Area))
                rs.m_nUnlockCode = ExploreRow(b.Area).m_nNextCode;
            return rs;
        }

        /// <summary>
        /// Resets the dungeon's progress, forge and shortcut: free when nothing was killed, or for
        /// gold or ruby.
        /// </summary>
        FmPacket InDunRefresh(Lord l, PT_CG_InDun_Refresh_RQ rq)
        {
            rdInDun dun = l.InDuns.Find(r => r.Code == rq.m_nCode);
            if (dun == null)
                return Fail(rq, Refused);
            eErrorCode err = Refused;
            switch (rq.m_eType)
            {
                case eRefresh.FREE: err = dun.Killed == 0 ? eErrorCode.SUCCESS : Refused; break;
                case eRefresh.GOLD: err = Charge(l, Formula.theFormula.RefreshInDunGold(dun.Code), 0, 0); break;
                case eRefresh.RUBY:
                case eRefresh.BY_RUBY: err = Charge(l, 0, Formula.theFormula.RefreshInDunRuby(dun.Code), 0); break;
            }
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            dun.CurPlace = 0;
            dun.Killed = 0;
            dun.Forge = 0;
            dun.Shortcut = 0;
            return new PT_CG_InDun_Refresh_RS() { m_rdIndun = dun, m_rdLordInfo = l.Info };
        }

        /// <summary>
        /// Opens the way to the boss for a secret key, or free after a video.
        /// </summary>
        FmPacket InDunShortcut(Lord l, PT_CG_InDun_OpenShortcut_RQ rq)
        {
            rdInDun dun = l.InDuns.Find(r => r.Code == rq.m_nInDunCode);
            if (dun == null || dun.Shortcut != 0)
                return Fail(rq, Refused);
            if (rq.m_eType != eRefresh.AllVideo && l.Info.SCKey < 1)
                return Fail(rq, eErrorCode.KEY_NOT_ENOUGH);
            if (rq.m_eType != eRefresh.AllVideo)
                l.Info.SCKey--;
            dun.Shortcut = 1;
            return new PT_CG_InDun_OpenShortcut_RS() { m_rdIndun = dun, m_rdLordInfo = l.Info };
        }

        static bool IsDragon(fmDataMonster m)
        {
            return m.Code > 9000 && m.Code < 10000;
        }

        /// <summary>
        /// Spends an entry; three dragons of the table.
        /// </summary>
        FmPacket LairSearch(Lord l, PT_CG_DragonTomb_Search_RQ rq)
        {
            if (l.Info.Lv < Const.DTombEnterLv)
                return Fail(rq, eErrorCode.MAZE_LEVEL_NOT_ENOUGH);
            if (l.Info.DTombCnt <= 0)
                return Fail(rq, eErrorCode.DTOMB_COUNT_NONE);
            List<fmDataMonster> dragons = new List<fmDataMonster>(Table.Find<fmDataMonster>(eFmDataType.Monster).Values).FindAll(IsDragon);
            l.Info.DTombCnt--;
            Search b = NewSearch(l, eBattleKind.Lair, -2, (int)rq.m_eLevel);
            b.Level = rq.m_eLevel;
            for (int i = 0; i < 3; i++)
                b.List.Add(new fmDiscovery() { MonCode = Pick(dragons).Code });
            return new PT_CG_DragonTomb_Search_RS() { Code = b.Code, m_rdLordInfo = l.Info, m_list = b.List, m_rdStat = l.Stat };
        }

        FmPacket LairClear(Lord l, PT_CG_DragonTomb_Clear_RQ rq)
        {
            Search b = Take(l, eBattleKind.Lair, rq.Code);
            if (b == null)
                return Fail(rq, Refused);
            PT_CG_DragonTomb_Clear_RS rs = new PT_CG_DragonTomb_Clear_RS() { m_stat = l.Stat, m_rdLordInfo = l.Info };
            rs.m_discoveryRs = Reward(l, b, rs.m_items);
            return rs;
        }

        /// <summary>
        /// Restores the 3 entries, for ruby (or free after a video).
        /// </summary>
        FmPacket LairRefresh(Lord l, PT_CG_DragonTomb_Refresh_RQ rq)
        {
            bool ruby = rq.m_eType == eRefresh.RUBY || rq.m_eType == eRefresh.BY_RUBY;
            if (!ruby && rq.m_eType != eRefresh.AllVideo)
                return Fail(rq, Refused);
            eErrorCode err = ruby ? Charge(l, 0, Formula.theFormula.RefreshDTombRuby, 0) : eErrorCode.SUCCESS;
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            l.Info.DTombCnt = 3;
            return new PT_CG_DragonTomb_Refresh_RS() { m_rdLordInfo = l.Info };
        }

        // ---- lists, missions, shop --------------------------------------------------------------

        /// <summary>
        /// Newest first, 10 a page.
        /// </summary>
        FmPacket MailList(Lord l, PT_CG_Archive_GetMailList_RQ rq)
        {
            int page = Math.Max(1, rq.m_nPageCnt);
            int start = Math.Min((page - 1) * 10, l.Mails.Count);
            return new PT_CG_Archive_GetMailList_RS() { m_mails = l.Mails.GetRange(start, Math.Min(10, l.Mails.Count - start)), m_nMaxPage = Math.Max(1, (l.Mails.Count + 9) / 10) };
        }

        /// <summary>
        /// Lords by maze floor, then level; the first 50, with the floors they cleared (Floor - 1, as
        /// the client shows its own).
        /// </summary>
        FmPacket RankList(Lord l, PT_CG_Rank_GetList_RQ rq)
        {
            List<Lord> sorted = new List<Lord>(lords);
            sorted.Sort((a, b) => a.Info.Floor != b.Info.Floor ? b.Info.Floor.CompareTo(a.Info.Floor) : b.Info.Lv.CompareTo(a.Info.Lv));
            PT_CG_Rank_GetList_RS rs = new PT_CG_Rank_GetList_RS() { m_nMyRank = sorted.IndexOf(l) + 1 };
            for (int i = 0; i < sorted.Count && i < 50; i++)
                rs.m_list.Add(new fmRanker() { Rank = i + 1, Name = sorted[i].Info.Name, Floor = sorted[i].Info.Floor - 1 });
            return rs;
        }

        /// <summary>
        /// Pays a mission whose stored progress reached the table's target.
        /// </summary>
        FmPacket MissionComplete(Lord l, PT_CG_Mission_DailyComplete_RQ rq)
        {
            rdMission m = l.Missions.Find(r => r.Code == rq.m_nCode);
            fmDataMission row = Table.Find<fmDataMission>(rq.m_nCode);
            if (m == null || row == null || m.Complete || m.Condition < row.m_nCondition)
                return Fail(rq, Refused);
            m.Complete = true;
            bool up = Give(l, row.m_eReward, row.m_nValue);
            return new PT_CG_Mission_DailyComplete_RS() { IsLevelUp = up, m_rdLordInfo = l.Info, m_stat = l.Stat };
        }

        /// <summary>
        /// New missions for one of the day's free refreshes, or for ruby.
        /// </summary>
        FmPacket MissionRefresh(Lord l, PT_CG_Mission_Refresh_RQ rq)
        {
            MissionBase(l);
            if (rq.m_eType == eRefresh.FREE)
            {
                if (l.RefreshCnt <= 0)
                    return Fail(rq, eErrorCode.REFRESH_COUNT_NONE);
                l.RefreshCnt--;
            }
            else
            {
                eErrorCode err = Charge(l, 0, Formula.theFormula.RefreshMissionRuby, 0);
                if (err != eErrorCode.SUCCESS)
                    return Fail(rq, err);
            }
            NewMissions(l);
            return new PT_CG_Mission_Refresh_RS() { m_list = l.Missions, m_rdLordInfo = l.Info, m_missionBase = MissionBase(l) };
        }

        /// <summary>
        /// Keeps the progress the client counted (an absolute count); no answer.
        /// </summary>
        FmPacket MissionCounting(Lord l, PT_CG_Mission_DailyCounting_RQ rq)
        {
            rdMission m = l.Missions.Find(r => r.Code == rq.m_nCode);
            if (m != null && !m.Complete)
                m.Condition = rq.m_nCondition;
            return null;
        }

        /// <summary>
        /// Pays the row's price in its currency and grants its reward (an item row, its grade raised
        /// to the row's added grade).
        /// </summary>
        FmPacket BuyGood(Lord l, PT_CG_Shop_BuyGood_RQ rq)
        {
            fmDataShop row = Table.Find<fmDataShop>(rq.m_nCode);
            if (row == null)
                return Fail(rq, Refused);
            eErrorCode err = Pay(l, row.m_eFinance, (int)row.m_fNeed);
            if (err != eErrorCode.SUCCESS)
                return Fail(rq, err);
            PT_CG_Shop_BuyGood_RS rs = new PT_CG_Shop_BuyGood_RS() { m_stats = l.Stat, m_rdLordInfo = l.Info };
            rs.m_item = Grant(l, row);
            return rs;
        }

        /// <summary>
        /// The row's item if it has one (added and broadcast), else its reward; null for no item.
        /// </summary>
        rdItem Grant(Lord l, fmDataShop row)
        {
            if (row.m_nItemCode <= 0)
            {
                Give(l, row.m_eReward, row.m_nAmount);
                return null;
            }
            fmDataItem itemRow = Table.Find<fmDataItem>(row.m_nItemCode);
            rdItem it = NewItem(itemRow, row.m_eAddItemGrade > 0 ? (eGrade)row.m_eAddItemGrade : itemRow.m_eGrade);
            AddItem(l, it);
            Broadcast(l, it);
            return it;
        }

        FmPacket IabPrepare(Lord l, PT_CG_IAB_Prepare_RQ rq)
        {
            fmDataShop row = null;
            foreach (fmDataShop r in Table.Find<fmDataShop>(eFmDataType.shop).Values)
            {
                if (r.m_nCode == rq.Code && r.m_eFinance == eFinance._A)
                    row = r;
            }
            if (row == null)
                return Fail(rq, Refused);
            l.IabCode = row.Code;
            l.IabToken = Guid.NewGuid().ToString("N");
            return new PT_CG_IAB_Prepare_RS() { Token = l.IabToken };
        }

        /// <summary>
        /// The prepared product, paid (the receipt is taken as is): its rubies, its item if any.
        /// </summary>
        FmPacket IabPurchase(Lord l, PT_CG_IAB_Purchase_RQ rq)
        {
            if (l.IabToken == null || rq.Token != l.IabToken)
                return Fail(rq, Refused);
            fmDataShop row = Table.Find<fmDataShop>(l.IabCode);
            l.IabToken = null;
            l.Info.Payment = true;
            rdItem it = Grant(l, row);
            return new PT_CG_IAB_Purchase_RS() { LordInfo = l.Info, Item = it != null ? it : new rdItem(), Ruby = row.m_eReward == eReward.RUBY ? row.m_nAmount : 0 };
        }

        FmPacket IabCancel(Conn c, PT_CG_IAB_Cancel_RQ rq)
        {
            if (c.Account != null && c.Account.Lord != null)
                c.Account.Lord.IabToken = null;
            return new PT_CG_IAB_Cancel_RS();
        }
    }
}
