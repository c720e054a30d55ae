/*
 * Request and response bodies for the battle areas: exploration, the maze, in-dungeons, the dragon
 * tomb and a clear-only dragon heart pair, plus maze PvP. Each area runs a search request, whose
 * response lists discoveries and a stat block. A clear request with no body fields follows; its
 * response returns stats, the dropped items, the discovery result and refreshed lord info. Refresh
 * and shortcut requests name their payment with eRefresh and answer with lord info.
 */
using System.Collections.Generic;
using fmCommon.Battle;

namespace fmCommon
{
    // Battle requests: a search answers the discoveries and the clear code (header Code), the clear request
    // sends that code back (FmPacket.Code).

    public class PT_CG_Explore_Search_RQ : FmPacket
    {
        public int m_nCode;
        public int m_nCount;

        public override PacketType GetPacketType() { return PacketType.PT_CG_EXPLORE_SEARCH_RQ; }
    }

    public class PT_CG_Explore_Search_RS : FmPacket
    {
        /// <summary>
        /// Starts as an empty list. FmPacket.Deserialize fills existing members through
        /// PopulateObject, so a body without m_list leaves it empty rather than null.
        /// </summary>
        public List<fmDiscovery> m_list = new List<fmDiscovery>();
        /// <summary>
        /// Clear responses call their stat field m_stat instead, so code that handles both kinds
        /// must read the right one.
        /// </summary>
        public rdStat m_rdStat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_EXPLORE_SEARCH_RS; }
    }

    public class PT_CG_Explore_Clear_RQ : FmPacket
    {
        /// <summary>
        /// With no fields, the body serializes to an empty object; only the header Code identifies
        /// the battle.
        /// </summary>
        public override PacketType GetPacketType() { return PacketType.PT_CG_EXPLORE_CLEAR_RQ; }
    }

    public class PT_CG_Explore_Clear_RS : FmPacket
    {
        public rdStat m_stat;
        public List<rdItem> m_items = new List<rdItem>();
        public fmDiscoveryRs m_discoveryRs;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_EXPLORE_CLEAR_RS; }
    }

    public class PT_CG_Maze_Search_RQ : FmPacket
    {
        public int m_nFloor;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_SEARCH_RQ; }
    }

    public class PT_CG_Maze_Search_RS : FmPacket
    {
        public List<fmDiscovery> m_list = new List<fmDiscovery>();
        public rdStat m_rdStat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_SEARCH_RS; }
    }

    public class PT_CG_Maze_Clear_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_CLEAR_RQ; }
    }

    public class PT_CG_Maze_Clear_RS : FmPacket
    {
        public rdStat m_stat;
        public List<rdItem> m_items = new List<rdItem>();
        public fmDiscoveryRs m_discoveryRs;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_CLEAR_RS; }
    }

    /// <summary>
    /// PvP has no search step and no body; the response carries lord info, a Name and the replay.
    /// </summary>
    public class PT_CG_Maze_Pvp_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_PVP_RQ; }
    }

    /// <summary>
    /// Sent compressed: a long replay would not fit the client's 10240-byte packet limit.
    /// </summary>
    public class PT_CG_Maze_Pvp_RS : FmPacket
    {
        public rdLordInfo m_lordInfo;
        public fmReplay m_replay;
        public string Name;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_PVP_RS; }
        public override bool IsCompressed() { return true; }
    }

    public class PT_CG_InDun_Search_RQ : FmPacket
    {
        /// <summary>
        /// The same pair of fields an fmDataInDun row holds: a dungeon code and a place within it.
        /// </summary>
        public int m_nInDunCode;
        public int m_nPlace;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_SEARCH_RQ; }
    }

    public class PT_CG_InDun_Search_RS : FmPacket
    {
        public List<fmDiscovery> m_list = new List<fmDiscovery>();
        public rdStat m_rdStat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_SEARCH_RS; }
    }

    public class PT_CG_InDun_Clear_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_CLEAR_RQ; }
    }

    public class PT_CG_InDun_Clear_RS : FmPacket
    {
        public rdStat m_stat;
        public List<rdItem> m_items = new List<rdItem>();
        public fmDiscoveryRs m_discoveryRs;
        public rdLordInfo m_rdLordInfo;
        /// <summary>
        /// Only this clear response adds an unlock code and an rdInDun. fmDataInDun lists, in
        /// m_nArrNextPlace, the places each place opens.
        /// </summary>
        public int m_nUnlockCode;
        public rdInDun m_rdInDun;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_CLEAR_RS; }
    }

    public class PT_CG_InDun_Refresh_RQ : FmPacket
    {
        /// <summary>
        /// eRefresh says how the reset is paid: free, gold, rubies, by ruby or by video. Formula
        /// prices in-dungeon resets by dungeon code; for example 1003 costs 5000 * 3 = 15000 gold
        /// or 10 * 3 = 30 rubies.
        /// </summary>
        public eRefresh m_eType;
        public int m_nCode;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_REFRESH_RQ; }
    }

    public class PT_CG_InDun_Refresh_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public rdInDun m_rdIndun;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_REFRESH_RS; }
    }

    public class PT_CG_InDun_OpenShortcut_RQ : FmPacket
    {
        /// <summary>
        /// Takes the dungeon code directly, unlike the refresh request's m_nCode.
        /// </summary>
        public eRefresh m_eType;
        public int m_nInDunCode;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_OPENSHORTCUT_RQ; }
    }

    public class PT_CG_InDun_OpenShortcut_RS : FmPacket
    {
        public rdInDun m_rdIndun;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_INDUN_OPENSHORTCUT_RS; }
    }

    public class PT_CG_DragonTomb_Search_RQ : FmPacket
    {
        /// <summary>
        /// Difficulty from Normal to Master. Of all the searches, only the tomb search also returns
        /// lord info alongside the discoveries.
        /// </summary>
        public eLevel m_eLevel;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_SEARCH_RQ; }
    }

    public class PT_CG_DragonTomb_Search_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public List<fmDiscovery> m_list = new List<fmDiscovery>();
        public rdStat m_rdStat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_SEARCH_RS; }
    }

    public class PT_CG_DragonTomb_Clear_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_CLEAR_RQ; }
    }

    public class PT_CG_DragonTomb_Clear_RS : FmPacket
    {
        public rdStat m_stat;
        public List<rdItem> m_items = new List<rdItem>();
        public fmDiscoveryRs m_discoveryRs;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_CLEAR_RS; }
    }

    public class PT_CG_DragonTomb_Refresh_RQ : FmPacket
    {
        /// <summary>
        /// Formula.RefreshDTombRuby gives a ruby price of 20. The response carries only lord info,
        /// with no tomb state.
        /// </summary>
        public eRefresh m_eType;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_REFRESH_RQ; }
    }

    public class PT_CG_DragonTomb_Refresh_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DRAGONTOMB_REFRESH_RS; }
    }

    /// <summary>
    /// Dragon heart has only a clear pair, with no search request of its own. Its response matches
    /// the other clear responses field for field.
    /// </summary>
    public class PT_CG_DHeart_Clear_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_DHEART_CLEAR_RQ; }
    }

    public class PT_CG_DHeart_Clear_RS : FmPacket
    {
        public rdStat m_stat;
        public List<rdItem> m_items = new List<rdItem>();
        public fmDiscoveryRs m_discoveryRs;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_DHEART_CLEAR_RS; }
    }
}
